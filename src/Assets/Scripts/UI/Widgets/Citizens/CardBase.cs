/*
 * A Unity UI card that shows one citizen's portrait, mood, health, profession and objectives, and
 * lets the player select that citizen or open its level-up dialog. TryDisplayCitizen fills the
 * widgets from the character description and its instantiated game object, and re-registers
 * per-character listeners scoped to that object's instance id. OnEvent swaps the background when
 * the selection changes and redraws the whole card for any other event it receives. The three
 * displayed-id fields are shared state: click handlers look up by the Guid, listeners are scoped
 * by the instance id, and selection checks use the object id.
 */
using System;
using Assets.Scripts.Components;
using Assets.Scripts.Components.Motives;
using Assets.Scripts.Components.Stats;
using Assets.Scripts.Components.Tuning;
using Assets.Scripts.Components.Professions;
using Assets.Scripts.Service;
using Assets.Scripts.Service.Events;
using Assets.Scripts.UI.StateMachine;
using ModelShark;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Assets.Scripts.UI.Widgets.Objectives;

namespace Assets.Scripts.UI.Widgets.Citizens
{
    public class CardBase : MonoBehaviour, IGlobalEventHandler
    {
        /// <summary>
        /// Guid.Empty and the two zeros below mean no citizen, or no instantiated citizen, is being
        /// tracked.
        /// </summary>
        protected Guid mCurrentlyDisplayedId = Guid.Empty;
        protected int mDisplayedInstanceId = 0;
        protected long mDisplayedObjectId = 0;

        public Image         Background;
        public Image         Thumbnail;

        [Header("Profession")]
        public GameObject         ProfessionInfoParent;
        public Image              ProfessionIcon;
        public TextMeshProUGUI    ProfessionLevel;
        public TooltipTrigger     ProfessionTooltip;
        public Button LevelUpButton;
        public Slider HealthSlider;
        public Image MoodIcon;
        public TooltipTrigger MoodTooltip;
        public CharacterObjectiveBalloon ObjectivesBalloon;

        [Header("Background Variations")]
        public Sprite SelectedOverlay;
        public Sprite UnselectedOverlay;

        #region Initialization
        /// <summary>
        /// The selection-change listener is registered once for the card's lifetime; the
        /// per-character listeners are managed separately by AddListeners and RemoveListeners.
        /// </summary>
        private void Start()
        {
            Button button = GetComponent<Button>();
            if(button != null)
            {
                button.onClick.AddListener(OnThumbnailClicked);
            }

            LevelUpButton.onClick.AddListener(OnLevelUpButtonClicked);
            Services.EventsManager.AddListener(GlobalEventType.kCharacterSelectChanged, gameObject);
        }

        /// <summary>
        /// Precedence: a character-select UI state that accepts this character takes the click
        /// outright; otherwise the click becomes a normal selection, optionally with a camera zoom.
        /// </summary>
        private void OnThumbnailClicked()
        {
            var character = Services.CharacterManager.GetCharacter(mCurrentlyDisplayedId);
            if (character == null)
            {
                return;
            }

            InCharacterSelectState charState = Services.UI.GetCurrentState() as InCharacterSelectState;
            if (charState != null && charState.IsSelectable(character))
            {
                charState.TrySelectCharacter(character);
                return;
            }

            // Without shift the selection is replaced, so clicking card A then card B leaves only
            // B; with shift held, A stays and B is added.
            bool shift = Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift);
            if (!shift)
            {
                Services.CharacterManager.ClearSelectedList();
            }

            // A double-click zooms the camera to the character and still falls through to add it
            // to the selection.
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

        /// <summary>
        /// Both listeners are scoped to the displayed instance id, so only profession and mood
        /// changes for this card's citizen reach OnEvent. This also runs when that id is 0.
        /// </summary>
        private void AddListeners()
        {
            Services.EventsManager.AddListener(GlobalEventType.kProfessionInfoChanged, gameObject, mDisplayedInstanceId);
            Services.EventsManager.AddListener(GlobalEventType.kMoodBandChanged, gameObject, mDisplayedInstanceId);
        }

        /// <summary>
        /// Uses the same displayed instance id that AddListeners registered with, so it must run
        /// before mDisplayedInstanceId is overwritten.
        /// </summary>
        private void RemoveListeners()
        {
            int instanceId = gameObject.GetInstanceID();
            Services.EventsManager.RemoveListener(GlobalEventType.kProfessionInfoChanged, instanceId, mDisplayedInstanceId);
            Services.EventsManager.RemoveListener(GlobalEventType.kMoodBandChanged, instanceId, mDisplayedInstanceId);
        }
        #endregion

