/*
 * Shows a balloon for a character that has an available objective the player has not yet accepted,
 * with a localized tooltip describing it, and can open a shared request-details panel.
 * SetCharacter picks which character is shown. UpdateDisplay re-reads that character's objectives
 * component from its instantiated object and drives the balloon, tooltip and panel from it, and it
 * reruns on objective-change events. The tooltip and button callbacks accept or decline the
 * objective, or select the character. The static sShowRequestDetails flag is shared by every
 * balloon, so toggling it on one changes how the others open their panel on their next update.
 */
using Assets.Scripts.Components;
using Assets.Scripts.Service;
using Assets.Scripts.Service.Events;
using Assets.Scripts.Service.Objectives;
using ModelShark;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Localization;
using UnityEngine.UI;

namespace Assets.Scripts.UI.Widgets.Objectives
{
    /// <summary>
    /// Responsible for displaying the icon of the currently available objective of the
    /// character which this balloon is associated with.
    /// </summary>
    [DisallowMultipleComponent]
    public class CharacterObjectiveBalloon : MonoBehaviour, IGlobalEventHandler
    {
        public Image ObjectiveBalloonImage;
        public Image ObjectiveBalloonBackground;
        public TooltipTrigger ObjectiveTooltip;
        public Sprite DefaultIcon;
        public LocalizedString Tooltip;
        public CharacterRequestInfoPanel RequestInfoPanel;
        /// <summary>
        /// Static, so every balloon sees one value; ShowPanel opens the details panel only while it
        /// is true, but HidePanel closes the panel regardless of it.
        /// </summary>
        public static bool sShowRequestDetails = false;

        private CharacterDescriptionComponent mDisplayedCharacter;
        /// <summary>
        /// Filled by UpdateDisplay from the character's instantiated object; it stays null while
        /// the character has no instance or that instance lacks the component.
        /// </summary>
        private CharacterObjectivesComponent mObjectivesComp;
        private ToggleButton mToggleButton;

        private void Awake()
        {
            ObjectiveBalloonBackground.gameObject.SetActive(false);
            mToggleButton = GetComponent<ToggleButton>();
            // Starts with the details panel closed and the toggle button off, before any character
            // is set.
            HidePanel();
        }

        private void Start()
        {
            // Listens with id 0 for town-wide objective changes, so the balloon refreshes even
            // when no per-character listener exists.
            Services.EventsManager.AddListener(GlobalEventType.kTownCharacterObjectivesChanged, gameObject, 0);
        }

        public void SetCharacter(CharacterDescriptionComponent newCharacter)
        {
            if (mDisplayedCharacter != newCharacter)
            {
                if (mDisplayedCharacter != null)
                {
                    // Drops the per-character objectives listener belonging to the previously
                    // shown character before switching.
                    Services.EventsManager.RemoveListener(GlobalEventType.kCharacterObjectivesChanged,
                        gameObject.GetInstanceID(), 0);
                }

                // Cleared first so that, after UpdateDisplay, it holds only the new character's
                // component, or stays null if the new character isn't instantiated.
                mObjectivesComp = null;
                mDisplayedCharacter = newCharacter;
                // Must run before the listener is added below, because UpdateDisplay is what fills
                // mObjectivesComp.
                UpdateDisplay();

                if (mDisplayedCharacter == null)
                {
                    mObjectivesComp = null;
                    return;
                }

                if (mObjectivesComp != null)
                {
                    // Subscribes with the objectives component's instance id, so only that
                    // character's changes reach OnEvent; nothing is subscribed while the character
                    // has no instance.
                    Services.EventsManager.AddListener(GlobalEventType.kCharacterObjectivesChanged, gameObject, mObjectivesComp.gameObject.GetInstanceID());
                }
            }
            else
            {
                // Same character as before: only refresh, with no change to listeners.
                UpdateDisplay();
            }

        }

