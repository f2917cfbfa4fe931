/*
 * Spawns groups of NPCs for scenarios, either on day and night transitions or on daily alarms, and
 * keeps track of the spawned characters. LevelEventScheduler is an abstract base that registers
 * with the scenario service while Active. On each transition it first lets the running scenario
 * decide whether to end, then may ask the subclass's ChooseNextScenario for a new one, spawn its
 * members and hand them to the definition. MerchantScheduler works on its own from two daily
 * alarms: arrival spawns at most one character and makes it this object's owner, and departure
 * queues a leave interaction on the spawns. PeaceNegotiatorScenario is a definition that gates
 * availability on professions and placed buildings, and registers each spawned member as an envoy.
 */
using Scenario = Assets.Scripts.Components.Combat.Scenario;
using Assets.Scripts.LevelInitialization;
using Assets.Scripts.HelperClasses;
using Assets.Scripts.Service;
using Assets.Scripts.Service.Events;
using Assets.Scripts.Service.Persistence;
using static Assets.Scripts.Service.ScenarioManager;
using System;
using Assets.Scripts.Interactions;
using Assets.Scripts.Service.DateTime;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.EventSystems;
using System.Collections.Generic;
using System.ComponentModel;
using Assets.Scripts.Components.Professions;
using Assets.Scripts.Components.Catalog;
using Assets.Scripts.Components.CharacterDescription;

namespace Assets.Scripts.Components.Scenarios
{
    /// <summary>
    /// Registration with Services.Scenarios depends on two things: Unity enable state and mStatus.
    /// Subclasses supply only ChooseNextScenario, and may override the spawn, location and
    /// transition steps.
    /// </summary>
    public abstract class LevelEventScheduler : MonoBehaviour, IScenarioScheduler, IPersistable
    {
        /// <summary>
        /// Stays -1 until AddScheduler returns an id. The stored id is passed back on each
        /// re-registration and is persisted, so a loaded scheduler asks for the same id again.
        /// </summary>
        [PersistedField]
        [DefaultValue(-1)]
        private int mId = -1;

        /// <summary>
        /// Inspector-edited entry. Weight is only relative, and it is compared against the other
        /// available entries and a do-nothing weight in GetRandomScenario.
        /// </summary>
        [Serializable]
        public struct ScenarioWeightPair
        {
            public ScenarioDefinition Scenario;
            public float Weight;

            public ScenarioWeightPair(ScenarioDefinition scenarioDefinition, float weight)
            {
                Scenario = scenarioDefinition;
                Weight = weight;
            }
        }

        /// <summary>
        /// Only Active schedulers are registered with the scenario service; Paused and Ended both
        /// deregister in the same way.
        /// </summary>
        public enum Status
        {
            Active = 0,
            Paused,
            Ended
        }

        /// <summary>
        /// Chooses what GetScenarioTestData builds; DoNotTest makes it return null.
        /// </summary>
        public enum TestPositionListType
        {
            DoNotTest = 0,
            UseListOfTransforms = 2,
            UseTownBoundary
        }

        public ScenarioWeightPair[] ScenarioWeights;
        /// <summary>
        /// ScenarioSpawnPoints is read only when this is UseListOfTransforms.
        /// </summary>
        public TestPositionListType ScenarioSpawnTestType = TestPositionListType.UseListOfTransforms;
        public Transform[] ScenarioSpawnPoints;
        /// <summary>
        /// These two flags gate only new spawn attempts; a running scenario can still end on a
        /// transition whose flag is false.
        /// </summary>
        public bool SpawnAtDawn = false;
        public bool SpawnAtNight = true;

        /// <summary>
        /// Tracker name of the running scenario; null or empty means none. It is resolved back
        /// through ScenarioWeights, so a persisted name that no longer appears there reads as no
        /// scenario.
        /// </summary>
        [PersistedField]
        protected string mCurrentlyRunningScenarioName;

        /// <summary>
        /// One-shot latch for TryTriggerScenarioMessage.
        /// </summary>
        [PersistedField]
        protected bool mHasTriggeredScenarioMessage;

        /// <summary>
        /// A Paused or Ended scheduler is not re-registered when the component is re-enabled.
        /// </summary>
        private void OnEnable()
        {
            if (mStatus == Status.Active)
            {
                mId = Services.Scenarios.AddScheduler(this, mId);
            }                       
        }

        /// <summary>
        /// Deregisters whatever the status, so disabling always removes the scheduler from the
        /// service.
        /// </summary>
        private void OnDisable()
        {
            Services.Scenarios.RemoveScheduler(this);
        }

