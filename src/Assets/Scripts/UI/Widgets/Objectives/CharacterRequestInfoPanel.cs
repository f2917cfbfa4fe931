/*
 * Shows one character's pending request: its title, description, reward line, difficulty and
 * expiry hours, and an accept button that is enabled only while another character may still take
 * an objective. SetCharacter swaps in the new character, then calls UpdateDisplay, which looks up
 * that character's objectives component. Once UpdateDisplay has cached the component, SetCharacter
 * subscribes to its objective-change events, and OnEvent refreshes the panel when they fire. The
 * accept and decline handlers work on the component cached by the last UpdateDisplay, and both
 * clear the balloon's static request-details flag.
 */
using ModelShark;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Localization;
using UnityEngine.UI;
using Assets.Scripts.Components;
using Assets.Scripts.Components.Abilities;
using Assets.Scripts.Service;
using Assets.Scripts.Service.DateTime;
using Assets.Scripts.Service.Events;
using Assets.Scripts.Service.Objectives;

namespace Assets.Scripts.UI.Widgets.Objectives
{
    [DisallowMultipleComponent]
    public class CharacterRequestInfoPanel : MonoBehaviour, IGlobalEventHandler
    {
        public TextMeshProUGUI TitleText;
        public TextMeshProUGUI DescriptionText;
        public TextMeshProUGUI AdditionalInfoText;
        public TextMeshProUGUI DifficultyText;
        public TextMeshProUGUI TimeRemainingText; 
        public GameObject NewRequestIndicator;
        public Button AcceptButton;
        public TooltipTrigger ErrorTooltip;

        [Header("Strings")]
        public LocalizedString ObjectiveTitle;
        public LocalizedString ObjectiveDescription;
        public LocalizedString TooManyActiveRequests;
        public LocalizedString ObjectiveRewardWrapper;
        public LocalizedString RequestDifficulty0;
        public LocalizedString RequestDifficulty1;
        public LocalizedString RequestDifficulty2;
        public Image[] FulfilledObjectiveIcons;

        CharacterDescriptionComponent mDisplayedCharacter;
        CharacterObjectivesComponent mObjectivesComp;

        void Start()
        {
            // The tooltip text is set only once, here; afterwards UpdateDisplay only switches the
            // tooltip on or off.
            ErrorTooltip.SetText("BodyText", Localization.LocalizeError(TooManyActiveRequests));
            ErrorTooltip.enabled = false;
        }

        public void SetCharacter(CharacterDescriptionComponent newCharacter)
        {
            if (mDisplayedCharacter != newCharacter)
            {
                if (mDisplayedCharacter != null)
                {
                    //Stop listening for that object's objective updates
                    Services.EventsManager.RemoveListener(GlobalEventType.kCharacterObjectivesChanged, gameObject.GetInstanceID(), 0);
                }

                // This is cleared before UpdateDisplay so the previous character's component
                // cannot be used for the new subscription. If the new character has no
                // instantiated object or no objectives component, it stays null and no listener is
                // added.
                mObjectivesComp = null;
                mDisplayedCharacter = newCharacter;
                // This must run before the subscription below, because UpdateDisplay is what
                // assigns mObjectivesComp.
                UpdateDisplay();

                if (mDisplayedCharacter == null)
                {
                    mObjectivesComp = null;
                }
                else
                {
                    if(mObjectivesComp != null)
                    {
                        Services.EventsManager.AddListener(GlobalEventType.kCharacterObjectivesChanged, gameObject, mObjectivesComp.gameObject.GetInstanceID());
                    }
                }
            }
        }