        public void UpdateDisplay()
        {
            if (mDisplayedCharacter == null)
            {
                ObjectiveBalloonBackground.gameObject.SetActive(false);
                return;
            }

            CharacterInstanceComponent instance = mDisplayedCharacter.Instantiated;
            if (instance == null)
            {
                ObjectiveBalloonBackground.gameObject.SetActive(false);
                return;
            }

            // update icon
            mObjectivesComp = instance.GetComponent<CharacterObjectivesComponent>();

            if (mObjectivesComp != null)
            {
                var currentAvailableObjective = mObjectivesComp.CurrentlyAvailableObjective;
                var acceptedCurrentObjective = mObjectivesComp.AcceptedCurrentObjective;
                // The balloon shows only for an objective that exists and hasn't been accepted;
                // once it is accepted the balloon and panel hide.
                if (currentAvailableObjective != null && !acceptedCurrentObjective)
                {
                    Services.Objectives.CanAddAnotherCharacterWithObjective();
                    
                    // update tool tip
                    var tooltipString = Localization.LocalizeString(Tooltip, instance.gameObject,
                        currentAvailableObjective.GetLocalizedDescription());
                    // The body text is the Tooltip string localized with the objective's own
                    // localized description as its argument.
                    ObjectiveTooltip.SetText("BodyText", tooltipString);

                    ObjectiveBalloonBackground.gameObject.SetActive(true);

                    // The details panel opens only if the shared flag is set; otherwise the
                    // balloon shows alone.
                    ShowPanel();
                }
                else
                {
                    ObjectiveBalloonBackground.gameObject.SetActive(false);
                    HidePanel();
                }
            }
            else
            {
                ObjectiveBalloonBackground.gameObject.SetActive(false);
                HidePanel();
            }
        }

        private void ShowPanel()
        {
            if (sShowRequestDetails && RequestInfoPanel != null)
            {
                RequestInfoPanel.SetCharacter(mDisplayedCharacter);
                RequestInfoPanel.gameObject.SetActive(true);
                if (mToggleButton != null)
                {
                    mToggleButton.SetIsActive(true);
                }
            }
        }

        private void HidePanel()
        {
            if (RequestInfoPanel != null)
            {
                // Clears the panel's character before hiding it, so a hidden panel no longer
                // refers to this character.
                RequestInfoPanel.SetCharacter(null);
                RequestInfoPanel.gameObject.SetActive(false);
                if (mToggleButton != null)
                {
                    mToggleButton.SetIsActive(false);
                }
            }
        }

        public void OnTooltipAccept()
        {
            if (mDisplayedCharacter != null)
            {
                if (mObjectivesComp != null)
                {
                    // I'm not sure if there is a situation where we accept and it doesn't get started,
                    // put there is a check.
                    if (!mObjectivesComp.AcceptedCurrentObjective)
                    {
                        mObjectivesComp.AcceptCurrentObjective(false);
                    }
                }
            }
        }

        public void OnEvent(GlobalEventType eventType, BaseEventData eventData)
        {
            if (eventType == GlobalEventType.kCharacterObjectivesChanged ||
                eventType == GlobalEventType.kTownCharacterObjectivesChanged)
            {
                // Either event triggers a full re-read through UpdateDisplay; the event data
                // itself is not used.
                UpdateDisplay();
            }
        }

        public void OnTooltipDeclined()
        {
            if (mDisplayedCharacter != null)
            {
                if (mObjectivesComp != null)
                {
                    if (!mObjectivesComp.AcceptedCurrentObjective)
                    {
                        // Declining stops tracking the objective, and only while it is still
                        // unaccepted.
                        mObjectivesComp.StopTrackingCurrentObjective(false);
                    }
                }
            }
        }

        public void OnButtonClicked()
        {
            if (mDisplayedCharacter != null)
            {
                var instance = mDisplayedCharacter.Instantiated;
                if (instance != null)
                {
                    // Sets the shared flag before selecting, so the panel opens when this
                    // character's balloon next updates with an unaccepted objective.
                    sShowRequestDetails = true;
                    Services.CharacterManager.SetAsOnlySelectedCharacter(instance.gameObject);
                }
            }
        }

        public void TogglePanel()
        {
            // Flips the flag for all balloons, but only this balloon's panel is shown or hidden
            // right away.
            sShowRequestDetails = !sShowRequestDetails;
            if (sShowRequestDetails)
            {
                ShowPanel();
            }
            else
            {
                HidePanel();
            }
        }
    }
}
