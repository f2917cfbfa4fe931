/*
 * Tracks one objective during a level. It keeps the tuning as an asset-path reference so it can be
 * saved, re-runs the tuning's IsMet on each Update, latches whether the goal was ever met, and
 * notifies an optional listener after every evaluation.
 */
using Assets.Scripts.Components.Tuning;
using Assets.Scripts.Service.Events;
using Assets.Scripts.Service.Persistence;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Assets.Scripts.Service.Objectives
{
	[PersistedClass]
	public class ObjectiveTracker
	{
		public delegate void OnObjectiveChanged();

		/// <summary>
		/// Not saved, so after a load SetChangeListener must be called again before notifications
		/// resume.
		/// </summary>
		[NotPersisted]
		private OnObjectiveChanged mChangeListener;

		public ObjectiveAssetDefinition Tuning { get { return mTuning.GetTuning<ObjectiveAssetDefinition>(); } }

		public bool HasEverBeenMet { get { return mHasEverBeenMet; } }

		public bool CurrentlyMet { get  { return mIsCurrentlyMet; } }
        
        public int Progress { get { return mIsCurrentlyMet ? 1 : 0; } }

		private TuningDefinitionRef mTuning;

		private bool mHasEverBeenMet;

		private bool mIsCurrentlyMet;

		public ObjectiveTracker(ObjectiveAssetDefinition tuning)
		{
			mTuning = new TuningDefinitionRef(tuning);
			Services.Analytics.SendEvent(AnalyticsService.Event.kLevelObjectiveStart, tuning.name);
		}

		public void ForceComplete()
		{
			mIsCurrentlyMet = true;
			mHasEverBeenMet = true;

			if (mChangeListener != null)
			{
				mChangeListener();
			}

			// Unlike Update, this sends no completion analytics event and shows the dialog even if
			// the objective was already met.
			Services.UI.DialogManager.ShowObjectiveCompleteDialog(this);
		}

		public void Update(GameObject owner, BaseEventData eventData)
		{
			bool wasMet = mIsCurrentlyMet;

			mIsCurrentlyMet = Tuning.IsMet(owner, eventData);

			// Example: met on one update and unmet on the next leaves mHasEverBeenMet true, while
			// mIsCurrentlyMet becomes false unless UseHasEverBeenMet is set.
			if (!mHasEverBeenMet)
			{
				mHasEverBeenMet = mIsCurrentlyMet;
			}

			if (Tuning.UseHasEverBeenMet && mHasEverBeenMet)
			{
				mIsCurrentlyMet = true;
			}

			if (mChangeListener != null)
			{
				mChangeListener();
			}

			// Only an unmet-to-met transition sends analytics and shows the dialog, so later
			// updates while still met do not repeat them.
			if (!wasMet && mIsCurrentlyMet)
			{
				Services.Analytics.SendEvent(AnalyticsService.Event.kLevelObjectiveComplete, Tuning.name);
				Services.UI.DialogManager.ShowObjectiveCompleteDialog(this);
			}
		}

		public void SetChangeListener(OnObjectiveChanged listener)
		{
			mChangeListener = listener;
		}
	}
}
