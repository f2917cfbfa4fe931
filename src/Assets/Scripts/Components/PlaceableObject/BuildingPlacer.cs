/*
 * Decides whether a building may stand at a candidate spot. The base placer's checks run first.
 * Then, for each placement blocker of the object being shown, the four bottom corners are moved
 * into world space. Each corner must find terrain just below it, on a nav mesh area in the
 * buildable mask. The first corner that fails posts a placement debug message and rejects the
 * spot.
 */
using UnityEngine;
using Assets.Scripts.Components.Catalog;
using Assets.Scripts.Service;

namespace Assets.Scripts.Components.PlaceableObject
{
    public class BuildingPlacer : ObjectPlacer
    {
        // The corners are tested from just above the bottom of a placement box down to just below it.
        private const float kCornerHeightTolerance = 0.25f;

        public BuildingPlacer(CatalogInfo placeableCatalog, IPlaceAbility ability, GameObject requester) :
            base(placeableCatalog, ability, requester)
        {
        }

        protected override bool CanPlaceAtLocation(Vector3 pos, Quaternion rotation)
        {
            // When the base placer already rejects the spot, none of the corner raycasts run.
            if (!base.CanPlaceAtLocation(pos, rotation))
            {
                return false;
            }

            // Buildings also have to stand flat on ground that can be built on.
            Matrix4x4 matrix = Matrix4x4.TRS(pos, rotation, Vector3.one);
            foreach (PlaceableObjectComponent.PlacementBox blocker in VisualizerPlaceableComponent.PlacementBlockers)
            {
                if (!ValidCorners(matrix, blocker))
                {
                    return false;
                }
            }

            return true;
        }

        protected virtual bool ValidCorners(Matrix4x4 matrix, PlaceableObjectComponent.PlacementBox blocker)
        {
            Vector3 halfSize = blocker.Size / 2.0f;
            Vector3 minBound = blocker.Center - halfSize;
            Vector3 maxBound = blocker.Center + halfSize;

            // Example: Center (0, 0.5, 0) and Size (2, 1, 4) give min (-1, 0, -2) and max (1, 1,
            // 2), so all four corners sit at local height 0.25.
            float offset = minBound.y + kCornerHeightTolerance;
            Vector3[] corners =
            {
                new Vector3(minBound.x, offset, minBound.z),
                new Vector3(minBound.x, offset, maxBound.z),
                new Vector3(maxBound.x, offset, minBound.z),
                new Vector3(maxBound.x, offset, maxBound.z),
            };

            foreach (Vector3 corner in corners)
            {
                Vector3 start = matrix.MultiplyPoint(corner);
                RaycastHit hit;
                // The ray points straight down in world space and is 0.5 long, so it reaches 0.25
                // below the box bottom. Only the Terrain layer mask is tested, so other colliders
                // under a corner don't count as ground.
                if (!Physics.Raycast(start, Vector3.down, out hit, kCornerHeightTolerance * 2.0f, Utils.LayersMasks.Terrain))
                {
                    Services.UI.SetDebugText(UIService.DebuggerMessageType.OBJECT_PLACEMENT, "Corner " + start + " not on terrain", true);
                    return false;
                }

                int navMeshArea = TerrainService.GetNavMeshAreaTypeAtPos(hit.point);
                // The area index becomes a single bit, for example area 3 gives 8, which must be
                // present in BuildableMask.
                if (((1 << navMeshArea) & Utils.NavMeshAreas.BuildableMask) == 0)
                {
                    Services.UI.SetDebugText(UIService.DebuggerMessageType.OBJECT_PLACEMENT, "Corner " + start + " not on walkable terrain", true);
                    return false;
                }
            }

            return true;
        }
    }
}
