/*
 * Each attempt counts fishing spots holding more than their minimum stacks. If fewer than
 * MaxFishingSpotsActiveAtOnce are active, it refills one randomly chosen spot to its maximum.
 */
using Assets.Scripts.Components.Tuning;
using Assets.Scripts.Interactions;
using Assets.Scripts.HelperClasses;
using Assets.Scripts.LevelInitialization;
using Assets.Scripts.Service;
using UnityEngine;

namespace Assets.Scripts.Components.Spawner
{
  public class FishingSpawner : BaseSpawner
  {
    public int MaxFishingSpotsActiveAtOnce = 3;
    public StackedGatherableComponent[] FishingSpots;

    public override void TrySpawn()
    {
      int fishingCount = 0;

      foreach (var spot in FishingSpots)
      {
        if (spot.CurrentStacks > spot.MinStacks)
        {
          ++fishingCount;
        }
      }

      if (fishingCount < MaxFishingSpotsActiveAtOnce)
      {
        // The pick is uniform over every spot. If it lands on a spot already at maximum, this
        // attempt changes nothing.
        int index = Random.Range(0, FishingSpots.Length);
        if (FishingSpots[index].IsAtMaxStacks == false)
        {
          FishingSpots[index].SetToMaxStacks();
        }
      }
    }
  }
}
