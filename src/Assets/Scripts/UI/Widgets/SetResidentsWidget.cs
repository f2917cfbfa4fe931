/*
 * Shows and edits the residents of a house-type ownable object. ShowResidents gives each resident
 * a button, shows placeholder buttons for empty places up to the house's capacity, and hides the
 * rest. Clicking a button records its slot and switches the UI into character selection with this
 * widget as controller. OnFinalizeSelect then moves the chosen character into the house, replacing
 * that slot's resident, and redraws. The current house, the slot and the snapshot of owners are
 * shared between these steps and are cleared when the widget is disabled.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.Components;
using Assets.Scripts.Service;
using static Assets.Scripts.Service.ThumbnailService;
using Assets.Scripts.UI.StateMachine;
using ModelShark;
using TMPro;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.UI;

namespace Assets.Scripts.UI.Widgets
{
    /// <summary>
    /// Interface into the housing UI. All display data is fetched on demand when the device
    /// is enabled.
    /// </summary>
    public class SetResidentsWidget : MonoBehaviour, InCharacterSelectState.ICardSelectController
    {
        /// <summary>
        /// Index of the clicked button, or -1 when no slot is pending.
        /// </summary>
        private int mCurrentSlot = -1;

        public UnityEngine.UI.Button[] ResidentButtons;
        public Image[] Thumbnails;
        public TooltipTrigger[] Tooltips;
        public TextMeshProUGUI HousingText;
        public Sprite UnknownImage;

        public LocalizedString UnknownCharacterName;
        public LocalizedString TooltipDescription;
        public LocalizedString TooltipDescriptionNoResident;
        public LocalizedString InstructionDesc;

        private OwnableObjectComponent mCurrentOwnable;
        /// <summary>
        /// Copied from the owners when drawn, so OnFinalizeSelect maps a slot to the list that was
        /// shown rather than to one that has changed since.
        /// </summary>
        private List<Guid> mCurrentlyDisplayedOwners;

        public string InstructionBodyStr
        {
            get
            {
                return Localization.LocalizeString(InstructionDesc);
            }
        }

        private void Awake()
        {
            for (int i = 0; i < ResidentButtons.Length; ++i)
            {
                // Copy of the loop variable. A C# for loop shares one variable, so without this
                // copy every listener would receive ResidentButtons.Length.
                int index = i;
                ResidentButtons[i].onClick.AddListener(() => { OnSetSlot(index); });
            }
        }

        private void OnDisable()
        {
            mCurrentlyDisplayedOwners = null;
            mCurrentSlot = -1;
            mCurrentOwnable = null;
        }

        private void OnSetSlot(int slotIndex)
        {
            mCurrentSlot = slotIndex;
            // The new state must be current before the cast, since SetController is called on
            // whatever GetCurrentState returns.
            Services.UI.TransitionToState(StateType.IN_CHAR_SELECT);
            ((InCharacterSelectState)Services.UI.GetCurrentState()).SetController(this);
        }

        public void ShowResidents(GameObject obj)
        {
            var ownable = obj.GetComponent<OwnableObjectComponent>();
            // Anything that is not a house hides the widget and drops the current house, so a
            // later selection does nothing.
            if (ownable == null || ownable.Ownership != OwnableObjectComponent.OwnershipType.House)
            {
                mCurrentOwnable = null;
                gameObject.SetActive(false);
                return;
            }

            int index = 0;
            mCurrentOwnable = ownable;
            mCurrentlyDisplayedOwners = new List<Guid>(ownable.Owners);
            // Owners without a character description get no button, so index counts only the
            // residents that are drawn.
            foreach (var owner in mCurrentlyDisplayedOwners)
            {
                var desc = Services.CharacterManager.GetCharacterDescription(owner);
                if (desc != null)
                {
                    ResidentButtons[index].gameObject.SetActive(true);
                    Thumbnails[index].sprite = desc.GetThumbnail(ThumbnailType.Portrait);
                    Tooltips[index].SetText("TitleText", desc.FullName);
                    Tooltips[index].SetText("BodyText", Localization.LocalizeString(TooltipDescription));
                    ++index;
                }
            }
            // With two described owners and MaxOwners 4 this reads 2/4. With six buttons, slots 2
            // and 3 then show the unknown placeholder and slots 4 and 5 are hidden.
            HousingText.text = index.ToString() + "/" + ownable.MaxOwners.ToString();

            for (int i = index; i < ResidentButtons.Length; ++i)
            {
                if (i < ownable.MaxOwners)
                {
                    ResidentButtons[i].gameObject.SetActive(true);
                    Thumbnails[i].sprite = UnknownImage;
                    Tooltips[i].SetText("TitleText", Localization.LocalizeString(UnknownCharacterName));
                    Tooltips[i].SetText("BodyText", Localization.LocalizeString(TooltipDescriptionNoResident));
                }
                else
                {
                    ResidentButtons[i].gameObject.SetActive(false);
                }
            }

            gameObject.SetActive(true);
        }

        public bool CanSelect(GameObject target)
        {
            return true;
        }

        public void OnFinalizeSelect(GameObject target)
        {
            if (mCurrentOwnable != null)
            {
                // A slot that shows an existing resident is a replacement, so that resident is
                // removed first. A placeholder slot lies past the snapshot's count and only adds.
                if (mCurrentSlot >= 0 && mCurrentlyDisplayedOwners != null &&
                    mCurrentlyDisplayedOwners.Count > mCurrentSlot)
                {
                    mCurrentOwnable.RemoveOwner(mCurrentlyDisplayedOwners[mCurrentSlot]);
                }

                CharacterInstanceComponent instance = target.GetComponent<CharacterInstanceComponent>();
                Guid charID = instance.Description.GuidId;
                GameObject existing = instance.GetOwnedItem(OwnableObjectComponent.OwnershipType.House);
                if (existing != null && existing != gameObject)
                {
                    // Remove the old owners
                    existing.GetComponent<OwnableObjectComponent>().RemoveOwner(charID);
                }

                // Remove this character, just in case they were already the owner
                mCurrentOwnable.RemoveOwner(charID);
                mCurrentOwnable.AddOwner(target);
                // Cleared before the redraw so that a later selection without a new click does not
                // replace anyone again.
                mCurrentSlot = -1;
                // Redrawing from the object also refreshes the owners snapshot.
                ShowResidents(mCurrentOwnable.gameObject);
            }
        }

        public void OnExit()
        {}
    }
}
