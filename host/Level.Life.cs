// Life's scene objects in the Meadow: a campfire and a hay pile to sleep at, a gift shop, and a collar in the town's stock.
using Assets.Scripts.Components.Interactions;
using Assets.Scripts.Components.Tuning;
using UnityEngine;

namespace Catizens.Host
{
    public static partial class Level
    {
        static partial void BuildLife(GameObject services, LevelSpecificTuning tuning)
        {
            Place(Content.Campfire, new Vector3(12f, 0f, 3f));
            Place(Content.HayPile, new Vector3(15f, 0f, 7f));
            Place(Content.GiftShop, new Vector3(-10f, 0f, -4f));
            tuning.InitialInventoryItems = Content.Append(tuning.InitialInventoryItems, new CatalogDataIntPair(Content.BellCollar, 1));
        }
    }
}