        #region Updating
        public virtual bool TryDisplayCitizen(Guid guid)
        {
            // The Guid is stored before the lookup, so on a failed lookup clicks and redraws
            // target the new Guid while the old listeners and widget contents remain.
            mCurrentlyDisplayedId = guid;
            var character = Services.CharacterManager.GetCharacterDescription(guid);
            if (character == null)
            {
                return false;
            }

            //Remove Old Character
            if (mDisplayedInstanceId != 0)
            {
                RemoveListeners();
                mDisplayedInstanceId = 0;
                mDisplayedObjectId = 0;
            }

            //Assign New Character
            var instanceComponent = character.Instantiated;
            MoodTrackerComponent moodTracker = null;
            if (instanceComponent != null)
            {
                mDisplayedObjectId = Utils.GetObjectId(instanceComponent.gameObject);
                mDisplayedInstanceId = (instanceComponent != null) ? instanceComponent.gameObject.GetInstanceID() : 0;
                moodTracker = instanceComponent.GetComponent<MoodTrackerComponent>();
            }
            // Called even when the citizen has no instance, in which case the listeners are
            // registered with instance id 0.
            AddListeners();

            // Portrait
            Thumbnail.sprite = character.GetThumbnail(ThumbnailService.ThumbnailType.Portrait);

            // Mood
            if (moodTracker != null)
            {
                // When the tracker has no current band object, the band is looked up in the mood
                // tuning by the tracker's current mood name.
                var moodBand = moodTracker.CurrentMoodBand;
                if (moodBand == null)
                {
                    moodBand = GlobalGameData.Tuning.MoodData.GetMoodBand(moodTracker.CurrentMoodName);
                }

                MoodIcon.color = moodBand.UIColor;

                if (MoodTooltip != null)
                {
                    string moodName = Localization.LocalizeString(moodBand.Name, instanceComponent.gameObject);
                    MoodTooltip.SetText("TitleText", Localization.LocalizeString(GlobalGameData.Tuning.MoodData.MoodNameWrapper, moodName, moodTracker.MoodValue));
                    MoodTooltip.SetText("BodyText", Localization.LocalizeString(moodBand.Description));
                }
            }

            // Health
            MotiveComponent motives = (instanceComponent != null) ? instanceComponent.GetComponent<MotiveComponent>() : null;
            // Health is only written once the motive component has started; otherwise the slider
            // keeps whatever value it last showed.
            if (motives != null && motives.IsStarted)
            {
                MotiveIntensityPair healthData = motives.GetMotiveData(Motive.HEALTH);
                if (healthData != null)
                {
                    HealthSlider.value = healthData.GetCurrentValuePercentage();
                }
            }

            // Profession
            ProfessionComponent profession = character.GetComponent<ProfessionComponent>();
            if(profession != null)
            {
                ProfessionAssetDefinition tuning = profession.CurrentProfessionTuning;
                ProfessionIcon.sprite = tuning.Icon;
                ProfessionIcon.enabled = ProfessionIcon.sprite != null;
                // When the profession disallows level-ups, the level text is cleared and its
                // parent object hidden.
                ProfessionLevel.text = (tuning.AllowLevelUps) ? profession.Level.ToString() : string.Empty;
                ProfessionLevel.transform.parent.gameObject.SetActive(tuning.AllowLevelUps);

                tuning.FormatTooltip(ProfessionTooltip, (instanceComponent != null) ? instanceComponent.gameObject : null);

                bool hasLevelUp = profession.IsUpgradeAvailable;
                LevelUpButton.gameObject.SetActive(hasLevelUp);

                // The whole profession block is hidden when the tuning supplies no icon.
                ProfessionInfoParent.SetActive(ProfessionIcon.sprite != null);
            }
            else
            {
                // With no profession only the level-up button is hidden; the icon, level and
                // tooltip keep the previous citizen's values.
                LevelUpButton.gameObject.SetActive(false);
            }

            //Objectives
            ObjectivesBalloon.SetCharacter(character);
            return true;
        }
        #endregion

        #region Utility
        public void SetVisible(bool visible)
        {
            gameObject.SetActive(visible);
        }

        /// <summary>
        /// Receives the global selection event plus the per-character profession and mood events.
        /// </summary>
        public void OnEvent(GlobalEventType eventType, BaseEventData eventData)
        {
            if (eventType == GlobalEventType.kCharacterSelectChanged)
            {
                // Cards whose citizen has no instantiated object never update their selection
                // background.
                if (mDisplayedObjectId != 0)
                {
                    bool isSelected = Services.CharacterManager.IsSelected(mDisplayedObjectId);
                    Background.sprite = isSelected ? SelectedOverlay : UnselectedOverlay;
                    Background.enabled = (Background.sprite != null);
                }
            }
            else
            {
                // Every non-selection event re-runs TryDisplayCitizen for the current Guid, which
                // refreshes all widgets and removes and re-adds the per-character listeners.
                TryDisplayCitizen(mCurrentlyDisplayedId);
            }
        }
        #endregion
    }
}
