// The level scene a Unity build would load, made in code: what JOBS.md §1.6 says a level must hold.
using System;
using Assets.Scripts.Components;
using Assets.Scripts.Components.Catalog;
using Assets.Scripts.Components.CharacterDescription;
using Assets.Scripts.Components.Tuning;
using Assets.Scripts.LevelInitialization;
using Assets.Scripts.Service;
using Assets.Scripts.Service.DateTime;
using Assets.Scripts.Service.Persistence;
using Assets.Scripts.UI;
using Assets.Scripts.UI.Helpers;
using UnityEngine;
using UnityEngine.Headless;

namespace Catizens.Host
{
    public static partial class Level
    {
        /// <summary>
        /// The scene name this built level represents.
        /// </summary>
        public const string SceneName = "Meadow";

        // Objects a test adds to the scene (the game's AutoTest runner).
        public static Action AddToScene;

        // Scene objects carry the static (negative) ids the editor gave them; -1 is the terrain's.
        private static long sNextStaticId;

        /// <summary>
        /// Advances the game by the given number of game hours by running player frames. The target
        /// is the current tick count plus hours times milliseconds-per-hour, truncated; for
        /// example, 0.5 hours adds half of kMillisecondsPerHour. The loop stops when that tick
        /// count is reached, when the player asks to quit, or when the clock stops moving.
        /// </summary>
        public static void RunGameHours(float hours)
        {
            long end = Services.DateTime.GameTicksElapsed + (long)(hours * TimeConstants.kMillisecondsPerHour);
            // Game time stands still while the game is paused (the pause key, a dialog that pauses): a wait of ten seconds ends there.
            for (int still = 0; Services.DateTime.GameTicksElapsed < end && !Player.QuitRequested; )
            {
                long before = Services.DateTime.GameTicksElapsed;
                Player.Frame(Game.FrameTime);
                // The counter resets on any frame that advances the clock. Only 300 frames in a
                // row without a tick change end the wait, so a slow but running clock never does.
                still = Services.DateTime.GameTicksElapsed == before ? still + 1 : 0;
                if (still >= 300)
                {
                    // The method returns without error, so the caller resumes with game time short
                    // of the requested end.
                    Play.Output.WriteLine("hours: the game is paused");
                    break;
                }
            }
        }

        // What every level scene holds: the services with their world and UI, the citizens' data and spawner, the town's messages, the level's tuning.
        internal static LevelSpecificTuning BuildServices(out GameObject services)
        {
            // The services object is built first. CharacterManager, TownManager and
            // InventoryManager are not added here, so they must already be on it after World.Build
            // and Ui.Build; GetComponent returns null otherwise.
            services = new GameObject("Services");
            services.AddComponent<ServiceInitScript>().Set("m_GlobalGameDataPrefab", Content.GlobalGameDataPrefab);
            services.AddComponent<WeatherService>();
            services.AddComponent<TutorialService>();
            services.AddComponent<SeasonalEventManager>();
            World.Build(services);
            Ui.Build(services);

            Content.SetUpCharacters(services.GetComponent<CharacterManager>());
            services.GetComponent<CharacterManager>().Set("m_DefaultCharacterSpawner", Content.CitizenSpawner);
            TownManager town = services.GetComponent<TownManager>();
            // One icon is made per MessageType name, in the enum's declaration order, by passing
            // each name to Content.Art.
            town.TownMessageTypeIcons = System.Array.ConvertAll(System.Enum.GetNames(typeof(TownManager.TownMessage.MessageType)), Content.Art);
            town.CharacterJoinedTownMessage = Content.L("{0.NameCompName} joined the town");
            town.NewTownApplicantsMessage = Content.L("New cats want to join the town");
            town.NotEnoughHousing = Content.L("Not enough housing");
            town.MaxPopReached = Content.L("The town is full");
            town.NotEnoughGold = Content.L("Not enough gold");
            town.NotEnoughFood = Content.L("Not enough food");
            services.GetComponent<InventoryManager>().FoodWarning = Content.L("The town is running out of food");
            // This single point serves as the enter point, the exit point and the only member of
            // AllEnterExitPoints.
            GameObject enter = new GameObject("EnterPoint");
            enter.transform.position = new Vector3(0f, 0f, -10f);
            LevelSpecificTuning tuning = new GameObject("LevelSpecificTuning").AddComponent<LevelSpecificTuning>();
            tuning.DesignedForGameMode = GameMode.Campaign;
            tuning.LevelDescription = Content.L("A quiet meadow");
            tuning.StartingGameHour = 8f;
            tuning.EnterPoint = enter.transform;
            tuning.ExitPoint = enter.transform;
            tuning.AllEnterExitPoints = new[] { enter.transform };
            tuning.InitialCameraLookAt = new GameObject("InitialCameraLookAt").transform;
            tuning.InitialWeather = WeatherDefinition.WeatherTypes.Sunny;
            // Each of the three arrays has one entry per popularity level, read at the same index.
            // Later steps such as BuildPeople may overwrite them, as it does with the application
            // counts.
            tuning.PopularityThresholds = new[] { 10, 20, 40 };
            tuning.ApplicationsPerPopularityLevel = new[] { 1, 1, 2 };
            tuning.RarityOfCitizensPerPopularityLevel = new[] { SimpleCharacterDescription.Rarity.Common, SimpleCharacterDescription.Rarity.Common, SimpleCharacterDescription.Rarity.Uncommon };
            return tuning;
        }

