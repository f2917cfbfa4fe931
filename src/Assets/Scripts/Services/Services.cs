/*
 * Sets up and tears down the game's service layer from one GameObject. ServiceInitScript forwards
 * Unity's Awake, Start, OnApplicationQuit and OnDestroy to the static Services class. Init fetches
 * each service component from that GameObject into a list in a fixed order and calls ServiceInit
 * on each in that order. Start later calls ServiceStart on the same list, so every ServiceInit
 * finishes before any ServiceStart. The static properties then give the rest of the game access to
 * each service. ShutDown runs once per session and clears the list.
 */
using Assets.Scripts.Components.Tuning;
using UnityEngine;

namespace Assets.Scripts.Service
{
    [RequireComponent(typeof(PersistenceService))]
    [RequireComponent(typeof(CharacterManager))]
    [RequireComponent(typeof(EventsManager))]
    [RequireComponent(typeof(InventoryManager))]
    [RequireComponent(typeof(FogOfWarService))]
    [RequireComponent(typeof(UIService))]
    [RequireComponent(typeof(HighlightService))]
    [RequireComponent(typeof(DateTimeService))]
    [RequireComponent(typeof(AlarmService))]
    [RequireComponent(typeof(AutonomySchedulerService))]
    [RequireComponent(typeof(ThumbnailService))]
    [RequireComponent(typeof(CatalogService))]
    [RequireComponent(typeof(FactionManager))]
    [RequireComponent(typeof(CombatManager))]
    [RequireComponent(typeof(ObjectManager))]
    [RequireComponent(typeof(ObjectiveManager))]
    [RequireComponent(typeof(TownManager))]
    [RequireComponent(typeof(AudioManager))]
    [RequireComponent(typeof(AnalyticsService))]
    [RequireComponent(typeof(CraftingManager))]
    [RequireComponent(typeof(ScenarioManager))]
    [RequireComponent(typeof(TerrainService))]
    [DisallowMultipleComponent]
    public class ServiceInitScript : MonoBehaviour
    {
        /// <summary>
        /// Used only when no GlobalGameData exists yet at Awake.
        /// </summary>
        [SerializeField]
        private GlobalGameData m_GlobalGameDataPrefab;

        private void Awake()
        {
            // A null instance means no earlier scene created GlobalGameData, so the scene was
            // opened directly; one is created here so later code can rely on it.
            if (GlobalGameData.Instance == null)
            {
                if (!Application.isEditor)
                {
                    Debug.LogError("GlobalGameData did not exist while running not in editor mode! This is dangerous!");
                }

                Instantiate(m_GlobalGameDataPrefab);
                // Tells Init to take the game mode from the level's tuning component, because no
                // save metadata has set it.
                Services.IsRunDirectlyFromScene = true;
            }
            Services.Init(this.gameObject);
        }

        private void Start()
        {
            Services.Start(this.gameObject);
        }

		/// <summary>
		/// Both quit and destroy call ShutDown; the IsShuttingDown guard makes the one-time work
		/// run only on the first call.
		/// </summary>
		void OnApplicationQuit()
		{
			Services.ShutDown();
		}

        void OnDestroy()
        {
            Services.ShutDown();
        }
    }

    /// <summary>
    /// Static registry that holds every service and runs their init and start passes in one order.
    /// </summary>
    public static class Services
    {
		/// <summary>
		/// Set true by the first ShutDown and reset by Init, so it is false again when the services
		/// start up the next time.
		/// </summary>
		public static bool IsShuttingDown = false;
        /// <summary>
        /// Cleared by every ShutDown call, so a later scene load starts with it false unless
        /// ServiceInitScript sets it again.
        /// </summary>
        public static bool IsRunDirectlyFromScene = false;

        /// <summary>
        /// Its order is the registration order in Init, and both lifecycle loops follow it. It is
        /// null after ShutDown, so Start needs an Init after the last ShutDown.
        /// </summary>
        private static System.Collections.Generic.List<IService> sServices;

        public static AnalyticsService Analytics { get { return mAnalytics; } }
        public static CharacterManager CharacterManager { get { return mCharacterManager; } }
        public static EventsManager EventsManager { get { return mEventsManager; } }
        public static InventoryManager InventoryManager { get { return mInventoryManager; } }
        public static UIService UI { get { return mUI; } }
        public static HighlightService HighlightService { get { return mHighlightService; } }
        public static DateTimeService DateTime { get { return mDateTime; } }
        public static AlarmService AlarmService { get { return mAlarmService; } }
        public static AutonomySchedulerService AutonomyScheduler { get { return mAutonomyScheduler; } }
        public static ThumbnailService ThumbnailService { get { return mThumbnailService; } }
        public static CatalogService Catalog { get { return mCatalog; } }
        public static FactionManager Factions { get { return mFactions; } }
        public static CombatManager Combat { get { return mCombat; } }
        public static PersistenceService Persistence { get { return mPersistence; } }
        public static ObjectManager ObjectManager { get { return mObjectManager; } }
        public static FogOfWarService FogOfWar { get { return mFogOfWar; } }
        public static ObjectiveManager Objectives { get { return mObjectives; } }
        public static TownManager Town { get { return mTown; } }
        public static AudioManager Audio { get { return mAudio; } }
        public static WeatherService Weather { get { return mWeather; } }
        public static TutorialService Tips { get { return mTips; } }
        public static LevelSpecificTuning LevelTuning { get { return mLevelTuning; } }
        public static CraftingManager Crafting { get { return mCraftingManager; } }
        public static ScenarioManager Scenarios { get { return mScenarioManager; } }
        public static TerrainService Terrain { get { return mTerrain; } }

