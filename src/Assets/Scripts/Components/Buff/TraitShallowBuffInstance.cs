/*
 * Implements a variably visible buff shown only for player-faction actors while town popularity is
 * below 3 on its 0-to-5 scale, so 2 shows the buff and 3 hides it.
 */
namespace Assets.Scripts.Components.Buff
{
	using Assets.Scripts.Components.Character;
	using Assets.Scripts.Service;
	using Assets.Scripts.Service.Persistence;

	[PersistedClass]
	public class TraitShallowBuffInstance : VariablyVisibleBuffInstance
	{
		protected override bool ShouldBeVisible(PeriodicUpdateData updateData)
		{
			if(Services.Factions.GetFaction(Actor) != Services.Factions.PlayerFactionType)
			{
				return false;
			}

			int popularityStars = Services.Town.GetPopularity0To5();
			return popularityStars < 3;
		}
	}
}
