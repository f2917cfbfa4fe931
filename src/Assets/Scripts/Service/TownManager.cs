using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using Assets.Scripts.Components;
using Assets.Scripts.Components.Abilities.AssetDefinitions;
using Assets.Scripts.Components.CharacterDescription;
using Assets.Scripts.Components.PlaceableObject;
using Assets.Scripts.Components.Professions;
using Assets.Scripts.Components.Tuning;
using Assets.Scripts.Interactions;
using Assets.Scripts.Service.DateTime;
using Assets.Scripts.Service.Events;
using Assets.Scripts.Service.Persistence;
using Assets.Scripts.UI;
using Assets.Scripts.UI.StateMachine;
using FoW;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.EventSystems;

namespace Assets.Scripts.Service
{
    /// <summary>
    /// Holds the town's state. Only [PersistedField] fields are saved; popularity, the
    /// population-limit offset, buildings, decorations, messages and talents are not, and are built
    /// up again by the Register and Add calls.
    /// </summary>
    public class TownManager : MonoBehaviour, IPersistable, IService, IGlobalEventHandler
    {
        public Sprite[] TownMessageTypeIcons;
        public UserlessPlaceObjectAbility StartingCampPlacer;
        [HeaderAttribute("strings")]
        public LocalizedString CharacterJoinedTownMessage;
        public LocalizedString NewTownApplicantsMessage;
        public LocalizedString NotEnoughHousing;
        public LocalizedString MaxPopReached;
        public LocalizedString NotEnoughGold;
        public LocalizedString NotEnoughFood;

        [HeaderAttribute("Debug")]
        public bool Debug_LearnAllAbilities;

        /// <summary>
        /// Hour of day at which a new set of applicants is generated, every day.
        /// </summary>
        public int NewApplicantHour = 16;
        public int MaxSavedMessages = 30;
        public int MessageTimeOutGameMinutes = 120; // How long new messages stay active in game minutes.
        public int ApplicantGoldCost = 1;

        public bool TrackNewAbilities = true;  // Should the town determine which abilities are new?

        /// <summary>
        /// Sum of TownPopularityContribution over the registered buildings. It is not saved.
        /// </summary>
        private float mPopularity = 0f;

        /// <summary>
        /// Offset added to LevelTuning.MinHousing; the result is clamped in GetPopulationLimit.
        /// </summary>
        private int mPopulationLimitChange = 0;

        private bool mStartingCampPlaced = false;
        private long mStartingCampId;

        /// <summary>
        /// Persisted so that message ids keep increasing across saves. The first message gets id 1.
        /// </summary>
        [PersistedField]
        private int mNextMessageId = 0;

        [PersistedField]
        private Vector3 mStartingCampLocation = Vector3.zero;
        [PersistedField]
        private String mPlayerAssignedName;

        /// <summary>
        /// Signals to all units what work they should be doing. Some units may override
        /// this setting if it does not match with their personal priorities
        /// </summary>
        [PersistedField]
        private WorkDirective mCurrentWorkDirective = WorkDirective.Default;

        [PersistedField]
        private Dictionary<ProfessionType, TownProfHistory> mTownProfHistories;
        private bool mIsLevelLoaded = false;

        [PersistedField]
        private Dictionary<string, AbilityHistory> mAbilityHistoryMap;

        private Dictionary<int, HashSet<UserlessAbility>> mTownAbilities = new Dictionary<int, HashSet<UserlessAbility>>();

        private Dictionary<string, List<long>> mBuildings = new Dictionary<string, List<long>>();
        private HashSet<long> mDecorations = new HashSet<long>();
        private HashSet<string> mRoadCatalogs = new HashSet<string>();

        [PersistedField]
        [DefaultValue(null)]  // tell persistence not to save this field if it's null
        private TradeSaveData mTradeSaveData = null;

		[PersistedClass]
        public class TownProfHistory
        {
            public ProfessionType ProfType;
            public List<Guid> CurrentMembers;
            // if cureent max is negative, it has been learned for this 
            // town at some point in the past but not at the moment, otherwise
            // Uninitalized value is -1 (?)
            public int CurrentMaxLevel = -1;

            // We could compute this ourselves by going over every
            // character in the town, but that's slow and this prevents us from 
            // needing to do that and saving that info
            public int MaxLevelEverReached = -1;
        }

		/// <summary>
		/// The saved trade counts apply only to Day; GetTradeSaveData returns null for any other
		/// day.
		/// </summary>
		[PersistedClass]
        public class TradeSaveData
        {
            public int Day = -1;
            public Dictionary<string, int> SavedTrades = new Dictionary<string, int>();
        }

		[PersistedClass]
        public class TownMessage
        {
            public int Id;
            public string LocalizedText;
            public long LinkedObjectId;
            /// <summary>
            /// -1 means the message never times out.
            /// </summary>
            public long TimeOutTime;
            public long CreatedTimeStamp;
            public MessageType Type;

            public enum MessageType
            {
                Unknown,
                Neutral,
                Negative,
                Positive,
                TownApplication,
                Combat,
                Death,
                VeryPositive
            }

            public TownMessage(string message, long objectId, MessageType type = MessageType.Positive)
            {
                LocalizedText = message;
                LinkedObjectId = objectId;
                Type = type;

                // The timestamp is taken when the message is constructed, not when it is added.
                CreatedTimeStamp = Services.DateTime.DateTimeTicks;
            }
        }

        /// <summary>
        /// CachedRank is the sum of the talent's rank over CurrentMembers.
        /// </summary>
        private class TownTalentRank
        {
            public String TalentAssetPath { get; private set; }
            // We store a list and do calculations on "get"
            public List<ProfessionComponent> CurrentMembers;
            public int CachedRank = 0;

            public TownTalentRank(String assetPath)
            {
                TalentAssetPath = assetPath;
                CurrentMembers = new List<ProfessionComponent>();
            }
        }

        
        /// <summary>
        /// Oldest message first, capped at MaxSavedMessages. This is not a [PersistedField], so
        /// PersistenceService does not save it.
        /// </summary>
        private List<TownMessage> mMessages = new List<TownMessage>();

