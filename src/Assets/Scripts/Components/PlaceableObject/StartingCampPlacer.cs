/*
 * Specializes building placement for the starting camp. It tests against navmesh, building and
 * lowered-wall layers and cannot be cancelled. Before the placed object is created it clears
 * overlapping game objects. A footprint is accepted only when terrain lies under all four bottom
 * corners of the blocker box, and placement plays particles without sound.
 */
using UnityEngine;
using Assets.Scripts.Components.Catalog;
using Assets.Scripts.Service;

namespace Assets.Scripts.Components.PlaceableObject
{
    public class StartingCampPlacer : BuildingPlacer
    {
        public StartingCampPlacer(CatalogInfo placeableCatalog, IPlaceAbility ability, GameObject requester) :
            base(placeableCatalog, ability, requester)
        {
            // Assigned after the base constructor runs, so any mask the base stored there is
            // replaced by these three layers.
            mLayerMask = Utils.LayersMasks.RuntimeNavMeshData | Utils.LayersMasks.Building | Utils.LayersMasks.BuildingWallsDown;
        }

        /// <summary>
        /// Intentionally empty: the finalized camp gets no extra setup from this placer.
        /// </summary>
        protected override void SetUpFinalizedObject(GameObject finalizedObject)
        {
        }

        public override void PlayPlacementVisualsAndSound(GameObject finalizedObject, ParticleSystem particlesPrefab, AudioClip sound)
        {
            // The given sound is discarded and null is passed in its place.
            base.PlayPlacementVisualsAndSound(finalizedObject, particlesPrefab, null);
        }

        public override bool Cancellable => false;
        protected override void OnBeforeCreatePlacedObject()
        {
            // Base work runs first, then objects on the GameObject layer at the visualizer's
            // position and rotation are removed so the camp does not spawn inside them.
            base.OnBeforeCreatePlacedObject();
            VisualizerPlaceableComponent.RemoveCollidingObjects(mVisualizer.transform.position,
                                                                mVisualizer.transform.rotation,
                                                                Utils.LayersMasks.GameObject);
        }
        protected override bool ValidCorners(Matrix4x4 matrix, PlaceableObjectComponent.PlacementBox blocker)
        {
            // Box bounds are in local space; the matrix maps each corner to world space before
            // raycasting.
            Vector3 halfSize = blocker.Size / 2.0f;
            Vector3 minBound = blocker.Center - halfSize;
            Vector3 maxBound = blocker.Center + halfSize;

            Services.UI.SetDebugText(UIService.DebuggerMessageType.OBJECT_PLACEMENT, "Miny for camp placement = " + minBound.y, true);

            // we want the position of the corners with the min y values
            // make sure its just a little bit higher
            float offset = minBound.y + 0.25f;
            Vector3 start = matrix.MultiplyPoint(new Vector3(minBound.x, offset, minBound.z));
            // Corners are checked in order and the first one without terrain below ends the check
            // with false.
            if (!Physics.Raycast(start, Vector3.down, 0.5f, Utils.LayersMasks.Terrain))
            {
                Services.UI.SetDebugText(UIService.DebuggerMessageType.OBJECT_PLACEMENT, "Corner " + start + " not on terrain", true);
                return false;
            }

            Vector3 second = matrix.MultiplyPoint(new Vector3(minBound.x, offset, maxBound.z));
            if (!Physics.Raycast(second, Vector3.down, 0.5f, Utils.LayersMasks.Terrain))
            {
                Services.UI.SetDebugText(UIService.DebuggerMessageType.OBJECT_PLACEMENT, "Corner " + second + " not on walkable terrain", true);
                return false;
            }

            Vector3 third = matrix.MultiplyPoint(new Vector3(maxBound.x, offset, minBound.z));
            if (!Physics.Raycast(third, Vector3.down, 0.5f, Utils.LayersMasks.Terrain))
            {
                Services.UI.SetDebugText(UIService.DebuggerMessageType.OBJECT_PLACEMENT, "Corner " + third + " not on walkable terrain", true);
                return false;
            }

            Vector3 fourth = matrix.MultiplyPoint(new Vector3(maxBound.x, offset, maxBound.z));
            if (!Physics.Raycast(fourth, Vector3.down, 0.5f, Utils.LayersMasks.Terrain))
            {
                Services.UI.SetDebugText(UIService.DebuggerMessageType.OBJECT_PLACEMENT, "Corner " + fourth + " not on walkable terrain", true);
                return false;
            }
            return true;
        }
    }
}
