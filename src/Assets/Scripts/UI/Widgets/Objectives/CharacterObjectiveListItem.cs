/*
 * Shows one character's current objective as a list row: a label with optional progress, a tooltip
 * with description and reward, a countdown tinted by a gradient, and a completion animation.
 * UpdateDisplay fills the row from an IObjectiveOwner and subscribes to completed and updated
 * events for the tracked object. Those events either rerun UpdateDisplay or start the completion
 * coroutine. Update drives the countdown from game ticks and reports a timeout to the owner when
 * time runs out. After the completion animation the row deactivates itself, and OnDisable drops
 * the event subscriptions.
 */
using System.Collections;
using ModelShark;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Localization;
using UnityEngine.UI;
using Assets.Scripts.Components.Abilities;
using Assets.Scripts.Components.Objectives.Definitions;
using Assets.Scripts.Service;
using Assets.Scripts.Service.DateTime;
using Assets.Scripts.Service.Events;
using Assets.Scripts.Service.Objectives;

namespace Assets.Scripts.UI.Widgets.Objectives
{
    public class CharacterObjectiveListItem : MonoBehaviour, IGlobalEventHandler
    {
        public TextMeshProUGUI Label;
        public TooltipTrigger Tooltip;
        public LocalizedString TooltipText;
        public LocalizedString TitleWithProgress;
        public LocalizedString RewardWrapperText;
        public GameObject TimeOutVisuals;
        public TextMeshProUGUI TimeOutText;
        public Image TimeOutIcon;
        public Gradient SliderGradient;
        public Color NoTimeOutColor = Color.white;
        public LocalizedString NoTimeOutText;

        [Header("Complete Animation")]
        public GameObject CompleteVisuals;
        public Image CompleteImage;
        public Sprite AnimatingSprite;
        public Sprite CompleteSprite;
        public float CompleteCircleAnimatePerSec = 1; //the speed at which the circular progress bar will animate
        public float CompleteSpriteHoldTimeInSec = 1; //how long to hold on the complete image
        public AudioClip CompleteSound;

        /// <summary>
        /// True while the completion coroutine handle is held; Update pauses the countdown during
        /// that time.
        /// </summary>
        public bool IsAnimating
        {
            get { return mAnimationCoroutine != null; }
        }

        /// <summary>
        /// Object ID of the tracked object, used to look the character up again on clicks, timeouts
        /// and update events.
        /// </summary>
        long mDisplayedObjectId;
        /// <summary>
        /// Expiry in game ticks; set to 1 when the objective has no time limit.
        /// </summary>
        long mCurrentExpireTime;
        /// <summary>
        /// Instance ID whose events this row is subscribed to; 0 means there is no subscription.
        /// </summary>
        int mCurrentInstanceId;
        /// <summary>
        /// Hours allowed for the objective; -1 when there is no time limit, which stops the
        /// countdown in Update.
        /// </summary>
        int mHoursToExpire;
        Coroutine mAnimationCoroutine;
        float mCompleteIconFill;

        void OnDisable()
        {
            StopAnimating();

            // Listeners are removed with this row's instance ID and the tracked ID, the same pair
            // used when adding them.
            if (mCurrentInstanceId != 0)
            {
                //Stop listening for that object's objective updates
                Services.EventsManager.RemoveListener(GlobalEventType.kCharacterObjectiveCompleted, gameObject.GetInstanceID(), mCurrentInstanceId);
                Services.EventsManager.RemoveListener(GlobalEventType.kCharacterObjectiveUpdated, gameObject.GetInstanceID(), mCurrentInstanceId);
                mCurrentInstanceId = 0;
            }
        }

        /// <summary>
        /// Hides the completion visuals and stops the coroutine; does nothing when no animation is
        /// running.
        /// </summary>
        void StopAnimating()
        {
            if (mAnimationCoroutine != null)
            {
                CompleteVisuals.SetActive(false);
                StopCoroutine(mAnimationCoroutine);
                mAnimationCoroutine = null;
            }
        }

