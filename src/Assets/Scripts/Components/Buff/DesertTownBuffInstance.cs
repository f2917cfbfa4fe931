/*
 * Implements a buff that keeps pushing its actor to leave. It adds the definition's pushed
 * interaction on add, on restore and every time its timer runs out.
 */
namespace Assets.Scripts.Components.Buff
{
	using Assets.Scripts.Interactions;
	using Assets.Scripts.Service.Persistence;
	using UnityEngine;

	[PersistedClass]
	public class DesertTownBuffInstance : BuffInstance
	{
		public override void OnAdd()
		{
			PushToLeave();
			base.OnAdd();
		}

		public override void OnRestore()
		{
			PushToLeave();
			base.OnRestore();
		}

		/// <summary>
		/// Returning false keeps the buff, and OnReAdd restarts it, so the push repeats each time
		/// the timer lapses.
		/// </summary>
		protected override bool ShouldRemoveFromTimerExpired()
		{
			PushToLeave();
			OnReAdd();
			return false;
		}

		protected void PushToLeave()
		{
			GameObject actor = Actor;
			if(actor != null)
			{
				BuffAssetDefinition def = Definition;
				if(def.InteractionPushed != null)
				{
					def.InteractionPushed.AddIfNoSimilarInQueue(new InteractionData(actor, actor, def.InteractionPushPriority));
				}
			}
		}
	}
}