        /// <summary>
        /// Builds the services and tuning, resets the static id counter, places the two player
        /// spawn points and the need objects, then runs each area's build step and finally the test
        /// hook.
        /// </summary>
        public static void Build()
        {
            LevelSpecificTuning tuning = BuildServices(out GameObject services);

            // The level's citizens and the objects that restore their needs.
            sNextStaticId = -2;
            // Parent returns null when no matching parent exists, and SetParent(null) then leaves
            // the spawn point at the scene root.
            Transform citizens = Parent(PersistableParentType.PLAYER_CHARACTERS);
            SpawnPoint(citizens, "Character1", CharacterSpawnPoint.KnownCharacterPremadeId.Leandra, new Vector3(-2f, 0f, 0f));
            // Played directly the meadow has both; in the campaign the first point places the hero and the others come from level select.
            SpawnPoint(citizens, "Character2", CharacterSpawnPoint.KnownCharacterPremadeId.Tommath, new Vector3(2f, 0f, 0f)).SpawnOnlyInDirectScenePlay = true;
            Place(Content.NapSpot, new Vector3(-8f, 0f, 6f));
            Place(Content.FoodBowl, new Vector3(8f, 0f, 6f));
            Place(Content.ScratchingPost, new Vector3(0f, 0f, 12f));
            // Each area's scene objects, in its own file (Level.<Area>.cs).
            BuildSaves(services, tuning);
            BuildControl(services, tuning);
            BuildBuilding(services, tuning);
            BuildEconomy(services, tuning);
            BuildLife(services, tuning);
            // This runs after BuildServices, so the application counts set here replace the { 1,
            // 1, 2 } default.
            BuildPeople(services, tuning);
            BuildVisitors(services, tuning);
            BuildThreats(services, tuning);
            BuildHelp(services, tuning);
            // This must follow BuildThreats: BuildPeace on the second level finds the "Raiders"
            // object that BuildThreats' Scheduler creates, and GameObject.Find returns null if it
            // is absent.
            BuildScenarios(services, tuning);
            // This runs last, so objects a test adds come after every area's objects.
            AddToScene?.Invoke();
        }

        /// <summary>
        /// Returns the first scene parent of the given type, or null if none. FindObjectsOfType
        /// returns no particular order and skips inactive objects.
        /// </summary>
        private static Transform Parent(PersistableParentType type)
        {
            foreach (PersistableObjectParent parent in UnityEngine.Object.FindObjectsOfType<PersistableObjectParent>())
            {
                if (parent.ParentType == type)
                {
                    return parent.transform;
                }
            }
            return null;
        }

        /// <summary>
        /// The object is parented without keeping its world position, and the world position is set
        /// afterwards. The given position is therefore a world position whatever the parent.
        /// </summary>
        private static CharacterSpawnPoint SpawnPoint(Transform parent, string name, CharacterSpawnPoint.KnownCharacterPremadeId premade, Vector3 position)
        {
            GameObject go = new GameObject(name);
            go.transform.SetParent(parent, false);
            go.transform.position = position;
            CharacterSpawnPoint point = go.AddComponent<CharacterSpawnPoint>();
            point.DescriptionCatalog = Content.CatDescription;
            point.PremadeId = premade;
            point.MasterPremadeId = CharacterSpawnPoint.KnownCharacterPremadeId.None;
            return point;
        }

        // A catalog object placed in the scene by the level designer.
        private static GameObject Place(CatalogInfo catalog, Vector3 position)
        {
            // The instance goes under the parent its catalog entry names, and its name is reset to
            // drop the "(Clone)" suffix Instantiate adds.
            GameObject go = UnityEngine.Object.Instantiate(catalog.CanonicalInstance, position, Quaternion.identity, Parent(catalog.DefaultParentType));
            go.name = catalog.CanonicalInstance.name;
            go.AddComponent<CatalogReferenceComponent>().CatalogInfo = catalog;
            // The post-decrement gives each placed object the current id and moves the counter
            // down. After Build resets it to -2, the first Place gets -2 and the next -3, and
            // Visitors draws from the same counter.
            go.AddComponent<ObjectIdComponent>().Set("m_Id", sNextStaticId--);
            return go;
        }

        /// <summary>
        /// Declarations of Build's per-area steps, each implemented in its own part of this class.
        /// As partial void methods they return nothing and stay private.
        /// </summary>
        static partial void BuildSaves(GameObject services, LevelSpecificTuning tuning);
        static partial void BuildLife(GameObject services, LevelSpecificTuning tuning);
        static partial void BuildControl(GameObject services, LevelSpecificTuning tuning);
        static partial void BuildBuilding(GameObject services, LevelSpecificTuning tuning);
        static partial void BuildEconomy(GameObject services, LevelSpecificTuning tuning);
        static partial void BuildPeople(GameObject services, LevelSpecificTuning tuning);
        static partial void BuildThreats(GameObject services, LevelSpecificTuning tuning);
        static partial void BuildVisitors(GameObject services, LevelSpecificTuning tuning);
        static partial void BuildHelp(GameObject services, LevelSpecificTuning tuning);
        static partial void BuildScenarios(GameObject services, LevelSpecificTuning tuning);
    }
}
