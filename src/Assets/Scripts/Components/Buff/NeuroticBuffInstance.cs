/*
 * Implements a buff that queues its pushed interaction, if one is defined, each time its timer
 * runs out, then restarts the timer instead of expiring. Each duration is random between one and
 * two times the definition's hours, at 3,600,000 ms per hour, so 1.5 hours gives 5,400,000 to
 * 10,800,000.
 */
namespace Assets.Scripts.Components.Buff
{
	using Assets.Scripts.Interactions;
	using Assets.Scripts.Service;
	using Assets.Scripts.Service.Persistence;
	using UnityEngine;

	[PersistedClass]
	public class NeuroticBuffInstance : BuffInstance
	{
		protected override bool ShouldRemoveFromTimerExpired()
		{
			BuffAssetDefinition def = Definition;
			if(def.InteractionPushed != null)
			{
				GameObject actor = Actor;
				def.InteractionPushed.Queue(new InteractionData(actor, actor, def.InteractionPushPriority), false);
			}
			UpdateExpireTimer(Services.AlarmService.LastUpdateTimeTicks + GetExpireTimeInMilliseconds());
			return false;
		}

		protected override long GetExpireTimeInMilliseconds()
		{
			float timeInHours = Definition.ExpireTimeInHours;
			return (long)(Random.Range(timeInHours, timeInHours * 2f) * (1000 * 60 * 60));
		}
	}
}
