/*
 * Spawns a random-sized cluster of objects around one routable point near this marker when the
 * level loads, then removes the marker. SpawnGroup rolls a count, finds a group centre within
 * SearchRadius through GetSpawnCenter, and scatters each member within GroupRadius of that centre.
 * Both steps snap positions to the navmesh, limited to one nav area. RandomSpawnerChooser can also
 * call the same spawn through TrySpawn, and that path does not destroy the marker.
 */
using UnityEngine;
using Assets.Scripts.HelperClasses;
using Assets.Scripts.Service;
using Assets.Scripts.Service.Persistence;
using Assets.Scripts;

namespace Assets.Scripts.LevelInitialization
{
    public class GroupSpawnPoint : MonoBehaviour, ILevelLoadedListener, RandomSpawnerChooser.ISpawner
    {
        // Principal class for handling group of similar but random spawnpoints.
        public Color GizmoColor = Color.red;
        public int MinNumSpawn = 1;
        public int MaxNumSpawn = 2;
        public int SearchRadius = 25;
        public int GroupRadius = 5;

        [NavMeshFlags]
        public int RequiredNavArea;
        public BaseSpawnPoint[] Spawns;

        // Distance in meters where a spawn group should fail to spawn if within the base.
        public int DistanceTooCloseToStartingCamp = -1;

        public void OnLevelLoaded()
        {
            if (!Services.Persistence.IsRestore)
            {
                SpawnGroup( );
            }
            Utils.DestroyObjectSafe(gameObject);
        }

        private void SpawnGroup()
        {
            // If within the range of the base, don't spawn
            if (Vector3.Distance(transform.position, Services.Town.StartingCampLocation) <= DistanceTooCloseToStartingCamp)
            {
                return;
            }

            // The integer Range excludes its upper bound, hence the +1: with Min 1 and Max 2 the
            // roll is 1 or 2.
            int num = UnityEngine.Random.Range(MinNumSpawn, MaxNumSpawn + 1);
            if (num <= 0)
            {
                return;
            }

            Vector3 center;
            if (!GetSpawnCenter(out center))
            {
                Debug.Log("not spawning for spawner " + base.name + " because failed to get valid center ", base.gameObject);
                return;
            }
            // Turns the area index into a bit mask: area 3 becomes 8.
            int requiredNavArea = 1 << RequiredNavArea;
            for (int i = 0; i < num; i++)
            {
                Vector2 insideUnitCircle = UnityEngine.Random.insideUnitCircle * (float)GroupRadius;
                Vector3 target = new Vector3(center.x + insideUnitCircle.x, center.y, center.z + insideUnitCircle.y);
                Vector3 routablePosition;
                // If no routable point is found near this offset, this member is skipped rather
                // than retried, so fewer than num may appear.
                if (TerrainService.GetClosestRoutablePosition(target, (float)GroupRadius, out routablePosition, requiredNavArea))
                {
                    // The integer overload gives a whole-degree yaw from 0 to 359.
                    float y = UnityEngine.Random.Range(0, 360);
                    int num2 = UnityEngine.Random.Range(0, Spawns.Length);
                    BaseSpawnPoint baseSpawnPoint = Spawns[num2];
                    baseSpawnPoint.Spawn(baseSpawnPoint.GetPremadeId(), routablePosition, Quaternion.Euler(0f, y, 0f));
                }
            }
        }

        /// <summary>
        /// Makes up to 10 random picks within SearchRadius of the marker and snaps each to the
        /// navmesh within GroupRadius. The first success becomes the centre. After 10 misses it
        /// reports false and sets center to zero.
        /// </summary>
        private bool GetSpawnCenter(out Vector3 center)
        {
            int num = 0;
            int requiredNavArea = 1 << RequiredNavArea;
            while (num < 10)
            {
                Vector2 insideUnitCircle = UnityEngine.Random.insideUnitCircle * (float)SearchRadius;
                Vector3 target = new Vector3(base.transform.position.x + insideUnitCircle.x, base.transform.position.y, base.transform.position.z + insideUnitCircle.y);
                Vector3 routablePosition;
                if (!TerrainService.GetClosestRoutablePosition(target, (float)GroupRadius, out routablePosition, requiredNavArea))
                {
                    num++;
                    continue;
                }
                center = routablePosition;
                return true;
            }
            center = Vector3.zero;
            return false;
        }

        public void OnDrawGizmos()
        {
            Gizmos.color = GizmoColor;
            Gizmos.DrawSphere(transform.position, (float)GroupRadius);
        }

        public void OnDrawGizmosSelected()
        {
            Gizmos.color = GizmoColor;
            Gizmos.DrawWireSphere(transform.position, (float)SearchRadius);
        }

        public void TrySpawn()
        {
            SpawnGroup();
        }
    }
}
