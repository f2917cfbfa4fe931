using UnityEngine;
using System.Collections.Generic;

namespace Assets.Scripts.Components.Scenarios
{
  /// <summary>
  /// When connecting parts of the level that are not predefined by the navmesh (i.e. bridges, ladders) the scene name and "object id" are saved when these 
  /// data are loaded by the game (a dictionary is kept containing scene -> object data) that say "true" for that scene.  The connectivity service will load 
  /// the data, and find level connectivity data in the scene to enable the correct link for that scene
  /// </summary>
  public class LevelConnectivityData : MonoBehaviour
  {
    /// <summary>
    /// UNKNOWN is zero, so an unset value reads as UNKNOWN. Append new kinds at the end to keep the
    /// stored numeric values stable.
    /// </summary>
    public enum DataType
    {
      UNKNOWN = 0,
      GOBLIN_BRIDGE,
      GOBLIN_LADDER,
    }
    
    public GameObject ConnectSurface1;
    public GameObject ConnectSurface2;
    public Transform TestStartPoint;
    public Transform[] TestPathPoints;
    public Vector3 PhysicsCollisionBoxSize;
    public LayerMask CollisionLayers;

    public List<Transform> SpawnPoints;
  }
}