        private static AnalyticsService mAnalytics;
        private static CharacterManager mCharacterManager;
        private static EventsManager mEventsManager;
        private static InventoryManager mInventoryManager;
        private static UIService mUI;
        private static HighlightService mHighlightService;
        private static DateTimeService mDateTime;
        private static AlarmService mAlarmService;
        private static AutonomySchedulerService mAutonomyScheduler;
        private static ThumbnailService mThumbnailService;
        private static CatalogService mCatalog;
        private static FactionManager mFactions;
        private static CombatManager mCombat;
        private static PersistenceService mPersistence;
        private static ObjectManager mObjectManager;
        private static FogOfWarService mFogOfWar;
        private static ObjectiveManager mObjectives;
        private static TownManager mTown;
        private static AudioManager mAudio;
        private static WeatherService mWeather;
        public static TutorialService mTips;
        private static LevelSpecificTuning mLevelTuning;
        private static CraftingManager mCraftingManager;
        private static ScenarioManager mScenarioManager;
        public static TerrainService mTerrain;

        /// <summary>
        /// Gets the component of type T from the service GameObject and appends it to sServices. It
        /// must be called after Init creates the list.
        /// </summary>
        private static T RegisterService<T>(GameObject serviceObject) where T:IService
        {
            T service = serviceObject.GetComponent<T>();

            sServices.Add(service);

            return service;
        }

        public static void Init(GameObject serviceObject)
        {
            Services.IsShuttingDown = false;
            mLevelTuning = UnityEngine.Object.FindObjectOfType<LevelSpecificTuning>();
            if(IsRunDirectlyFromScene)
            {
                // A directly opened scene has no chosen mode, so it uses the mode the level was
                // designed for.
                GlobalGameData.Instance.CurrentSaveMetaData.Mode = mLevelTuning.DesignedForGameMode;
            }

            // A fresh list on each Init, so re-running Init after ShutDown does not register
            // services twice.
            sServices = new System.Collections.Generic.List<IService>();

            // The registration order is the init order: a service's ServiceInit runs after those
            // of every service registered above it, so Catalog, Analytics and Persistence are
            // initialised first.
            mCatalog = RegisterService<CatalogService>(serviceObject);
            mAnalytics = RegisterService<AnalyticsService>(serviceObject);
            mPersistence = RegisterService<PersistenceService>(serviceObject);
            mDateTime = RegisterService<DateTimeService>(serviceObject);
            mAlarmService = RegisterService<AlarmService>(serviceObject);
            mEventsManager = RegisterService<EventsManager>(serviceObject);
            mAudio = RegisterService<AudioManager>(serviceObject);
            mFogOfWar = RegisterService<FogOfWarService>(serviceObject);
            mTerrain = RegisterService<TerrainService>(serviceObject);

            mWeather = RegisterService<WeatherService>(serviceObject);
            mObjectManager = RegisterService<ObjectManager>(serviceObject);
            mAutonomyScheduler = RegisterService<AutonomySchedulerService>(serviceObject);
            mCharacterManager = RegisterService<CharacterManager>(serviceObject);
            mTown = RegisterService<TownManager>(serviceObject);
            mInventoryManager = RegisterService<InventoryManager>(serviceObject);
            mCraftingManager = RegisterService<CraftingManager>(serviceObject);
            mUI = RegisterService<UIService>(serviceObject);
            mHighlightService = RegisterService<HighlightService>(serviceObject);
            mThumbnailService = RegisterService<ThumbnailService>(serviceObject);
            mFactions = RegisterService<FactionManager>(serviceObject);
            mCombat = RegisterService<CombatManager>(serviceObject);
            mObjectives = RegisterService<ObjectiveManager>(serviceObject);
            mTips = RegisterService<TutorialService>(serviceObject);
            mScenarioManager = RegisterService<ScenarioManager>(serviceObject);
            // No field keeps this one; it takes part only in the ServiceInit and ServiceStart
            // passes.
            RegisterService<SeasonalEventManager>(serviceObject);


            // All services are registered before the first ServiceInit runs, so any ServiceInit
            // can already read the static properties of later services, even though those are not
            // yet initialised.
            foreach (IService service in sServices)
            {
                service.ServiceInit();
            }
        }

        public static void Start(GameObject serviceObject)
        {
            foreach (IService service in sServices)
            {
                service.ServiceStart();
            }
        }


        /// <summary>
        /// Safe to call repeatedly; only the first call after Init stores stats and drops the list.
        /// </summary>
        public static void ShutDown()
        {
            if (Services.IsShuttingDown == false)
            {

                // Stats are pushed only when the Steam wrapper reports it is initialised.
                if (SteamManager.Initialized)
                {
                    Steamworks.SteamUserStats.StoreStats();
                }

                Services.IsShuttingDown = true;
                sServices = null;
            }
            // Outside the guard, so every call clears the flag.
            IsRunDirectlyFromScene = false;
        }
    }
}
