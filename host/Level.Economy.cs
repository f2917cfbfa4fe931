// Economy's scene objects in the Meadow: the storage chest and the town's starting stock.
using Assets.Scripts.Components.Interactions;
using Assets.Scripts.Components.Trait;
using Assets.Scripts.Components.Tuning;
using Assets.Scripts.LevelInitialization;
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
            Place(Content.Tree, new Vector3(-6f, 0f, -5f));
            Place(Content.Rock, new Vector3(8f, 0f, -7f));
            Place(Content.CookingPot, new Vector3(-3f, 0f, -6f));
            Place(Content.Kiln, new Vector3(0f, 0f, -8f));
            Place(Content.FarmPlot, new Vector3(-6f, 0f, 2f));
            // The meadow's pond has a fishing spot, and Leandra knows how to fish.
            tuning.AvailableActivites = LevelSpecificTuning.LevelActivities.Fishing | LevelSpecificTuning.LevelActivities.ChoppingTrees;
            Place(Content.FishingSpot, new Vector3(6f, 0f, 2f));
            GameObject.Find("Character1").GetComponent<CharacterSpawnPoint>().Traits = new[] { TraitType.Fisher };
        }
    }
}
