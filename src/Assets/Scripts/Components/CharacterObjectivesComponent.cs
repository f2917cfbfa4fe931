/*
 * Manages one character's objective (request) cycle: picking an objective, offering it, tracking
 * acceptance, and recording completions until the character counts as fulfilled.
 * ChooseNextObjective draws candidates from the character's traits and the default tuning list,
 * and SetCurrentObjective stores the pick and subscribes to its update event. OnEvent and
 * UpdateObjectiveIsMet then re-check the objective, and completion goes through
 * OnObjectiveCompleted. Every exit path (timeout, completion, no longer requestable, destruction)
 * ends in StopTrackingCurrentObjective or mirrors its cleanup, which resets the shared persisted
 * state and tells Services.Objectives. Once MaxNumFulfilled completions are stored, the character
 * gets BuffForFulfilled and leaves the objective queue.
 */
#region Using Statements

using Assets.Scripts.Components.Abilities.AssetDefinitions;
using Assets.Scripts.Components.Objectives;
using Assets.Scripts.Components.Objectives.Definitions;
using Assets.Scripts.Components.Trait;
using Assets.Scripts.Service;
using Assets.Scripts.Service.DateTime;
using Assets.Scripts.Service.Events;
using Assets.Scripts.Service.Objectives;
using Assets.Scripts.Service.Persistence;
using static Assets.Scripts.Service.TownManager;
using Assets.Scripts.UI.Widgets.Objectives;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Localization;

#endregion

using Assets.Scripts.Components.Stats;

namespace Assets.Scripts.Components
{
    [RemoveComponentOnGhostMode]
    public class CharacterObjectivesComponent : MonoBehaviour, IPersistable, IGlobalEventHandler, IObjectiveOwner
    {
        /// <summary>
        /// Count of recorded completions; the list is created lazily on the first completion, so a
        /// null list reads as 0.
        /// </summary>
        public int NumFullfilledObjectives
        {
            get { return mFullfilledObjectives == null ? 0 : mFullfilledObjectives.Count; }
        }

        /// <summary>
        /// Resolves the persisted reference to its tuning asset on every read; null when no
        /// objective is currently offered.
        /// </summary>
        public ObjectiveAssetDefinition CurrentlyAvailableObjective
        {
            get { return mCurrentlyAvailableObjective == null ? null : mCurrentlyAvailableObjective.GetTuning<ObjectiveAssetDefinition>(); }
        }
        public string RewardAssetPath
        {
            get { return mCurrentObjectiveReward; }
        }
        public bool AcceptedCurrentObjective
        {
            get { return mAcceptedCurrentObjective; }
        }
        public int ObjectiveSaveNum
        {
            get { return mObjectiveSaveNum; }
        }
        public GameObject CharacterObject
        {
            get { return gameObject; }
        }
        public GameObject TrackedObject
        {
            get { return gameObject; }
        }

        /// <summary>
        /// Game hours the expiry alarm waits before an offered objective times out (see SetAlarm).
        /// </summary>
        public float HoursBeforeObjectiveExpire = 12f;
        /// <summary>
        /// Completion count at which the character is treated as fulfilled; compared with &gt;= in
        /// OnRestore, Start and OnObjectiveCompleted.
        /// </summary>
        public int MaxNumFulfilled = 3;
        public Assets.Scripts.Components.Buff.BuffAssetDefinition BuffForFulfilled;
        public LocalizedString PermanentResidentMessage;
        public LocalizedString ObjectiveCompleteMessage;

        /// <summary>
        /// Asset paths of objectives this character completed while accepted, used by
        /// AddValidObjectives to avoid offering them again.
        /// </summary>
        [PersistedField]
        private List<string> mFullfilledObjectives;
        [PersistedField]
        private TuningDefinitionRef mCurrentlyAvailableObjective;
        /// <summary>
        /// Asset path of an ability to unlock when the current objective is completed; set by
        /// ChooseNextObjective when a trait promises a still-locked ability.
        /// </summary>
        [PersistedField]
        [DefaultValue((string)null)]
        private string mCurrentObjectiveReward;
        [PersistedField]
        private bool mAcceptedCurrentObjective;
        /// <summary>
        /// Game ticks at acceptance; reset to -1 whenever the objective is set or cleared.
        /// </summary>
        [PersistedField]
        private long mAcceptTime;
        [PersistedField]
        private int mObjectiveSaveNum;
        /// <summary>
        /// Handle to the expiry alarm, kept so the alarm can be restored after load and cancelled
        /// on accept, clear or destroy.
        /// </summary>
        [PersistedField]
        private PersistedAlarmHandle mObjectiveExpireAlarm;

