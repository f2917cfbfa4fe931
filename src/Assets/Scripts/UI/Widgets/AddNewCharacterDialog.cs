using System.Collections.Generic;
using Assets.Scripts.Components;
using Assets.Scripts.Components.CharacterDescription;
using Assets.Scripts.Service;
using Assets.Scripts.Service.Events;
using Assets.Scripts.UI.Widgets.Dialog;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Assets.Scripts.UI.Widgets
{
    // Dialogs displayed when the player clicks on the Add New Character button
    public class AddNewCharacterDialog : MonoBehaviour, IDialog, IGlobalEventHandler, IEscStackElement
    {
        public Text ApplicationExpireText;
        public TextMeshProUGUI TownPopulationText;
        public Transform CharacterInfoParent;
        public Button AcceptButton;

        // When no applicant is selected, this is shown
        public TextMeshProUGUI SelectApplicantText;

        // The panel used to display the currently selected applicant
        public SimpleCharacterDefinitionPanel SelectedApplicantDisplay;

        // Prefab to use to show applicants to choose from
        public SimpleCharacterDefinitionPanel ApplicantCardPrefab;

        /// <summary>
        /// Reloaded from the town on every Show and refresh.
        /// </summary>
        private List<int> mApplicantIds;
        private readonly List<SimpleCharacterDefinitionPanel> mApplicantPanels = new List<SimpleCharacterDefinitionPanel>();
        /// <summary>
        /// 0 means no applicant is selected.
        /// </summary>
        private int mSelectedPremadeId;

        public DialogManager.Layer Layer { get { return DialogManager.Layer.Default; } }

        // Use this for initialization
        private void Start()
        {
            Services.EventsManager.AddListener(GlobalEventType.kTownApplicantsRefreshed, gameObject);
            Services.EventsManager.AddListener(GlobalEventType.kTownApplicantsChanged, gameObject);
            Services.EventsManager.AddListener(GlobalEventType.kPopulationLimitChanged, gameObject);
            Services.EventsManager.AddListener(GlobalEventType.kGatherableChangedInInventory, gameObject);
        }

        private void OnDestroy()
        {
            // Skipped while services are shutting down.
            if (!Services.IsShuttingDown)
            {
                int hashCode = GetInstanceID();
                Services.EventsManager.RemoveListener(GlobalEventType.kTownApplicantsRefreshed, hashCode);
                Services.EventsManager.RemoveListener(GlobalEventType.kTownApplicantsChanged, hashCode);
                Services.EventsManager.RemoveListener(GlobalEventType.kPopulationLimitChanged, hashCode);
                Services.EventsManager.RemoveListener(GlobalEventType.kGatherableChangedInInventory, hashCode);
            }
        }

        /// <summary>
        /// The dialog is filled and shown only if it is hidden and there is at least one applicant.
        /// The first applicant is preselected.
        /// </summary>
        public void Show()
        {
            if (!gameObject.activeInHierarchy)
            {
                mApplicantIds = Services.Town.CurrentApplicants;

                if (mApplicantIds.Count > 0)
                {
                    RefreshDisplay();
                    // Runs after RefreshDisplay so the panels exist and one of them gets marked as
                    // selected.
                    SetSelectedPremadeId(mApplicantIds[0]);
                    gameObject.SetActive(true);
                }
            }

            UIService.PushEscStack(this);
        }

        /// <summary>
        /// Panels are pooled: all are hidden, then reused in order, and new ones are created only
        /// when valid applicants outnumber panels. An applicant without a description uses no
        /// panel, so for three ids with the middle one missing, panels 0 and 1 are used.
        /// </summary>
        private void RefreshDisplay()
        {
            mApplicantIds = Services.Town.CurrentApplicants;

            // First hide all panels
            foreach (var panel in mApplicantPanels)
            {
                panel.gameObject.SetActive(false);
            }

            int numValidEntries = mApplicantIds.Count;

            // There are potentially four applicants to choose from
            if (numValidEntries > 0)
            {
                int panelIndex = 0;
                for (int i = 0; i < numValidEntries; ++i)
                {
                    SimpleCharacterDescription desc =
                        Services.CharacterManager.GetSimpleCharacterDescription(Services.Factions.PlayerFactionType, mApplicantIds[i]);
                    if (desc != null)
                    {
                        // If we need to create a new panel...do so
                        if (panelIndex >= mApplicantPanels.Count)
                        {
                            mApplicantPanels.Add(Instantiate(ApplicantCardPrefab, CharacterInfoParent));
                        }

                        // Show the character's info in the panel
                        SimpleCharacterDefinitionPanel panel = mApplicantPanels[panelIndex++];
                        panel.DisplayCharacter(this, desc, false);

                        // Enable the panel now
                        panel.gameObject.SetActive(true);
                    }
                }
            }

            long newApplicantsTrigger = Services.AlarmService.GetAlarmTriggerTime(Services.Town.NewApplicantsAlarmHandle);
            // The raw alarm trigger time is shown as is.
            ApplicationExpireText.text = newApplicantsTrigger.ToString();

            UpdateAvailability();
        }

        public void SetSelectedPremadeId(int id)
        {
            mSelectedPremadeId = id;
            // text prompt for if the player hasn't yet selected a character
            bool haveSelectedCharacter = (mSelectedPremadeId != 0);
            SelectApplicantText.gameObject.SetActive(!haveSelectedCharacter);

            if (SelectedApplicantDisplay != null)
            {
                // if character is selected, set to the selected char
                // else characterPanel is empty

                if (mSelectedPremadeId != 0)
                {
                    SimpleCharacterDescription desc =
                        Services.CharacterManager.GetSimpleCharacterDescription(Services.Factions.PlayerFactionType, mSelectedPremadeId);
                    if (desc != null)
                    {
                        SelectedApplicantDisplay.DisplayCharacter(this, desc, false);
                    }
                }
            }

            // Set any panel that has the matching id to selected, otherwise
            // they should all be unselected
            foreach (var panel in mApplicantPanels)
            {
                panel.SetSelected(panel.PremadeId == mSelectedPremadeId);
            }
        }

        /// <summary>
        /// The delayed kTownApplicantsChanged also reaches this dialog, which closes on that event.
        /// </summary>
        public void Close()
        {
            gameObject.SetActive(false);
            Services.EventsManager.TriggerDelayedEvent(GlobalEventType.kTownApplicantsChanged);
            UIService.RemoveFromEscStack(this);
        }

        /// <summary>
        /// The dialog closes whether or not anything was selected or accepted. The sound plays only
        /// on success.
        /// </summary>
        public void OnAcceptButtonClicked()
        {
            if (mSelectedPremadeId != 0)
            {
                bool success = Services.Town.AcceptTownApplicant(mSelectedPremadeId);
                if (success)
                {
                    GlobalGameData.Instance.PlayUISound(GlobalGameData.Tuning.ShopSuccessSound);
                }
            }

            Close();
        }

        // Update the display of whether an applicant can be accepted - mostly based on whether the town has
        // run out of room for another character
        private void UpdateAvailability()
        {
            foreach (var panel in mApplicantPanels)
            {
                panel.UpdateDisplay();
            }

            // Show how many townies there are vs. the population limit
            int numControlledCharacters = Services.CharacterManager.NumPlayerControlledCharacters;
            int populationLimit = Services.Town.GetPopulationLimit();
            TownPopulationText.text = numControlledCharacters + "/" + populationLimit;
        }

        #region IGlobalEventHandler implementation

        /// <summary>
        /// Inventory and population-limit changes refresh only the availability, and only while
        /// visible. The applicant events close the dialog.
        /// </summary>
        public void OnEvent(GlobalEventType eventType, BaseEventData eventData)
        {
            if (eventType == GlobalEventType.kGatherableChangedInInventory ||
                eventType == GlobalEventType.kPopulationLimitChanged)
            {
                if (gameObject.activeInHierarchy)
                {
                    UpdateAvailability();
                }
            }
            else
            {
                Close();
            }
        }

        #endregion

        #region IEscapableElement

        /// <summary>
        /// Always consumes Esc.
        /// </summary>
        public bool OnEsc()
        {
            Close();
            return true;
        }

        #endregion
    }
}
