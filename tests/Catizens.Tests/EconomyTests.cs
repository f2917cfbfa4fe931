// The economy (J30-J38) through the host's Meadow: gathering, storing, the inventory view, trade, crafting, farming, fishing, livestock.
using Assets.Scripts.Components;
using Assets.Scripts.Service;
using Catizens.Host;
using Xunit;

namespace Catizens.Tests
{
    public class EconomyTests
    {
        public EconomyTests()
        {
            Fresh.Player();
        }

        [Fact]
        public void TheTownStartsWithTheLevelsStockAndAStorageChest()
        {
            Game.Start(Level.SceneName);
            Play.Lines("hours 0.1");

            Assert.Equal(100, Services.InventoryManager.GetCount(InventoryItemType.GOLD));
            Assert.Equal(10, Services.InventoryManager.GetCount(Content.Berries));
            Assert.Equal(20, Services.InventoryManager.GetCount(Content.Wood));
            Assert.Equal(10, Services.InventoryManager.GetCount(Content.Stone));
            Assert.True(Services.InventoryManager.HasContainers());
        }
    }
}
