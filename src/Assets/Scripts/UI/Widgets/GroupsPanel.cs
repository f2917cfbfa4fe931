/*
 * Keeps a row of selection-group buttons, plus optional add and delete buttons, in step with the
 * character manager's groups. Awake wires the button clicks. Start hides the add and delete
 * buttons, subscribes to three global events and refreshes every group button. OnEvent then
 * refreshes the buttons on each event and decides which extra button and which selected highlight
 * to show. The delete button acts on mCurrentSelectedGroupIndex, which is set when a group is
 * selected.
 */
using Assets.Scripts.Service;
using Assets.Scripts.Service.Events;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Assets.Scripts.UI.Widgets
{
    public class GroupsPanel : MonoBehaviour, IGlobalEventHandler
    {
        public SelectionGroupButton[] GroupButtons;
        public Button AddNewGroupButton;
        public Button DeleteButton;

        /// <summary>
        /// -1 means no group is selected; the group numbers stored here start at 1.
        /// </summary>
        private int mCurrentSelectedGroupIndex = -1;

        private void Awake()
        {
            if (DeleteButton != null)
                DeleteButton.onClick.AddListener(OnDeleteButtonClicked);
            
            if (AddNewGroupButton != null)
                AddNewGroupButton.onClick.AddListener(OnAddGroup);
        }

        // Use this for initialization
        private void Start()
        {
            if (AddNewGroupButton != null)
                AddNewGroupButton.gameObject.SetActive(false);
            
            if (DeleteButton != null)
                DeleteButton.gameObject.SetActive(false);
            
            // Without an events manager no listeners are added, but the group buttons below are
            // still refreshed once.
            if (Services.EventsManager != null)
            {
                //  subscribe to character groups changing
                Services.EventsManager.AddListener(GlobalEventType.kSelectionGroupChanged, gameObject);

                // recalc the group button count on these events
                Services.EventsManager.AddListener(GlobalEventType.kCharacterSelectChanged, gameObject);
                
                // when a selection group is selected
                Services.EventsManager.AddListener(GlobalEventType.kGroupSelected, gameObject);
            }

            foreach (var button in GroupButtons)
            {
                button.OnGroupsChanged();
            }
        }

        private void OnAddGroup()
        {
            int index = Services.CharacterManager.GetFirstEmptyGroupIndex();
            // Only indices above zero are used, so a result of zero or below adds nothing.
            if (index > 0)
                Services.CharacterManager.SetCurrentSelectedAsGroup(index);
        }



        private void OnDeleteButtonClicked()
        {
            // The index is reset to -1 after clearing, so a second click without a new group
            // selection does nothing.
            if (mCurrentSelectedGroupIndex > 0)
            {
                Services.CharacterManager.ClearSelectionGroup(mCurrentSelectedGroupIndex);
                mCurrentSelectedGroupIndex = -1;
            }
        }

        public void OnEvent(GlobalEventType eventType, BaseEventData eventData)
        {
            switch (eventType)
            {
                case GlobalEventType.kCharacterSelectChanged:
                    int numCharacters = Services.CharacterManager.GetNumCharactersSelected();
                    if (AddNewGroupButton != null)
                        AddNewGroupButton.gameObject.SetActive(numCharacters > 1);

                    if (DeleteButton != null)
                        DeleteButton.gameObject.SetActive(false);

                    for (int i = 0; i < GroupButtons.Length; i++)
                    {
                        GroupButtons[i].OnGroupsChanged();
                        GroupButtons[i].HideSelectedVisual();
                    }
                    break;
                case GlobalEventType.kGroupSelected:
                    mCurrentSelectedGroupIndex = Services.CharacterManager.CurrentSelectionGroup;
                    if (DeleteButton != null)
                        DeleteButton.gameObject.SetActive(true);

                    for (int i = 0; i < GroupButtons.Length; i++)
                    {
                        GroupButtons[i].OnGroupsChanged();
                        // Groups are numbered from 1, so button i highlights group i + 1; for
                        // example, group 3 lights GroupButtons[2].
                        if (i == mCurrentSelectedGroupIndex - 1)
                        {
                            GroupButtons[i].DisplaySelectedVisual();
                        }
                        else
                        {
                            GroupButtons[i].HideSelectedVisual();
                        }
                    }
                    break;
                case GlobalEventType.kSelectionGroupChanged:
                    // After groups change, delete is hidden and no highlight is shown; the stored
                    // selected index is left as it is.
                    if (DeleteButton != null)
                        DeleteButton.gameObject.SetActive(false);

                    for (int i = 0; i < GroupButtons.Length; i++)
                    {
                        GroupButtons[i].OnGroupsChanged();
                        GroupButtons[i].HideSelectedVisual();
                    }
                    break;
            }
        }
    }
}
