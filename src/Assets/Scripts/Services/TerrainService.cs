/*
 * Wraps the scene's TerrainComponent as a service and offers static helpers over Unity's NavMesh.
 * The instance keeps a duplicate-free list of registered connectivity pieces and forwards height
 * queries to the terrain component. The static helpers snap points to the navmesh, search downward
 * for navmesh, classify the area type at a point, measure how far terrain lies below the navmesh,
 * and rebuild local navmeshes. ServiceInit and ServiceStart do nothing.
 */
using Assets.Scripts.Components;
using Assets.Scripts.Service.Persistence;
using System.Collections.Generic;
using Unity.AI.Navigation;
using UnityEngine;
using UnityEngine.AI;

namespace Assets.Scripts.Service
{
    [DisallowMultipleComponent]
    public class TerrainService : MonoBehaviour, IService, IPersistable
    {
        [SerializeField]
        private TerrainComponent mTerrainComp;
        public TerrainComponent TerrainComp { get { return mTerrainComp; } }
        public Terrain MainTerrain { get { return mTerrainComp.MainTerrain; } }
        private List<TerrainConnectivityPiece> mRoutableTerrainPieces = new List<TerrainConnectivityPiece>();
        public GameObject TerrainObject { get { return this.mTerrainComp.gameObject; } }

        /// <summary>
        /// A factor of 2 makes RoundHeight snap to the nearest 0.5 unit.
        /// </summary>
        private const float kRoundFactor = 2.0f;
        private const float kSmallestMaxDistance = 0.5f;
        /// <summary>
        /// Downward search limits: at most 50 tries of 0.5 each (25 units), and it stops earlier
        /// once y reaches -10.
        /// </summary>
        private const int kLowestYPosition = -10;
        private const int kMaxTestTries = 50;
        private const float kDecrementPerTry = 0.5f;


        public void ServiceInit()
        {
        }

        public void ServiceStart()
        {
        }

        /// <summary>
        /// Contains is a linear scan, so adding the same piece again leaves the list unchanged.
        /// </summary>
        public void RegisterTerrainPiece(TerrainConnectivityPiece terrainConnectivityPiece)
        {
            if(!mRoutableTerrainPieces.Contains(terrainConnectivityPiece))
            {
                mRoutableTerrainPieces.Add(terrainConnectivityPiece);
            }
        }

        public float GetTerrainHeight(Vector3 position)
        {
            return this.mTerrainComp.GetTerrainHeight(position);
        }

        /// <summary>
        /// For example, 3.3 becomes 6.6, rounds to 7, and gives 3.5. Mathf.RoundToInt rounds halves
        /// to even, so 1.25 becomes 2.5, rounds to 2, and gives 1.0.
        /// </summary>
        public static float RoundHeight(float existingHeight)
        {
            return Mathf.RoundToInt(existingHeight * kRoundFactor) / kRoundFactor;
        }

        /// <summary>
        /// An areaMask of 0 means the default reachable mask. The position is written even on
        /// failure, but only a successful hit gets its height rounded.
        /// </summary>
        public static bool GetClosestRoutablePosition(Vector3 samplePos, float distance, out Vector3 navMeshPos, int areaMask = 0)
        {
            if(areaMask == 0)
            {
                areaMask = Utils.NavMeshAreas.ReacheableMask;
            }

            if (!NavMesh.SamplePosition(samplePos, out NavMeshHit closestEdge, distance, areaMask))
            {
                navMeshPos = closestEdge.position;
                return false;
            }
            else
            {
                navMeshPos = closestEdge.position;
                navMeshPos.y = RoundHeight(navMeshPos.y);
                return true;
            }
        }

        /// <summary>
        /// Samples with a 0.2 radius, then lowers y by 0.5 and tries again. Starting at y=0 it
        /// tries y=0 down to -9.5, which is 20 samples. A hit returns the raw navmesh position with
        /// no rounding.
        /// </summary>
        public static bool GetClosestRoutablePositionAtOrBelow(Vector3 samplePos, out Vector3 navmeshPos, int areaMask = 0)
        {
            if (areaMask == 0)
            {
                areaMask = Utils.NavMeshAreas.ReacheableMask;
            }

            navmeshPos = samplePos;
            int currentTry = 0;
            while (navmeshPos.y > kLowestYPosition && currentTry < kMaxTestTries)
            {
                currentTry++;
                if (NavMesh.SamplePosition(navmeshPos, out NavMeshHit navMeshHit, 0.2f, areaMask))
                {
                    navmeshPos = navMeshHit.position;
                    return true;
                }
                navmeshPos.y -= kDecrementPerTry;
            }
            return false;
        }


        /// <summary>
        /// Checks Road, then Grass, then Indoor, and the first matching bit wins. Any other
        /// reachable hit counts as plain Walkable.
        /// </summary>
        public static int GetNavMeshAreaTypeAtPos(Vector3 pos)
        {
            NavMeshHit navMeshHit = default(NavMeshHit);
            if (!NavMesh.SamplePosition(pos, out navMeshHit, kSmallestMaxDistance, Utils.NavMeshAreas.ReacheableMask))
            {
                return Utils.NavMeshAreas.NotWalkable;
            }

            if ((navMeshHit.mask & Utils.NavMeshAreas.RoadMask) != 0)
            {
                return Utils.NavMeshAreas.Road;
            }
            if ((navMeshHit.mask & Utils.NavMeshAreas.GrassMask) != 0)
            {
                return Utils.NavMeshAreas.Grass;
            }
            if ((navMeshHit.mask & Utils.NavMeshAreas.IndoorMask) != 0)
            {
                return Utils.NavMeshAreas.Indoor;
            }

            return Utils.NavMeshAreas.Walkable;
        }

        /// <summary>
        /// Snaps to any navmesh area within 10 units, then raycasts 10 units down onto terrain. For
        /// example, navmesh at y=5.3 over terrain at 5.0 gives -0.3. It returns 0 if either step
        /// misses.
        /// </summary>
        public static float GetNavMeshOffset(Vector3 startingPos)
        {
            if (NavMesh.SamplePosition(startingPos, out NavMeshHit hit, 10f, NavMesh.AllAreas))
            {
                Ray ray = new Ray(hit.position, Vector3.down);
                if (Physics.Raycast(ray, out RaycastHit hitInfo, 10f, Utils.LayersMasks.Terrain))
                {
                    return -hitInfo.distance;
                }
            }
            return 0f;
        }

        /// <summary>
        /// Calls OnLoad on every LocalNavMeshBuilder that FindObjectsOfType returns.
        /// </summary>
        public static void BuildAllLocalNavMeshes()
        {
            LocalNavMeshBuilder[] builders = GameObject.FindObjectsOfType<LocalNavMeshBuilder>();
            foreach (LocalNavMeshBuilder builder in builders)
            {
                builder.OnLoad();
            }
        }
    }
}
