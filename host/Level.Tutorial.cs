// The tutorial level: a valley with a few trees, the storage chest that appears after the boar fight and the road out (the level's
// objective), and TutorialManager with its eight steps in order (camera, game speed, managing citizens, object interaction, character
// controls, harvesting, building a house, final tips), each with its dialog pages and the places, cameras and widgets it points at.
// The three cats the manager spawns: the knight who fights the boar, the hero, and a villager who chops wood; a fourth comes at the end
// when no applicant was taken in.
using System;
using Assets.Scripts.Components.CharacterDescription;
using Assets.Scripts.Components.Interactions;
using Assets.Scripts.Components.Tuning;
using Assets.Scripts.Interactions;
using Assets.Scripts.LevelInitialization;
using Assets.Scripts.Service;
using Assets.Scripts.Service.Objectives;
using Assets.Scripts.UI.StateMachine;
using Assets.Scripts.UI.Tutorial;
using Assets.Scripts.UI.Widgets;
using Assets.Scripts.UI.Widgets.Objectives;
using Cinemachine;
using UnityEngine;
using UnityEngine.Headless;
using static Catizens.Host.Content;
using Object = UnityEngine.Object;

namespace Catizens.Host
{
    public static partial class Level
    {
        /// <summary>
        /// Sets up the tutorial valley in three stages: the level's tuning and end-of-level dialog,
        /// then the scene objects (a hidden storage chest, four trees, four nap spots, the exit
        /// zone), then a TutorialManager with its spawners and eight step components. The steps
        /// share objects built earlier in this method: the storage chest goes to both the boar step
        /// and the harvest step, the first tree to the harvest step, and the exit and its marker to
        /// the final tips. Those objects must therefore be created before the steps that use them.
        /// </summary>
        private static void BuildTutorialSteps(GameObject services, LevelSpecificTuning tuning)
        {
            tuning.LevelDescription = L("The valley where the journey begins");
            tuning.ForceAcceptTownApplicants = true;
            tuning.AvailableActivites = LevelSpecificTuning.LevelActivities.ChoppingTrees;
            // This assigns a fresh array, so any items already on the tuning are replaced.
            // Content.Append in the Life file adds to the list instead.
            tuning.InitialInventoryItems = new[] { new CatalogDataIntPair(Gold, 50), new CatalogDataIntPair(Berries, 10), new CatalogDataIntPair(Wood, 6) };
            tuning.ObjectiveDefinitions = TutorialObjectives;
            ObjectiveManager objectives = services.GetComponent<ObjectiveManager>();
            objectives.AllObjectivesCompletedDialogTitle = L("Tutorial complete!");
            objectives.AllObjectivesCompletedDialogDescription = L("You are ready to found a town. Choose where to go in level select.");
            objectives.GoToLevelSelectText = L("Level Select");
            objectives.StayAndPlayText = L("Keep Playing");
            // The boar premade added below reuses the combat and hostile setup, so it comes after
            // SetUpHostiles and before the boar step's spawner asks for it.
            SetUpHostiles(services.GetComponent<CharacterManager>());
            // The tutorial's own boar, weaker than the wild ones: the knight beats it alone, as the tutorial's text has it.
            AddPremades(services.GetComponent<CharacterManager>(), FactionManager.FactionType.FOREST_HOSTILE, "B3,Wild Boar,M,,,,,,,,,,1,,,2,3,1,1,2\n");
            // Its first field, "B3", is the id the enemy spawner asks for through
            // HexPreMadeIdOverride below. The two strings must stay equal.
            SetUpCombat(services.GetComponent<CombatManager>());

            // The chest is deactivated right after it is placed. The same GameObject is passed to
            // the boar step (StorageLocation and its look-at) and to the harvest step.
            GameObject storage = Place(StorageChest, new Vector3(4f, 0f, -4f));
            storage.SetActive(false);
            // Only this first tree is kept, as the harvest step's GatherableTree. The other three
            // are just placed.
            GameObject tree = Place(Tree, new Vector3(-8f, 0f, -8f));
            Place(Tree, new Vector3(-11f, 0f, -6f));
            Place(Tree, new Vector3(-6f, 0f, -11f));
            Place(Tree, new Vector3(-11f, 0f, -11f));
            // A spot to nap at for each of the valley's four cats before the house is built: they would collapse from exhaustion otherwise.
            for (int i = 0; i < 4; i++)
            {
                // With i = 0 to 3, the spots land at x = -2, 0, 2, 4, all at z = 6.
                Place(NapSpot, new Vector3(-2f + 2f * i, 0f, 6f));
            }
            // The GameObject's name and the trigger's ZoneName are the same ValleyExitZone string.
            GameObject exit = new GameObject(ValleyExitZone);
            exit.transform.position = new Vector3(16f, 0f, 12f);
            BoxCollider zone = exit.AddComponent<BoxCollider>();
            zone.isTrigger = true;
            // The collider is centred on the object, so the 6 by 6 box around (16, 0, 12) covers x
            // 13 to 19 and z 9 to 15.
            zone.size = new Vector3(6f, 2f, 6f);
            EnterZoneTrigger trigger = exit.AddComponent<EnterZoneTrigger>();
            trigger.ZoneName = ValleyExitZone;
            trigger.RequiredFaction = FactionManager.FactionType.PLAYER;
            // The marker starts hidden and is handed to the final tips step as
            // ExitLevelZoneIndicator.
            GameObject exitMarker = exit.Child("ExitMarker");
            exitMarker.SetActive(false);

            TutorialManager manager = new GameObject("TutorialManager").AddComponent<TutorialManager>();
            Transform root = manager.transform;
            // The final tips step looks up a child named "SkipTutorial" under this canvas.
            // Transform.Find returns null without it, and the .gameObject call there would then
            // throw.
            GameObject canvas = Ui.TutorialCanvas(manager);
            manager.MainCameraClone = Vcam(root, "MainCameraClone", Vector3.zero, null);
            // This uses the same (-2, 0, 0) and (2, 0, 0) positions as Build's Character1 and
            // Character2. This spawner's profession is replaced with the Knight.
            manager.Character1Spawner = SpawnPoint(root, "Character1Spawner", CharacterSpawnPoint.KnownCharacterPremadeId.Tommath, new Vector3(-2f, 0f, 0f));
            manager.Character1Spawner.ProfOverride = Knight;
            manager.Character2Spawner = SpawnPoint(root, "Character2Spawner", Hero, new Vector3(2f, 0f, 0f));
            manager.Character3Spawner = SpawnPoint(root, "Character3Spawner", CharacterSpawnPoint.KnownCharacterPremadeId.None, new Vector3(-16f, 0f, -4f));
            // With no known premade, the spawner is given the hex premade id "3" directly.
            manager.Character3Spawner.HexPreMadeIdOverride = "3";
            manager.OptionalSpawner = SpawnPoint(root, "OptionalSpawner", CharacterSpawnPoint.KnownCharacterPremadeId.ChooseRandomValid, new Vector3(4f, 0f, -2f));

            // Each Step call adds one child object holding the step component. The strings after
            // the name become its dialog pages, one page per string and in order.
            Tutorial_Camera camera = Step<Tutorial_Camera>(root, "Camera", "Hold Q or E to turn the camera.",
                "Hold R or F to zoom in and out.", "Hold W, A, S or D to move the camera.", "Well done! Look around the valley.");

            Tutorial_GameSpeed speed = Step<Tutorial_GameSpeed>(root, "Game Speed",
                "Time stands still. Click Play on the time widget to let it run; Faster and Fastest speed it up.");
            // FindObjectOfType needs the UI's time widget to be in the scene already; otherwise
            // the call returns null and .transform throws. The cast also requires the widget's
            // transform to be a RectTransform.
            speed.TimeControlLocation = (RectTransform)Object.FindObjectOfType<TimeControlWidget>().transform;
            speed.TimeControlsFocusSize = 150;

            // Repeated texts are still separate pages: this step gets six pages, and the fourth
            // repeats the third.
            Tutorial_ManagingCitizens citizens = Step<Tutorial_ManagingCitizens>(root, "Managing Citizens",
                "Cats want to join your town. Click Applicants to meet them.", "Choose an applicant and take them in.",
                "Your new citizen is on the way.", "Your new citizen is on the way.",
                "Your citizens are listed on the left. Click a citizen to select them.", "Citizens look after their own needs: food, sleep and fun.");
            citizens.TownStatus = Object.FindObjectOfType<TownStatusPanel>();
            citizens.NewCitizenRarity = SimpleCharacterDescription.Rarity.Common;
            citizens.AcceptNewCitizensTooltip = Ui.TutorialTip(canvas, "ApplicantsTip", "The applicants wait behind this button");
            citizens.CitizensPanelTooltip = Ui.TutorialTip(canvas, "CitizensTip", "Click a citizen's card or the citizen to select them");

            Tutorial_ObjectInteraction boar = Step<Tutorial_ObjectInteraction>(root, "Object Interaction",
                "A wild boar! Select your knight and right-click the boar to attack it.", "Fight until the boar is beaten.",
                "The boar dropped food. Select a cat and right-click the food to pick it up.",
                "Bring it to the storage chest: right-click the chest.", "Everything in storage belongs to the town.",
                "Everything in storage belongs to the town.");
            // The boar spawns far out at (-25, 0, 14). EnemyGoHere at (-7, 0, 7) is where the boar
            // is sent, and the same transform is also its spawn look-at.
            boar.EnemySpawner = SpawnPoint(root, "EnemySpawner", CharacterSpawnPoint.KnownCharacterPremadeId.None, new Vector3(-25f, 0f, 14f));
            boar.EnemySpawner.DescriptionCatalog = BoarDescription;
            boar.EnemySpawner.HexPreMadeIdOverride = "B3";
            boar.EnemySpawner.Buffs = new[] { CombatUnit };
            boar.EnemyGoHere = Point(root, "EnemyGoHere", new Vector3(-7f, 0f, 7f));
            boar.EnemySpawnLookAt = boar.EnemyGoHere;
            boar.CharacterTeleportPos = Point(root, "CharacterTeleportPos", new Vector3(-2f, 0f, 3f));
            boar.StorageLocation = storage;
            boar.StorageLocationLookAt = storage.transform;
            boar.EnemyFocusSize = 300;
            // The boar and loot cameras share one position. With Vcam's fixed 45° pitch, a camera
            // at (-7, 12, -5) is centred on (-7, 0, 7), which is EnemyGoHere.
            boar.TransitionCameraEnemy = Vcam(root, "BoarCamera", new Vector3(-7f, 12f, -5f), null);
            boar.TransitionToLoot = Vcam(root, "LootCamera", new Vector3(-7f, 12f, -5f), null);
            // Likewise (4, 12, -16) is centred on (4, 0, -4), where the chest stands, and the
            // chest is also set as its LookAt.
            boar.TransitionToStorage = Vcam(root, "StorageCamera", new Vector3(4f, 12f, -16f), storage.transform);

            Tutorial_CharacterControls controls = Step<Tutorial_CharacterControls>(root, "Character Controls",
                "Click a cat to select it.", "Right-click the marked spot on the ground to send the cat there.", "Well done!", "Well done!");
            controls.GoToTransform1 = Point(root, "GoTo1", new Vector3(0f, 0f, 2f));
            controls.GoToTransform2 = Point(root, "GoTo2", new Vector3(2f, 0f, 2f));
            // The go-here marker is a plain transform's GameObject, hidden until the step shows
            // it.
            controls.GoHereVisualizer = Point(root, "GoHereMarker", new Vector3(8f, 0f, 6f)).gameObject;
            controls.GoHereVisualizer.SetActive(false);
            controls.SelectCharFocusSize = 200;
            controls.TransitionCamera = Vcam(root, "ControlsCamera", new Vector3(2f, 12f, -10f), controls.GoToTransform2);

            Tutorial_HarvestingResources harvest = Step<Tutorial_HarvestingResources>(root, "Harvesting Resources",
                "Here comes a villager. Click the villager to select them.", "Right-click the tree to chop it down.",
                "Villagers gather what falls and carry it to storage. Gather 10 wood.", "Well done!");
            harvest.VillagerWalkLocation = Point(root, "VillagerWalkTo", new Vector3(-6f, 0f, -5f));
            harvest.StorageLocation = storage;
            harvest.GatherableTree = tree;
            // Resources.Load returns null if nothing exists at this path under a Resources folder.
            harvest.ChopTreeInteraction2 = Resources.Load<InteractionAssetDefinition>("Tuning/Interactions/ChopTree");
            harvest.ResourcesTooltip = Ui.TutorialTip(canvas, "ResourcesTip", "The town's wood is counted on the inventory panel");
            harvest.TransitionCamera = Vcam(root, "HarvestCamera", new Vector3(-8f, 12f, -18f), harvest.VillagerWalkLocation);

            Tutorial_BuildHouse house = Step<Tutorial_BuildHouse>(root, "Building a House",
                "Click Build to open the build menu.", "Choose the house in the build panel and click Build.",
                "Left-click on the ground to place the house.", "Left-click on the ground to place the house.",
                "Your villagers build the house. Watch them work.", "Left-click on the ground to place the house.");
            // The house is identified by the catalog object's name.
            house.RequireAssetPath = Content.House.name;
            // This takes the second tab of the build state's tab group, so the group needs at
            // least two tabs or the index throws.
            house.BuildOpenButton = (RectTransform)Object.FindObjectOfType<InBuildState>().BuildButtonTabGroup.Tabs[1].transform;
            house.TipViewInsideHouses = Ui.TutorialTip(canvas, "HousesTip", "Select a house to see who lives in it");

            Tutorial_FinalTips tips = Step<Tutorial_FinalTips>(root, "Final Tips",
                "Your town's objectives are listed here.", "The road out of the valley is marked. Look around.",
                "Lead a cat out of the valley to finish the tutorial.");
            tips.ObjectivesFocusTransform = Object.FindObjectOfType<ObjectivesPanel>().transform;
            tips.SkipLevelButton = canvas.transform.Find("SkipTutorial").gameObject;
            tips.ExitLevelZoneIndicator = exitMarker;
            tips.TransitionCamera = Vcam(root, "ExitCamera", new Vector3(16f, 12f, 0f), exit.transform);

            // The steps are listed in the order their dialogs were written above. A step built
            // here but left out of this array would not be part of the sequence.
            manager.Steps = new TutorialStep[] { camera, speed, citizens, boar, controls, harvest, house, tips };
        }