        // Functions

        private void OnRestore()
        {
            // On load, a stored objective whose definition no longer validates, or a character
            // already at the fulfilled limit, is cleared through the normal timeout path.
            if ((mCurrentlyAvailableObjective != null && mCurrentlyAvailableObjective.IsValidOnLoad() == false) ||
                    NumFullfilledObjectives >= MaxNumFulfilled)
            {
                //something changed, cancel
                OnObjectiveTimeOut();
            }
            // Re-binds a saved expiry alarm to OnObjectiveTimeOut so it can still fire after
            // loading.
            if (mObjectiveExpireAlarm != null)
            {
                mObjectiveExpireAlarm.Restore(gameObject, OnObjectiveTimeOut);
            }
        }

        /// <summary>
        /// Only non-main characters that the character manager reports as player-controllable take
        /// part in requests.
        /// </summary>
        private bool CanHaveRequests()
        {
            if (GetComponent<CharacterInstanceComponent>().Description.IsMainCharacter() == true)
            {
                return false;
            }
            if (Services.CharacterManager.IsPlayerControllableCharacter(gameObject) == false)
            {
                return false;
            }
            return true;
        }

        private void Start()
        {
            var canHaveRequests = CanHaveRequests();
            // Subscribes before queueing so a restored objective keeps getting its update events.
            ListenToEventsOnCurrentObjective();

            TryThinkOfRequests();

            BuffComponent buff = GetComponent<BuffComponent>();
            // The fulfilled and has-objective buff setup below runs only when a BuffComponent
            // exists.
            if (buff)
            {
                // A fulfilled character is taken straight back out of the queue that
                // TryThinkOfRequests may just have added it to.
                if (NumFullfilledObjectives >= MaxNumFulfilled)
                {
                    Services.Objectives.RemoveFromObjectiveQueue(this);
                    Services.Objectives.AddFulfilledCharacter(gameObject);
                    buff.AddBuff(BuffForFulfilled);
                }
                else if (mCurrentlyAvailableObjective != null && mAcceptedCurrentObjective == false)
                {
                    buff.AddBuff(GlobalGameData.Tuning.HasObjectiveBuff);
                }
            }
            // Re-registers a restored accepted objective with the objectives service.
            if (mAcceptedCurrentObjective)
            {
                Services.Objectives.AddCharacterWithObjective(this);
            }
        }

        public void TryThinkOfRequests()
        {
            if (true == CanHaveRequests())
            {
                Services.Objectives.AddToObjectiveQueue(this);
            }
        }

        /// <summary>
        /// Appends to valid each entry of list that is neither completed by this character nor
        /// reported fulfilled by the service. A CharacterSpecificObjective must also pass
        /// CanBeRequested, and any other objective must not already be met, so nothing already
        /// satisfied is offered.
        /// </summary>
        private void AddValidObjectives(IEnumerable<ObjectiveAssetDefinition> list, List<ObjectiveAssetDefinition> valid)
        {
            if (list == null)
            {
                return;
            }
            foreach (var objective in list)
            {
                if ((mFullfilledObjectives != null && mFullfilledObjectives.Contains(objective.AssetPath)) ||
                    Services.Objectives.HasRequestBeenFulfilled(objective.AssetPath))
                {
                    continue;
                }
                if (objective is CharacterSpecificObjective specificObjective)
                {
                    if (specificObjective.CanBeRequested(gameObject) == false)
                    {
                        continue;
                    }
                }
                else if (objective.IsMet(gameObject, null) == true)
                {
                    continue;
                }

                valid.Add(objective);
            }
        }

        private void OnObjectiveTimeOut()
        {
            StopTrackingCurrentObjective(false);
        }

