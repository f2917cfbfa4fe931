// Building's part of the Meadow scene: the gold the town starts with to pay for its first buildings.
using Assets.Scripts.Components.Catalog;
using Assets.Scripts.Components.Interactions;
using Assets.Scripts.Components.Tuning;
using UnityEngine;

namespace Catizens.Host
{
    public static partial class Level
    {
        static partial void BuildBuilding(GameObject services, LevelSpecificTuning tuning)
        {
            CatalogDataIntPair gold = new CatalogDataIntPair { CatalogInfo = Resources.Load<CatalogInfo>("Tuning/Catalog/Gold"), Value = 50 };
            tuning.InitialInventoryItems = Content.Append(tuning.InitialInventoryItems, gold);
        }
    }
}