        void UpdateTooltip(IObjectiveOwner comp)
        {
            ObjectiveAssetDefinition currentTarget = comp.CurrentlyAvailableObjective;
            if (Tooltip != null)
            {
                string tooltip = null;
                // With no objective the tooltip stays null and is disabled below.
                if (currentTarget != null)
                {
                    GameObject characterObject = comp.CharacterObject;
                    CharacterSpecificObjective characterSpecificTarget = currentTarget as CharacterSpecificObjective;
                    // Character-specific objectives describe themselves for the given character;
                    // others use their plain localized description.
                    string description = characterSpecificTarget != null ? characterSpecificTarget.GetTrackingDescription(characterObject) :
                        currentTarget.GetLocalizedDescription();
                    tooltip = Localization.LocalizeString(TooltipText, characterObject, description);

                    string rewardDef = comp.RewardAssetPath;
                    // The reward line is appended only when the path resolves to an ability
                    // definition.
                    if (rewardDef != null)
                    {
                        AbilityAssetDefinition rewardAbility = ResourceDB.GetTuning(rewardDef) as AbilityAssetDefinition;
                        if (rewardAbility != null)
                        {
                            tooltip += "\n" + Localization.LocalizeString(RewardWrapperText, rewardAbility.GetLocalizedName(characterObject));
                        }
                    }

                    Tooltip.SetText("TitleText", currentTarget.GetLocalizedName());
                    Tooltip.SetText("BodyText", tooltip);
                }

                Tooltip.enabled = !string.IsNullOrEmpty(tooltip);
            }
        }

        public void UpdateDisplay(IObjectiveOwner comp)
        {
            GameObject charObject = comp.CharacterObject;
            GameObject trackedObject = comp.TrackedObject;
            ObjectiveAssetDefinition currentTarget = comp.CurrentlyAvailableObjective;

            if (currentTarget == null)
            {
                Debug.Log("Got an updatedisplay message from " + charObject + " but they no longer have an objective available.");
                return;
            }

            // When GetProgressText returns null, only the title is shown.
            string progressText = currentTarget.GetProgressText(trackedObject);
            if (progressText != null)
            {
                Label.text = Localization.LocalizeString(TitleWithProgress, charObject, currentTarget.GetLocalizedName(), progressText);
            }
            else
            {
                Label.text = Localization.LocalizeString(TooltipText, charObject, currentTarget.GetLocalizedName());
            }
            UpdateTooltip(comp);

            // A negative DifficultyRating marks an objective with no time limit. The countdown is
            // switched off, and a fixed text and colour are shown instead.
            if(currentTarget.DifficultyRating < 0)
            {
                mHoursToExpire = -1;
                mCurrentExpireTime = 1L;
                TimeOutText.text = Localization.LocalizeString(NoTimeOutText);
                TimeOutText.color = NoTimeOutColor;
                TimeOutIcon.color = NoTimeOutColor;
            }
            else
            {
                mHoursToExpire = Services.Objectives.GetExpireHoursForCharRequest(currentTarget.DifficultyRating);
                // Each hour counts as 3,600,000 ticks. An objective accepted at tick 10,000,000
                // with 2 hours allowed expires at tick 17,200,000.
                mCurrentExpireTime = comp.GetAcceptTime() + (mHoursToExpire * 3600000L);
            }
            mDisplayedObjectId = Utils.GetObjectId(trackedObject);
            // Every refresh cuts off any running completion animation and shows the timer row
            // again.
            StopAnimating();

            TimeOutVisuals.SetActive(true);
            int newInstanceId = trackedObject.GetInstanceID();
            // Subscriptions change only when the tracked object does, so repeated refreshes for
            // the same object do not add listeners twice.
            if(newInstanceId != mCurrentInstanceId)
            {
                //We have a new object to track for the listening
                if (mCurrentInstanceId != 0)
                {
                    //remove our subscription to the old object id
                    Services.EventsManager.RemoveListener(GlobalEventType.kCharacterObjectiveCompleted, gameObject.GetInstanceID(), mCurrentInstanceId);
                    Services.EventsManager.RemoveListener(GlobalEventType.kCharacterObjectiveUpdated, gameObject.GetInstanceID(), mCurrentInstanceId);
                }

                mCurrentInstanceId = newInstanceId;

                //Be told when the objective completes for that object (since that's what we're showing)
                Services.EventsManager.AddListener(GlobalEventType.kCharacterObjectiveCompleted, gameObject, mCurrentInstanceId);
                Services.EventsManager.AddListener(GlobalEventType.kCharacterObjectiveUpdated, gameObject, mCurrentInstanceId);
            }
        }