        /// <summary>
        /// Keeps the current offer if there is one. Otherwise it walks the traits, collecting their
        /// objectives. The first trait ability whose TraitRequestReward is that same trait and that
        /// is still locked becomes the reward, and a random candidate gathered so far is picked,
        /// returning at once. Failing that, it adds the default objectives and picks from
        /// everything collected.
        /// </summary>
        public void ChooseNextObjective()
        {
            if (mCurrentlyAvailableObjective != null)
            {
                // we already have an objective available; yield
                return;
            }

            List<ObjectiveAssetDefinition> candidates = new List<ObjectiveAssetDefinition>();

            TraitComponent traitComp = gameObject.GetComponent<CharacterInstanceComponent>().Traits;
            if (traitComp != null)
            {
                foreach (TraitType traitType in traitComp.GetAllTraits())
                {
                    var traitDef = TraitDefinition.GetTraitDefinition(traitType);
                    if (traitDef != null)
                    {
                        AddValidObjectives(traitDef.AddedObjectives, candidates);

                        // if the character has a trait that will one day give you an ability, choose it as an objective
                        foreach (UserlessPlaceObjectAbility objectAbilityDef in traitDef.AddedTownAbilities)
                        {
                            string assetPath = objectAbilityDef.AssetPath;
                            if (objectAbilityDef.TraitRequestReward == traitType &&
                                GlobalGameData.Instance.CharactersData.IsUnlocked(assetPath) == false)
                            {
                                // The reward is stored even when no candidate exists yet; the loop
                                // then keeps looking, and a later match overwrites it.
                                mCurrentObjectiveReward = assetPath;
                                if (candidates.Count > 0)
                                {
                                    // Random.Range with int bounds excludes the upper bound, so
                                    // with 3 candidates the index is 0, 1 or 2.
                                    ObjectiveAssetDefinition request = candidates[UnityEngine.Random.Range(0, candidates.Count)];
                                    SetCurrentObjective(request);
                                    // This early return leaves before SetAlarm below.
                                    return;
                                }
                            }
                        }
                    }
                }
            }

            AddValidObjectives(GlobalGameData.Tuning.DefaultCharacterObjectives, candidates);

            if (candidates.Count > 0)
            {
                ObjectiveAssetDefinition request = candidates[UnityEngine.Random.Range(0, candidates.Count)];
                SetCurrentObjective(request);
            }

            // Scheduled after the default pick; when it fires, OnObjectiveTimeOut clears whatever
            // is being offered.
            SetAlarm();
        }

        /// <summary>
        /// Fills the accept time from the game clock only when it is exactly 0; the -1 written by
        /// SetCurrentObjective and StopTrackingCurrentObjective is returned as it is.
        /// </summary>
        public long GetAcceptTime()
        {
            if (mAcceptTime == 0)
            {
                mAcceptTime = Services.DateTime.GameTicksElapsed;
            }
            return mAcceptTime;
        }

        /// <summary>
        /// Replaces the offer with an unaccepted one: it resets the accept time and save count,
        /// shows the has-objective buff, subscribes to the objective's update event and posts a
        /// delayed objectives-changed event for this character.
        /// </summary>
        public void SetCurrentObjective(ObjectiveAssetDefinition chosenObjective)
        {
            mCurrentlyAvailableObjective = new TuningDefinitionRef(chosenObjective);
            mAcceptedCurrentObjective = false;
            mAcceptTime = -1;
            mObjectiveSaveNum = 0;

            BuffComponent buff = GetComponent<BuffComponent>();
            if (buff != null)
            {
                buff.AddBuff(GlobalGameData.Tuning.HasObjectiveBuff);
            }
            ListenToEventsOnCurrentObjective();

            Services.EventsManager.TriggerDelayedEvent(GlobalEventType.kCharacterObjectivesChanged, this.gameObject.GetInstanceID());
        }

        public void DebugSetCurrentObjective(ObjectiveAssetDefinition chosenObjective)
        {
            SetCurrentObjective(chosenObjective);
        }

        /// <summary>
        /// Registers a new alarm each call and points the persisted handle at its id, reusing the
        /// handle object when one already exists.
        /// </summary>
        void SetAlarm()
        {
            int alarmId = Services.AlarmService.AddAlarm(gameObject, "ObjectiveChooser for " + name,
                    HoursBeforeObjectiveExpire, OnObjectiveTimeOut);
            if (mObjectiveExpireAlarm == null)
            {
                mObjectiveExpireAlarm = new PersistedAlarmHandle(alarmId);
            }
            else
            {
                mObjectiveExpireAlarm.SetAlarm(alarmId);
            }
        }

