/*
 * Tutorial step that walks the player through accepting new citizens. It generates applicants,
 * waits for the applicants window to open and waits for a new controllable character to be added,
 * then asks the player to select a character. The tutorial manager polls CanAdvance, which checks
 * the current section's condition and calls OnStartSection. OnStartSection records the section,
 * flips the dialog to the page whose index is the section's numeric value and applies that
 * section's side effects. The new character's id arrives through OnEvent from the global events
 * service and is read back by CanAdvance.
 */
using System.Collections;
using Assets.Scripts.Components;
using Assets.Scripts.Components.Buff;
using Assets.Scripts.Components.Catalog;
using Assets.Scripts.Components.CharacterDescription;
using Assets.Scripts.Components.Motives;
using Assets.Scripts.Components.Postures;
using Assets.Scripts.HelperClasses;
using Assets.Scripts.Interactions;
using Assets.Scripts.Service;
using Assets.Scripts.Service.Events;
using Assets.Scripts.Service.Persistence;
using Assets.Scripts.UI.Widgets;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Assets.Scripts.UI.Tutorial {

    public class Tutorial_ManagingCitizens : TutorialStep, IGlobalEventHandler {

        /// <summary>
        /// The values double as dialog page indices through ForceChangePage: Applications shows
        /// page 0, SelectNewVillager page 1, CitizensList page 4 and Complete page 5. None is only
        /// the state before SetUp.
        /// </summary>
        private enum Section
        {
            None = -1,
            Applications = 0,
            SelectNewVillager = 1,
            CitizensList = 4,
            Complete = 5            //automatically advances
        }

        //***********************************************************
        //Tooltips
        //***********************************************************
        public GameObject CitizensPanelTooltip;
        public GameObject AcceptNewCitizensTooltip;

        //***********************************************************
        //Focuses
        //***********************************************************
        public RectTransform Notifications;


        public TownStatusPanel TownStatus; //to grab the new villager button to focus
        public TownMessagesWidget TownMessages; //to grab the messagebox

        public Vector2 CitizenApplicationFocusOffset = new Vector2(0f, 10f);
        public Vector2 NotificationsFocusOffset = new Vector2(-16f, -32f);

        public RectTransform BuffsPanel;
        public Vector2 BuffsPanelFocusOffset = new Vector2(15f, 8f);
        public int BuffsPanelFocusSize = 500;

        //***********************************************************
        //Tutorial Actions
        //***********************************************************
        public BuffAssetDefinition SleepyBuff;

        public PanelToggleButton CitizensToggle;
        public BuildingComponent ForcedBuilding;
        /// <summary>
        /// Passed with NumNewCitizens to UpdateTownApplicants when the Applications section starts;
        /// the attribute lets the field be edited as a set of flags.
        /// </summary>
        [FlagsChecklist(typeof(SimpleCharacterDescription.Rarity))]
        public SimpleCharacterDescription.Rarity NewCitizenRarity = SimpleCharacterDescription.Rarity.Uncommon;
        public int NumNewCitizens = 2;
        private Section mCurrentSection = Section.None;

        /// <summary>
        /// Zero means no character has been reported yet, and CanAdvance stays in SelectNewVillager
        /// until OnEvent sets it.
        /// </summary>
        private long mNewCharacterId;
        private InteractionQueueComponent mNewCharacterQueue;
        private BuildingComponent mUsedBuilding;

        /// <summary>
        /// Time.time when Complete started; CanAdvance measures the five-second wait from it.
        /// </summary>
        private float mCompleteTime;

        /// <summary>
        /// Autonomy is switched off here and only switched back on when the CitizensList section
        /// starts.
        /// </summary>
        public override void SetUp(TutorialManager manager)
        {
            base.SetUp(manager);
            Services.AutonomyScheduler.RunAutonomy = false;
            manager.EnsureCharactersSpawned();
            manager.EnsureVillagersSpawned();
            Services.DateTime.RequestGameSpeed(DateTimeService.GameSpeed.Normal);
            OnStartSection(manager, Section.Applications);
        }

        private IEnumerator SetCharacterEnergy(TutorialManager manager)
        {
            CatalogInfo catalog = Services.Catalog.GetCatalog(ForcedBuilding.gameObject);
            System.Collections.Generic.List<long> buildings = Services.Town.GetPlacedObjects(catalog.AssetPath);
            bool hasBuildings = buildings != null && buildings.Count > 0;
            if (!hasBuildings)
            {
                ForcedBuilding.gameObject.SetActive(true);
                mUsedBuilding = ForcedBuilding;
            }
            else
            {
                mUsedBuilding = Services.ObjectManager.GetObject(buildings[0]).GetComponent<BuildingComponent>();
            }
            GameObject newCharacter = Services.CharacterManager.GetCharacter(mNewCharacterId);
            mNewCharacterQueue = newCharacter.GetComponent<InteractionQueueComponent>();
            MotiveComponent motives = newCharacter.GetComponent<MotiveComponent>();
            motives.ModifyMotive(Motive.ENERGY, 100f);
            motives.ModifyMotive(Motive.ENERGY, -15f);
            newCharacter.GetComponent<BuffComponent>().AddBuff(SleepyBuff);
            yield return new WaitForSecondsRealtime(1f);

            if (!hasBuildings)
            {
                ILevelLoadedListener[] listeners = ForcedBuilding.GetComponents<ILevelLoadedListener>();
                for (int i = 0; i < listeners.Length; i++)
                {
                    if (((MonoBehaviour)listeners[i] as MonoBehaviour).isActiveAndEnabled)
                    {
                        listeners[i].OnLevelLoaded();
                    }
                }
            }
            if (!Services.CharacterManager.IsSelected(mNewCharacterId))
            {
                Services.CharacterManager.ClearSelectedList();
                Services.CharacterManager.AddToSelectedList(mNewCharacterId);
               
            }
            manager.Focus.FocusOnTransform(BuffsPanel, BuffsPanelFocusOffset, BuffsPanelFocusSize, true);
        }

        private IEnumerator WaitBeforeFocusMessage(TutorialManager manager)
        {
            Services.DateTime.RequestGameSpeed(DateTimeService.GameSpeed.Paused);
            yield return new WaitForSecondsRealtime(1f);
            manager.Focus.FocusOnTransform(Notifications, NotificationsFocusOffset, 500, true, false);
        }

        private void OnStartSection(TutorialManager manager, Section section)
        {
            mCurrentSection = section;
            CameraMovement cameraScript = Services.UI.CameraMovementScript;
            // The page change happens for every section before that section's own effects.
            manager.Dialog.ForceChangePage((int)section);
            switch (section)
            {
                case Section.Applications:
                    AcceptNewCitizensTooltip.SetActive(true);
                    // Creates NumNewCitizens applicants of NewCitizenRarity, two Uncommon by
                    // default. The focus then highlights the button that opens the applicants
                    // window, which CanAdvance waits for.
                    Services.Town.UpdateTownApplicants(NumNewCitizens, NewCitizenRarity, false);
                    manager.Focus.FocusOnTransform(TownStatus.TownApplicantsButton.transform, CitizenApplicationFocusOffset, 150);
                    break;
                case Section.SelectNewVillager:
                    AcceptNewCitizensTooltip.SetActive(false);
                    manager.Focus.ClearFocus();
                    // From here on, OnEvent records the id of each player-controllable character
                    // that is added.
                    Services.EventsManager.AddListener(GlobalEventType.kPlayerControllableCharacterAdded, gameObject);
                    break;
                case Section.CitizensList:
                    Services.AutonomyScheduler.RunAutonomy = true;
                    Services.AutonomyScheduler.RunPeriodicUpdates = true;
                    CitizensPanelTooltip.SetActive(true);
                    // Clearing the selection means the HasAnyCharacterSelected check in CanAdvance
                    // needs the player to pick a character afresh.
                    Services.CharacterManager.ClearSelectedList();
                    break;
                case Section.Complete:
                    CitizensPanelTooltip.SetActive(false);
                    // Example: if Complete starts at Time.time 42, CanAdvance returns true on the
                    // first poll after 47.
                    mCompleteTime = Time.time;
                    manager.Focus.ClearFocus();
                    break;
            }
        }

        /// <summary>
        /// Section changes happen as side effects of this poll. The method still returns false on
        /// the poll that changes section, and only Complete ever returns true.
        /// </summary>
        public override bool CanAdvance(TutorialManager manager)
        {
            // No section changes while the dialog is animating a page change.
            if (manager.Dialog.IsAnimating)
            {
                return false;
            }
            CameraMovement cameraScript = Services.UI.CameraMovementScript;

            switch (mCurrentSection)
            {
                case Section.Applications:
                    if (TownStatus.IsApplicantsWindowOpen())
                    {
                        OnStartSection(manager, Section.SelectNewVillager);
                    }
                    break;
                case Section.SelectNewVillager:
                    // Once OnEvent has recorded an id, it is handed to the manager before the
                    // selection section starts.
                    if (mNewCharacterId != 0)
                    {
                        manager.OptionalVillagerId = mNewCharacterId;
                        OnStartSection(manager, Section.CitizensList);
                    }
                    break;
                case Section.CitizensList:
                    // The section ends if the tooltip is no longer shown, including when a parent
                    // is hidden, or if the player selects any character.
                    if (!CitizensPanelTooltip.activeInHierarchy || Services.CharacterManager.HasAnyCharacterSelected())
                    {
                        OnStartSection(manager, Section.Complete);
                    }
                    break;
                case Section.Complete:
                    // Time.time is scaled game time in seconds, so this wait follows the time
                    // scale.
                    if(Time.time - mCompleteTime > 5f)
                    {
                        return true;
                    }
                    break;
            }
            return false;
        }

        /// <summary>
        /// Each kPlayerControllableCharacterAdded event overwrites the id, so the most recently
        /// added character is the one used; other event types are ignored.
        /// </summary>
        public void OnEvent(GlobalEventType eventType, BaseEventData eventData)
        {
            switch (eventType)
            {
                case GlobalEventType.kPlayerControllableCharacterAdded:
                    ObjectIdEventData characterData = eventData as ObjectIdEventData;
                    mNewCharacterId = characterData.ObjectId;
                    break;
            }
        }
    }
}