        // This is private because the saved value is an expected behavior
        private enum AbilityHistory
        {
            NeverBeenAddedBefore, // not in map
            AddedButNotLearned, // not learned
            AddedAndLearnedNew, // learned, but we haven't looked at it yet
            AddedAndLearnedOld // learned and looked at
        }

        public enum WorkDirective
        {
            Default,
            WorkHard,
            TakeShelter,
            Relax
        }

        /// <summary>
        /// Persisted ids of the premade character descriptions the player can currently accept.
        /// </summary>
        [PersistedField]
        private List<int> mCurrentApplicants = new List<int>();

        private Dictionary<string, TownTalentRank> mTownTalents = new Dictionary<string, TownTalentRank>();

        public float Popularity
        {
            get { return mPopularity; }
        }
        
        /// <summary>
        /// PersistenceService.FinishLoad waits on this. It is false only while the starting camp is
        /// being placed.
        /// </summary>
        public bool IsReadyToContinueSceneLoad
        {
            get;
            private set;
        }

        public Vector3 StartingCampLocation
        {
            get { return mStartingCampLocation; }
        }
        
        public List<int> CurrentApplicants
        {
            get { return mCurrentApplicants; }
        }

        public String PlayerAssignedName
        {
            get { return mPlayerAssignedName; }
            set { mPlayerAssignedName = value; }
        }
        
        public WorkDirective CurrentWorkDirective
        {
            get { return mCurrentWorkDirective; }
        }

        public int NewAbilityCount { get; private set; }

        public int NewApplicantsAlarmHandle { get; private set; }

        public void ServiceInit()
        {

        }

        public void ServiceStart()
        {
            // Set to true first; only the starting-camp placement path clears it.
            IsReadyToContinueSceneLoad = true;
            if (!Services.Persistence.IsRestore)
            {
                mPopularity = 0;
                // A change of 0 leaves the limit as it is but still fires kPopulationLimitChanged.
                ModifyPopulationLimit(0);
                
                // Make sure we don't use the starting camp placer if it's null and make sure we have a place for the starting scamp
                if (StartingCampPlacer != null && Services.LevelTuning.StartingCampFocusPos != null)
                {
                    // In the editor without PlaceStartingCampInEditMode, the camp is created
                    // straight at the focus position with no placement step.
                    if (Application.isEditor && !Services.LevelTuning.PlaceStartingCampInEditMode)
					{
						mStartingCampLocation = Services.LevelTuning.StartingCampFocusPos.position;
						StartingCampPlacer.PlacedItemCatalog.CreateNewObject(null, Services.LevelTuning.StartingCampFocusPos.position, Quaternion.identity, true, true);
                    }
					else
					{
						IsReadyToContinueSceneLoad = false;
						// Matched by RequestEnableSave in WaitForStartingCampPlacement once the
						// camp is placed.
						Services.Persistence.RequestDisableSave();  //Disable the saving while they're placing (we don't want them to reload in a weird state)
						StartCoroutine(WaitForStartingCampPlacement());
					}
				}
            }

            // Null on a new level or when the save holds no value for it.
            if (mTownProfHistories == null)
            {
                mTownProfHistories = new Dictionary<ProfessionType, TownProfHistory>();
            }
            // This has no effect until kPostLevelLoadComplete sets mIsLevelLoaded.
            RecalculateTownAbilities();
            Services.EventsManager.AddListener(GlobalEventType.kProfLevelOrTalentsChanged, gameObject);
            Services.EventsManager.AddListener(GlobalEventType.kTraitLearned, gameObject);
            Services.EventsManager.AddListener(GlobalEventType.kPostLevelLoadComplete, gameObject);
            Services.EventsManager.AddListener(GlobalEventType.kGlobalAssetUnlocked, gameObject);
            // OnNewApplicantTimer sets this alarm again each time it fires.
            NewApplicantsAlarmHandle = Services.AlarmService.SetAlarmForTime(gameObject, "New Town Applicants Time", NewApplicantHour, OnNewApplicantTimer);
        }
        
        /// <summary>
        /// Puts the UI into build mode with the camp placer, waits until a kObjectPlaced event
        /// arrives, then restores the UI, re-enables saving and reveals fog around the camp.
        /// IsReadyToContinueSceneLoad is set back to true only at the end.
        /// </summary>
        private IEnumerator WaitForStartingCampPlacement()
        {
            yield return null;

            GameObject startingCampLocationTemp = Services.LevelTuning.StartingCampFocusPos.gameObject;
            startingCampLocationTemp.SetActive(true);

            Services.UI.CameraMovementScript.ChangeZoom(100);
			Services.UI.RequestCameraZoomToTarget(startingCampLocationTemp);
			yield return new WaitForSecondsRealtime(0.5f);  //Give Camera a bit time to get to the proper location

			Services.UI.TransitionToState(StateType.IN_BUILD);                    //Force to build mode (which lets them place)
            InBuildState buildState = Services.UI.GetCurrentState() as InBuildState;
            ObjectPlacer placer = ObjectPlacer.CreatePlacer(StartingCampPlacer.PlacerToCreate, StartingCampPlacer.PlacedItemCatalog, StartingCampPlacer, null);
            buildState.StartObjectPlacement(placer);
            Services.UI.SetUIVisible(false);
            Services.UI.OverlayDialog.SetData(placer);
            Services.UI.OverlayDialog.Show();
            
            mStartingCampPlaced = false;
            // The first kObjectPlaced event after this point is taken as the camp; OnEvent removes
            // the listener after it.
            Services.EventsManager.AddListener(GlobalEventType.kObjectPlaced, gameObject);
			// This polls once per real second, so up to a second can pass between placement and
			// the code below.
			while (!mStartingCampPlaced) //Wait for the placement
			{
				yield return new WaitForSecondsRealtime(1.0f);
			}
			startingCampLocationTemp.SetActive(false);              //Turn off the focus visual
            Services.UI.OverlayDialog.Close();
            Services.UI.TransitionToState(StateType.IN_WORLD);
            Services.UI.SetUIVisible(true);

			Services.Persistence.RequestEnableSave(); //Ok, they're done placing, so allow saving now.

			// The camera is reset later, in OnLevelLoaded.
			mResetCameraOnSceneFinishLoad = true;

			Services.FogOfWar.FillWithFog();
			yield return new WaitForSecondsRealtime(0.1f);
			GameObject StartingCamp = Services.ObjectManager.GetObject(mStartingCampId);
			if (StartingCamp != null)
			{
				FogOfWarUnit CampUnit = StartingCamp.GetComponent<FogOfWarUnit>();
				if (CampUnit != null)
				{
					CampUnit.enabled = true;
				}
			}
			yield return new WaitForSecondsRealtime(2.0f);
			IsReadyToContinueSceneLoad = true;

		}

