/*
 * Schedules boar scenarios next to the town's buildings. TrySpawnScenario gathers every placed
 * instance of the required building types and needs at least MinBuildingCount of them. It then
 * rolls a spawn chance that each discouraging object lowers, moves this scheduler above the first
 * building that still resolves, and hands off to the base spawn. Scenarios are picked at random by
 * weight. The chosen position is persisted so that OnRestore can put the scheduler back while its
 * spawns are still present after a load.
 */
using Assets.Scripts.Components.Catalog;
using Assets.Scripts.Service;
using Assets.Scripts.Service.Persistence;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Scripts.Components.Scenarios
{
  public class BoarScheduler : LevelEventScheduler
  {
    public int MinBuildingCount = 2;
    public CatalogInfo[] RequiredBuildings;
    public int PositionYOffsetFromBuilding = 20;
    public CatalogInfo DiscourageObject;
    public float SpawnReductionPerDiscourageBuilding = 0.25f;
    public float BaseSpawnChance = 0.5f;

    /// <summary>
    /// Set whenever a spawn position is chosen, so that restore can return the scheduler to where
    /// its current spawns came from.
    /// </summary>
    [PersistedField]
    Vector3 mSavedPosition = Vector3.zero;

    protected override ScenarioDefinition ChooseNextScenario(ScenarioTestData testData)
    {
      return GetRandomScenario(testData, ScenarioWeights, 0f);
    }

    protected override void OnRestore()
    {
      base.OnRestore();
      // The position is restored only while spawned objects remain; otherwise the scheduler keeps
      // its placed position.
      if (mCurrentlySpawned.Count > 0)
      {
        transform.position = mSavedPosition;
      }

      foreach(var id in mCurrentlySpawned)
      {
        var obj = Services.ObjectManager.GetObject(id);
      }
    }


    protected override bool TrySpawnScenario()
    {
      Services.UI.SetDebugText(UIService.DebuggerMessageType.LEVEL_EVENT_SCHEDULER, "Trying to spawn scenario for " + name, true);
      List<long> buildingIds = new List<long>();
      foreach(var cat in RequiredBuildings)
      {
        var placed = Services.Town.GetPlacedObjects(cat.AssetPath);
        if (placed != null)
        {
          buildingIds.AddRange(placed);
        }
      }

      // The count is summed over all RequiredBuildings types, so two different types with one
      // building each meet the default minimum of 2.
      if(buildingIds.Count < MinBuildingCount)
      {
        Services.UI.SetDebugText(UIService.DebuggerMessageType.LEVEL_EVENT_SCHEDULER, "Spawn failed: Not enough of required buildings", true);
        return false;
      }

      // check chance of spawn
      float chance = BaseSpawnChance;
      int discourageBuildingCount = Services.Town.GetPlacedObjectCount(DiscourageObject.AssetPath);
      // The chance drops linearly: with the base 0.5 and two discouraging objects, 0.5 - 0.25 * 2
      // = 0, and the roll then practically always fails.
      chance -= SpawnReductionPerDiscourageBuilding * discourageBuildingCount;
      // Random.value lies in 0..1, so a chance of 1 or more always passes.
      if (Random.value > chance)
      {
        Services.UI.SetDebugText(UIService.DebuggerMessageType.LEVEL_EVENT_SCHEDULER, "Spawn failed: Random roll chance failed. chance = "  + chance.ToString(), true);
        return false;
      }

      // Only the first id that still resolves to a live object is used. If none resolve, the
      // position stays where it was.
      foreach (var id in buildingIds)
      {
        var buildingObj = Services.ObjectManager.GetObject(id);
        if (buildingObj != null)
        {
          var pos = buildingObj.transform.position;
          pos.y += PositionYOffsetFromBuilding;
          transform.position = pos;
          mSavedPosition = pos;
          break;
        }
      }
      // The base spawn runs after the position has been set.
      return base.TrySpawnScenario();
    }

    protected override bool StartScenario(ScenarioDefinition chosenScenario, ScenarioTestData testData)
    {
      bool started = base.StartScenario(chosenScenario, testData);
      if (started)
      {
        foreach (var id in mCurrentlySpawned)
        {
          var obj = Services.ObjectManager.GetObject(id);
          if (obj != null)
          {
            var posture = obj.GetComponent<PostureComponent>();
            
            // randomly spawned boar should already be wandering
          }
        }
      }
      return started;
    }



  }
}
