/*
 * Implements a buff whose stack count is taken from the actor's lives when it is added. Its stat
 * modifier grows with each life lost, and it never expires on its timer.
 */
namespace Assets.Scripts.Components.Buff
{
	using Assets.Scripts.Components.Character;
	using Assets.Scripts.Components.Stats;
	using Assets.Scripts.Service;
	using Assets.Scripts.Service.Persistence;
	using UnityEngine;

	[PersistedClass]
	public class LifeDisplayBuffInstance : BuffInstance
	{
		public override int MaxStacks
		{
			get
			{
				return mStartingStacks;
			}
		}

		public override void OnAdd()
		{
			CharacterInstanceComponent charComp = Actor.GetComponent<CharacterInstanceComponent>();
			if(charComp != null && charComp.Description != null)
			{
				StatisticComponent stats = charComp.Stats;
				mStacks = (int)stats.GetStatValue(Assets.Scripts.Components.Stats.StatType.LIVES);
				mStartingStacks = mStacks;
			}
			base.OnAdd();
		}

		protected override bool ShouldRemoveFromTimerExpired()
		{
			if(mStacks > 0)
			{
				// Re-adds the buff while stacks remain.
				OnReAdd();
			}
			return false;
		}

		protected override float GetModifierValue(StatisticComponent.StatValuePair statChange)
		{
			// Scales with lives used up. With 3 starting lives and 1 stack left, the modifier is
			// (3 − 1) × base value, which is twice the base.
			return (MaxStacks - mStacks) * statChange.BaseValue;
		}

		private int mStartingStacks;
	}
}
