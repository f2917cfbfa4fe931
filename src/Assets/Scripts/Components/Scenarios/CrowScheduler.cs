/*
 * Schedules a crow flock near the town's buildings. A spawn is refused while the attached
 * FlockTrackerComponent still has members, or when fewer than MinBuildingCount required buildings
 * are placed, or when a random roll fails. The roll's chance drops for each discouraging object.
 * On success the scheduler moves above the first live required building and the base spawn runs.
 * Each spawned crow then joins the flock, switches to a flying posture and takes off. The position
 * is persisted, and restore both reapplies it and rebuilds flock membership from the spawned ids.
 */
using Assets.Scripts.Components.Catalog;
using Assets.Scripts.Components.Postures;
using Assets.Scripts.Components.Grouping;
using Assets.Scripts.Service;
using Assets.Scripts.Service.Persistence;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Scripts.Components.Scenarios
{
  public class CrowScheduler : LevelEventScheduler
  {
    public int MinBuildingCount = 2;
    public CatalogInfo[] RequiredBuildings;
    public int PositionYOffsetFromBuilding = 20;
    public CatalogInfo DiscourageObject;
    public float SpawnReductionPerDiscourageBuilding = 0.25f;
    public float BaseSpawnChance = 0.5f;

    /// <summary>
    /// Set whenever a spawn position is chosen; restore moves the scheduler back here while crows
    /// are still spawned.
    /// </summary>
    [PersistedField]
    Vector3 mSavedPosition = Vector3.zero;

    protected override ScenarioDefinition ChooseNextScenario(ScenarioTestData testData)
    {
      // Always the first ScenarioWeights entry, so weights are ignored and the array must not be
      // empty.
      return ScenarioWeights[0].Scenario;
    }

    protected override void OnRestore()
    {
      base.OnRestore();
      // The position is restored only while spawned crows remain.
      if (mCurrentlySpawned.Count > 0)
      {
        transform.position = mSavedPosition;
      }

      // Flock membership is rebuilt from the restored ids. Each id is expected to resolve to an
      // object with a FlockMemberComponent.
      var flock = GetComponent<FlockTrackerComponent>();
      foreach (var id in mCurrentlySpawned)
      {
        var member = Services.ObjectManager.GetObject(id).GetComponent<FlockMemberComponent>();
        flock.AddToFlock(member);
      }
    }


    protected override bool TrySpawnScenario()
    {
      Services.UI.SetDebugText(UIService.DebuggerMessageType.LEVEL_EVENT_SCHEDULER, "Trying to spawn scenario for " + name, true);

      // crows are a flock - only need one flock in each location - otherwise the code to move them around will mess up and cause issues
      if (GetComponent<FlockTrackerComponent>().NumMembers > 0)
      {
        Services.UI.SetDebugText(UIService.DebuggerMessageType.LEVEL_EVENT_SCHEDULER, "Spawn failed: flock already has crows", true);
        return false;
      }

      List<long> buildingIds = new List<long>();
      foreach (var cat in RequiredBuildings)
      {
        var placed = Services.Town.GetPlacedObjects(cat.AssetPath);
        if (placed != null)
        {
          buildingIds.AddRange(placed);
        }
      }

      // The count is summed across all RequiredBuildings types.
      if (buildingIds.Count < MinBuildingCount)
      {
        Services.UI.SetDebugText(UIService.DebuggerMessageType.LEVEL_EVENT_SCHEDULER, "Spawn failed: Not enough of required buildings", true);
        return false;
      }

      // check chance of spawn
      float chance = BaseSpawnChance;
      int discourageBuildingCount = Services.Town.GetPlacedObjectCount(DiscourageObject.AssetPath);
      // The chance drops linearly: with the base 0.5 and one discouraging object it is 0.25; with
      // two it reaches 0 and the roll practically always fails.
      chance -= SpawnReductionPerDiscourageBuilding * discourageBuildingCount;
      // Random.value lies in 0..1, so a chance of 1 or more always passes.
      if (Random.value > chance)
      {
        Services.UI.SetDebugText(UIService.DebuggerMessageType.LEVEL_EVENT_SCHEDULER, "Spawn failed: Random roll chance failed. chance = " + chance.ToString(), true);
        return false;
      }

      // set position of the main holder above the first available building; crows will spawn in from there
      foreach (var id in buildingIds)
      {
        var buildingObj = Services.ObjectManager.GetObject(id);
        if (buildingObj != null)
        {
          var pos = buildingObj.transform.position;
          pos.y += PositionYOffsetFromBuilding;
          transform.position = pos;
          mSavedPosition = pos;
          // Only the first building that resolves is used. If none resolve, the previous position
          // stays.
          break;
        }
      }

      // The base spawn runs from the position just set.
      return base.TrySpawnScenario();
    }

    protected override bool StartScenario(ScenarioDefinition chosenScenario, ScenarioTestData testData)
    {
      bool started = base.StartScenario(chosenScenario, testData);
      if (started)
      {
        // Runs only when the base started the scenario. Every live spawned object joins the flock
        // and gets a flying posture built from its own FLYING definition.
        var flock = GetComponent<FlockTrackerComponent>();
        foreach (var id in mCurrentlySpawned)
        {
          var obj = Services.ObjectManager.GetObject(id);
          if (obj != null)
          {
            var member = obj.GetComponent<FlockMemberComponent>();
            flock.AddToFlock(member);

            var posture = obj.GetComponent<PostureComponent>();
            var flyPostureDef = posture.GetDefForPosture(Postures.PostureType.FLYING);
            posture.SetPosture(new FlyingPosture(flyPostureDef, obj));

            member.TakeOff();
          }
        }
      }
      return started;
    }



  }
}
