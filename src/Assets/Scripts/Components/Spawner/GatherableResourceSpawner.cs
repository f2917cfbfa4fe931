/*
 * Each attempt builds a nav-area bit mask, then may skip the attempt when enough matching
 * resources already lie within SearchRadius. It then tries up to MaxTriesPerSpawn random points
 * within half the radius. At the first routable position found, it creates an object from a
 * randomly chosen catalog with a random yaw. The outcome is logged.
 */
using Assets.Scripts.Components.Catalog;
using Assets.Scripts.HelperClasses;
using Assets.Scripts.LevelInitialization;
using Assets.Scripts.Service;
using UnityEngine;

namespace Assets.Scripts.Components.Spawner
{
  public class GatherableResourceSpawner : BaseSpawner, RandomSpawnerChooser.ISpawner
  {
    public CatalogInfo[] ResourceCatalogs;
    public float SearchRadius = 25;

    public int MaxTriesPerSpawn = 3;
    public int MaxNearbyCatalogsForSpawn = -1;

    [NavMeshFlags]
    public int RequiredNavArea;
    [NavMeshFlags]
    public int[] NavMeshAreas;

    public override void TrySpawn()
    {
      GameObject newObject = null;
      float spawnTestDistance = SearchRadius / 2;
      int numTries = 0;
      // By default only RequiredNavArea's bit is set; area 3 gives 8. A non-empty NavMeshAreas
      // replaces this with the OR of its bits; areas {0, 2} give 5.
      int layerMask = 1 << RequiredNavArea;

      if (NavMeshAreas != null && NavMeshAreas.Length > 0)
      {
        layerMask = 0;
        foreach (int navArea in NavMeshAreas)
        {
          layerMask |= (1 << navArea); 
        }
      }

      // Values of 0 or less turn the crowding check off.
      if (MaxNearbyCatalogsForSpawn > 0)
      {
        // check if we should even spawn here
        Collider[] hitColliders = Physics.OverlapSphere(transform.position, SearchRadius, Utils.LayersMasks.GameObject);
        int count = 0;
        foreach (Collider col in hitColliders)
        {
          var catalog = Services.Catalog.GetCatalog(col.gameObject);
          if (catalog != null)
          {
            foreach (var resource in ResourceCatalogs)
            {
              // The break counts each collider once even if several catalog entries match. A
              // single object with several colliders still counts once per collider.
              if (catalog == resource)
              {
                count++;
                break;
              }
            }
          }
        }

        // stop here
        if (count >= MaxNearbyCatalogsForSpawn)
        {
          return;
        }
      }


      while (newObject == null && numTries < MaxTriesPerSpawn)
      {
        // The random offset is in the XZ plane, within half the radius. The routable search is
        // limited to the same distance.
        Vector2 randomTest = Random.insideUnitCircle * spawnTestDistance;
        Vector3 pathableTarget;
        if (TerrainService.GetClosestRoutablePosition(new Vector3(transform.position.x + randomTest.x, transform.position.y, transform.position.z + randomTest.y), spawnTestDistance, out pathableTarget, layerMask))
        {
          float yRotation = Random.Range(0, 360);
          // The integer Random.Range excludes its maximum, so every catalog entry can be picked.
          newObject = ResourceCatalogs[Random.Range(0, ResourceCatalogs.Length)].CreateNewObject(null, pathableTarget, Quaternion.Euler(0, yRotation, 0));
        }
        ++numTries;
      }

      if (newObject != null)
      {
        Debug.Log("Resource Spawner " + name + " spawned " + newObject, newObject);
      }
      else
      {
        Debug.Log(name + " Resource Spawner failed to spawn");
      }
    }

    public void OnDrawGizmosSelected()
    {
      Gizmos.color = Color.magenta;
      Gizmos.DrawWireSphere(transform.position, SearchRadius);
    }
  }
}