        private void OnDestroy()
        {
            // Deregistration is skipped while Services.IsShuttingDown is set.
            if (!Services.IsShuttingDown)
            {
                Services.Scenarios.RemoveScheduler(this);
            }
        }
        
        /// <summary>
        /// Setting the same status again does nothing, so Active cannot register twice through this
        /// path; moving to Active re-registers with the stored mId.
        /// </summary>
        public void SetStatus(Status newStatus)
        {
            if (mStatus != newStatus)
            {
                mStatus = newStatus;
                switch (mStatus)
                {
                    case Status.Active:
                        mId = Services.Scenarios.AddScheduler(this, mId);                        
                        break;

                    case Status.Paused:
                    case Status.Ended:
                        Services.Scenarios.RemoveScheduler(this);
                        break;
                }
            }            
        }

        [PersistedField]
        [DefaultValue(Status.Active)]
        private Status mStatus = Status.Active;

        /// <summary>
        /// Object ids of spawned members. SpawnMember appends to it, OnRestore prunes it,
        /// ForceRemoveAllSpawns clears it, and the definition's StartScenario receives it.
        /// </summary>
        [PersistedField]
        protected List<long> mCurrentlySpawned = new List<long>();

        public Status CurrentStatus
        {
            get { return mStatus; }
        }

        public virtual int NumSpawned
        {
            get { return mCurrentlySpawned.Count; }
        }

        public int Id { get { return mId; } }

        /// <summary>
        /// After a load, re-links each member that still resolves to this scheduler through
        /// ScenarioMemberComponent and drops ids whose objects are gone. Removal happens in a
        /// second loop because changing a List inside its own foreach throws
        /// InvalidOperationException.
        /// </summary>
        protected virtual void OnRestore()
        {
            List<long> removeList = new List<long>();
            foreach (var spawned in mCurrentlySpawned)
            {
                var character = Services.ObjectManager.GetObject(spawned);
                if (character != null)
                {
                    character.GetOrAddComponent<ScenarioMemberComponent>().SetParticipant(this);
                }
                else
                {
                    removeList.Add(spawned);
                }
            }

            foreach (var remove in removeList)
            {
                mCurrentlySpawned.Remove(remove);
            }
        }
        
        /// <summary>
        /// Linear search over the spawned ids.
        /// </summary>
        public virtual bool IsParticipant(long id)
        {
            return mCurrentlySpawned.Contains(id);
        }

        /// <summary>
        /// A spawn is tried only when both SpawnAtDawn and allowSpawning are true; for example,
        /// with SpawnAtDawn false a running scenario may still end here, but nothing new starts.
        /// </summary>
        public virtual ScenarioResult OnDay(bool allowSpawning)
        {
            return OnTransition(SpawnAtDawn && allowSpawning);
        }

        public virtual ScenarioResult OnNight(bool allowSpawning)
        {
            return OnTransition(SpawnAtNight && allowSpawning);
        }

        /// <summary>
        /// Running scenario whose OnTransition returns false: returns ContinuingButNotSpawned and
        /// never spawns. Returns true: the scenario ends and a spawn may follow. With no running
        /// scenario and canTrySpawn false the result is None. A successful spawn gives
        /// SpawnedAndBlockOthers or SpawnedButDoNotBlockOthers; a failed one gives None.
        /// </summary>
        protected virtual ScenarioResult OnTransition(bool canTrySpawn)
        {
            var currentScenario = GetCurrentScenario();
            if (currentScenario != null)
            {
                if (currentScenario.OnTransition(this, false))
                {
                    currentScenario.EndScenario(this);
                    // Cleared before any spawn attempt, so if that attempt fails
                    // GetCurrentScenario reports no scenario.
                    mCurrentlyRunningScenarioName = string.Empty;
                }
                else
                {
                    return ScenarioResult.ContinuingButNotSpawned;
                }
            }

            if (canTrySpawn)
            {
                var bSpawned = TrySpawnScenario();

                // if we spawned an immediate end scenario then a second spawn can occur
                // CurrentScenario may be updated so check again
                if (bSpawned == true)
                {
                    // Read again because StartScenario records the new tracker name.
                    currentScenario = GetCurrentScenario();
                    if (currentScenario != null)
                    {
                        // Such a scenario ends at once. The blocking flag is still read from the
                        // definition that just ended, so it can block others this transition.
                        if (currentScenario.EndCondition == ScenarioDefinition.EndConditionType.ImmediatelyAfterSpawn)
                        {
                            currentScenario.EndScenario(this);
                            mCurrentlyRunningScenarioName = string.Empty;
                        }

                        if (currentScenario.BlocksOtherScenarios)
                        {
                            return ScenarioResult.SpawnedAndBlockOthers;
                        }
                    }

                    // Also reached when the recorded tracker name does not resolve through
                    // ScenarioWeights.
                    return ScenarioResult.SpawnedButDoNotBlockOthers;
                }
            }

            return ScenarioResult.None;
        }