        private void ChangePopularity(float popularityChange)
        {
            mPopularity += popularityChange;
            Services.EventsManager.TriggerDelayedEvent(GlobalEventType.kPopularityChanged);
        }

        public void OnNewApplicantTimer()
        {
            GenerateApplicants();
            // Reset the timer to do more again
            NewApplicantsAlarmHandle = Services.AlarmService.SetAlarmForTime(gameObject, "New Town Applicants Time", NewApplicantHour, OnNewApplicantTimer);
        }

        /// <summary>
        /// If the tuning has no entries, nothing changes and the current applicants are kept.
        /// </summary>
        private void GenerateApplicants()
        {
            int[] applicantsPerLevel = Services.LevelTuning.ApplicationsPerPopularityLevel;

            if (applicantsPerLevel == null || applicantsPerLevel.Length == 0)
            {
                return;
            }
            
            int popularityLevel0To5 = GetPopularity0To5();
            int maxPopLevelIndex = applicantsPerLevel.Length - 1;
            // Levels beyond the table use its last entry: level 5 with a 4-entry table reads index
            // 3.
            int numChoices = applicantsPerLevel[Mathf.Clamp(popularityLevel0To5, 0, maxPopLevelIndex)];
            SimpleCharacterDescription.Rarity raritiesDesired = GetRaritiesForTownPopularity(popularityLevel0To5);
            UpdateTownApplicants(numChoices, raritiesDesired, true);
        }
        
        public void UpdateTownApplicants(int numChoices, SimpleCharacterDescription.Rarity raritiesDesired, bool triggerTownMessage)
        {
            // The old list is emptied before the field is replaced, so anyone holding the previous
            // CurrentApplicants list sees it empty. The new list replaces the old one even if it
            // is empty.
            mCurrentApplicants.Clear();
            mCurrentApplicants = Services.CharacterManager.GetUnusedSimpleCharacterDescription(Services.Factions.PlayerFactionType, raritiesDesired, null, SimpleCharacterDescription.CharacterFlags.NONE, numChoices);

            // The message and the refresh event are sent only when at least one applicant was
            // found.
            if (mCurrentApplicants.Count > 0)
            {
                if (triggerTownMessage)
                {
                    Services.Town.AddMessage(new TownMessage(Localization.LocalizeString(NewTownApplicantsMessage), 0, TownMessage.MessageType.TownApplication));
                }
                Services.EventsManager.TriggerDelayedEvent(GlobalEventType.kTownApplicantsRefreshed);
            }
        }
        
        /// <summary>
        /// The thresholds are step sizes that add up. With [10, 20, 30], popularity 5 gives 0, 25
        /// gives 1 (since 10 + 20 = 30 &gt; 25), and 60 gives 3, which equals thresholds.Length.
        /// </summary>
        public int GetPopularity0To5()
        {
            //get the popularity level (1-6)
            int[] thresholds = Services.LevelTuning.DifficultyAdjustedPopularityThresholds;
            int desiredPopularityLevel = 0;
            for (int i = 0; i < thresholds.Length; ++i)
            {
                desiredPopularityLevel += thresholds[i];
                if (mPopularity < desiredPopularityLevel)
                {
                    return i;
                }
            }
            return thresholds.Length;
        }
        
        public SimpleCharacterDescription.Rarity GetRaritiesForTownPopularity(int popularity)
        {
            int maxPopLevelIndex = Services.LevelTuning.RarityOfCitizensPerPopularityLevel.Length - 1;
            return Services.LevelTuning.RarityOfCitizensPerPopularityLevel[Mathf.Clamp(popularity, 0, maxPopLevelIndex)];
        }

        /// <summary>
        /// The checks run in order: housing, then food, then gold. Food must be more than the
        /// current headcount, so 4 characters need at least 5 food. ForceAcceptTownApplicants skips
        /// every check.
        /// </summary>
        public bool CanTownAcceptApplicants(out string failureReason)
        {
            if (Services.LevelTuning.ForceAcceptTownApplicants)
            {
                failureReason = null;
                return true;
            }
            int numCharacters = Services.CharacterManager.NumPlayerControlledCharacters;
            int popLimit = GetPopulationLimit();
            if (numCharacters >= popLimit)
            {
                // Tells "build more housing" apart from reaching the level's hard population
                // maximum.
                if (popLimit < Services.LevelTuning.MaxPopulation)
                {
                    failureReason = Localization.LocalizeString(NotEnoughHousing, popLimit, numCharacters + 1);
                }
                else
                {
                    failureReason = Localization.LocalizeString(MaxPopReached);
                }
                return false;
            }

            int numFood = Services.InventoryManager.GetCount(InventoryItemType.FOOD);
            if (numFood <= numCharacters)
            {
                failureReason = Localization.LocalizeString(NotEnoughFood, numFood, numCharacters + 1);
                return false;
            }

            int numGold = Services.InventoryManager.GetCount(InventoryItemType.GOLD);
            if (numGold < ApplicantGoldCost)
            {
                failureReason = Localization.LocalizeString(NotEnoughGold, numGold, ApplicantGoldCost);
                return false;
            }

            failureReason = null;
            return true;
        }
        //the user clicked the button to get new people for the town
        public bool AcceptTownApplicant(int id)
        {
            string failureReason;
            if (!CanTownAcceptApplicants(out failureReason))
            {
                return false;
            }
            if (!CurrentApplicants.Contains(id))
            {
                return false;
            }
            if (!Services.InventoryManager.RemoveItemType(InventoryItemType.GOLD, ApplicantGoldCost))
            {
                return false;
            }

            ForceSpawnTownMember(id);
            CurrentApplicants.Remove(id);

            return true; // successfully picked up an applicant
        }
        
