/*
 * Schedules attack scenarios for a level and can spawn one optional boss character once the level
 * finishes loading. Scenario choice follows ChooseOption: weighted random, walking the list in
 * order then random, or walking it once and then stopping. The walking index is persisted.
 * TrySpawnScenario gates each attempt on the boss and the day count. It then builds routing test
 * data once per attempt, from the boss or this object towards a list of town points or the town
 * boundary. The base scheduler's spawn logic then uses that data.
 */
using System;
using Assets.Scripts.Components.Scenarios;
using Assets.Scripts.LevelInitialization;
using Assets.Scripts.Service;
using Assets.Scripts.Service.Events;
using Assets.Scripts.Service.Persistence;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Assets.Scripts.Components.Combat
{
    public class LevelAttackScheduler : LevelEventScheduler, IGlobalEventHandler
    {
        public enum ScenarioChooseOption
        {
            RandomWeighted,
            IncrementalThenRandom,
            IncrementalUntilCompleted
        }

        [Header("If you don't want a boss, leave FirstSpawn null, but be sure to set a location in firstSpawnLocations")]
        public CharacterSpawnPoint FirstSpawn;
        /// <summary>
        /// Candidate positions for the boss. The first entry is also the routing start when neither
        /// the boss nor this object is available.
        /// </summary>
        public Transform[] FirstSpawnLocations;

        public int DaysBeforeFirstScenario;
        public float WeightDoNothing;

        [Header("Test for boss connected to player town")]
        [Tooltip("There must be a path between the boss and at least one these test path points before spawning can happen. Leave empty to avoid the check")]
        [System.ComponentModel.DefaultValue(TestPositionListType.UseListOfTransforms)]
        public TestPositionListType TownRoutableTestType = TestPositionListType.UseListOfTransforms;

        public ScenarioChooseOption ChooseOption;

		public Transform[] TestPathPoints;

        [PersistedField]
        protected long mFirstSpawnId;
        /// <summary>
        /// Position in ScenarioWeights for the incremental options; it advances on each incremental
        /// pick and is persisted.
        /// </summary>
        [PersistedField]
        protected int mCurrentlyRunningScenarioIndex;

        /// <summary>
        /// Cached per spawn attempt; TrySpawnScenario clears it so each attempt works from fresh
        /// routing data.
        /// </summary>
        private ScenarioTestData mTestData;

        private void Start()
        {
            // A nonzero persisted boss id means the boss was already spawned, so a loaded level
            // does not spawn a second one.
            if ( mFirstSpawnId == 0 && FirstSpawn != null )
            {
                Services.EventsManager.AddListener( GlobalEventType.kPostLevelLoadComplete, gameObject, 0 );
            }
        }

        //=========================================================
        //=========================================================
        public override bool IsParticipant( long id )
        {
            // The boss counts as a participant as well as whatever the base scheduler tracks.
            return base.IsParticipant( id ) || mFirstSpawnId == id;
        }

        //=========================================================
        //=========================================================
        protected override ScenarioDefinition ChooseNextScenario( ScenarioTestData testData )
        {
            ScenarioDefinition chosenScenario = null;
            switch ( ChooseOption )
            {
                case ScenarioChooseOption.RandomWeighted:
                    chosenScenario = GetRandomScenario( testData, ScenarioWeights, WeightDoNothing );
                    break;
                case ScenarioChooseOption.IncrementalThenRandom:
                    // With three entries, IncrementalThenRandom returns entries 0, 1 and 2 on the
                    // first three calls, then weighted random from the fourth call on.
                    if ( mCurrentlyRunningScenarioIndex >= ScenarioWeights.Length )
                    {
                        chosenScenario = GetRandomScenario( testData, ScenarioWeights, WeightDoNothing );
                    }
                    else
                    {
                        chosenScenario = ScenarioWeights[mCurrentlyRunningScenarioIndex].Scenario;
                        ++mCurrentlyRunningScenarioIndex;
                    }
                    break;
                case ScenarioChooseOption.IncrementalUntilCompleted:
                    // Once every entry has been used, this option returns null.
                    if ( mCurrentlyRunningScenarioIndex < ScenarioWeights.Length )
                    {
                        chosenScenario = ScenarioWeights[mCurrentlyRunningScenarioIndex].Scenario;
                        ++mCurrentlyRunningScenarioIndex;
                    }
                    break;
            }
            return chosenScenario;
        }

        //=========================================================
        //=========================================================
        protected override bool TrySpawnScenario()
        {
            // always get new test data when trying to spawn
            mTestData = null;

            Services.UI.SetDebugText(UIService.DebuggerMessageType.LEVEL_EVENT_SCHEDULER, "Trying to spawn scenario for " + name, true);

            // make sure main spawn point exists
            if ( FirstSpawn != null && GetFirstSpawn() == null ) {
                Services.UI.SetDebugText(UIService.DebuggerMessageType.LEVEL_EVENT_SCHEDULER, "Spawn failed: Could not find main spawn", true);
                return false;
            }

            // check day range
            if ( DaysBeforeFirstScenario > Services.DateTime.Days )
            {
                Services.UI.SetDebugText(UIService.DebuggerMessageType.LEVEL_EVENT_SCHEDULER, "Spawn failed: Current days less than days before first scenario", true);
                return false;
            }

            //add in path-to-town checks
            mTestData = GetScenarioTestData();

            // The test data built above is cached, so GetScenarioTestData returns the same object
            // for the rest of this attempt.
            return base.TrySpawnScenario();
        }

        //=========================================================
        //=========================================================
        protected override Vector3 GetLocationToSpawn( ScenarioDefinition chosenScenario, ScenarioTestData testData )
        {
            return chosenScenario.ChooseSpawnLocation(testData, testData.GetClosestPosToPlayerTown());
        }

        //=========================================================
        //=========================================================
        protected override ScenarioTestData GetScenarioTestData()
        {
            if ( mTestData == null ) {
                mTestData = base.GetScenarioTestData();
                // Routing starts from the boss when one is configured, otherwise from this object.
                // If the boss is configured but gone, it falls back to the first boss spawn
                // location.
                GameObject routingCheckStart = FirstSpawn != null ? GetFirstSpawn() : gameObject;
                Transform overloadRouteCheckPoint = routingCheckStart != null ? routingCheckStart.transform : FirstSpawnLocations[0];
                // Any other test type sets no town test points.
                if ( TownRoutableTestType == TestPositionListType.UseListOfTransforms ) {
                    mTestData.SetPlayerTownTestPoints( overloadRouteCheckPoint.position, TestPathPoints );
                }
                else if ( TownRoutableTestType == TestPositionListType.UseTownBoundary ) {
                    mTestData.SetPlayerTownTestPoints( overloadRouteCheckPoint.position, Services.Town.GetBoundaryPoints() );
                }
            }
            return mTestData;
        }

        //=========================================================
        //=========================================================
        protected GameObject GetFirstSpawn()
        {
            return Services.ObjectManager.GetObject(mFirstSpawnId);
        }

        public override GameObject GetInteractionTarget()
        {
            GameObject target = GetFirstSpawn();
            // Falls back to the scheduler itself when the boss is not present.
            return target == null ? gameObject : target;
        }

        //=========================================================
        //=========================================================
        protected virtual void TrySpawnFirstSpawn()
        {
            if ( FirstSpawn != null && FirstSpawnLocations != null && FirstSpawnLocations.Length > 0 )
            {
                // Random.Range with integer bounds excludes the upper bound, so every index from 0
                // to Length-1 can be picked.
                Transform spawnLoc = FirstSpawnLocations[UnityEngine.Random.Range( 0, FirstSpawnLocations.Length )];
                Vector3 targetPosition;
                // Searches within 10 units of the chosen location. On failure the id stays zero,
                // so the boss is not spawned.
                if ( !TerrainService.GetClosestRoutablePosition(spawnLoc.position, 10.0f, out targetPosition ) )
                {
                    Debug.LogWarning( "Unable to spawn a first character for " + name + " location = " + spawnLoc.position, gameObject );
                }
                else {
                    GameObject instance = FirstSpawn.Spawn( ( int )FirstSpawn.PremadeId, targetPosition, spawnLoc.rotation );
                    mFirstSpawnId = Utils.GetObjectId( instance );
                }
            }
        }

        //=========================================================
        //=========================================================
        public void OnEvent( GlobalEventType eventType, BaseEventData eventData )
        {
            if ( eventType == GlobalEventType.kPostLevelLoadComplete )
            {
                TrySpawnFirstSpawn();
            }
        }
    }
}
