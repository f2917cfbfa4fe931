/*
 * Implements a variably visible buff shown only while its actor is neither in combat nor carrying
 * the recently-in-combat buff.
 */
namespace Assets.Scripts.Components.Buff
{
	using Assets.Scripts.Components.Character;
	using Assets.Scripts.Service;
	using Assets.Scripts.Service.Persistence;

	[PersistedClass]
	public class PacifistPeacefulBuffInstance : VariablyVisibleBuffInstance
	{
		protected override bool ShouldBeVisible(PeriodicUpdateData updateData)
		{
			BuffComponent buffs = updateData.ActorInst.GetComponent<BuffComponent>();

			if(Services.Combat.IsInCombat(Actor) || buffs.HasBuff(Services.Combat.RecentlyInCombatBuff))
			{
				return false;
			}

			return true;
		}
	}
}
