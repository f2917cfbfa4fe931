/*
 * Implements a periodically updated buff that interrupts its actor at random intervals. OnAdd
 * schedules the first interruption. Each update after the scheduled time reschedules, then queues
 * the definition's pushed interaction unless the actor is busy with something above autonomy
 * priority.
 */
namespace Assets.Scripts.Components.Buff
{
	using Assets.Scripts.Components.Character;
	using Assets.Scripts.Interactions;
	using Assets.Scripts.Service;
	using Assets.Scripts.Service.Persistence;
	using UnityEngine;

	[PersistedClass]
	public class PushInterruptionBuffInstance : BuffInstance, IPeriodicallyUpdatedBuff
	{
		/// <summary>
		/// Holds -1 until OnAdd schedules the first interruption.
		/// </summary>
		private long mNextInterruptionTime = -1;

		public override void OnAdd()
		{
			SetNextInterruptionTime(Services.DateTime.GameTicksElapsed);
			base.OnAdd();
		}

		public void PeriodicUpdate(PeriodicUpdateData updateData)
		{
			long now = Services.DateTime.GameTicksElapsed;
			if(now > mNextInterruptionTime)
			{
				SetNextInterruptionTime(now);
				GameObject actor = Actor;
				InteractionQueueComponent iq = actor.GetComponent<InteractionQueueComponent>();
				if(iq != null)
				{
					// Runs when nothing visible is running, or when the running interaction is at
					// autonomy priority or lower.
					if(iq.CurrentVisibleInteraction == null || iq.CurrentVisibleInteraction.Priority <= Interaction.InteractionPriority.AUTONOMY)
					{
						BuffAssetDefinition def = Definition;
						def.InteractionPushed.Queue(new InteractionData(actor, actor, def.InteractionPushPriority), true);
					}
				}
			}
		}

		/// <summary>
		/// The interval is random between one and two times the tuned hours. It is converted with
		/// 3,600,000 per hour and added to the current game time: 2 tuned hours gives 7,200,000 to
		/// 14,400,000.
		/// </summary>
		private void SetNextInterruptionTime(long now)
		{
			float timeBetween = GlobalGameData.Tuning.HoursBetweenBuffInterruption;
			float timeInHours = Random.Range(timeBetween, timeBetween * 2f);
			mNextInterruptionTime = (long)(timeInHours * (1000 * 60 * 60)) + now;
		}
	}
}
