/*
 * Guides the player through building a house as a sequence of sections. SetUp turns autonomy off,
 * makes sure characters and villagers exist and tops up wood. After that, each call to CanAdvance
 * checks the current section's condition and, when it is met, moves on through OnStartSection,
 * which sets the dialog page, focus and listeners. An object-placed event records the placed
 * building, and its completion ends the tutorial; CanAdvance returns true only in the Complete
 * section.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;
using Assets.Scripts.UI.Widgets;
using UnityEngine.UI;
using Assets.Scripts.Service;
using Assets.Scripts.UI.StateMachine;
using Assets.Scripts.Service.Events;
using Assets.Scripts.Components;
using Assets.Scripts.Components.Catalog;

namespace Assets.Scripts.UI.Tutorial
{
    public class Tutorial_BuildHouse : TutorialStep, IGlobalEventHandler
    {
        /// <summary>
        /// Values are passed to ForceChangePage as page indices; no section has the value 2.
        /// </summary>
        private enum Section
        {
            None = -1,
            OpenBuildMenu = 0,
            ChooseHouseAbility = 1,
            PlaceHouse = 3,
            FinishConstructHouse = 4,
            Complete = 5,
        }
        private Section mCurrentSection = Section.None;
        public Vector2 BuildOpenOffset;
        public int AbilitiesFocusSize = 300;
        public Vector2 AbilitiesFocusOffset;
        public string RequireAssetPath = "SimpleCottage"; //Path to building that needs to be built
        public int BuildButtonFocusSize = 300;
        public Vector2 BuildButtonFocusOffset;
        public RectTransform BuildOpenButton;

        public GameObject TipViewInsideHouses;

        /// <summary>
        /// Set by OnEvent when a house is placed; stays null until then.
        /// </summary>
        private BuildingComponent mBuildingToConstruct;

        public override void SetUp(TutorialManager manager)
        {
            // Autonomy stays off until the house is placed, when FinishConstructHouse turns it
            // back on.
            Services.AutonomyScheduler.RunAutonomy = false;
            manager.EnsureCharactersSpawned();
            manager.EnsureVillagersSpawned();

            base.SetUp(manager);

            //Ensure enough sticks are present to build a house
            int invSticks = Services.InventoryManager.GetCount(InventoryItemType.WOOD);
            //Note: Cost to pay is half + 1 for each tier its upgraded
            int sticksNeeded = 10 - invSticks;
            // Example: with 3 wood in stock, 7 are added to reach 10; with 12 in stock, nothing is
            // added.
            if (sticksNeeded > 0)
            {
                CatalogInfo woodCatalog = CatalogInfo.GetRepresentativeInventoryItem(InventoryItemType.WOOD);
                Services.InventoryManager.AddItem(woodCatalog, sticksNeeded);
            }

            // Starting the first section shows page 0 and focuses the build button.
            OnStartSection(manager, Section.OpenBuildMenu);
        }

        /// <summary>
        /// Runs once the house is placed. It sets normal speed and waits two seconds of scaled
        /// time, then selects and follows Character2 and switches to the construction page.
        /// </summary>
        private IEnumerator FocusArchitect(TutorialManager manager)
        {
            Services.DateTime.RequestGameSpeed(DateTimeService.GameSpeed.Normal);
            yield return new WaitForSeconds(2f);
            GameObject character = manager.Character2;
            long id = character.GetObjectId();
            Services.CharacterManager.ClearSelectedList();
            Services.CharacterManager.AddToSelectedList(id);
            Services.UI.CameraMovementScript.FollowTarget(character);
            manager.Dialog.ForceChangePage((int)Section.FinishConstructHouse);
        }

        private void OnStartSection(TutorialManager manager, Section section)
        {
            mCurrentSection = section;
            CameraMovement camera = Services.UI.CameraMovementScript;

            switch (section)
            {
                case Section.OpenBuildMenu:
                    manager.Dialog.ForceChangePage((int)section);
                    manager.Focus.FocusOnTransform(
                        BuildOpenButton,
                        BuildOpenOffset, BuildButtonFocusSize);
                    break;
                case Section.ChooseHouseAbility:
                    manager.Dialog.ForceChangePage((int)section);
                    // Assumes the current UI state is the build state; OpenBuildMenu only moves
                    // here once the state type is IN_BUILD.
                    InBuildState build = Services.UI.GetCurrentState() as InBuildState;
                    manager.Focus.FocusOnTransform(
                        build.GetBuildPanel().transform,
                        AbilitiesFocusOffset,
                        AbilitiesFocusSize);
                    break;
                case Section.PlaceHouse:
                    manager.Focus.ClearFocus();
                    // The placement prompt is shown using the Complete section's page index.
                    manager.Dialog.ForceChangePage((int)Section.Complete);
                    // This listener is what fills mBuildingToConstruct and lets PlaceHouse
                    // advance.
                    Services.EventsManager.AddListener(GlobalEventType.kObjectPlaced, this.gameObject);
                    break;
                case Section.FinishConstructHouse:
                    TipViewInsideHouses.SetActive(true);
                    Services.AutonomyScheduler.RunAutonomy = true;
                    Services.UI.TransitionToState(StateType.IN_WORLD);
                    StartCoroutine(FocusArchitect(manager));
                    // Removing the listener keeps later placements from replacing the tracked
                    // building.
                    Services.EventsManager.RemoveListener(GlobalEventType.kObjectPlaced, this.gameObject.GetInstanceID());
                    break;
                case Section.Complete:
                    TipViewInsideHouses.SetActive(false);
                    break;
            }
        }

        /// <summary>
        /// Polled repeatedly; besides answering, it performs the section transitions, so each call
        /// moves at most one section forward.
        /// </summary>
        public override bool CanAdvance(TutorialManager manager)
        {
            // No condition is checked while a dialog page is animating.
            if (manager.Dialog.IsAnimating)
                return false;

            CameraMovement camera = Services.UI.CameraMovementScript;

            switch (mCurrentSection)
            {
                case Section.OpenBuildMenu:
                    if (Services.UI.CurrentStateType == StateType.IN_BUILD)
                    {
                        OnStartSection(manager, Section.ChooseHouseAbility);
                    }
                    break;
                case Section.ChooseHouseAbility:
                    InBuildState build = Services.UI.GetCurrentState() as InBuildState;
                    if (build != null)
                    {
                        CatalogInfo placing = build.GetPlacingCatalog();
                        // Matches by substring, so any catalog path that contains RequireAssetPath
                        // counts.
                        if (placing != null
                            && placing.AssetPath.Contains(RequireAssetPath))
                        {
                            OnStartSection(manager, Section.PlaceHouse);
                        }
                    }
                    break;
                case Section.PlaceHouse:
                    if (mBuildingToConstruct != null)
                    {
                        OnStartSection(manager, Section.FinishConstructHouse);
                    }
                    break;
                case Section.FinishConstructHouse:
                    // Also ends when the tracked building compares as null, for example once its
                    // object has been destroyed.
                    if (mBuildingToConstruct == null
                        || mBuildingToConstruct.IsConstructionComplete())
                    {
                        OnStartSection(manager, Section.Complete);
                    }
                    break;
                case Section.Complete:
                    return true;
            }
            return false;
        }

        public void OnEvent(GlobalEventType eventType, BaseEventData eventData)
        {
            if(eventType == GlobalEventType.kObjectPlaced)
            {
                ObjectIdEventData derivedEvent = eventData as ObjectIdEventData;
                GameObject placed = Services.ObjectManager.GetObject(derivedEvent.ObjectId);
                if(placed != null)
                {
                    mBuildingToConstruct = placed.GetComponent<BuildingComponent>();
                    // Cuts the build time to a sixth, for example 60 minutes becomes 10.
                    mBuildingToConstruct.MinutesToComplete = mBuildingToConstruct.MinutesToComplete / 6;
                }
            }
        }
    }
}
