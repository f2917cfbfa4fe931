/*
 * Shows one selectable citizen in a character-picking dialog. SetData looks up the character by
 * its Guid tag and fills the name, rarity colour, profession icon and level, and the configured
 * stat values, then builds a tooltip from profession and trait text. A validity state, parsed from
 * a string argument, decides the check or lock icon, whether the button is clickable, and the
 * selection flag. Locked states stay fixed once set, while other states are rebuilt from the
 * selection flag on each UpdateData.
 */
using Assets.Scripts.Components;
using System.Text;
using Assets.Scripts.Service;
using UnityEngine;
using UnityEngine.UI;
using Assets.Scripts.Components.Stats;

namespace Assets.Scripts.UI.Widgets.Dialog
{
    /// <summary>
    /// A class that displays the name, and a subset of descriptions on a dialog row, and can also display a tooltip with full descriptions.
    /// </summary>
    public class CharacterItemDialogRow : ItemDialogRow
    {
        public Image ProfessionIcon;
        /// <summary>
        /// This array is read in parallel with StatValueTexts by index, so StatValueTexts needs at
        /// least as many entries as DisplayedStats.
        /// </summary>
        public StatType[] DisplayedStats;
        public TMPro.TextMeshProUGUI[] StatValueTexts;

        public Image ValidityIcon;
        public Sprite CheckMark;
        public Sprite Locked;

        private SelectCharacterDialogController.CitizenValidity mValidity;

        protected override void UpdateData()
        {
            // Locked states keep their state through refreshes. Any other state, including one the
            // switch below does not handle, is replaced by INCLUDED_SELECTED or
            // INCLUDED_NOT_SELECTED from the current selection before the base refresh runs.
            if (mValidity != SelectCharacterDialogController.CitizenValidity.INCLUDED_LOCKED &&
                mValidity != SelectCharacterDialogController.CitizenValidity.NOT_INCLUDED_LOCKED)
            {
                mValidity = mIsSelected
                    ? SelectCharacterDialogController.CitizenValidity.INCLUDED_SELECTED
                    : SelectCharacterDialogController.CitizenValidity.INCLUDED_NOT_SELECTED;
                UpdateBasedOnValidity(mValidity);
            }
            base.UpdateData();
        }

        private void UpdateTooltip(CharacterDescriptionComponent selected)
        {
            if (Tooltip == null)
            {
                return;
            }

            // The body lists the profession description first, then one line per trait that has a
            // definition; traits without a definition are skipped.
            var descriptionBuilder = new StringBuilder();
            var profComp = selected.GetComponent<ProfessionComponent>();
            if (profComp != null)
            {
                descriptionBuilder.AppendLine(profComp.GetLocalizedCharacterDescription());
            }

            var traitComp = selected.GetComponent<TraitComponent>();
            if (traitComp != null)
            {
                foreach (Components.Trait.TraitType type in traitComp.GetAllTraits())
                {
                    var traitDef = Assets.Scripts.Components.Trait.TraitDefinition.GetTraitDefinition(type);
                    if (traitDef != null)
                    {
                        descriptionBuilder.AppendLine(Localization.LocalizeString(traitDef.Name, selected));
                    }
                }
            }

            var name = Localization.GetName(selected.gameObject, false);
            Tooltip.SetText("TitleText", name);
            Tooltip.SetText("BodyText", descriptionBuilder.ToString());
        }

        /// <summary>
        /// The count slot carries the name of a CitizenValidity value, and tag must be a boxed Guid
        /// of a known character.
        /// </summary>
        public override void SetData(Sprite icon, Color color, string name, string description, string validityEnumStr,
            object tag, InteractionType interactionState)
        {
            
            // A null icon leaves the previous sprite and colour in place.
            if (icon != null)
            {
                Icon.sprite = icon;
                Icon.color = color;
            }

            NameText.text = name;
            DescriptionText.text = description;

            // Parse enum value; log and move on if failed.
            mValidity = SelectCharacterDialogController.CitizenValidity.NOT_VALID;
            if (!System.Enum.TryParse(validityEnumStr, out mValidity))
            {
                Debug.Log("Unable to parse a CitizenValidity enum from string " + validityEnumStr);
            }

            var descriptionGuid = (System.Guid)tag;
            var charDescComp = GlobalGameData.Instance.CharactersData.GetCharacterDescription(descriptionGuid);
            var profComp = charDescComp.GetComponent<ProfessionComponent>();
            ProfessionIcon.sprite = profComp.CurrentProfessionTuning.Icon;
            ProfessionIcon.enabled = ProfessionIcon.sprite != null;
            // This overwrites the description set above: the text slot shows the profession level,
            // or stays empty when the profession cannot level up.
            DescriptionText.text = profComp.CurrentProfessionTuning.AllowLevelUps
                ? profComp.Level.ToString()
                : string.Empty;
            NameText.color = GlobalGameData.Tuning.GetRarityColor(charDescComp.SimpleDescription.CharRarity);
            var statComp = charDescComp.GetComponent<StatisticComponent>();
            if (statComp != null)
            {
                for (int i = 0; i < DisplayedStats.Length; ++i)
                {
                    var stat = DisplayedStats[i];
                    // Mathf.RoundToInt rounds to the nearest integer, with halves going to the
                    // even value, so 7.6 shows as 8 and 2.5 shows as 2.
                    int value = Mathf.RoundToInt(statComp.GetStatValue(stat));
                    StatValueTexts[i].text = value.ToString();
                }
            }

            ItemTag = tag;
            // The icon and button state are applied before UpdateData, which for unlocked states
            // then recomputes the validity from the selection flag set here.
            UpdateBasedOnValidity(mValidity);
            UpdateTooltip(charDescComp);
            UpdateData();
        }

        private void UpdateBasedOnValidity(SelectCharacterDialogController.CitizenValidity validity)
        {
            switch (validity)
            {
                case SelectCharacterDialogController.CitizenValidity.INCLUDED_LOCKED:
                    ValidityIcon.sprite = Locked;
                    ValidityIcon.enabled = true;
                    Button.interactable = false;
                    // A citizen locked into the group counts as selected but cannot be toggled.
                    mIsSelected = true;
                    break;

                case SelectCharacterDialogController.CitizenValidity.INCLUDED_NOT_SELECTED:
                    mIsSelected = false;
                    Button.interactable = true;
                    ValidityIcon.enabled = false;
                    break;

                case SelectCharacterDialogController.CitizenValidity.INCLUDED_SELECTED:
                    ValidityIcon.sprite = CheckMark;
                    ValidityIcon.enabled = true;
                    mIsSelected = true;
                    Button.interactable = true;
                    break;

                case SelectCharacterDialogController.CitizenValidity.NOT_INCLUDED_LOCKED:
                    ValidityIcon.sprite = Locked;
                    ValidityIcon.enabled = true;
                    Button.interactable = false;
                    mIsSelected = false;
                    break;
            }
        }
    }
}
