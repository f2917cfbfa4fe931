/*
 * Shows the currently selected characters and keeps that list and the selection-group controls
 * current. Awake wires the add-as-group button and gathers the group buttons, Start subscribes to
 * four global events and draws the first state, and OnEnable redraws on later re-enables. Every
 * handled event leads to a redraw, and group or profession changes also refresh each group button
 * and whether a new group can be added. Groups are assigned through CharacterManager, either at
 * its first empty group index or at a number the caller passes in.
 */
using Assets.Scripts.Components;
using Assets.Scripts.Service;
using Assets.Scripts.Service.Events;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Assets.Scripts.UI.Widgets
{
    /// <summary>
    /// Panel attached to the InWorldContextualControls state
    /// that simply displays all selected characters
    /// </summary>
    [DisallowMultipleComponent]
    public class SelectedCharactersPanel : CharacterListPanel, IGlobalEventHandler
    {
        public Button AddAsGroupButton;

        SelectionGroupButton[] mSelectionGroups;

        /// <summary>
        /// Set only after Start has registered for events and drawn once. OnEnable checks it
        /// because Unity calls OnEnable before Start on the first enable.
        /// </summary>
        bool mReady;

        protected override void Awake()
        {
            base.Awake();

            if (AddAsGroupButton != null)
            {
                AddAsGroupButton.onClick.AddListener(OnAddAsGroupButtonClicked);
            }

            // Collected once here, so group buttons added later are never refreshed.
            // GetComponentsInChildren skips inactive children by default.
            mSelectionGroups = GetComponentsInChildren<SelectionGroupButton>();
            HideButtonsAfterIndex(0);
        }

        /////
        /// MonoBehaviour
        /////

        protected void Start()
        {
            // Without the events manager nothing is subscribed and mReady stays false, so OnEnable
            // never redraws.
            if (Services.EventsManager != null)
            {
                Services.EventsManager.AddListener(GlobalEventType.kCharacterSelectChanged, gameObject);
                Services.EventsManager.AddListener(GlobalEventType.kSelectedFocusCharacterChanged, gameObject);
                Services.EventsManager.AddListener(GlobalEventType.kSelectionGroupChanged, gameObject);
                Services.EventsManager.AddListener(GlobalEventType.kProfessionInfoChanged, gameObject);

                UpdateButtons(Services.CharacterManager.GetSelectedCharacterGuids());
                mReady = true;
            }
        }

        private void OnEnable()
        {
            if (mReady && (Services.CharacterManager != null))
            {
                UpdateButtons(Services.CharacterManager.GetSelectedCharacterGuids());
            }
        }

        /////
        /// IGlobalEventHandler
        /////
        public void OnEvent(GlobalEventType eventType, BaseEventData eventData)
        {
            if (eventType == GlobalEventType.kProfessionInfoChanged || eventType == GlobalEventType.kSelectionGroupChanged)
            {
                if (mSelectionGroups != null)
                {
                    foreach (var group in mSelectionGroups)
                    {
                        group.OnGroupsChanged();
                    }

                    if (AddAsGroupButton != null && Services.CharacterManager != null)
                    {
                        int index = Services.CharacterManager.GetFirstEmptyGroupIndex();
                        // Only a positive index enables the button, which matches the check in
                        // OnAddAsGroupButtonClicked.
                        AddAsGroupButton.interactable = (index > 0);
                    }
                }
                
                // When a profession is changed, we're going to update the buttons
                UpdateButtons(Services.CharacterManager.GetSelectedCharacterGuids());
            }
            else
            {
                // no event data to worry about
                UpdateButtons(Services.CharacterManager.GetSelectedCharacterGuids());
            }
            
        }

        /////
        /// Internal
        /////

        // Helper method for buttons directly via inspector
        private void OnAddAsGroupButtonClicked()
        {
            int numberToSelect = Services.CharacterManager.GetFirstEmptyGroupIndex();
            if (numberToSelect > 0)
            {
                Services.CharacterManager.SetCurrentSelectedAsGroup(numberToSelect);
            }
        }

        public void AssignGroup(int groupNumber)
        {
            // A request made with nothing selected is ignored, whereas OnAddAsGroupButtonClicked
            // does not check the selection.
            if (Services.CharacterManager.HasAnyCharacterSelected())
            {
                Services.CharacterManager.SetCurrentSelectedAsGroup(groupNumber);
            }
        }
    }
}