        public void UpdateDisplay()
        {
            // On a null or uninstantiated character this returns early, so the widgets keep
            // whatever text they showed before.
            if(mDisplayedCharacter == null)
            {
                return;
            }

            CharacterInstanceComponent charInstance = mDisplayedCharacter.Instantiated;
            if(charInstance == null)
            {
                return;
            }

            mObjectivesComp = charInstance.GetComponent<CharacterObjectivesComponent>();
            if (mObjectivesComp != null)
            {
                ObjectiveAssetDefinition currentTarget = mObjectivesComp.CurrentlyAvailableObjective;
                bool haveAlreadyAccepted = mObjectivesComp.AcceptedCurrentObjective;
                // The widgets are filled only for an offered objective that has not been accepted
                // yet; in every other case the earlier texts and button state stay as they were.
                if (currentTarget != null && !haveAlreadyAccepted)
                {
                    bool canAcceptNewObjective = Services.Objectives.CanAddAnotherCharacterWithObjective();
                    if (AcceptButton != null)
                    {
                        AcceptButton.interactable = canAcceptNewObjective;
                    }

                    TitleText.text = Localization.LocalizeString(ObjectiveTitle, currentTarget.GetLocalizedName());
                    string description = Localization.LocalizeString(ObjectiveDescription, charInstance.gameObject, currentTarget.GetLocalizedDescription());
                    // The tooltip is active exactly when the accept button is blocked, so hovering
                    // it shows the too-many-requests message.
                    ErrorTooltip.enabled = !canAcceptNewObjective;

                    DescriptionText.text = description;

                    if (AdditionalInfoText != null)
                    {
                        // The reward text stays empty when there is no reward path or the tuning
                        // is not an ability, which wipes any reward line left from a previous
                        // request.
                        string rewardText = string.Empty;
                        string rewardDef = mObjectivesComp.RewardAssetPath;
                        if (rewardDef != null)
                        {
                            AbilityAssetDefinition rewardAbility = ResourceDB.GetTuning(rewardDef) as AbilityAssetDefinition;
                            if (rewardAbility != null)
                            {
                                rewardText = Localization.LocalizeString(ObjectiveRewardWrapper, rewardAbility.GetLocalizedName(charInstance.gameObject));
                            }
                        }
                        AdditionalInfoText.text = rewardText;
                    }

                    int difficulty = currentTarget.DifficultyRating;
                    // Ratings 1 and 2 have their own strings, and every other value, such as 0, 5
                    // or -1, shows RequestDifficulty0. The unclamped rating is still passed to the
                    // expiry lookup below.
                    switch (difficulty)
                    {
                        case 1:
                            DifficultyText.text = Localization.LocalizeString(RequestDifficulty1);
                            break;
                        case 2:
                            DifficultyText.text = Localization.LocalizeString(RequestDifficulty2);
                            break;
                        default:
                            DifficultyText.text = Localization.LocalizeString(RequestDifficulty0);
                            break;
                    }

                    int timeRemaining = Services.Objectives.GetExpireHoursForCharRequest(difficulty);
                    // Appending the char suffix gives, for example, 24 as "24h".
                    TimeRemainingText.text = timeRemaining.ToString() + 'h';
                }
            }
        }

        public void OnAcceptButtonClicked()
        {
            // The check on AcceptedCurrentObjective stops a second click from accepting the same
            // objective twice.
            if (mDisplayedCharacter != null && mObjectivesComp != null && !mObjectivesComp.AcceptedCurrentObjective)
            {
                CharacterObjectiveBalloon.sShowRequestDetails = false;
                mObjectivesComp.AcceptCurrentObjective(false);
            }
        }

        public void OnEvent(GlobalEventType eventType, BaseEventData eventData)
        {
            if(eventType == GlobalEventType.kCharacterObjectivesChanged)
            {
                // UpdateDisplay fetches the component again on each event, so the cached reference
                // follows the instantiated character.
                UpdateDisplay();
            }
        }

        public void OnDeclineObjective()
        {
            if (mDisplayedCharacter != null && mObjectivesComp != null && !mObjectivesComp.AcceptedCurrentObjective)
            {
                mObjectivesComp.StopTrackingCurrentObjective(false);
                // Unlike accepting, declining also deactivates this panel's own GameObject.
                gameObject.SetActive(false);
                CharacterObjectiveBalloon.sShowRequestDetails = false;
            }
        }
    }
}