        /// <summary>
        /// Does nothing when there is no offer or it is already met. Otherwise the objectives
        /// service decides, with force passed through, whether the character may take it. On
        /// success it records the accept time, stops the expiry alarm, drops the has-objective
        /// buff, lets a character-specific objective set itself up, and posts objectives-changed.
        /// </summary>
        public void AcceptCurrentObjective(bool force)
        {
            var objective = CurrentlyAvailableObjective;
            if (objective == null || objective.IsMet(gameObject, null) == true)
            {
                return;
            }

            bool accept = Services.Objectives.AddCharacterWithObjective(this, force);

            if (accept == true)
            {
                mAcceptedCurrentObjective = true;
                mAcceptTime = Services.DateTime.GameTicksElapsed;
                if (mObjectiveExpireAlarm != null)
                {
                    mObjectiveExpireAlarm.CancelAlarm();
                }
                BuffComponent buff = GetComponent<BuffComponent>();
                if (buff != null)
                {
                    buff.RemoveBuff(GlobalGameData.Tuning.HasObjectiveBuff);
                }
                if (objective is CharacterSpecificObjective specificObjective)
                {
                    specificObjective.SetupOnAccepted(gameObject);
                }
                Services.EventsManager.TriggerDelayedEvent(GlobalEventType.kCharacterObjectivesChanged, this.gameObject.GetInstanceID());
            }
        }

        /// <summary>
        /// Subscribes only when the objective names an update event. A character-specific objective
        /// with ListenToEventOnCharacterOnly passes this object's instance id; any other objective
        /// passes 0.
        /// </summary>
        private void ListenToEventsOnCurrentObjective()
        {
            ObjectiveAssetDefinition objective = CurrentlyAvailableObjective;
            if ((objective != null) && (objective.UpdateOnEvent != GlobalEventType.kUnknown))
            {
                CharacterSpecificObjective specificObjective = objective as CharacterSpecificObjective;
                var listenInstanceId = specificObjective != null && specificObjective.ListenToEventOnCharacterOnly ?
                    this.gameObject.GetInstanceID() : 0;
                Services.EventsManager.AddListener(objective.UpdateOnEvent, this.gameObject, listenInstanceId);
            }
        }

        public void OnTimeOut()
        {
            StopTrackingCurrentObjective(false);
        }

        /// <summary>
        /// Reads the objective before the reference is cleared below, because
        /// CurrentlyAvailableObjective is derived from that field.
        /// </summary>
        public void StopTrackingCurrentObjective(bool isCompleted)
        {
            ObjectiveAssetDefinition objective = CurrentlyAvailableObjective;
            String objectiveDefPath = null;
            if (objective != null)
            {
                Services.EventsManager.RemoveListener(objective.UpdateOnEvent, this.gameObject.GetInstanceID());
                objectiveDefPath = objective.AssetPath;
            }
            // Only an objective that had been accepted is told it was declined.
            if (mAcceptedCurrentObjective)
            {
                if (objective is CharacterSpecificObjective specificObjective)
                {
                    specificObjective.OnDeclinedAfterAccept(gameObject);
                }
            }

            mCurrentlyAvailableObjective = null;
            mAcceptedCurrentObjective = false;
            mAcceptTime = -1;
            mObjectiveSaveNum = 0;
            if (mObjectiveExpireAlarm != null)
            {
                mObjectiveExpireAlarm.CancelAlarm();
            }

            // The asset path goes to the service only on completion; a timeout or drop passes
            // null.
            Services.Objectives.RemoveCharacterWithObjective(this, isCompleted ? objectiveDefPath : null);

            var buff = GetComponent<BuffComponent>();
            if (buff != null)
            {
                buff.RemoveBuff(GlobalGameData.Tuning.HasObjectiveBuff);
            }

            Services.EventsManager.TriggerDelayedEvent(GlobalEventType.kCharacterObjectivesChanged, this.gameObject.GetInstanceID());
        }

        /// <summary>
        /// Mirrors StopTrackingCurrentObjective's service and alarm cleanup, but is skipped while
        /// services are shutting down.
        /// </summary>
        private void OnDestroy()
        {
            if (Services.IsShuttingDown == false)
            {
                Services.Objectives.RemoveCharacterWithObjective(this, null);
                Services.Objectives.RemoveFromObjectiveQueue(this);
                if (mAcceptedCurrentObjective == true && CurrentlyAvailableObjective is CharacterSpecificObjective specificObjective)
                {
                    specificObjective.OnDeclinedAfterAccept(this.gameObject);
                }
                if (mObjectiveExpireAlarm != null)
                {
                    mObjectiveExpireAlarm.CancelAlarm();
                }
            }
        }

