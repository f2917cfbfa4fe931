/*
 * Button for one numbered selection group held by the character manager. OnGroupsChanged refreshes
 * it. An empty group is clickable only when more than one character is selected, and then it shows
 * the add icon; a non-empty group shows its size. A click assigns the current selection to the
 * group when the add icon is showing and selects the group otherwise, so the icon's state decides
 * the action.
 */
using System;
using Assets.Scripts.Components;
using Assets.Scripts.Service;
using Assets.Scripts.Service.Events;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.UI.Widgets
{
    public class SelectionGroupButton : MonoBehaviour
    {
        /// <summary>
        /// Index represents which group this button represents.
        /// </summary>
        public int GroupIndex = 0;
        public Button SelectButton;
        public TMPro.TextMeshProUGUI CountText;
        public Image AddIcon;

        public Image FlagBackground;
        public Image FlagForeground;

        // Button raising if we have number or not
        public int ButtonYOffsetDisabled = 40;

        Color mInitialSelectColor;
        Color mDisabledColor;
        Vector2 mInitialPosition;
        
        void Awake()
        {
            SelectButton.onClick.AddListener(OnGroupButtonClicked);
            // The button's scene color becomes the flag color, and the button itself turns white.
            mInitialSelectColor = SelectButton.image.color;
            FlagForeground.color = mInitialSelectColor;
            SelectButton.image.color = Color.white;
            // Half-transparent flag color for an empty group that cannot be assigned; for example,
            // (0.2, 0.4, 0.8, 1) becomes (0.2, 0.4, 0.8, 0.5).
            mDisabledColor = new Color(mInitialSelectColor.r, mInitialSelectColor.g, mInitialSelectColor.b,
                                       0.5f);
        }

        void Start()
        {
            if (AddIcon != null)
            {
                // Until the first OnGroupsChanged call the add icon is hidden, so a click selects
                // the group.
                AddIcon.enabled = false;
            }
        }

        public void OnGroupsChanged()
        {
            var count = Services.CharacterManager.GetGroupSize(GroupIndex);
            if (count <= 0)
            {
                SelectButton.interactable = (Services.CharacterManager.GetNumCharactersSelected() > 1);
                AddIcon.enabled = SelectButton.interactable;
                CountText.enabled = false;
                FlagForeground.color = SelectButton.interactable ? mInitialSelectColor : mDisabledColor;
            }
            else
            {
                SelectButton.interactable = true;
                CountText.text = count.ToString();
                CountText.enabled = true;
                AddIcon.enabled = false;
            }
        }

        void OnClear()
        {
            Services.CharacterManager.ClearSelectionGroup(GroupIndex);
        }

        void OnGroupButtonClicked()
        {
            // Add to group
            if (AddIcon.enabled)
            {
                AssignGroup();
            }
            else
            {
                Services.CharacterManager.SelectGroup(GroupIndex);
            }
        }

        public void OnGroupSelectClicked()
        {
            Services.CharacterManager.SelectGroup(GroupIndex);
        }

        public void DisplaySelectedVisual()
        {
            
        }

        public void HideSelectedVisual()
        {
            FlagBackground.color = Color.white;
        }

        public void AssignGroup()
        {
            // With nothing selected, this call does nothing.
            if (Services.CharacterManager.HasAnyCharacterSelected())
            {
                Services.CharacterManager.SetCurrentSelectedAsGroup(GroupIndex);
            }
        }
    }
}