        //the save system needs the ability to force the town to spawn characters back in. It uses this
        public void ForceSpawnTownMember(int premadeId)
        {
            // The "enter" tag is from an older design, but currently used for "a good point to enter the level"
            // if the stronghold exists, that is the point.  kind of a hack for legacy support (which can be removed
            // once designers have had a chance to remove the stronghold entirely.)
            Vector3 fallbackPosition = Services.LevelTuning.GetBestEnterPoint(out var rotation);
            // Searches within a radius of 20 units of the enter point; if nothing is found, it
            // spawns at the enter point itself.
            if (!TerrainService.GetClosestRoutablePosition(fallbackPosition, 20.0f, out var spawnPosition))
            {
                // if there are no routable terrain within the range, then try to spawn it at the fallback position.
                Debug.LogError("not a routable position for spawning town members: " + fallbackPosition);
                spawnPosition = fallbackPosition;
            }

            GameObject newCharacter = Services.CharacterManager.SpawnPlayerCharacter(premadeId, spawnPosition, rotation);
            long newCharId = Utils.GetObjectId(newCharacter);

            // Automatically bring this new character back to town
            if (Services.AutonomyScheduler.RunAutonomy)
            {
                InteractionData goBackToTownInteractionData = new InteractionData(newCharacter, newCharacter, Interaction.InteractionPriority.AUTONOMY);
                InteractionQueueComponent queue = newCharacter.GetComponent<InteractionQueueComponent>();
                queue.Add(GlobalGameData.Tuning.GoToTownInteraction2.CreateAndSetupInstance(goBackToTownInteractionData), true);
            }

            AddMessage(new TownMessage(Localization.LocalizeString(CharacterJoinedTownMessage, newCharacter), newCharId, TownMessage.MessageType.Positive));
            Services.EventsManager.TriggerDelayedEvent(GlobalEventType.kTownApplicantsChanged);
        }
        
        /// <summary>
        /// The change is added to a running offset. kPopulationLimitChanged fires immediately, even
        /// for a change of 0.
        /// </summary>
        public void ModifyPopulationLimit(int change)
        {
            mPopulationLimitChange += change;
            Services.EventsManager.TriggerEvent(GlobalEventType.kPopulationLimitChanged, null);
        }
        
        public int GetPopulationLimit()
        {
            // With MinHousing 4 and MaxPopulation 20: an offset of 3 gives 7, -10 gives 4, and 30
            // gives 20.
            return Mathf.Clamp((mPopulationLimitChange + Services.LevelTuning.MinHousing), Services.LevelTuning.MinHousing, Services.LevelTuning.MaxPopulation);
        }
        
        /// <summary>
        /// Registering the same id twice is ignored, so each building adds its popularity only
        /// once.
        /// </summary>
        public void RegisterPlacedObject(IPlacedObjectInstance placedObject)
        {
            string catalogPath = placedObject.GetCatalogPath();
            long objectId = placedObject.GetObjectId();
            List<long> buildingsWithCatalogName;

            // Create a list to catagorize similar buildings together if it doesn't already exist
            if (!mBuildings.TryGetValue(catalogPath, out buildingsWithCatalogName))
            {
                buildingsWithCatalogName = new List<long>();
                mBuildings[catalogPath] = buildingsWithCatalogName;
            }

            // Add the building id to the list
            if (!buildingsWithCatalogName.Contains(objectId))
            {
                buildingsWithCatalogName.Add(objectId);

                float popularityModifier = placedObject.TownPopularityContribution;
                ChangePopularity(popularityModifier);
                Services.EventsManager.TriggerEvent(GlobalEventType.kBuildingAdded, new ObjectIdEventData(objectId));
                Services.EventsManager.TriggerDelayedEvent(GlobalEventType.kBuildingsChanged);
            }
        }
        
        public void RegisterRoadCatalog(string catalog)
        {
            mRoadCatalogs.Add(catalog);
        }
        
        private bool mResetCameraOnSceneFinishLoad;

        public void OnLevelLoaded()
        {
            List<long> allRoads = new List<long>();
            foreach (string catalog in mRoadCatalogs)
            {
                allRoads.AddRange(GetPlacedObjects(catalog));
            }

            // Ids are sorted in descending order. Each road is paired only with the roads still in
            // the list, so every pair is handled once, and the last road has nothing left to pair
            // with.
            allRoads.Sort((a, b) => a.CompareTo(b));
            allRoads.Reverse();
            while (allRoads.Count > 1)
            {
                long a = allRoads[0];
                allRoads.RemoveAt(0);
                GameObject roadA = Services.ObjectManager.GetObject(a);
                if (roadA != null)
                {
                    RoadComponent.CalculateIntersectionsForRoad(roadA, allRoads);
                }
            }

            if (mResetCameraOnSceneFinishLoad)
                Services.UI.CameraMovementScript.SetToInitialCamera();

            // A Sandbox level with no characters gets premade characters 1 and 2.
            if (Services.LevelTuning.DesignedForGameMode == GameMode.Sandbox && 
                Services.CharacterManager.NumPlayerControlledCharacters <= 0)
            {
                // Sandbox mode, add two workers.
                ForceSpawnTownMember(1);
                ForceSpawnTownMember(2);
            }

            // Recalculate town bounds
            if(mBoundsCalculator != null)
            {
                mBoundsCalculator.RecalcTownBounds();
            }
        }

