/*
 * Re-queues whatever interaction the actor was doing before, when that interaction's definition
 * supports resuming. GetResumeableInteraction reads the actor's AutonomyComponent for either the
 * last user-directed interaction it queued or the last interaction it ran, and casts that
 * interaction's definition to IResumableAction. The running interaction captures this when it is
 * queued and checks ShouldResume again when it runs. It then pushes the interaction built by the
 * resumable definition as its continuation. Test only ever passes for autonomous use.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Collections;
using Assets.Scripts.Components;
using Assets.Scripts.Components.Buff;
using Assets.Scripts.Components.Interactions;
using Assets.Scripts.Components.Routing;
using Assets.Scripts.Interactions;
using Assets.Scripts.Service;

namespace Assets.Scripts.Interactions.AssetDefinitions
{
	public class ResumePreviousAction : InteractionAssetDefinition
	{
		private class ResumePreviousActionInteraction : Interaction
		{
			/// <summary>
			/// Resumable definition and its persisted data, both captured in OnQueued and read in
			/// Run.
			/// </summary>
			IResumableAction mResumable;
			PersistedInteractionData mResumeData;
			public override void OnQueued()
			{
				base.OnQueued();
				ResumePreviousAction def = Definition as ResumePreviousAction;
				// Captured at queue time, so the record used is the one that was current when this
				// interaction was queued.
				mResumable = def.GetResumeableInteraction(Actor, out mResumeData);
			}

			public override IEnumerator Run()
			{
				// ShouldResume is checked again because conditions may have changed between
				// queueing and running.
				if(mResumable == null || !mResumable.ShouldResume(Actor, mResumeData))
				{
					AddExitReason(ExitReason.GENERIC_FAILURE);
					yield break;
				}

				Interaction resumeInteraction = mResumable.GetResumeInteraction(Actor, mResumeData);

				TryPushAsContinuation(resumeInteraction);
				yield break;
			}
		}

		/// <summary>
		/// Gets the resumable interaction from the autonomy component
		/// </summary>
		/// <param name="actor">Actor to check</param>
		/// <param name="data">Create data</param>
		/// <returns></returns>
		public IResumableAction GetResumeableInteraction(GameObject actor, out PersistedInteractionData data)
		{
			IResumableAction resume = null;

			AutonomyComponent autonomy = actor.GetComponent<AutonomyComponent>();
			// Without an AutonomyComponent, data stays null and the method returns null.
			data = null;

			if(autonomy != null)
			{
				if(OnlyCheckUserDirectedAction)
				{
					data = autonomy.LastQueuedUserDirectedInteraction;
				}
				else
				{
					data = autonomy.LastRunInteraction;
				}
			}

			if(data != null)
			{
				// A definition that does not implement IResumableAction yields null, so the
				// previous interaction is not resumed.
				resume = data.Definition as IResumableAction;
			}

			return resume;
		}

		protected override Interaction CreateInteractionInstance()
		{
			return new ResumePreviousActionInteraction();
		}

		/// <summary>
		/// Determines if the actor should resume their previous action
		/// </summary>
		/// <param name="actor">Actor to check</param>
		/// <param name="target">Not used</param>
        /// <param name="isAutonomous">Whether the interaction is autonomous</param>
		/// <returns>Whether the actor should resume</returns>
		public override bool Test(GameObject actor, GameObject target, bool isAutonomous)
		{
            // Player-issued use is always refused; this interaction only runs autonomously.
            if (!isAutonomous)
            {
                return false;
            }
			PersistedInteractionData data = null;
			IResumableAction resumeable = GetResumeableInteraction(actor, out data);
            
			if(resumeable != null && resumeable.ShouldResume(actor, data))
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// When true, only the last queued user-directed interaction is considered; otherwise the
		/// last run interaction is used.
		/// </summary>
		public bool OnlyCheckUserDirectedAction;
	}
}