        void Update()
        {
            // The countdown runs only for timed objectives, and not while the completion animation
            // plays.
            if (mHoursToExpire > 0 && mCurrentExpireTime != 0L)
            {
                if (!IsAnimating)
                {
                    UpdateTimeSlider();
                }
            }
        }

        void UpdateTimeSlider()
        {
            // Remaining ticks; zero or less means the time limit has passed.
            long timeUntilExpire = mCurrentExpireTime - Services.DateTime.GameTicksElapsed;
            if (timeUntilExpire <= 0L)
            {
                OnTimedOut();
                return;
            }
            
            FormattedDate dateForFormat = new FormattedDate(timeUntilExpire);
            TimeOutText.text = dateForFormat.GetTimeString();

            // Fraction of the time limit left. With 6 of 12 hours remaining this gives 0.5, so the
            // gradient runs from 0 at expiry to 1 at acceptance.
            float normalizedTime = dateForFormat.GetTotalHours() / mHoursToExpire;
            Color timeColor = SliderGradient.Evaluate(normalizedTime);
            TimeOutText.color = timeColor;
            TimeOutIcon.color = timeColor;
        }

        public void OnClick()
        {
            GameObject charObject = Services.ObjectManager.GetObject(mDisplayedObjectId);
            if (charObject != null)
            {
                // A double click moves the camera to the character; the selection below can also
                // happen on the same click.
                if (Services.UI.IsDoubleClicking())
                {
                    Services.UI.ConsumeDoubleClick();
                    Services.UI.RequestCameraZoomToTarget(charObject);
                }
                // Only player-controllable characters become the sole selection.
                if (Services.CharacterManager.IsPlayerControllableCharacter(mDisplayedObjectId))
                {
                    Services.CharacterManager.SetAsOnlySelectedCharacter(charObject);
                }
            }
        }

        void OnTimedOut()
        {
            // If the character can no longer be found, the timeout is not reported.
            GameObject charObject = Services.ObjectManager.GetObject(mDisplayedObjectId);
            if (charObject != null)
            {
                charObject.GetComponent<IObjectiveOwner>().OnTimeOut();
                Services.Objectives.ClearCharObjectivesIfEmpty();
            }
        }

        IEnumerator AnimateComplete()
        {
            TimeOutVisuals.SetActive(false);
            CompleteVisuals.SetActive(true);
            CompleteImage.sprite = AnimatingSprite;
            mCompleteIconFill = 0;

            // Waits one frame after showing the visuals before playing the jingle.
            yield return null; 

            GlobalGameData.Instance.PlayUIJingle(CompleteSound); 

            while(mCompleteIconFill < 1.0f)
            {
                // Uses unscaled time so the fill runs even when game time is slowed or paused. At
                // rate 1 the circle fills in one second, at rate 2 in half a second.
                mCompleteIconFill += CompleteCircleAnimatePerSec * Time.unscaledDeltaTime;
                CompleteImage.fillAmount = mCompleteIconFill;
                yield return null;
            }
                        
            CompleteImage.sprite = CompleteSprite;
            // A realtime wait, so the hold also ignores the time scale.
            yield return new WaitForSecondsRealtime(CompleteSpriteHoldTimeInSec);

            StopAnimating();
            Services.Objectives.ClearCharObjectivesIfEmpty();
            // Deactivating runs OnDisable, which drops this row's event subscriptions.
            gameObject.SetActive(false);
        }

        public void OnEvent(GlobalEventType eventType, BaseEventData eventData)
        {
            if(eventType == GlobalEventType.kCharacterObjectiveCompleted)
            {
                // A completion event that arrives while the animation is already running is
                // ignored.
                if (mAnimationCoroutine == null)
                {
                    mAnimationCoroutine = StartCoroutine(AnimateComplete());
                }
            }
            else
            {
                //Update the label text.
                GameObject charObject = Services.ObjectManager.GetObject(mDisplayedObjectId);
                // Update events for a character that can no longer be found are ignored.
                if(charObject != null)
                {
                    IObjectiveOwner owner = charObject.GetComponent<IObjectiveOwner>();
                    UpdateDisplay(owner);
                }
            }
        }
    }
}
