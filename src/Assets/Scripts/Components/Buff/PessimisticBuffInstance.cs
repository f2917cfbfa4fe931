/*
 * Implements a buff that never expires on its timer. Each time the timer runs out, the buff may
 * add fearing-the-worst, then restarts the timer with a random duration between one and two times
 * the definition's hours.
 */
namespace Assets.Scripts.Components.Buff
{
	using Assets.Scripts.Components.Stats;
	using Assets.Scripts.Components.Trait;
	using Assets.Scripts.Service;
	using Assets.Scripts.Service.Persistence;
	using UnityEngine;

	[PersistedClass]
	public class PessimisticBuffInstance : BuffInstance
	{
		protected override bool ShouldRemoveFromTimerExpired()
		{
			GameObject actor = Actor;
			BuffComponent buffs = actor.GetComponent<BuffComponent>();
			// Fearing-the-worst is added only when the actor has not been comforted recently and
			// the numeric value of its current mood is below the tuned threshold. This test
			// depends on the numeric order of the mood enum.
			if(buffs != null
				&& !buffs.HasBuff(GlobalTraitTuning.sInstance.Buff_Pessimistic_RecentlyComforted)
				&& (int)actor.GetComponent<MoodTrackerComponent>().CurrentMoodName < GlobalTraitTuning.sInstance.Pessimistic_MoodThresholdForWorst)
			{
				buffs.AddBuff(GlobalTraitTuning.sInstance.Buff_Pessimistic_FearingTheWorst);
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
