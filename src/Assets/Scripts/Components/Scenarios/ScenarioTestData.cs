using System.Collections.Generic;
using Assets.Scripts.Service;
using static Assets.Scripts.Service.ScenarioManager;
using UnityEngine;

namespace Assets.Scripts.Components.Scenarios {
  /// <summary>
  /// This class is used to cobble together all the relevant data we need for testing every conceivable way a scenario
  /// might be started by a player in daytime mode.
  /// </summary>
  public class ScenarioTestData {
    public IScenarioScheduler Scheduler { get; private set; }

    public List<SpawnPointTestResult> SpawnPointResults {
      get => mSpawnPointResults;
    }

    List<SpawnPointTestResult> mSpawnPointResults = new List<SpawnPointTestResult>();
    /// <summary>
    /// Vector3.negativeInfinity means no reachable point was found; HasRouteToPlayerTown checks for
    /// it.
    /// </summary>
    Vector3 mClosestRoutableToPlayerTown = Vector3.negativeInfinity;

    bool mHasRoutingTested;
    bool mHasAnySpawnPointsInFog;
    bool mHasAnyRoutableSpawnPoints;
    bool mHasAnyRoutableInFogSpawnPoints;

    bool mHasRouteToPlayerTested;
    List<Vector3> mPlayerTownRouteTestPoints;
    Vector3 mScenarioRouteStartPoint;

    public ScenarioTestData(IScenarioScheduler scheduler, IEnumerable<Transform> spawnPoints) {
      Scheduler = scheduler;
      foreach (var spawnPoint in spawnPoints) {
        mSpawnPointResults.Add(new SpawnPointTestResult(spawnPoint.position));
      }
    }

    public ScenarioTestData(IScenarioScheduler scheduler, IEnumerable<Vector3> spawnPoints) {
      Scheduler = scheduler;
      foreach (var spawnPoint in spawnPoints) {
        mSpawnPointResults.Add(new SpawnPointTestResult(spawnPoint));
      }
    }

    /// <summary>
    /// Clears the route flag so the next query tests again. An empty list leaves the previous
    /// closest point in place.
    /// </summary>
    public void SetPlayerTownTestPoints(Vector3 scenarioStartPt, IEnumerable<Vector3> testPoints) {
      mScenarioRouteStartPoint = scenarioStartPt;
      mPlayerTownRouteTestPoints = new List<Vector3>(testPoints);
      mHasRouteToPlayerTested = false;
    }

    public void SetPlayerTownTestPoints(Vector3 scenarioStartPt, IEnumerable<Transform> testPoints) {
      mScenarioRouteStartPoint = scenarioStartPt;
      mPlayerTownRouteTestPoints = new List<Vector3>();
      foreach (var testPoint in testPoints) {
        mPlayerTownRouteTestPoints.Add(testPoint.position);
      }

      mHasRouteToPlayerTested = false;
    }

    /// <summary>
    /// Make sure that we've run all the relevant tests
    /// </summary>
    public void EnsureTested() {
      if (!mHasRoutingTested) {
        TestSpawnPoints();
      }

      if (!mHasRouteToPlayerTested) {
        TestRouteToPlayerTown();
      }
    }

    /// <summary>
    /// Tests in-fog vs out-of-fog for each spawn point.
    /// </summary>
    /// <returns>true when there is at least one spawn point in closed fog</returns>
    public bool AreAnySpawnPointsInFog() {
      if (!mHasRoutingTested) {
        TestSpawnPoints();
      }

      return mHasAnySpawnPointsInFog;
    }

    public bool AreAnySpawnPointsRoutable() {
      if (!mHasRoutingTested) {
        TestSpawnPoints();
      }

      return mHasAnyRoutableSpawnPoints;
    }

    public bool AreAnySpawnPointsRoutableAndInFog() {
      if (!mHasRoutingTested) {
        TestSpawnPoints();
      }

      return mHasAnyRoutableInFogSpawnPoints;
    }

    /// <summary>
    /// Runs once per instance, since the spawn points are fixed at construction. The flags are
    /// computed together in a single pass.
    /// </summary>
    void TestSpawnPoints() {
      mHasAnySpawnPointsInFog = false;
      mHasRoutingTested = true;

      foreach (var result in mSpawnPointResults) {
        var spawnPt = result.SpawnPoint;
        result.InCompleteFog = Services.FogOfWar.IsInCompleteFog(spawnPt);
        // A point is routable if a routable position exists within kRoutableSearchDistance; the
        // position that is found is not kept.
        result.Routable = TerrainService.GetClosestRoutablePosition(spawnPt, ScenarioDefinition.kRoutableSearchDistance, out Vector3 _);
        
        if (result.InCompleteFog) {
          mHasAnySpawnPointsInFog = true;
        }

        if (result.Routable) {
          mHasAnyRoutableSpawnPoints = true;
        }

        if (result.InCompleteFog && result.Routable) {
          mHasAnyRoutableInFogSpawnPoints = true;
        }
      }
    }

    /// <summary>
    /// We want to eliminate options that are routing gaps, since those routing gaps are something that the player will
    /// want to discover later. If designers want players to discover scenarios earlier, this filter can be removed or
    /// changed.
    /// </summary>
    public bool HasRouteToPlayerTown() {
      if (!mHasRouteToPlayerTested) {
        TestRouteToPlayerTown();
      }

      if (mClosestRoutableToPlayerTown.Equals(Vector3.negativeInfinity)) {
        return false;
      }

      return true;
    }

    public Vector3 GetClosestPosToPlayerTown() {
      if (!mHasRouteToPlayerTested) {
        TestRouteToPlayerTown();
      }

      return mClosestRoutableToPlayerTown;
    }

    /// <summary>
    /// With no test points, the closest point stays at negativeInfinity, so HasRouteToPlayerTown
    /// returns false.
    /// </summary>
    void TestRouteToPlayerTown() {
      mHasRouteToPlayerTested = true;
      if (mPlayerTownRouteTestPoints != null && mPlayerTownRouteTestPoints.Count > 0) {
        mClosestRoutableToPlayerTown =
          Utils.GetFirstReacheableDestination(mScenarioRouteStartPoint, mPlayerTownRouteTestPoints);
      }
    }

    public class SpawnPointTestResult {
      public Vector3 SpawnPoint;
      public bool Routable;
      public bool InCompleteFog;

      /// <summary>
      /// Both flags stay false until TestSpawnPoints fills them in.
      /// </summary>
      public SpawnPointTestResult(Vector3 spawnPt) {
        SpawnPoint = spawnPt;
        Routable = false;
        InCompleteFog = false;
      }
    }
  }
}