        /// <summary>
        /// This returns a copy of the list in case people want to modify it
        /// </summary>
        /// <returns></returns>
        public List<long> GetAllRoads()
        {
            List<long> simpleList = new List<long>();
            foreach (string catalog in mRoadCatalogs)
            {
                simpleList.AddRange(GetPlacedObjects(catalog));
            }

            return simpleList;
        }

        /// <summary>
        /// Popularity is subtracted only if this id was registered under the catalog path.
        /// </summary>
        public void RemovePlacedObject(IPlacedObjectInstance placedObject)
        {
            string catalogPath = placedObject.GetCatalogPath();
            List<long> buildingsWithCatalogName;
            if (mBuildings.TryGetValue(catalogPath, out buildingsWithCatalogName))
            {
                long objectId = placedObject.GetObjectId();
                bool removed = buildingsWithCatalogName.Remove(objectId);
                if (removed)
                {
                    // Remove popularity
                    float popularityModifier = placedObject.TownPopularityContribution;
                    ChangePopularity(-popularityModifier);
                }
            }
        }

        public void RegisterDecoration(IPlacedObjectInstance placedObject)
        {
            long objectId = placedObject.GetObjectId();
            // While loading, events are held back; kPostLevelLoadComplete sends a single delayed
            // kTownDecorationsChanged instead.
            if (mDecorations.Add(objectId) &&
                !Services.Persistence.IsLoading)
            {
                Services.EventsManager.TriggerEvent(GlobalEventType.kTownDecorationsChanged, new ObjectIdEventData(objectId));
            }
        }
        
        public void RemoveDecoration(IPlacedObjectInstance placedObject)
        {
            long objectId = placedObject.GetObjectId();
            if (mDecorations.Remove(objectId)
                && !Services.Persistence.IsLoading)
            {
                Services.EventsManager.TriggerEvent(GlobalEventType.kTownDecorationsChanged, new ObjectIdEventData(objectId));
            }
        }
        
        public int GetDecorationsCount()
        {
            return mDecorations.Count;
        }

