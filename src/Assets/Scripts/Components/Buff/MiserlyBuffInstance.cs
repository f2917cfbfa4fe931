/*
 * Implements a variably visible buff shown only for player-faction actors while the number of
 * player-controlled characters is at least the gold in inventory. With 5 characters, 5 gold shows
 * the buff and 6 gold hides it.
 */
namespace Assets.Scripts.Components.Buff
{
    using Assets.Scripts.Components.Character;
    using Assets.Scripts.Service;
    using Assets.Scripts.Service.Persistence;

    [PersistedClass]
    public class MiserlyBuffInstance : VariablyVisibleBuffInstance
	{
		protected override bool ShouldBeVisible(PeriodicUpdateData updateData)
		{
			if(Services.Factions.GetFaction(Actor) != Services.Factions.PlayerFactionType)
			{
				return false;
			}
			
			int npcCount = Services.CharacterManager.NumPlayerControlledCharacters;
			int goldCount = Services.InventoryManager.GetCount(InventoryItemType.GOLD);
			
			return (npcCount >= goldCount);
		}
	}
}