        /// <summary>
        /// Exact, case-sensitive match on TrackerName; with duplicate names the first entry wins.
        /// Returns null for an empty name or no match.
        /// </summary>
        public ScenarioDefinition GetCurrentScenario()
        {
            if (!string.IsNullOrEmpty(mCurrentlyRunningScenarioName))
            {
                foreach (var pair in ScenarioWeights)
                {
                    if (mCurrentlyRunningScenarioName.Equals(pair.Scenario.TrackerName))
                    {
                        return pair.Scenario;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Needs a running scenario, because the result of GetCurrentScenario is used without a
        /// null check. The message fires at most once while the latch stays set.
        /// </summary>
        public void TryTriggerScenarioMessage(GameObject triggerer)
        {
            if (!mHasTriggeredScenarioMessage)
            {
                GetCurrentScenario().TriggerTownMessage(triggerer);
                mHasTriggeredScenarioMessage = true;
            }
        }

        #region Spawn Chance Code
        /// <summary>
        /// Returns null for DoNotTest and for any value not listed in the switch.
        /// </summary>
        protected virtual ScenarioTestData GetScenarioTestData()
        {
            switch (ScenarioSpawnTestType)
            {
                case TestPositionListType.UseListOfTransforms:
                    return new ScenarioTestData(this, ScenarioSpawnPoints);
                    
                case TestPositionListType.UseTownBoundary:
                    return new ScenarioTestData(this, Services.Town.GetBoundaryPoints());
            }

            return null;
        }

        /// <summary>
        /// The same test data object is shared by the choice, the availability recheck and
        /// StartScenario. The recheck guards against a ChooseNextScenario that returns an
        /// unavailable definition. Each failure posts debug text and returns false.
        /// </summary>
        protected virtual bool TrySpawnScenario()
        {
            var  scenarioTestData = GetScenarioTestData();
            ScenarioDefinition chosenScenario = ChooseNextScenario(scenarioTestData);
            if (chosenScenario == null)
            {
                Services.UI.SetDebugText(UIService.DebuggerMessageType.LEVEL_EVENT_SCHEDULER, "Spawn failed: No Chosen Scenario", true);
                return false;
            }
            Services.UI.SetDebugText(UIService.DebuggerMessageType.LEVEL_EVENT_SCHEDULER, "Trying to spawn for scenario: " + chosenScenario.TrackerName, true);

            if (!chosenScenario.IsAvailable(scenarioTestData))
            {
                Services.UI.SetDebugText(UIService.DebuggerMessageType.LEVEL_EVENT_SCHEDULER, "Spawn failed: Chosen Scenario " + chosenScenario.TrackerName + " is not available", true);
                return false;
            }

            return StartScenario(chosenScenario, scenarioTestData);
        }

        /// <summary>
        /// The scheduler's own position is the reference point; Vector3.negativeInfinity means no
        /// location was found.
        /// </summary>
        protected virtual Vector3 GetLocationToSpawn(ScenarioDefinition chosenScenario, ScenarioTestData testData)
        {
            return chosenScenario.ChooseSpawnLocation(testData, transform.position);
        }

        /// <summary>
        /// EnsureTested runs before a location is chosen so the definition works on tested
        /// positions. The ScenarioTestData parameter is dereferenced, so it must not be null here.
        /// </summary>
        protected virtual bool StartScenario(ScenarioDefinition chosenScenario, ScenarioTestData testData)
        {
            testData.EnsureTested();
            var spawnLocation = GetLocationToSpawn(chosenScenario, testData);
            // object.Equals compares components exactly. Vector3's == subtracts the vectors, and
            // infinity minus infinity is NaN, so == would never match this sentinel.
            if (object.Equals(spawnLocation, Vector3.negativeInfinity))
            {
                Services.UI.SetDebugText(UIService.DebuggerMessageType.LEVEL_EVENT_SCHEDULER, "Spawn failed: No spawn location found", true);
                return false;
            }

            // Unity's int Random.Range excludes its maximum, so the +1 makes MaxNumToSpawn
            // inclusive; for example, Min 2 and Max 4 gives 2, 3 or 4. A result of 0 spawns
            // nothing, leaves the name unset and returns false.
            var numToSpawn = UnityEngine.Random.Range(chosenScenario.MinNumToSpawn, chosenScenario.MaxNumToSpawn + 1);
            var bSpawned = false;
            for (var i = 0; i < numToSpawn; i++)
            {
                // Each member picks its own random spawner from PossibleSpawners.
                var spawnPoint = chosenScenario.PossibleSpawners[UnityEngine.Random.Range(0, chosenScenario.PossibleSpawners.Length)];
                var spawnedCharacter = SpawnMember(spawnPoint, spawnLocation);

                chosenScenario.SetupSpawnedCharacter(this, spawnedCharacter);
                bSpawned = true;
            }

            var result = false;
            if (bSpawned)
            {
                // The name is recorded before the definition's StartScenario runs, and it stays
                // set even if that call returns false.
                mCurrentlyRunningScenarioName = chosenScenario.TrackerName;
                result = chosenScenario.StartScenario(this, spawnLocation, mCurrentlySpawned);
            }

            return result;
        }

        /// <summary>
        /// Yaw is a whole degree from 0 to 359. The spawner supplies its own premade id. The id is
        /// recorded and the member is linked back before the definition's setup runs.
        /// </summary>
        protected virtual GameObject SpawnMember(BaseSpawnPoint spawner, Vector3 spawnLocation)
        {
            var randomYRot = UnityEngine.Random.Range(0, 360);
            var spawnedObj = spawner.Spawn(spawner.GetPremadeId(), spawnLocation, Quaternion.Euler(0, randomYRot, 0f));
            Services.UI.SetDebugText(UIService.DebuggerMessageType.LEVEL_EVENT_SCHEDULER, "Spawn successful: Adding character " + spawnedObj, true);
            mCurrentlySpawned.Add(spawnedObj.GetObjectId());
            spawnedObj.GetOrAddComponent<ScenarioMemberComponent>().SetParticipant(this);

            return spawnedObj;
        }
        #endregion

        #region Common Call Ons

        /// <summary>
        /// The base version returns the scheduler's own object; subclasses can override it.
        /// </summary>
        public virtual GameObject GetInteractionTarget()
        {
            return gameObject;
        }

        /// <summary>
        /// A null definition does nothing. Ids whose objects no longer resolve are skipped but kept
        /// in the list. Each queued interaction targets the member itself at MAX_DEATH priority.
        /// </summary>
        public virtual void PushOnAllSpawns(InteractionAssetDefinition interactionDef, Vector3 location)
        {
            if (interactionDef != null)
            {
                foreach (long spawnId in mCurrentlySpawned)
                {
                    var spawnedObj = Services.ObjectManager.GetObject(spawnId);
                    if (spawnedObj != null)
                    {
                        interactionDef.Queue(new InteractionData(spawnedObj, spawnedObj, Interaction.InteractionPriority.MAX_DEATH, location), true);
                    }
                }
            }
        }

        /// <summary>
        /// Unlinks every member that still resolves and has a ScenarioMemberComponent, then drops
        /// every id, including those that no longer resolve.
        /// </summary>
        public void ForceRemoveAllSpawns()
        {
            foreach (long spawnId in mCurrentlySpawned)
            {
                var spawnedObj = Services.ObjectManager.GetObject(spawnId);
                if (spawnedObj != null)
                {
                    var memberComp = spawnedObj.GetComponent<ScenarioMemberComponent>();
                    if (memberComp != null)
                    {
                        memberComp.SetParticipant(null);
                    }
                }
            }

            mCurrentlySpawned.Clear();
        }

        /// <summary>
        /// Does nothing when no scenario is running.
        /// </summary>
        public void ForceEndCurrentScenario()
        {
            var scenario = GetCurrentScenario();
            if (scenario != null)
            {
                scenario.EndScenario(this);
                mCurrentlyRunningScenarioName = string.Empty;
            }
        }

        #region Debugging Helper Functions

        /// <summary>
        /// Matches names case-insensitively, unlike GetCurrentScenario. It skips ChooseNextScenario
        /// and the IsAvailable check and goes straight to StartScenario.
        /// </summary>
        public bool DebugForceStartScenario(string scenarioName)
        {
            var scenarioData = GetScenarioTestData();
            foreach (var scenarioWeightPair in ScenarioWeights)
            {
                if (scenarioWeightPair.Scenario.TrackerName.Equals(scenarioName,StringComparison.OrdinalIgnoreCase))
                {
                    return StartScenario(scenarioWeightPair.Scenario, scenarioData);
                }
            }
                
            return false;
        }

        /// <summary>
        /// Names are returned in ScenarioWeights order, duplicates included.
        /// </summary>
        public List<string> GetAllScenarioNames()
        {
            var output = new List<string>();
            foreach (var scenarioWeightPair in ScenarioWeights)
            {
                output.Add(scenarioWeightPair.Scenario.TrackerName);
            }

            return output;
        }

        #endregion

        #endregion

        #region Helper Functions

        /// <summary>
        /// Only available scenarios become options. String.Empty is added as a do-nothing option
        /// with weightDoNothing; if it is picked, the `as` cast yields null, which callers treat
        /// the same as no scenario.
        /// </summary>
        public static ScenarioDefinition GetRandomScenario(ScenarioTestData testData, IEnumerable<ScenarioWeightPair> scenarios, float weightDoNothing)
        {
            var scenarioWeightSelector = new WeightedRandomSelector();
            foreach (var scenarioWeight in scenarios)
            {
                if (scenarioWeight.Scenario.IsAvailable(testData))
                {
                    scenarioWeightSelector.AddWeightedOption(scenarioWeight.Scenario, scenarioWeight.Weight);
                }
            }
            scenarioWeightSelector.AddWeightedOption(String.Empty, weightDoNothing);
            return scenarioWeightSelector.ChooseWeightedRandom() as ScenarioDefinition;
        }

        #endregion

        #region IScenarioScheduler Requirements

        // ReSharper disable once ConvertToAutoProperty
        string IScenarioScheduler.name => name;

        // ReSharper disable once ConvertToAutoProperty
        GameObject IScenarioScheduler.gameObject => this.gameObject;

        /// <summary>
        /// Subclass contract: return null to skip spawning. testData is null when
        /// ScenarioSpawnTestType is DoNotTest.
        /// </summary>
        protected abstract ScenarioDefinition ChooseNextScenario(ScenarioTestData testData);
        #endregion
    }

    /// <summary>
    /// Separate from LevelEventScheduler: it is driven by two daily alarms rather than the scenario
    /// service, and at most one character at a time owns this object.
    /// </summary>
    public class MerchantScheduler : MonoBehaviour, IPersistable, IGlobalEventHandler
    {
        [PersistedField] private List<long> mCurrentlySpawned = new List<long>();
        /// <summary>
        /// Guid of the character that last became owner. The next arrival respawns that same
        /// character while it qualifies; OnEvent clears it.
        /// </summary>
        [PersistedField] private Guid mPreviouslySpawnedId = Guid.Empty;
        [PersistedField] private string mCurrentlyRunningScenarioName;
        /// <summary>
        /// Position in PossibleScenarios for the incremental choose options. It goes up by one per
        /// choice and is not reset in this class.
        /// </summary>
        [PersistedField] private int mCurrentlyRunningScenarioIndex;
        [PersistedField] private bool mHasTriggeredScenarioMessage;
        /// <summary>
        /// Null until Start or OnRestore creates the alarm, so Start only creates alarms that are
        /// still missing.
        /// </summary>
        [PersistedField] private PersistedAlarmHandle mArriveAlarm;
        [PersistedField] private PersistedAlarmHandle mLeaveAlarm;

        /// <summary>
        /// Hours are passed straight to SetAlarmForTime.
        /// </summary>
        public float ArriveHour = 9.0f;
        public float LeaveHour = 18.0f;
        public Transform CenterTransform;
        public Scenario.ScenarioChooseOption ChooseScenarioOption;
        public Scenario[] PossibleScenarios;
        public Transform[] TestPathPoints;
        public InteractionAssetDefinition LeaveInteraction;

        /// <summary>
        /// Persisted handles rebind to the callbacks here, and a handle that fails to restore is
        /// replaced with a fresh alarm. Null handles are left for Start to create.
        /// </summary>
        private void OnRestore()
        {
            if (mArriveAlarm != null && !mArriveAlarm.Restore(gameObject , OnArriveHour))
            {
                mArriveAlarm = new PersistedAlarmHandle(Services.AlarmService.SetAlarmForTime(gameObject, 
                    name + " Merchant Scheduler On Arrive", ArriveHour, OnArriveHour));
            }

            if (mLeaveAlarm != null && !mLeaveAlarm.Restore(gameObject, OnLeaveHour))
            {
                mLeaveAlarm = new PersistedAlarmHandle(Services.AlarmService.SetAlarmForTime(gameObject, 
                    name + " Merchant Scheduler On Leave", LeaveHour, OnLeaveHour));
            }
        }

        private void Start()
        {
            if (mArriveAlarm == null)
            {
                mArriveAlarm = new PersistedAlarmHandle(Services.AlarmService.SetAlarmForTime(gameObject, name + 
                    " Merchant Scheduler On Arrive", ArriveHour, OnArriveHour));
            }

            if (mLeaveAlarm == null)
            {
                mLeaveAlarm = new PersistedAlarmHandle(Services.AlarmService.SetAlarmForTime(gameObject, name + 
                    " Merchant Scheduler On Leave", LeaveHour, OnLeaveHour));
            }

            // Subscribes for OnEvent, which forgets a spawn that joins the player.
            Services.EventsManager.AddListener(GlobalEventType.kPlayerControllableCharacterAdded, gameObject, 0);
        }

        public bool HasActiveParticipants()
        {
            return mCurrentlySpawned.Count > 0;
        }

        public bool IsParticipant(long id)
        {
            return mCurrentlySpawned.Contains(id);
        }

        /// <summary>
        /// The alarm is re-armed first, so the next arrival is scheduled even when spawning is
        /// skipped. Without a BuildingComponent, a spawn is always tried.
        /// </summary>
        public void OnArriveHour()
        {
            mArriveAlarm = new PersistedAlarmHandle(Services.AlarmService.SetAlarmForTime(gameObject, name + 
                " Merchant Scheduler On Arrive", ArriveHour, OnArriveHour));

            var building = GetComponent<BuildingComponent>();
            if (building != null)
            {
                if (!building.IsConstructionComplete())
                {
                    return;
                }
            }

            TrySpawnScenario();
        }

        /// <summary>
        /// Re-armed first in the same way as OnArriveHour.
        /// </summary>
        public void OnLeaveHour()
        {
            mLeaveAlarm = new PersistedAlarmHandle(Services.AlarmService.SetAlarmForTime(gameObject, name + 
                " Merchant Scheduler On Leave", LeaveHour, OnLeaveHour));

            PushLeaveOnAllSpawns();
        }

        private void OnDestroy()
        {
            // Spawns are sent away on destroy, except while Services.IsShuttingDown is set.
            if (!Services.IsShuttingDown)
            {
                PushLeaveOnAllSpawns();
            }
        }

        /// <summary>
        /// Exact match on Name; the first match wins.
        /// </summary>
        public Scenario GetCurrentScenario()
        {
            if (!string.IsNullOrEmpty(mCurrentlyRunningScenarioName))
            {
                foreach (var possibleScenario in PossibleScenarios)
                {
                    if (mCurrentlyRunningScenarioName.Equals(possibleScenario.Name))
                    {
                        return possibleScenario;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// TrySpawnScenario resets the latch on each successful spawn, so each arrival can show its
        /// message once. It needs a resolvable current scenario.
        /// </summary>
        public void TryTriggerScenarioMessage(GameObject triggerer)
        {
            if (!mHasTriggeredScenarioMessage)
            {
                GetCurrentScenario().TriggerTownMessage(triggerer);
                mHasTriggeredScenarioMessage = true;
            }
        }

        #region Common Call Ons

        /// <summary>
        /// Each live spawn is flagged UNINSTANTIATED before its leave interaction is queued, and
        /// the ids are cleared even when LeaveInteraction is null. mPreviouslySpawnedId is kept, so
        /// the same character can be respawned later, and arrival clears the flag again.
        /// </summary>
        private void PushLeaveOnAllSpawns()
        {
            if (LeaveInteraction != null)
            {
                foreach (var spawnId in mCurrentlySpawned)
                {
                    var spawnedObj = Services.ObjectManager.GetObject(spawnId);
                    if (spawnedObj != null)
                    {
                        var character = Services.CharacterManager.GetCharacterDescription(spawnId);
                        character.SimpleDescription.Flags |= SimpleCharacterDescription.CharacterFlags.UNINSTANTIATED;
                        LeaveInteraction.Queue(new InteractionData(spawnedObj, spawnedObj, Interaction.InteractionPriority.MAX_DEATH), true);
                    }
                }
            }

            mCurrentlySpawned.Clear();
        }

        #endregion

        #region Spawn Chance Code

        /// <summary>
        /// Unlike the static LevelEventScheduler helper, no do-nothing option is added.
        /// </summary>
        protected Scenario GetRandomScenario()
        {
            var scenarioWeightSelector = new WeightedRandomSelector();
            foreach (var scenario in PossibleScenarios)
            {
                if (scenario.IsAvailable())
                {
                    scenarioWeightSelector.AddWeightedOption(scenario, scenario.Weight);
                }
            }

            return scenarioWeightSelector.ChooseWeightedRandom() as Scenario;
        }

        protected bool TrySpawnScenario()
        {
            // Nothing spawns unless some TestPathPoints entry is reachable from CenterTransform.
            // That transform is then the input for the spawn location.
            var path = Utils.GetFirstReacheableTransform(CenterTransform.position, TestPathPoints);
            if (path == null)
            {
                Services.UI.SetDebugText(UIService.DebuggerMessageType.MERCHANT_SCHEDULER, "Spawn failed: Could not find best path complete point to main spawn", true);
                return false;
            }

            // Get chosen scenarios
            Scenario chosenScenario = null;
            // IncrementalThenRandom and IncrementalUntilCompleted both take PossibleScenarios in
            // order, one per arrival; for example, with 3 scenarios, indexes 0, 1 and 2 are used,
            // then the first falls back to random and the second yields null every time after. The
            // index advances even if the spawn then fails.
            switch (ChooseScenarioOption)
            {
                case Scenario.ScenarioChooseOption.RandomWeighted:
                    chosenScenario = GetRandomScenario();
                    break;

                case Scenario.ScenarioChooseOption.IncrementalThenRandom:
                    if (mCurrentlyRunningScenarioIndex < PossibleScenarios.Length)
                    {
                        chosenScenario = PossibleScenarios[mCurrentlyRunningScenarioIndex];
                        mCurrentlyRunningScenarioIndex += 1;
                    }
                    else
                    {
                        chosenScenario = GetRandomScenario();
                    }
                        
                    break;

                case Scenario.ScenarioChooseOption.IncrementalUntilCompleted:
                    if (mCurrentlyRunningScenarioIndex < PossibleScenarios.Length)
                    {
                        chosenScenario = PossibleScenarios[mCurrentlyRunningScenarioIndex];
                        mCurrentlyRunningScenarioIndex += 1;
                    }
                        
                    break;
            }

            if (chosenScenario == null)
            {
                Services.UI.SetDebugText(UIService.DebuggerMessageType.MERCHANT_SCHEDULER, "Spawn failed: No Chosen Scenario", true);
                return false;
            }
            Services.UI.SetDebugText(UIService.DebuggerMessageType.MERCHANT_SCHEDULER, "Trying to spawn for scenario: " + chosenScenario.Name, true);

                // Ensure scenario is available
            if (!chosenScenario.IsAvailable())
            {
                Services.UI.SetDebugText(UIService.DebuggerMessageType.MERCHANT_SCHEDULER, "Spawn failed: Chosen Scenario " + chosenScenario.Name + " is not available", true);
                return false;
            }

            // The location is a Transform, and both its position and its rotation are used for the
            // spawn.
            var spawnLocation = chosenScenario.ChooseSpawnLocation(path);
            if (spawnLocation == null)
            {
                Services.UI.SetDebugText(UIService.DebuggerMessageType.MERCHANT_SCHEDULER, "Spawn failed: No spawn location found", true);
                return false;
            }

            // Same inclusive range as LevelEventScheduler, but any value above 0 spawns exactly
            // one character.
            var numToSpawn = UnityEngine.Random.Range(chosenScenario.MinNumToSpawn, chosenScenario.MaxNumToSpawn + 1);
            var bSpawned = false;
            if (numToSpawn > 0)
            {
                // The object must carry an OwnableObjectComponent, because the component is used
                // below without a null check.
                var ownableComp = GetComponent<OwnableObjectComponent>();

                // Spawn the NPCs
                //  with the first one being a unique character
                var prevSpawnId = mPreviouslySpawnedId;
                var spawnPoint = chosenScenario.PossibleSpawners[UnityEngine.Random.Range(0, chosenScenario.PossibleSpawners.Length)];
                // The previous character is reused only if its description exists, it is not DEAD,
                // and it is not in the player's faction. Clearing UNINSTANTIATED undoes the flag
                // set when it left.
                if (prevSpawnId != Guid.Empty)
                {
                    var previousSpawn = GlobalGameData.Instance.CharactersData.GetCharacterDescription(prevSpawnId);
                    if (previousSpawn != null && !previousSpawn.SimpleDescription.HasFlag(SimpleCharacterDescription.CharacterFlags.DEAD) 
                        && previousSpawn.Faction != Services.Factions.PlayerFactionType)
                    {
                        previousSpawn.SimpleDescription.Flags &= ~SimpleCharacterDescription.CharacterFlags.UNINSTANTIATED;

                        var spawnedObj = spawnPoint.Spawn(previousSpawn.PremadeId, spawnLocation.position, spawnLocation.rotation);
                        Services.UI.SetDebugText(UIService.DebuggerMessageType.MERCHANT_SCHEDULER, "Spawn successful: Respawning existing character " + spawnedObj, true);
                        mCurrentlySpawned.Add(spawnedObj.GetObjectId());
                        ownableComp.ClearAllOwners();
                        ownableComp.AddOwner(spawnedObj);
                        bSpawned = true;
                    }
                }

                if (!bSpawned)
                {
                    // Fresh spawn from the spawner's PremadeId. After this character becomes the
                    // owner, its Guid is read back through GetFirstOwner and remembered for the
                    // next arrival.
                    var spawnedObj = spawnPoint.Spawn((int) spawnPoint.PremadeId, spawnLocation.position, spawnLocation.rotation);
                    Services.UI.SetDebugText(UIService.DebuggerMessageType.MERCHANT_SCHEDULER, "Spawn successful: Adding character " + spawnedObj, true);
                    mCurrentlySpawned.Add(spawnedObj.GetObjectId());
                    ownableComp.ClearAllOwners();
                    ownableComp.AddOwner(spawnedObj);
                    mPreviouslySpawnedId = ownableComp.GetFirstOwner();
                    bSpawned = true;
                }
            }

            if (bSpawned)
            {
                mCurrentlyRunningScenarioName = chosenScenario.Name;
                // The returned object becomes the triggerer of the town message.
                var targetObj = chosenScenario.PushInteractionOnSpawnedCharacters(CenterTransform.position, mCurrentlySpawned);

                mHasTriggeredScenarioMessage = false;
                if (chosenScenario.ShowMessageOnSpawn)
                {
                    TryTriggerScenarioMessage(targetObj);
                }
            }

            return bSpawned;
        }

        #endregion

        /// <summary>
        /// When one of this scheduler's spawns becomes player-controllable, it is dropped from the
        /// list and from ownership, and mPreviouslySpawnedId is cleared. The next arrival then
        /// spawns a new character from the spawner's PremadeId instead. The event data is assumed
        /// to be ObjectIdEventData.
        /// </summary>
        public void OnEvent(GlobalEventType eventType, BaseEventData eventData)
        {
            if (eventType == GlobalEventType.kPlayerControllableCharacterAdded)
            {
                var objEventData = eventData as ObjectIdEventData;
                if (mCurrentlySpawned.Contains(objEventData.ObjectId))
                {
                    mCurrentlySpawned.Remove(objEventData.ObjectId);
                    GetComponent<OwnableObjectComponent>().ClearAllOwners();
                    mPreviouslySpawnedId = Guid.Empty;
                }
            }
        }
    }

    #region Peace

    /// <summary>
    /// Available only when base availability holds, every ProfReqs entry is met, and at least one
    /// RequiredBuildings entry has a placed instance; an empty RequiredBuildings array is therefore
    /// never available.
    /// </summary>
    [CreateAssetMenu(fileName = "NewScenario", menuName = "Catadel/Scenario/Negotiator", order = 1)]
    public class PeaceNegotiatorScenario : ScenarioDefinition
    {
        [Header("Negotiations")] 
        public ProfessionRequirement[] ProfReqs;

        public CatalogInfo[] RequiredBuildings;

        public override bool IsAvailable(ScenarioTestData testData)
        {
            if (!base.IsAvailable(testData))
            {
                return false;
            }

            if (!TownMeetsProfRequirements())
            {
                return false;
            }

            var atleastOneBuilding = false;
            // Any single placed building from the list is enough; the search stops at the first
            // hit.
            foreach (var catalog in RequiredBuildings)
            {
                var buildingList = Services.Town.GetPlacedObjects(catalog.AssetPath);
                if (buildingList != null && buildingList.Count > 0)
                {
                    atleastOneBuilding = true;
                    break;
                }
            }

            if (!atleastOneBuilding)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// A null or empty ProfReqs array counts as met; otherwise every requirement must hold, and
        /// the check stops at the first failure.
        /// </summary>
        private bool TownMeetsProfRequirements()
        {
            if (ProfReqs != null && ProfReqs.Length > 0)
            {
                foreach (var prof in ProfReqs)
                {
                    if (!prof.DoesTownMeetRequirement())
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// The scheduler's object must carry a PeaceScenarioController. StartScenario calls this
        /// once per spawned member, so SetEnvoy runs for each one before the base setup.
        /// </summary>
        public override void SetupSpawnedCharacter(LevelEventScheduler scheduler, GameObject spawnedChar)
        {
            scheduler.GetComponent<PeaceScenarioController>().SetEnvoy(spawnedChar);
            base.SetupSpawnedCharacter(scheduler, spawnedChar);
        }
    }
    #endregion
}
