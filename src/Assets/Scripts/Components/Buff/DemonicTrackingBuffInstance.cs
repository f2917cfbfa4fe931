/*
 * Implements a buff that listens for misfortune broadcasts received by its actor and queues a
 * laugh-at-misery interaction against whoever had the misfortune. The callback is registered in
 * both OnAdd and OnRestore. On removal the callback is dropped and the loves-misery buff is
 * removed along with this buff.
 */
namespace Assets.Scripts.Components.Buff
{
	using Assets.Scripts.Components.Character;
	using Assets.Scripts.Components.Trait;
	using Assets.Scripts.Interactions;
	using Assets.Scripts.Service.Events;
	using Assets.Scripts.Service.Persistence;
	using UnityEngine;

	[PersistedClass]
	public class DemonicTrackingBuffInstance : BuffInstance
	{
		public override void OnAdd()
		{
			base.OnAdd();
			BroadcastReceiverComponent broadcastReceiver = Actor.GetComponent<BroadcastReceiverComponent>();
			if(broadcastReceiver != null)
			{
				broadcastReceiver.RegisterCallback(BroadcastEventType.HadMisfortune, OnMisfortune);
			}
		}

		public override void OnRestore()
		{
			base.OnRestore();
			BroadcastReceiverComponent broadcastReceiver = Actor.GetComponent<BroadcastReceiverComponent>();
			if(broadcastReceiver != null)
			{
				broadcastReceiver.RegisterCallback(BroadcastEventType.HadMisfortune, OnMisfortune);
			}
		}

		public override void OnRemove()
		{
			BroadcastReceiverComponent broadcastReceiver = Actor.GetComponent<BroadcastReceiverComponent>();
			if(broadcastReceiver != null)
			{
				broadcastReceiver.RemoveCallback(BroadcastEventType.HadMisfortune);
			}

			BuffComponent buffs = Actor.GetComponent<BuffComponent>();
			buffs.RemoveBuff(GlobalTraitTuning.sInstance.Buff_Demonic_LovesMiseryBuff);

			base.OnRemove();
		}

		private void OnMisfortune(BroadcastEventType eventType, GameObject trigger)
		{
			GameObject thisActor = Actor;
			// Misfortunes whose trigger is the actor itself are ignored.
			if(trigger != thisActor)
			{
				if(GlobalTraitTuning.sInstance.Interaction_Demonic_LaughAtMisery != null)
				{
					// Skipped entirely when the tuning has no such interaction. Otherwise the
					// interaction is added through AddIfNoSimilarInQueue rather than queued
					// outright, with the actor as actor, the trigger as target, at
					// motive-stress-exit priority.
					GlobalTraitTuning.sInstance.Interaction_Demonic_LaughAtMisery.AddIfNoSimilarInQueue(new InteractionData(thisActor, trigger, Interaction.InteractionPriority.MOTIVE_STRESS_EXIT));
				}
			}
		}
	}
}
