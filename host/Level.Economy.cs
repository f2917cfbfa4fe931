// Economy's scene objects in the Meadow: the town's starting stock, the storage chest, the sources, stations, plot, pond, stall and
// pen, and the characters of the merchant's road and of the pen (a neutral merchant, the livestock).
using System.Linq;
using Assets.Scripts.Components.Interactions;
using Assets.Scripts.Components.Trait;
using Assets.Scripts.Components.Tuning;
using Assets.Scripts.LevelInitialization;
using Assets.Scripts.Service;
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
                new CatalogDataIntPair(Content.Potion, 1),
            };
            Place(Content.StorageChest, new Vector3(7f, 0f, -4f));
            Place(Content.Tree, new Vector3(-1f, 0f, -9f));
            // A grove behind it: wood enough for the witch's request.
            Place(Content.Tree, new Vector3(-3f, 0f, -11f));
            Place(Content.Tree, new Vector3(2f, 0f, -12f));
            Place(Content.Tree, new Vector3(0f, 0f, -12f));
            Place(Content.Rock, new Vector3(10f, 0f, -7f));
            Place(Content.CookingPot, new Vector3(2f, 0f, -7f));
            Place(Content.Kiln, new Vector3(6f, 0f, -9f));
            Place(Content.FarmPlot, new Vector3(-7f, 0f, 0f));
            // The meadow's pond has a fishing spot (Tommath knows how to fish).
            tuning.AvailableActivites = LevelSpecificTuning.LevelActivities.Fishing | LevelSpecificTuning.LevelActivities.ChoppingTrees;
            Place(Content.FishingSpot, new Vector3(6f, 0f, 2f));
            Place(Content.MarketStall, new Vector3(10f, 0f, -2f));
            Place(Content.LivestockPen, new Vector3(-14f, 0f, 4f));
            // The merchant is a neutral cat of the level's road; the cows the pen buys are the level's livestock.
            CharacterManager characters = services.GetComponent<CharacterManager>();
            Content.AddPremades(characters, FactionManager.FactionType.NEUTRAL, "962678B,Mac,M,,,,,,,,,,1,Merchant,,3,3,3,3,3\n");
            Content.AddPremades(characters, FactionManager.FactionType.LIVESTOCK, "3FD12473,Bessie,F,,,,,,,,,,1,GenericLivestock,,2,2,2,2,2\n");
        }
    }
}
