/*
 * One row of a citizen list showing a character's portrait, name, description, chosen stats,
 * profession icon, experience bar and level-up button. Start wires the buttons and fills the stat
 * tooltips once. TryDisplayCitizen fills everything else and moves the profession-change listener
 * to the newly shown character. When that event arrives, OnEvent redraws the row from the stored
 * guid. Clicking the thumbnail selects the character, with shift adding to the selection, and a
 * double click also zooms the camera to it.
 */
using System;
using Assets.Scripts.Components;
using Assets.Scripts.Components.Professions;
using Assets.Scripts.Components.Stats;
using Assets.Scripts.Service;
using Assets.Scripts.Service.Events;
using ModelShark;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Assets.Scripts.UI.Widgets.Citizens
{
    public class CitizenRow : MonoBehaviour, IGlobalEventHandler
    {
        /// <summary>
        /// Set even when the lookup fails, so later events retry the same guid.
        /// </summary>
        private Guid mCurrentlyDisplayedId = Guid.Empty;
        /// <summary>
        /// Instance id of the character's instantiated object, used as the key for the event
        /// listener, or 0 when there is none.
        /// </summary>
        private int mDisplayedInstanceId = 0;

        public Image         Thumbnail;
        public TextMeshProUGUI    Name;
        public TextMeshProUGUI    Description;
        public Image         ProfessionIcon;
        public Slider        ExperienceSlider;
        public Button LevelUpButton;
        /// <summary>
        /// Paired by index with StatValueTexts, which must be at least as long.
        /// </summary>
        public StatType[] DisplayedStats;
        public TextMeshProUGUI[] StatValueTexts;

        #region Initialization
        private void Start()
        {
            // The thumbnail may have no Button, in which case clicks do nothing.
            Button button = Thumbnail.GetComponent<Button>();
            if(button != null)
            {
                button.onClick.AddListener(OnThumbnailClicked);
            }

            LevelUpButton.onClick.AddListener(OnLevelUpButtonClicked);

            for(int i = 0; i < DisplayedStats.Length; i++)
            {
                var uiInfo = GlobalGameData.Tuning.GetStatUIInfo(DisplayedStats[i]);
                var tooltip = StatValueTexts[i].transform.parent.GetComponent<TooltipTrigger>();
                // A stat with no UI info leaves its tooltip text unset.
                if (uiInfo != null)
                {
                    tooltip.SetText("TitleText", uiInfo.GetLocalizedName());
                    tooltip.SetText("BodyText", uiInfo.GetLocalizedDescription());
                }
            }
        }

        private void OnThumbnailClicked()
        {
            var character = Services.CharacterManager.GetCharacter(mCurrentlyDisplayedId);
            if(character == null)
            {
                return;
            }

            bool shift = Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift);
            // Without shift, the click replaces the selection; with shift, the character is added
            // to it.
            if (!shift)
            {
                Services.CharacterManager.ClearSelectedList();
            }

            // The double click is consumed before zooming, and the character is still added to the
            // selection below.
            if (Services.UI.IsDoubleClicking())
            {
                Services.UI.ConsumeDoubleClick();
                Services.UI.RequestCameraZoomToTarget(character);
            }

            Services.CharacterManager.AddToSelectedList(Utils.GetObjectId(character));
        }

        private void OnLevelUpButtonClicked()
        {
            CharacterDescriptionComponent character = Services.CharacterManager.GetCharacterDescription(mCurrentlyDisplayedId);
            if (character != null)
            {
                Services.UI.ShowLevelUpDialog(character);
            }
        }

        private void AddListeners()
        {
            // The registration is scoped to the displayed character's instance id. RemoveListeners
            // removes it by this row's own instance id and the same character id.
            Services.EventsManager.AddListener(GlobalEventType.kProfessionInfoChanged, gameObject, mDisplayedInstanceId);
        }

        private void RemoveListeners()
        {
            int instanceId = gameObject.GetInstanceID();
            Services.EventsManager.RemoveListener(GlobalEventType.kProfessionInfoChanged, instanceId, mDisplayedInstanceId);
        }
        #endregion

        #region Updating
        public bool TryDisplayCitizen(Guid guid)
        {
            mCurrentlyDisplayedId = guid;
            var character = Services.CharacterManager.GetCharacterDescription(guid);
            if (character == null)
            {
                return false;
            }

            //Remove Old Character
            if (mDisplayedInstanceId != 0)
            {
                // Drops the old character's listener before a new one is added, so a reused row
                // stops refreshing on the previous citizen's events.
                RemoveListeners();
                mDisplayedInstanceId = 0;
            }

            // A character that is not instantiated yields 0, and the listener is then registered
            // with 0.
            mDisplayedInstanceId = (character.Instantiated != null) ? character.Instantiated.gameObject.GetInstanceID() : 0;

            //Assign New Character
            AddListeners();
            Name.text = Localization.GetName(character.gameObject, false);
            Description.text = Localization.GetDescription(character.gameObject);
            Thumbnail.sprite = character.GetThumbnail(ThumbnailService.ThumbnailType.Portrait);

            //Setup stats
            var statsComponent = character.GetComponent<StatisticComponent>();
            if(statsComponent != null)
            {
                for (int i = 0; i < DisplayedStats.Length; i++)
                {
                    // Stat values are rounded for display, for example 7.4 shows as 7.
                    int statValue = Mathf.RoundToInt(statsComponent.GetStatValue(DisplayedStats[i]));
                    StatValueTexts[i].text = statValue.ToString();
                }
            }

            ProfessionComponent profession = character.GetComponent<ProfessionComponent>();
            if (profession != null)
            {
                bool showExperienceBar = profession.CanEarnExperience();
                ExperienceSlider.gameObject.SetActive(showExperienceBar);
                LevelUpButton.gameObject.SetActive(false);
                if (showExperienceBar)
                {
                    ExperienceSlider.maxValue = profession.GetExperienceTillNextLevel();
                    // A pending level-up shows the bar as full. For example, with a max of 100 and
                    // 40 experience, the bar shows 40, or 100 if level-ups are available.
                    ExperienceSlider.value = (profession.HasLevelUpsAvailable) ? ExperienceSlider.maxValue : profession.CurrentExperience;
                }

                // This overrides the hide above whenever an upgrade is available.
                LevelUpButton.gameObject.SetActive(profession.IsUpgradeAvailable);
                ProfessionIcon.sprite = profession.CurrentProfessionTuning.Icon;
                ProfessionIcon.enabled = ProfessionIcon.sprite != null;
            }

            return true;
        }
        #endregion

        public void OnEvent(GlobalEventType eventType, BaseEventData eventData)
        {
            // The event type and data are ignored, and any event redraws the whole row.
            TryDisplayCitizen(mCurrentlyDisplayedId);
        }
    }
}