        public int GetPlacedObjectCount(string catalogName)
        {
            List<long> placedObjects;

            if (mBuildings.TryGetValue(catalogName, out placedObjects))
            {
                return placedObjects.Count;
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// Returns the internal list rather than a copy, or null when nothing with that catalog is
        /// placed.
        /// </summary>
        public List<long> GetPlacedObjects(string catalogName)
        {
            List<long> placedObjects;

            if (mBuildings.TryGetValue(catalogName, out placedObjects))
            {
                return placedObjects;
            }
            else
            {
                // Nothing is placed with the given catalog name
                return null;
            }
        }

        /// <summary>
        /// Returns the internal list; it is ordered oldest first.
        /// </summary>
        public IEnumerable<TownMessage> GetMessages()
        {
            return mMessages;
        }

        public int GetMessageCount()
        {
            return mMessages.Count;
        }

        /// <summary>
        /// An empty message is only logged and is still added. At the cap the single oldest message
        /// is dropped first. The timeout uses 60000 ticks per game minute, so the default of 120
        /// minutes is 7,200,000 ticks after the current GameTicksElapsed.
        /// </summary>
        public int AddMessage(TownMessage newMessage, bool hasTimeOut = true)
        {
            if (string.IsNullOrWhiteSpace(newMessage.LocalizedText.Trim()))
            {
                Debug.LogError($"Attempting to add a town message that is empty! Check yourself");
            }

            // Prevent the list from getting too large
            if (mMessages.Count >= MaxSavedMessages)
            {
                mMessages.RemoveAt(0);
            }

            newMessage.Id = ++mNextMessageId;

            if (hasTimeOut)
            {
                newMessage.TimeOutTime = Services.DateTime.GameTicksElapsed + MessageTimeOutGameMinutes * 60000L;
            }
            else
            {
                newMessage.TimeOutTime = -1;
            }

            mMessages.Add(newMessage);

            Services.EventsManager.TriggerDelayedEvent(GlobalEventType.kTownMessagesChanged);

            return newMessage.Id;
        }

        public void DismissMessage(int messageId)
        {
            // kTownMessageDismissed fires even if no message had that id.
            mMessages.RemoveAll(message => message.Id == messageId);

            Services.EventsManager.TriggerEvent(GlobalEventType.kTownMessageDismissed, new ObjectIdEventData(messageId));
        }

        /// <summary>
        /// -1 when the profession has never been recorded or currently has no member.
        /// </summary>
        public int GetMaxProfessionLevel(ProfessionType profType)
        {
            TownProfHistory histInfo = null;
            if (mTownProfHistories.TryGetValue(profType, out histInfo))
            {
                return histInfo.CurrentMaxLevel;
            }
            return -1;
        }

        public int GetMaxLevelEver(ProfessionType profType)
        {
            TownProfHistory histInfo = null;
            if (mTownProfHistories.TryGetValue(profType, out histInfo))
            {
                return histInfo.MaxLevelEverReached;
            }
            return -1;
        }

        public List<Guid> GetCharactersWithProfession(ProfessionType profType)
        {
            TownProfHistory histInfo = null;
            if (mTownProfHistories.TryGetValue(profType, out histInfo))
            {
                return histInfo.CurrentMembers;
            }
            return null;
        }

        public TownProfHistory GetProfHistory(ProfessionType profType)
        {
            TownProfHistory histInfo = null;
            if (mTownProfHistories.TryGetValue(profType, out histInfo))
            {
                return histInfo;
            }
            return null;
        }
        


        /// <summary>
        /// Every entry is reset and then rebuilt from the current player-controllable characters,
        /// skipping apprentice professions. MaxLevelEverReached is never lowered.
        /// </summary>
        private void UpdateProfHistory()
        {
            // Clear out values when reloling (we'd need to remove messages from the dictionary
            // that are no longer holding a value, and doing this "clear" instead is much easier
            // even if we included the extra overhead of reallocating value again)
            // Note we don't clear MaxLevelEverReached since that's a historical value
            foreach (TownProfHistory val in mTownProfHistories.Values)
            {
                val.CurrentMaxLevel = -1;
                if (val.CurrentMembers == null)
                {
                    val.CurrentMembers = new List<Guid>();
                }
                else
                {
                    val.CurrentMembers.Clear();
                }
            }

            foreach (CharacterDescriptionComponent character in Services.CharacterManager.GetPlayerControllableCharacterDescriptions())
            {
                ProfessionComponent profComp = character.GetComponent<ProfessionComponent>();
                if (profComp.CurrentProfessionTuning.IsApprenticeProfession)
                {
                    continue;
                }
                TownProfHistory histInfo = null;
                int maxProfLevel = -1;
                ProfessionType type = profComp.CurrentProfessionType;
                int profLevel = profComp.Level;
                if (mTownProfHistories.TryGetValue(type, out histInfo))
                {
                    maxProfLevel = histInfo.CurrentMaxLevel;
                }

                // Do we need to update the max level
                if (profLevel > maxProfLevel)
                {
                    maxProfLevel = profLevel;
                }

                // The first time a profession is seen, an entry is created with both levels set to
                // this character's level.
                if (histInfo == null)
                {
                    histInfo = new TownProfHistory();
                    histInfo.ProfType = type;
                    histInfo.CurrentMaxLevel = maxProfLevel;
                    histInfo.MaxLevelEverReached = maxProfLevel;
                    mTownProfHistories[type] = histInfo;
                    histInfo.CurrentMembers = new List<Guid>();
                }

                histInfo.CurrentMaxLevel = maxProfLevel;
                histInfo.CurrentMembers.Add(character.GuidId);

                if (histInfo.MaxLevelEverReached < maxProfLevel)
                {
                    histInfo.MaxLevelEverReached = maxProfLevel;
                }
            }

            RecalculateTownAbilities();

            Services.EventsManager.TriggerEvent(GlobalEventType.kTownProfessionalsChanged, null); 
        }

        /// <summary>
        /// Only AddedAndLearnedNew counts as new. Before the history map exists, this returns
        /// false.
        /// </summary>
        public bool IsAbilityNew(string assetPath)
        {
            if (mAbilityHistoryMap != null)
            {
                AbilityHistory history = AbilityHistory.NeverBeenAddedBefore;
                if (mAbilityHistoryMap.TryGetValue(assetPath, out history))
                {
                    if (history == AbilityHistory.AddedAndLearnedNew)
                    {
                        return true;
                    }

                }
            }

            return false;
        }

        public void MarkAbilityViewed(string assetPath)
        {
            if (mAbilityHistoryMap != null)
            {
                AbilityHistory history = AbilityHistory.NeverBeenAddedBefore;
                if (mAbilityHistoryMap.TryGetValue(assetPath, out history))
                {
                    if (history == AbilityHistory.AddedAndLearnedNew)
                    {
                        // Update everything
                        NewAbilityCount--;
                        mAbilityHistoryMap[assetPath] = AbilityHistory.AddedAndLearnedOld;
                    }
                }
            }

            // kNewTownAbilitiesDetected fires whenever the count is zero or below, even if this
            // call changed nothing.
            if (NewAbilityCount <= 0)
            {
                Services.EventsManager.TriggerDelayedEvent(GlobalEventType.kNewTownAbilitiesDetected);
            }
        }

        /// <summary>
        /// Abilities are grouped by AbilityCategory. Category 0 logs a warning but is still added.
        /// </summary>
        public void AddAbility(UserlessAbility townAbility)
        {
            // We need to differentiate between abilities which want to show something new is available
            // via newability tracking, and those that simply don't count
            HashSet<UserlessAbility> abilityOfSimilarCategory = null;
            int abilityCategory = townAbility.AbilityCategory;

            if (abilityCategory == 0)
            {
                Debug.LogWarning(townAbility.AssetPath + " has a category of value 0. this is likely unintended. Please set the category on the tuning.");
            }

            if (!mTownAbilities.TryGetValue(abilityCategory, out abilityOfSimilarCategory))
            {
                abilityOfSimilarCategory = new HashSet<UserlessAbility>();
                mTownAbilities[abilityCategory] = abilityOfSimilarCategory;
            }

            bool isLearned = townAbility.HasBeenLearned(null) || Debug_LearnAllAbilities;
            bool mightBeNew = false;
            string assetPath = townAbility.AssetPath;

            // See if we need to add to it to the town
            if (!abilityOfSimilarCategory.Contains(townAbility))
            {
                abilityOfSimilarCategory.Add(townAbility);

                // An ability added before the history map exists gets no entry here;
                // InitializeAbilityHistory later records it as AddedAndLearnedOld.
                if (mAbilityHistoryMap != null && !mAbilityHistoryMap.ContainsKey(assetPath))
                {
                    if (isLearned && TrackNewAbilities)
                    {
                        mightBeNew = true;
                        NewAbilityCount++;
                        mAbilityHistoryMap[assetPath] = AbilityHistory.AddedAndLearnedNew;
                    }
                    else
                    {
                        mAbilityHistoryMap[assetPath] = AbilityHistory.AddedButNotLearned;
                    }
                }
            }
            // if it's already added to the town, it may have been learned, in which case either the history needs updating, or
            // we need to learn that it can be added.
            // if we were previously told "you may not learn this" (as often happens with loading, where 
            // abilities may not be loaded until after the town is) we reset it controlled by the bool
            else if (mAbilityHistoryMap != null)
            {
                // The debug mode forces the ability to AddedAndLearnedNew without increasing
                // NewAbilityCount.
                if (Debug_LearnAllAbilities)
                {
                    mAbilityHistoryMap[assetPath] = AbilityHistory.AddedAndLearnedNew;
                    mightBeNew = true;  //Wasn't actually true, but we didn't distinquish new versus old while in always on mode, so new stuff would not glow if they go from always on to off without discovering it first                     
                }
                else
                {
                    mightBeNew = UpdateAbilityHistoryMapForAbility(townAbility);
                }
            }

            if (mightBeNew)
            {
                Services.EventsManager.TriggerDelayedEvent(GlobalEventType.kNewTownAbilitiesDetected);
            }
        }

        /// <summary>
        /// The allowed transitions are: Old becomes NotLearned when the ability is unlearned after
        /// level load. NotLearned becomes New (counted) or Old when it is learned, depending on
        /// TrackNewAbilities. New is never changed here. Returns true only for the
        /// NotLearned-to-New transition.
        /// </summary>
        private bool UpdateAbilityHistoryMapForAbility(UserlessAbility ability)
        {
            // Update the history map accordingly
            string assetPath = ability.AssetPath;
            AbilityHistory history = AbilityHistory.NeverBeenAddedBefore;
            bool isLearned = ability.HasBeenLearned(null);

            // Is already in our history map? (regardless if we were shown it)
            if (mAbilityHistoryMap.TryGetValue(assetPath, out history))
            {
                if (history == AbilityHistory.AddedAndLearnedOld && !isLearned && mIsLevelLoaded)
                {
                    mAbilityHistoryMap[assetPath] = AbilityHistory.AddedButNotLearned;
                }
                else if (history == AbilityHistory.AddedButNotLearned && isLearned)
                {
                    // We shouldn't show newly unlearned things, even if we haven't been able to highlight them yet
                    if (TrackNewAbilities)
                    {
                        NewAbilityCount++;
                        mAbilityHistoryMap[assetPath] = AbilityHistory.AddedAndLearnedNew;

                        // Show newly learned Town Abilities, unless it's the first time, which would be a big bang!
                        return true;
                    }
                    else
                    {
                        mAbilityHistoryMap[assetPath] = AbilityHistory.AddedAndLearnedOld;
                    }
                }
            }
            else
            {
                // Add if it's new, but don't engage newly fanciness with it until the player has seen it
                if (TrackNewAbilities)
                {
                    // An ability first seen here can be stored as new without increasing
                    // NewAbilityCount; InitializeAbilityHistory recounts from the map on load.
                    mAbilityHistoryMap.Add(assetPath, isLearned ? AbilityHistory.AddedAndLearnedNew : AbilityHistory.AddedButNotLearned);
                }
                else
                {
                    mAbilityHistoryMap.Add(assetPath, isLearned ? AbilityHistory.AddedAndLearnedOld : AbilityHistory.AddedButNotLearned);
                }
            }

            return false;
        }

        /// <summary>
        /// Does nothing until both the history map exists and kPostLevelLoadComplete has set
        /// mIsLevelLoaded.
        /// </summary>
        private void RecalculateTownAbilities()
        {
            // We might not have everything that we need yet
            if (mAbilityHistoryMap == null || !mIsLevelLoaded)
            {
                return;
            }

            bool showsNew = false;
            foreach (HashSet<UserlessAbility> abilityCategory in mTownAbilities.Values)
            {
                foreach (UserlessAbility abilitySet in abilityCategory)
                {
                    if (UpdateAbilityHistoryMapForAbility(abilitySet))
                    {
                        showsNew = true;
                    }
                }
            }

            if (showsNew)
            {
                Services.EventsManager.TriggerDelayedEvent(GlobalEventType.kNewTownAbilitiesDetected);
            }
        }

        /// <summary>
        /// Returns the internal set, or null for a category with no abilities.
        /// </summary>
        public IEnumerable<UserlessAbility> GetAbilities(int category)
        {
            HashSet<UserlessAbility> abilities = null;
            if (mTownAbilities.TryGetValue(category, out abilities))
            {
                return abilities;
            }

            // If this wasn't found, it may just mean that we haven't found 
            // anything for that category
            // Ex: no one has learned mason, which will unlock a new sets of abilities
            // Simpler to return null than imposing the indirection for people to check for
            // has abilities.
            return null;
        }

        public bool HasAbilities(int category)
        {
            HashSet<UserlessAbility> abilities = null;
            return mTownAbilities.TryGetValue(category, out abilities) && abilities.Count > 0;
        }


        public List<UserlessPlaceObjectAbility> GetBuildAbilities(InBuildState.BuildCategory category)
        {
            IEnumerable<UserlessAbility> abilities = GetAbilities((int)category);
            if (abilities == null)
            {
                return null;
            }

            List<UserlessPlaceObjectAbility> buildAbilities = new List<UserlessPlaceObjectAbility>();
            foreach (UserlessAbility ability in abilities)
            {
                var placeAbility = ability as UserlessPlaceObjectAbility;
                if (placeAbility != null)
                {
                    buildAbilities.Add(placeAbility);
                }
            }

            // List.Sort with no comparer uses the default comparison of
            // UserlessPlaceObjectAbility.
            buildAbilities.Sort();
            return buildAbilities;
        }

        /// <summary>
        /// Trade data from another day is not returned, so the caller starts that day fresh.
        /// </summary>
        public TradeSaveData GetTradeSaveData(int day)
        {
            return (mTradeSaveData != null && mTradeSaveData.Day == day) ? mTradeSaveData : null;
        }

        public void SetTradeSaveData(TradeSaveData data, int day)
        {
            data.Day = day;
            mTradeSaveData = data;
        }

        /// <summary>
        /// A name with no saved entry reports 1 remaining.
        /// </summary>
        public int GetTradeCountRemaining(string tradeName)
        {
            if (mTradeSaveData != null)
            {
                int remaining = 0;
                if (mTradeSaveData.SavedTrades.TryGetValue(tradeName, out remaining))
                {
                    return remaining;
                }
            }

            // Otherwise this is the first time we are seeing this name.
            return 1;
        }

        /// <summary>
        /// Only names already in SavedTrades are decremented. Unknown names are not added and
        /// return 1.
        /// </summary>
        public int MarkTradeAsUsed(string tradeName)
        {
            if (mTradeSaveData != null && mTradeSaveData.SavedTrades.ContainsKey(tradeName))
            {
                int leftOver = mTradeSaveData.SavedTrades[tradeName] - 1;
                mTradeSaveData.SavedTrades[tradeName] = leftOver;
                return leftOver;
            }

            return 1;
        }

        /// <summary>
        /// On a new town, everything already known is recorded as AddedAndLearnedOld so nothing
        /// shows as new at the start. On a restore, NewAbilityCount is recounted from the saved
        /// map.
        /// </summary>
        private void InitializeAbilityHistory()
        {
            // if we already loaded the ability history from the game, we do nothing
            if (mAbilityHistoryMap == null)
            {
                mAbilityHistoryMap = new Dictionary<string, AbilityHistory>();
                // Everything known when the town starts is treated as already seen
                foreach (HashSet<UserlessAbility> abilityCategory in mTownAbilities.Values)
                {
                    foreach (UserlessAbility abilitySet in abilityCategory)
                    {
                        mAbilityHistoryMap[abilitySet.AssetPath] = AbilityHistory.AddedAndLearnedOld;
                    }
                }

                NewAbilityCount = 0;

                // Recalculate everything again.
                RecalculateTownAbilities();
            }
            else
            {
                NewAbilityCount = 0;

                // We need to recalculate how many new abilities that there are
                foreach (AbilityHistory value in mAbilityHistoryMap.Values)
                {
                    if (value == AbilityHistory.AddedAndLearnedNew)
                    {
                        ++NewAbilityCount;
                    }
                }
                
                if (NewAbilityCount > 0)
                {
                    Services.EventsManager.TriggerDelayedEvent(GlobalEventType.kNewTownAbilitiesDetected);
                }
            }
        }

        /// <summary>
        /// A new member adds its rank to the total. Registering a member already present recomputes
        /// the total from every member: ranks 2 and 1 give 3 until one of them re-registers.
        /// </summary>
        public void RegisterTownTalent(ProfessionComponent profComp, TalentDefinition definition, int rank)
        {
            string assetPath = definition.AssetPath;
            TownTalentRank townTalent;

            if (!mTownTalents.TryGetValue(assetPath, out townTalent))
            {
                townTalent = new TownTalentRank(assetPath);
                mTownTalents.Add(assetPath, townTalent);
            }


            // If this is a character that we don't know about, we can update our rank by simply adding to it
            if (!townTalent.CurrentMembers.Contains(profComp))
            {
                townTalent.CurrentMembers.Add(profComp);
                townTalent.CachedRank += rank;
            }
            else
            {
                // Find if we need to update our town wide rank and update it
                townTalent.CachedRank = 0;

                foreach (ProfessionComponent profEntry in townTalent.CurrentMembers)
                {
                    townTalent.CachedRank += profEntry.GetTalentRank(assetPath);
                }
            }
        }

        /// <summary>
        /// Returns 0 when nothing is registered for the talent. The RegisterWithTown check only
        /// logs a warning.
        /// </summary>
        public int GetTownTalentRank(TalentDefinition definition)
        {
            string assetPath = definition.AssetPath;

            
            // Are we trying to get values for people who aren't supposed to have these talent ranks assigned?
            // (or just a missing talent?)
            if (!definition.RegisterWithTown)
            {
                Debug.LogWarning("Trying to get town talent rank for " + assetPath + " when that talent doesn't register with the town");
            }

            TownTalentRank townTalent;
            if (!mTownTalents.TryGetValue(assetPath, out townTalent))
            {
                return 0;
            }

            return townTalent.CachedRank;

        }

        /// <summary>
        /// kTownDirectiveChanged fires only when the directive actually changes.
        /// </summary>
        public void SetTownDirective(WorkDirective newDirective)
        {
            if (mCurrentWorkDirective != newDirective)
            {
                mCurrentWorkDirective = newDirective;
                Services.EventsManager.TriggerDelayedEvent(GlobalEventType.kTownDirectiveChanged);
            }
        }

        //-------------------------------------------------------
        // Functions related to BoundsCalculator
        TownBoundsCalculator mBoundsCalculator;

        public void SetBoundsCalculator(TownBoundsCalculator calculator)
        {
            mBoundsCalculator = calculator;
        }

        public void RecalculateBoundsImmediately()
        {
            if(mBoundsCalculator != null)
            {
                mBoundsCalculator.RecalcTownBounds();
            }
        }

        /// <summary>
        /// SetBoundsCalculator must have been called before this.
        /// </summary>
        public IEnumerable<Vector3> GetBoundaryPoints()
        {
            return mBoundsCalculator.BoundaryPoints;
        }
        //-------------------------------------------------------

        public void OnEvent(GlobalEventType eventType, BaseEventData eventData)
        {
            switch (eventType)
            {
                case GlobalEventType.kProfLevelOrTalentsChanged:
                    {
                        UpdateProfHistory();
                        break;
                    }
                case GlobalEventType.kTraitLearned:
                case GlobalEventType.kGlobalAssetUnlocked:
                    {
                        RecalculateTownAbilities();
                        break;
                    }
                case GlobalEventType.kPostLevelLoadComplete:
                    {
                        // Only after the level is loaded can we actually calculate if things are new or not
                        mIsLevelLoaded = true;
                        // This must come after mIsLevelLoaded is set, because
                        // RecalculateTownAbilities returns early until then.
                        InitializeAbilityHistory();
                        Services.EventsManager.TriggerDelayedEvent(GlobalEventType.kTownDecorationsChanged);
                        break;
                    }
                // Any placed object counts as the starting camp. The listener exists only during
                // camp placement and is removed below after the first event.
                case GlobalEventType.kObjectPlaced:
                    mStartingCampPlaced = true;
                    ObjectIdEventData eData = eventData as ObjectIdEventData;
                    mStartingCampId = eData.ObjectId;
                    
                    #region Verify Start Location
                    GameObject CampObj = Services.ObjectManager.GetObject(mStartingCampId);  //If we got an event for an object being placed, it had better be there now
					if (CampObj != null)
					{
						mStartingCampLocation = CampObj.transform.position;  //Get where it got put
                    }
                    #endregion
                     Services.EventsManager.RemoveListener(GlobalEventType.kObjectPlaced, this.gameObject.GetInstanceID());
                    break;
            }
        }
    }
}
