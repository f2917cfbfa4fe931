// Economy's scene objects in the Meadow: the storage chest and the town's starting stock.
using Assets.Scripts.Components.Interactions;
using Assets.Scripts.Components.Tuning;
using UnityEngine;

namespace Catizens.Host
{
    public static partial class Level
    {
        static partial void BuildEconomy(GameObject services, LevelSpecificTuning tuning)
        {
            tuning.InitialInventoryItems = new[]
            {
                new CatalogDataIntPair(Content.Gold, 100),
                new CatalogDataIntPair(Content.Berries, 10),
                new CatalogDataIntPair(Content.Wood, 20),
                new CatalogDataIntPair(Content.Stone, 10),
            };
            Place(Content.StorageChest, new Vector3(4f, 0f, -4f));
        }
    }
}
