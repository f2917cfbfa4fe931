/*
 * Spawns linking objects only while a route is missing. TrySpawn exits if the save's difficulty
 * shares no flag with RequiredGameDifficulty, or if any test path point is already reachable from
 * TestStartPoint. Otherwise it places a random count between MinNum and MaxNum at randomly chosen
 * stored spawn points whose box is free of colliders. SpawnPoints is authored from child objects
 * through a context menu command, and a second command previews them.
 */
using Assets.Scripts.Components.Catalog;
using Assets.Scripts.Components.Interactions;
using Assets.Scripts.HelperClasses;
using Assets.Scripts.LevelInitialization;
using Assets.Scripts.Service;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Scripts.Components.Spawner
{
  public class NavLinkSpawner : BaseSpawner, RandomSpawnerChooser.ISpawner
  {
    // number of items to spawn
    public int MinNum = 1;
    /// <summary>
    /// Inclusive upper bound for the spawn count.
    /// </summary>
    public int MaxNum = 1;
    // checks should be done to see if an object spawned is not colliding with others and blocking paths or overlapping with other spawners

    public Transform TestStartPoint;
    public Transform[] TestPathPoints;
    /// <summary>
    /// Full size of the overlap box; TrySpawn halves it to get the half extents.
    /// </summary>
    public Vector3 PhysicsCollisionBoxSize;
    public LayerMask CollisionLayers;

    // need list of spawn data for positions and rotations, as well as what catalog id should be used when spawning
    public List<CatalogTranformData> SpawnPoints;

    /// <summary>
    /// Defaults to all three difficulties. Clearing a flag stops spawning on that difficulty.
    /// </summary>
    [FlagsChecklist(typeof(Tuning.GameDifficulty))]
    public Tuning.GameDifficulty RequiredGameDifficulty = Tuning.GameDifficulty.Easy | Tuning.GameDifficulty.Normal | Tuning.GameDifficulty.Hard;

    [ContextMenu("Save Spawn Tuning")]
    void SaveSpawnTuning()
    {
      if (SpawnPoints != null)
        SpawnPoints.Clear();
      else
        SpawnPoints = new List<CatalogTranformData>();

      foreach(Transform child in transform)
      {
        CatalogInfo catInfo = CatalogService.GetCatalogNoCache(child.gameObject);
        if (catInfo != null)
        {
          CatalogTranformData data = new CatalogTranformData();
          data.CatalogInfo = catInfo;
          data.Position = child.position;
          data.Rotation = child.eulerAngles;
          SpawnPoints.Add(data);
        }
      }
    }

    [ContextMenu("View Spawns")]
    void ViewSpawns()
    {
      if (SpawnPoints != null && SpawnPoints.Count > 0)
      {
        foreach(CatalogTranformData spawndata in SpawnPoints)
        {
          spawndata.CatalogInfo.CreateNewObject(transform, spawndata.Position, Quaternion.Euler(spawndata.Rotation), true, true);
        }
      }
    }

    public override void TrySpawn()
    {
      // Bitwise test: a result of 0 means the current save's difficulty is not allowed, so nothing
      // spawns.
      if((RequiredGameDifficulty & GlobalGameData.Instance.CurrentSaveMetaData.Difficulty) == 0)
      {
        return;
      }

      // If any test point is already reachable from the start point, no link is needed.
      if (Utils.GetFirstReacheableTransform(TestStartPoint.position, TestPathPoints) != null)
      {
        return;
      }

      int numSpawned = 0;
      // The integer Random.Range excludes its upper bound, hence the +1: MinNum 1 and MaxNum 3
      // give 1, 2 or 3.
      int numToSpawn = Random.Range(MinNum, MaxNum + 1);
      // A copy, so that removals leave the tuned list intact and each point is tried at most once.
      List<CatalogTranformData> possibleSpawns = new List<CatalogTranformData>(SpawnPoints);
      // The loop stops when enough objects are spawned or the candidates run out, so blocked
      // points can leave fewer than numToSpawn.
      while(numSpawned < numToSpawn && possibleSpawns.Count > 0)
      {
        int spawnIndex = Random.Range(0, possibleSpawns.Count);
        CatalogTranformData spawnData = possibleSpawns[spawnIndex];
        possibleSpawns.RemoveAt(spawnIndex);

        Quaternion spawnRotation = Quaternion.Euler(spawnData.Rotation);
        // Spawns only when nothing on CollisionLayers overlaps the box at that point and rotation.
        if (Physics.OverlapBox(spawnData.Position, PhysicsCollisionBoxSize / 2.0f, spawnRotation, CollisionLayers).Length == 0)
        {
          spawnData.CatalogInfo.CreateNewObject(null, spawnData.Position, spawnRotation, true, true);
          numSpawned++;
        }
      }
    }

    public void OnDrawGizmosSelected()
    {
    }

  }
}
