/*
 * Shows details for the selected character. TryUpdateDisplayedCharacter stores the character's
 * description component and shows or hides the panel. While a character is set, Update redraws its
 * name, stats, armor, relationships, traits, health, mood, experience and profession every frame.
 * Renaming is a two-step swap: the edit button hides the label and focuses an input field, and
 * ending the edit writes the text to the selected object's CharacterInstanceComponent and restores
 * the label. The relationship row receives the Guids of related characters that the
 * CharacterManager can still resolve.
 */
using Assets.Scripts.Components;
using Assets.Scripts.Components.Stats;
using Assets.Scripts.Service;
using Assets.Scripts.UI.Widgets.Citizens;
using System;
using System.Collections.Generic;
using Assets.Scripts.Components.Motives;
using Assets.Scripts.Components.Relationships;
using static Assets.Scripts.Components.Stats.MoodTuning;
using Assets.Scripts.Components.Trait;
using Assets.Scripts.UI.Widgets.Objectives;
using ModelShark;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Assets.Scripts.UI.Widgets
{
    /// <summary>
    /// The panel that shows info about the selected character.
    /// </summary>
    [DisallowMultipleComponent]
    public class CharacterInfoPanel : MonoBehaviour
    {
        public TextMeshProUGUI Name;
        public TextMeshProUGUI Description;
        public Button EditNameButton;
        public TMP_InputField CharacterNameInput;
        public Image ProfessionIcon;
        public Slider HealthSlider;
        public TextMeshProUGUI HealthValue;
        public Slider ExperienceSlider;
        public TextMeshProUGUI ExperienceValue;
        public Button LevelUpButton;
        public GameObject ArmorStatDisplay;
        public SingleStatDisplay[] StatDisplays;
        public TextMeshProUGUI ArmorText;
        public TextMeshProUGUI[] TraitTexts;
        public Image[] TraitIcons;
        public Image MoodIcon;
        public TooltipTrigger MoodTooltip;
        public Image MoodBackground;
        public GameObject OtherPanelItem;
        public CharacterObjectiveBalloon ObjectivesBalloon;
        public CharacterListPanel RelationshipPanel;

        /// <summary>
        /// Description component of the character being shown; when it is null,
        /// TryUpdateDisplayedCharacter hides the panel and both Update and UpdateRelationshipPanel
        /// return at once.
        /// </summary>
        private CharacterDescriptionComponent mDisplayedCharacter;

        /// <summary>
        /// Wires the level-up, edit-name and end-of-edit handlers once; the name input's end-edit
        /// event is what calls OnNameChanged.
        /// </summary>
        private void Start()
        {
            LevelUpButton.onClick.AddListener(OnLevelUpButtonClicked);
            EditNameButton.onClick.AddListener(ShowEditNameInput);
            CharacterNameInput.onEndEdit.AddListener(OnNameChanged);
        }

        public void OnNameChanged(string newStr)
        {
            // The rename goes to the UI's currently selected object rather than
            // mDisplayedCharacter, and nothing happens when nothing is selected or the selection
            // has no CharacterInstanceComponent.
            GameObject go = Services.UI.GetSelectedObject();
            if (go == null)
            {
                return;
            }

            CharacterInstanceComponent mi = go.GetComponent<CharacterInstanceComponent>();
            if (mi == null)
            {
                return;
            }
            
            // Writes the input field's current text, then reads FullName back so the label shows
            // the name as the component stores it.
            mi.SetFullName(CharacterNameInput.text);
            Name.text = mi.Description.FullName;
            Name.gameObject.SetActive(true);
            // Restores the read-only state that ShowEditNameInput swapped out: label and edit
            // button visible, input hidden.
            CharacterNameInput.gameObject.SetActive(false);
            EditNameButton.gameObject.SetActive(true);

            // The EventSystem rejects a selection change made while another one is in progress, so
            // focus is cleared only when no selection is underway; clearing it takes keyboard
            // focus off the input field.
            if (!EventSystem.current.alreadySelecting)
            {
                EventSystem.current.SetSelectedGameObject(null);
            }
        }

        private void ShowEditNameInput()
        {
            Name.gameObject.SetActive(false);
            CharacterNameInput.gameObject.SetActive(true);
            EditNameButton.gameObject.SetActive(false);
            // Focusing the input lets the player type at once; ending the edit then triggers
            // OnNameChanged.
            EventSystem.current.SetSelectedGameObject(CharacterNameInput.gameObject, null);
        }

        private void OnLevelUpButtonClicked()
        {
            // Passes the stored description, which is null when no character is shown.
            Services.UI.ShowLevelUpDialog(mDisplayedCharacter);
        }

        public void TryUpdateDisplayedCharacter(GameObject newCharacter)
        {
            // Reset first, so that a null object or one without CharacterInstanceComponent hides
            // the panel instead of leaving the previous character on screen.
            mDisplayedCharacter = null;
            if (newCharacter != null && newCharacter.GetComponent<CharacterInstanceComponent>() != null)
            {
                mDisplayedCharacter = newCharacter.GetComponent<CharacterInstanceComponent>().Description;
                if (mDisplayedCharacter != null)
                {
                    // Pre-fills the rename field with the current localized name so editing starts
                    // from it.
                    CharacterNameInput.text = Localization.GetName(mDisplayedCharacter.gameObject);
                }
            }

            // The panel and the optional companion object are visible only while a character is
            // set; the objectives balloon also receives null to clear it.
            gameObject.SetActive(mDisplayedCharacter != null);
            if (OtherPanelItem != null)
            {
                OtherPanelItem.SetActive(mDisplayedCharacter != null);
            }

            if (ObjectivesBalloon != null)
            {
                ObjectivesBalloon.SetCharacter(mDisplayedCharacter);
            }
        }

        public void UpdateRelationshipPanel()
        {
            if(mDisplayedCharacter == null)
                return;

            var displayedCharRelationship = mDisplayedCharacter.GetComponent<RelationshipComponent>();
            
            // Only partners the CharacterManager still resolves to a description are passed on, so
            // relationships with characters it no longer knows get no button.
            List<Guid> selectedChars = new List<Guid>();
            foreach (var relationship in displayedCharRelationship.GetRelationships())
            {
                if(Services.CharacterManager.GetCharacterDescription(relationship.CharacterB) != null)
                    selectedChars.Add(relationship.CharacterB);
            }
            RelationshipPanel.UpdateButtons(selectedChars);
        }

        /// <summary>
        /// Runs every frame while a character is set and rebuilds each section from the components
        /// found on it; a missing component leaves its section as it was last drawn.
        /// </summary>
        private void Update()
        {
            if (mDisplayedCharacter == null)
            {
                return;
            }

            Name.text = Localization.GetName(mDisplayedCharacter.gameObject);
            Description.text = string.Empty;

            StatisticComponent statCharacter = mDisplayedCharacter.GetComponent<StatisticComponent>();
            if (statCharacter != null)
            {
                int count = StatDisplays.Length;
                for (int i = 0; i < count; i++)
                {
                    StatDisplays[i].UpdateDisplay(statCharacter, false, false);
                }

                // armor isn't part of the stat display, so it is handled manually
                int armorValue =
                    Mathf.RoundToInt(statCharacter.GetStatValue(StatType.ARMOR));
                // Example: an armor stat of 0.4 rounds to 0 and hides the armor display, while 2.6
                // rounds to 3 and shows "3".
                ArmorText.text = armorValue.ToString();
                ArmorStatDisplay.SetActive(armorValue != 0);
            }

            UpdateRelationshipPanel();
            
            // update display of traits
            TraitComponent traits = mDisplayedCharacter.GetComponent<TraitComponent>();
            if (traits != null)
            {
                // Traits fill the slots in order. With five text slots and three traits, slots 0
                // to 2 get the traits and slots 3 and 4 are cleared below; with seven traits, only
                // the first five appear.
                int index = 0;
                int max = TraitTexts.Length;
                foreach (TraitType tt in traits.GetAllTraits())
                {
                    if (index >= max)
                        break;

                    TraitDefinition def = TraitDefinition.GetTraitDefinition(tt);
                    TraitTexts[index].text = Localization.LocalizeString(def.Name);
                    
                    // When TraitIcons is non-empty it is indexed by the same slot number as
                    // TraitTexts, so it needs at least as many entries.
                    if (TraitIcons != null && TraitIcons.Length > 0)
                    {
                        TraitIcons[index].sprite = def.Icon;
                        TraitIcons[index].enabled = true;
                        TooltipTrigger iconTrigger = TraitIcons[index].GetComponent<TooltipTrigger>();
                        iconTrigger.enabled = true;
                        iconTrigger.SetText("TitleText", Localization.LocalizeString(def.Name));
                        iconTrigger.SetText("BodyText", def.GetDetailedDescription(mDisplayedCharacter.gameObject));
                    }
                    
                    TooltipTrigger textTrigger = TraitTexts[index].GetComponent<TooltipTrigger>();
                    textTrigger.enabled = true;
                    textTrigger.SetText("TitleText", Localization.LocalizeString(def.Name));
                    textTrigger.SetText("BodyText", def.GetDetailedDescription(mDisplayedCharacter.gameObject));
                    
                    index++;
                }

                // Blanks the slots left after the last trait and turns off their tooltips, so
                // empty slots show nothing on hover.
                for (int i = index; i < max; i++)
                {
                    TraitTexts[i].text = "";
                    TraitTexts[i].GetComponent<TooltipTrigger>().enabled = false;

                    if (TraitIcons != null && TraitIcons.Length > 0)
                    {
                        TraitIcons[i].sprite = null;
                        TraitIcons[i].enabled = false;
                    }
                }
            }

            // Health and mood come from the instantiated character; when there is no instance,
            // these sections keep their previous values.
            CharacterInstanceComponent instance = mDisplayedCharacter.Instantiated;
            if (instance != null)
            {
                MotiveComponent motives = instance.GetComponent<MotiveComponent>();
                if (motives != null)
                {
                    var healthMotive = motives.GetMotiveData(Motive.HEALTH);
                    if (healthMotive != null)
                    {
                        // Health is rounded up, so a value of 12.3 shows as 13, giving "13/20"
                        // with a maximum of 20; any health above zero therefore shows as at least
                        // 1.
                        int healthRoundedUp = Mathf.CeilToInt(healthMotive.Value);
                        HealthSlider.value = healthRoundedUp;
                        HealthSlider.maxValue = healthMotive.MaxValueWithOverride;
                        HealthValue.text = HealthSlider.value.ToString() + "/" + HealthSlider.maxValue.ToString();
                    }
                }

                MoodTrackerComponent moodTracker = instance.GetComponent<MoodTrackerComponent>();
                if (moodTracker != null)
                {
                    // A null band leaves the mood icon, tooltip and background unchanged.
                    MoodBand band = moodTracker.CurrentMoodBand;
                    if (band != null)
                    {
                        MoodIcon.sprite = band.Icon;

                        string bandName = Localization.LocalizeString(band.Name, instance.gameObject);
                        // The localized band name is inserted into the tuning's wrapper string to
                        // form the tooltip title.
                        MoodTooltip.SetText("TitleText",
                            Localization.LocalizeString(GlobalGameData.Tuning.MoodData.MoodNameWrapper, bandName));
                        MoodTooltip.SetText("BodyText", Localization.LocalizeString(band.Description));

                        if (MoodBackground != null)
                        {
                            MoodBackground.color = band.UIColor;
                        }
                    }
                }
            }
            
            ProfessionComponent profession = mDisplayedCharacter.GetComponent<ProfessionComponent>();
            if (profession != null)
            {
                bool displayExperience = profession.CanEarnExperience();
                // Toggles the slider's parent so the whole experience row disappears for
                // professions that cannot earn experience.
                ExperienceSlider.transform.parent.gameObject.SetActive(displayExperience);
                if (displayExperience)
                {
                    ExperienceSlider.maxValue = profession.GetExperienceTillNextLevel();
                    // While level-ups are pending, the bar is drawn full, e.g. "100/100", instead
                    // of showing current experience.
                    ExperienceSlider.value = profession.HasLevelUpsAvailable
                        ? ExperienceSlider.maxValue
                        : profession.CurrentExperience;
                    ExperienceValue.text = ExperienceSlider.value.ToString() + "/" + ExperienceSlider.maxValue.ToString();
                }

                LevelUpButton.gameObject.SetActive(profession.IsUpgradeAvailable);
                
                ProfessionIcon.sprite = profession.CurrentProfessionTuning.Icon;
                // Hides the icon when the profession tuning has no sprite, so no blank image is
                // drawn.
                ProfessionIcon.enabled = ProfessionIcon.sprite != null;
            }

            if (ObjectivesBalloon != null)
            {
                ObjectivesBalloon.UpdateDisplay();
            }
        }
    }
}