        // A step of the tutorial with its name and dialog pages (no page titles).
        private static T Step<T>(Transform root, string name, params string[] pages) where T : TutorialStep
        {
            // Spaces are dropped from the child object's name ("Game Speed" becomes "GameSpeed"),
            // while the localized step name keeps them.
            T step = root.gameObject.Child(name.Replace(" ", "")).AddComponent<T>();
            step.Name = L(name);
            // Each page gets an empty LocalizedString as its title and the localized text as its
            // description.
            step.DialogPages = Array.ConvertAll(pages, text => new TutorialStep.TutorialPage { Title = new UnityEngine.Localization.LocalizedString(), Description = L(text) });
            return step;
        }

        /// <summary>
        /// A named child transform placed at a world position; the steps use these as walk targets
        /// and focus points.
        /// </summary>
        private static Transform Point(Transform root, string name, Vector3 position)
        {
            Transform point = root.gameObject.Child(name).transform;
            point.position = position;
            return point;
        }

        // A transition camera (off until its step blends to it), looking at what it is aimed at.
        private static CinemachineVirtualCamera Vcam(Transform root, string name, Vector3 position, Transform lookAt)
        {
            // The child is created with the virtual camera component, which is then fetched to
            // configure it.
            CinemachineVirtualCamera camera = root.gameObject.Child(name, typeof(CinemachineVirtualCamera)).GetComponent<CinemachineVirtualCamera>();
            camera.transform.position = position;
            // Every transition camera gets this pitch and no yaw, so from height 12 it centres on
            // the ground 12 units ahead in +z. That is why each camera sits 12 units short in z of
            // what it shows.
            camera.transform.rotation = Quaternion.Euler(45f, 0f, 0f);
            camera.LookAt = lookAt;
            // The camera is left disabled until its step blends to it.
            camera.enabled = false;
            return camera;
        }
    }
}
