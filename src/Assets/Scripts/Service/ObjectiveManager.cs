/*
 * Tracks level objectives and town character requests, and shows a completion dialog once every
 * objective is met. Objective trackers are built from the level tuning and re-checked whenever a
 * global event they listen for arrives; the first time all are met, the game-hour time is recorded
 * and a dialog is scheduled on a real-time delay. A repeating alarm walks a persisted queue of
 * character ids, asking a few of them to choose a new request and then moving them to the back of
 * the queue. Characters and quests with active requests are kept in separate lists, which are set
 * back to null when empty; any change to them raises a kTownCharacterObjectivesChanged event.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Assets.Scripts.Components;
using Assets.Scripts.Service.Events;
using Assets.Scripts.Service.Objectives;
using Assets.Scripts.Service.Persistence;
using Assets.Scripts.UI.Widgets.Dialog;
using UnityEngine;
using Assets.Scripts.UI.Widgets.Objectives;

namespace Assets.Scripts.Service
{
    public class ObjectiveManager: MonoBehaviour, IService, IPersistable, IGlobalEventHandler
    {
        /// <summary>
        /// Game-hour timestamp taken in OnAllObjectivesCompleted; it stays 0 until every objective
        /// has been met.
        /// </summary>
        public float CompletionTimeInGameHours { get { return mCompletionTimeInGameHours; } }
        [PersistedField]
        private List<ObjectiveTracker> mObjectiveTrackers;

        [PersistedField]
        private bool mAllObjectivesCompleted;

        [PersistedField]
        private float mCompletionTimeInGameHours = 0;

        public float SecondsDelayBeforeShowCompleteDialog = 4.0f;
        public UnityEngine.Localization.LocalizedString AllObjectivesCompletedDialogTitle;
        public UnityEngine.Localization.LocalizedString AllObjectivesCompletedDialogDescription;
        public UnityEngine.Localization.LocalizedString GoToLevelSelectText;
        public UnityEngine.Localization.LocalizedString StayAndPlayText;
        private Coroutine mLevelCompletedDialogDelay;

        /// <summary>
        /// True from the moment the delayed dialog coroutine starts until it has shown the dialog,
        /// so a second completion cannot queue another dialog.
        /// </summary>
        public bool IsCompletingLevel { get { return mLevelCompletedDialogDelay != null; } }

        [Header("Character Objectives")]
        public int MaxCharacterRequestsAtOnce = 3;
        public float HoursBeforeFirstRequest = 24f;
        public int MinHoursBetweenRequests = 5;
        public int MaxHoursBetweenRequests = 9;

        public int MaxQueueProcessedPerAlarm = 3;
        /// <summary>
        /// Fraction of the queue length processed per alarm; see OnCharObjectiveAlarm for how it is
        /// rounded.
        /// </summary>
        public float QueueCountMultiplierForNumToProcess = 0.25f;
        /// <summary>
        /// Indexed by request difficulty; out-of-range difficulties are clamped to the first or
        /// last entry.
        /// </summary>
        public int[] ExpireHoursBasedOnDifficulty;

        [PersistedField]
        private List<Guid> mCharactersFulfilled = new List<Guid>();
        /// <summary>
        /// Not persisted; null means no character currently holds a request, and
        /// CanAddAnotherCharacterWithObjective treats null as empty.
        /// </summary>
        private List<CharacterObjectivesComponent> mCharactersWithObjectives;

        [PersistedField]
        private List<long> mCharObjectiveQueue = new List<long>();

        [PersistedField]
        private List<string> mRequestsFulfilled = new List<string>();

        [PersistedField]
        private PersistedAlarmHandle mCharObjectiveAlarm;

        public int NumCharactersFulfilled { get { return mCharactersFulfilled.Count; } }
        public int NumRequestsFulfilled { get { return mRequestsFulfilled.Count; } }
        public bool HasRequestBeenFulfilled(string requestPath)
        {
            return mRequestsFulfilled.Contains(requestPath);
        }

        /// <summary>
        /// Each of these returns -1 when there is no tracker at that index, so callers can tell a
        /// missing objective from zero progress.
        /// </summary>
        public int Objective1Progress { get { return mObjectiveTrackers == null || mObjectiveTrackers.Count <= 0 ? -1 : mObjectiveTrackers[0].Progress; } }
        public int Objective2Progress { get { return mObjectiveTrackers == null || mObjectiveTrackers.Count <= 1 ? -1 : mObjectiveTrackers[1].Progress; } }
        public int Objective3Progress { get { return mObjectiveTrackers == null || mObjectiveTrackers.Count <= 2 ? -1 : mObjectiveTrackers[2].Progress; } }
        public int Objective4Progress { get { return mObjectiveTrackers == null || mObjectiveTrackers.Count <= 3 ? -1 : mObjectiveTrackers[3].Progress; } }

        public void OnEvent(GlobalEventType eventType, UnityEngine.EventSystems.BaseEventData eventData)
        {
            // Only trackers registered for this event type are updated, and completion is then
            // re-checked after every tracked event.
            if (mObjectiveTrackers != null)
            {
                foreach (ObjectiveTracker obj in mObjectiveTrackers)
                {
                    if (obj.Tuning.UpdateOnEvent == eventType)
                        obj.Update(gameObject, eventData);
                }
                CalculateAreAllObjectivesCompleted();
            }
        }

        public void ServiceInit()
        { }

        public void ServiceStart()
        {
            // A restored handle means an alarm already exists and OnRestore rebinds it, so the
            // first alarm is only scheduled when there is no handle.
            if (mCharObjectiveAlarm == null && HoursBeforeFirstRequest > 0)
            {
                int newAlarmHandle = Services.AlarmService.AddAlarm(gameObject, "Objective Service Character Queue", HoursBeforeFirstRequest, OnCharObjectiveAlarm);
                mCharObjectiveAlarm = new PersistedAlarmHandle(newAlarmHandle);
            }
        }

        public void OnRestore()
        {
            if (mCharObjectiveAlarm != null)
            {
                mCharObjectiveAlarm.Restore(gameObject, OnCharObjectiveAlarm);
            }
            ClearCharObjectivesIfEmpty();
        }

        public void AddToObjectiveQueue(CharacterObjectivesComponent charObjectives)
        {
            long id = Utils.GetObjectId(charObjectives.gameObject);
            // Duplicates are ignored, so a character appears in the rotation at most once.
            if (!mCharObjectiveQueue.Contains(id))
                mCharObjectiveQueue.Add(id);
        }
        public void RemoveFromObjectiveQueue(CharacterObjectivesComponent charObjectives)
        {
            long id = Utils.GetObjectId(charObjectives.gameObject);
            mCharObjectiveQueue.Remove(id);
        }

        private void OnCharObjectiveAlarm()
        {
            // For example, with a multiplier of 0.25: a queue of 6 gives 1.5, truncated to 1; a
            // queue of 20 gives 5, capped to 3 by MaxCharacterRequestsAtOnce; a queue of 2 gives
            // 0.5, which becomes 0 or 1 on a coin flip, so small queues still get served now and
            // then.
            float numToProcessFloat = mCharObjectiveQueue.Count * QueueCountMultiplierForNumToProcess;
            if (numToProcessFloat < 1 && numToProcessFloat > 0)
                numToProcessFloat = UnityEngine.Random.value < 0.5f ? 0 : 1;
            int numToProcess = Mathf.Min((int)numToProcessFloat, MaxCharacterRequestsAtOnce);
            while (numToProcess > 0)
            {
                numToProcess--;
                // Takes the front id and puts it at the back, so characters are served in
                // rotation; ids whose object no longer resolves are still put back.
                long charId = mCharObjectiveQueue[0];
                mCharObjectiveQueue.RemoveAt(0);

                GameObject character = Services.ObjectManager.GetObject(charId);
                if (character != null)
                    character.GetComponent<CharacterObjectivesComponent>().ChooseNextObjective();

                mCharObjectiveQueue.Add(charId);
            }

            // Both bounds are ints, so Unity's integer Random.Range is used and the maximum is
            // excluded: with 5 and 9 the next alarm comes after 5, 6, 7 or 8 hours.
            float nextAlarmTime = UnityEngine.Random.Range(MinHoursBetweenRequests, MaxHoursBetweenRequests);
            int newAlarmHandle = Services.AlarmService.AddAlarm(gameObject, "Objective Service Character Queue", nextAlarmTime, OnCharObjectiveAlarm);

            if (mCharObjectiveAlarm != null)
            {
                mCharObjectiveAlarm = new PersistedAlarmHandle(newAlarmHandle);
            }
            else
            {
                mCharObjectiveAlarm.SetAlarm(newAlarmHandle);
            }
        }

        public bool AddCharacterWithObjective(CharacterObjectivesComponent character, bool force = false)
        {
            if (mCharactersWithObjectives == null)
                mCharactersWithObjectives = new List<CharacterObjectivesComponent>();

            // force skips the MaxCharacterRequestsAtOnce cap but not the duplicate check.
            if (!mCharactersWithObjectives.Contains(character) && (mCharactersWithObjectives.Count < MaxCharacterRequestsAtOnce || force))
            {
                mCharactersWithObjectives.Add(character);
                Services.EventsManager.TriggerDelayedEvent(GlobalEventType.kTownCharacterObjectivesChanged);
                return true;
            }

            return false;
        }

        public bool CanAddAnotherCharacterWithObjective()
        {
            if (mCharactersWithObjectives == null)
                return true;

            if (mCharactersWithObjectives.Count < MaxCharacterRequestsAtOnce)
                return true;

            return false;
        }

        public void RemoveCharacterWithObjective(CharacterObjectivesComponent character, string completedObjectiveName)
        {
            if (mCharactersWithObjectives != null)
            {
                mCharactersWithObjectives.Remove(character);
                // A non-null name is added on every call, even if it is already listed, so
                // NumRequestsFulfilled counts completions. The name is only recorded while the
                // character list exists.
                if (completedObjectiveName != null)
                    mRequestsFulfilled.Add(completedObjectiveName);
                Services.EventsManager.TriggerDelayedEvent(GlobalEventType.kTownCharacterObjectivesChanged);
            }
        }

        public void ClearCharObjectivesIfEmpty()
        {
            // Turns an empty list back to null, the state that GetCharactersWithObjectives and
            // GetQuestsAndCharRequests report as no requests.
            if (mCharactersWithObjectives != null && mCharactersWithObjectives.Count <= 0)
            {
                mCharactersWithObjectives = null;
                Services.EventsManager.TriggerDelayedEvent(GlobalEventType.kTownCharacterObjectivesChanged);
            }
        }

        public void AddFulfilledCharacter(GameObject character)
        {
            var charInstance = character.GetComponent<CharacterInstanceComponent>();
            if (charInstance != null)
            {
                // Characters are keyed by their description GUID, so the residency event fires
                // only the first time a given character is added.
                if (!mCharactersFulfilled.Contains(charInstance.Description.GuidId))
                {
                    mCharactersFulfilled.Add(charInstance.Description.GuidId);
                    Services.EventsManager.TriggerDelayedEvent(GlobalEventType.kCharacterResidencyChanged, character.GetInstanceID());
                }
            }
        }

        public int GetExpireHoursForCharRequest(int difficulty)
        {
            // For example, with three entries a difficulty of 5 reads index 2, and -1 reads index
            // 0.
            return ExpireHoursBasedOnDifficulty[Mathf.Clamp(difficulty, 0, ExpireHoursBasedOnDifficulty.Length - 1)];
        }

        public void StartTrackingObjectives()
        {
            // Restored trackers are kept; new ones are built from the level tuning only when none
            // exist yet.
            if (mObjectiveTrackers == null || mObjectiveTrackers.Count == 0)
            {
                mObjectiveTrackers = new List<ObjectiveTracker>();
                if (Services.LevelTuning.ObjectiveDefinitions != null)
                    foreach (ObjectiveAssetDefinition obj in Services.LevelTuning.ObjectiveDefinitions)
                        mObjectiveTrackers.Add(new ObjectiveTracker(obj));
            }

            ListenToEvents();

            // A pass with null event data gives each tracker its starting state before any event
            // arrives.
            foreach (ObjectiveTracker obj in mObjectiveTrackers)
                obj.Update(gameObject, null);

            CalculateAreAllObjectivesCompleted();

            Services.EventsManager.TriggerDelayedEvent(GlobalEventType.kObjectivesUpdated);

            // Level-start analytics are sent only on a fresh start, not after loading a save.
            if (!Services.Persistence.IsRestore)
                Services.Analytics.SendEvent(AnalyticsService.Event.kLevelStart);
        }

        private void ListenToEvents()
        {
            foreach (ObjectiveTracker obj in mObjectiveTrackers)
            {
                if (obj.Tuning.UpdateOnEvent != GlobalEventType.kUnknown)
                    Services.EventsManager.AddListener(obj.Tuning.UpdateOnEvent, gameObject);
            }
        }

		public IEnumerable<ObjectiveTracker> GetObjectives()
		{
			return mObjectiveTrackers;
		}

        public List<CharacterObjectivesComponent> GetCharactersWithObjectives()
        {
            return mCharactersWithObjectives;
        }

		public bool CalculateAreAllObjectivesCompleted()
		{
			// Once set, the persisted flag short-circuits this check, so OnAllObjectivesCompleted
			// runs only once per level.
			if (mAllObjectivesCompleted)
				return true;

			if (mObjectiveTrackers == null)
				return false;

			// With an empty tracker list the loop never returns false, so the level counts as
			// completed; OnAllObjectivesCompleted then skips the dialog because there are no
			// trackers.
			foreach (ObjectiveTracker tracker in mObjectiveTrackers)
			{
				if (!tracker.CurrentlyMet)
					return false;
			}
			OnAllObjectivesCompleted();
			return true;
		}

        public void ForceCompleteObjective(int index)
        {
            if (index >= 0 && index < mObjectiveTrackers.Count)
            {
                mObjectiveTrackers[index].ForceComplete();
            }
        }

	 	public void OnAllObjectivesCompleted()
	 	{
			mAllObjectivesCompleted = true;
            mCompletionTimeInGameHours = Services.DateTime.GetFormattedDate().GetTotalHours();

		   // dialog here
			if (mObjectiveTrackers.Count > 0 && !IsCompletingLevel)
			{
                mLevelCompletedDialogDelay = StartCoroutine(ShowDialogDelayed());
                Services.Analytics.SendEvent(AnalyticsService.Event.kLevelObjectivesCompleted);
            }
         }

        /// <summary>
        /// Supplies fixed, already-localised text to the confirm dialog and ignores the default
        /// button labels. Only accept triggers a return to level select; decline does nothing here,
        /// so the player stays in the level.
        /// </summary>
        class AllObjectivesCompletedDialog : ConfirmDialog.IController
        {
			string mTitle;
			string mDescription;
			string mAccept;
			string mDecline;

			public AllObjectivesCompletedDialog(string title, string description, string accept, string decline)
			{
                mTitle = title;
                mDescription = description;
                mAccept = accept;
                mDecline = decline;
			}

			string ConfirmDialog.IController.GetAcceptButtonText(string defaultText)
			{
				return mAccept;
			}

			string ConfirmDialog.IController.GetCancelButtonText(string defaultText)
			{
                return mDecline;
			}

			string ConfirmDialog.IController.GetDescription()
			{
				return mDescription;
			}

			string ConfirmDialog.IController.GetTitle()
			{
				return mTitle;
			}

			void ConfirmDialog.IController.OnOptionButtonClicked(ConfirmDialog dialog, bool accepted)
			{
				if (accepted)
					Services.UI.EscMenu.OnReturnToLevelSelect();
			}
		}

        IEnumerator ShowDialogDelayed()
        {
            // WaitForSecondsRealtime ignores Time.timeScale, so the delay runs even while the game
            // is paused or sped up.
            yield return new WaitForSecondsRealtime(SecondsDelayBeforeShowCompleteDialog);

            var dialogData = new AllObjectivesCompletedDialog(
                Localization.LocalizeString(AllObjectivesCompletedDialogTitle),
                Localization.LocalizeString(AllObjectivesCompletedDialogDescription),
                Localization.LocalizeString(GoToLevelSelectText),
                Localization.LocalizeString(StayAndPlayText));

            Services.UI.ShowConfirmDialog(dialogData);

            // Clearing the handle ends IsCompletingLevel once the dialog is up.
            mLevelCompletedDialogDelay = null;
        }

        private void OnDestroy()
        {
            // Stops a pending dialog so it cannot try to open after this object is gone.
            if (mLevelCompletedDialogDelay != null)
            {
                StopCoroutine(mLevelCompletedDialogDelay);
                mLevelCompletedDialogDelay = null;
            }
        }

        public void AddQuestObjective(IObjectiveOwner quest)
        {
            if (mQuestObjectives == null)
            {
                mQuestObjectives = new List<IObjectiveOwner>();
            }
            // No duplicate check is made, unlike AddCharacterWithObjective.
            mQuestObjectives.Add(quest);

            Services.EventsManager.TriggerDelayedEvent(GlobalEventType.kTownCharacterObjectivesChanged);
        }

        public void RemoveQuestObjective(IObjectiveOwner quest)
        {
            if (mQuestObjectives != null)
            {
                mQuestObjectives.Remove(quest);
                // Matches the character list convention that null means no active quests.
                if (mQuestObjectives.Count <= 0)
                {
                    mQuestObjectives = null;
                }
                Services.EventsManager.TriggerDelayedEvent(GlobalEventType.kTownCharacterObjectivesChanged);
            }
        }

        public IEnumerable<IObjectiveOwner> GetQuestObjectives()
        {
            return mQuestObjectives;
        }

        private List<IObjectiveOwner> mQuestObjectives;

        /// <summary>
        /// Returns a new list with quests first, then character requests. It returns null only when
        /// both lists are null, and an empty list when the character list exists but is empty.
        /// </summary>
        public List<IObjectiveOwner> GetQuestsAndCharRequests()
        {
            List<IObjectiveOwner> allObjectives = null;
            if (mQuestObjectives != null)
            {
                allObjectives = new List<IObjectiveOwner>(mQuestObjectives);
            }

            if (mCharactersWithObjectives != null)
            {
                if (allObjectives == null)
                {
                    allObjectives = new List<IObjectiveOwner>(mCharactersWithObjectives);
                }
                else
                {
                    allObjectives.AddRange(mCharactersWithObjectives);
                }
            }

            return allObjectives;
        }
    }
}