        /// <summary>
        /// Called from OnEvent with the triggering event data; an unmet objective only posts an
        /// objective-updated event, while a met one completes straight away.
        /// </summary>
        public void UpdateObjectiveIsMet(BaseEventData eventData)
        {
            ObjectiveAssetDefinition objective = CurrentlyAvailableObjective;
            if (objective == null)
            {
                return;
            }
            bool isMet = objective.IsMet(gameObject, eventData);
            if (isMet == false)
            {
                Services.EventsManager.TriggerDelayedEvent(GlobalEventType.kCharacterObjectiveUpdated, this.gameObject.GetInstanceID());
            }
            else
            {
                //everything has already been checked and is met. simply resolve objective
                OnObjectiveCompleted(objective);
            }
        }

        /// <summary>
        /// Records the completion, grants the fulfilled buff, posts a message and unlocks any
        /// pending reward only if the objective had been accepted. Tracking is cleared in every
        /// case, before the limit check. For example, with MaxNumFulfilled 3 the third recorded
        /// completion makes the count 3, which adds BuffForFulfilled and moves the character to the
        /// fulfilled set.
        /// </summary>
        public void OnObjectiveCompleted(ObjectiveAssetDefinition objective)
        {
            BuffComponent buff = gameObject.GetComponent<BuffComponent>();
            if (mAcceptedCurrentObjective)
            {
                mFullfilledObjectives ??= new List<string>();
                mFullfilledObjectives.Add(objective.AssetPath);
                if (buff != null)
                {
                    buff.AddBuff(GlobalGameData.Tuning.RequestFulfilledBuff);
                    MoodTrackerComponent moodTracker = GetComponent<MoodTrackerComponent>();
                    if (moodTracker != null)
                    {
                        moodTracker.RemovePackingBags();
                    }
                }
                // The completion message is skipped when no localized string is assigned or it is
                // empty.
                if (ObjectiveCompleteMessage != null && ObjectiveCompleteMessage.IsEmpty == false)
                {
                    Services.Town.AddMessage(new TownMessage(Localization.LocalizeString(ObjectiveCompleteMessage, gameObject, objective.GetLocalizedName()), Utils.GetObjectId(gameObject), TownMessage.MessageType.Positive), true);
                }
                if (mCurrentObjectiveReward != null)
                {
                    GlobalGameData.Instance.CharactersData.UnlockAsset(mCurrentObjectiveReward);
                    // Cleared after unlocking so the same reward cannot be granted by a later
                    // completion.
                    mCurrentObjectiveReward = null;
                }
            }
            StopTrackingCurrentObjective(true);

            if (NumFullfilledObjectives >= MaxNumFulfilled && buff != null)
            {
                buff.AddBuff(BuffForFulfilled);
                Services.Town.AddMessage(new TownMessage(Localization.LocalizeString(PermanentResidentMessage, gameObject), Utils.GetObjectId(gameObject), TownMessage.MessageType.Positive), true);
                Services.Objectives.AddFulfilledCharacter(gameObject);
                Services.Objectives.RemoveFromObjectiveQueue(this);
            }

            // Raised immediately, unlike the delayed objectives-changed event that follows.
            Services.EventsManager.TriggerEvent(GlobalEventType.kCharacterObjectiveCompleted, new ObjectiveCompletedEventData(gameObject, objective), this.gameObject.GetInstanceID());

            Services.EventsManager.TriggerDelayedEvent(GlobalEventType.kCharacterObjectivesChanged, this.gameObject.GetInstanceID());
        }

        public void IncrementSaveNum()
        {
            mObjectiveSaveNum++;
            Services.EventsManager.TriggerDelayedEvent(GlobalEventType.kCharacterObjectiveUpdated, this.gameObject.GetInstanceID());
        }

        /// <summary>
        /// Ignores events other than the current objective's UpdateOnEvent, since a listener for an
        /// earlier objective's event type could still reach here.
        /// </summary>
        public void OnEvent(GlobalEventType eventType, BaseEventData eventData)
        {
            ObjectiveAssetDefinition objective = CurrentlyAvailableObjective;
            if (objective != null && objective.UpdateOnEvent == eventType)
            {
                UpdateObjectiveIsMet(eventData);
            }
        }

        /// <summary>
        /// Drops an offered, not yet accepted character-specific objective once CanBeRequested
        /// turns false; accepted objectives are left alone.
        /// </summary>
        public void PeriodicUpdate()
        {
            if (CurrentlyAvailableObjective is CharacterSpecificObjective specificObjective &&
                mAcceptedCurrentObjective == false &&
                specificObjective.CanBeRequested(gameObject) == false)
            {
                StopTrackingCurrentObjective(isCompleted: false);
            }
        }

        public void OnSuccess()
        {
        }
    }
}
