/*
 * Implements a buff that is visible, with its effects applied, only while its actor is in combat.
 */
namespace Assets.Scripts.Components.Buff
{
	using Assets.Scripts.Components.Character;
	using Assets.Scripts.Service;
	using Assets.Scripts.Service.Persistence;

	[PersistedClass]
	public class HunterBuffInstance : VariablyVisibleBuffInstance
	{
		protected override bool ShouldBeVisible(PeriodicUpdateData updateData)
		{
			return Services.Combat.IsInCombat(Actor);
		}
	}
}
