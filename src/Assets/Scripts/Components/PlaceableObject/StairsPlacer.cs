/*
 * Places stairs against a cliff under the mouse. A terrain raycast finds the cliff face, and the
 * hit normal flattened onto the ground gives a direction. Stepping from the hit point against and
 * along that direction finds routable ground at the cliff's top and bottom. Their height
 * difference sets the visualizer's stairs length, position and yaw. The StairsComponent is cached
 * at BeginPlacement, and its length is copied onto the finalized object.
 */
using UnityEngine;
using Assets.Scripts.Components.Catalog;
using Assets.Scripts.Service;
using Assets.Scripts.Components.PlaceableObject;

namespace Assets.Scripts.Components.PlaceableObject
{
    public class StairsPlacer : ObjectPlacer
    {
        /// <summary>
        /// Cached from the visualizer in BeginPlacement. ResetPlacer and the placement logic use
        /// it, so BeginPlacement must run first.
        /// </summary>
        private StairsComponent mStairsComp;
        public const int kMinStairsHeight = 1;
        /// <summary>
        /// Also caps how many one-unit samples each cliff search takes.
        /// </summary>
        public const int kMaxStairsHeight = 20;

        private bool mHasLastHit;
        private RaycastHit mLastHit;
        public override bool ShowCliffVisuals
        {
            get => true;
        }

        /// <summary>
        /// Rotation is derived from the cliff direction, so the user cannot change it.
        /// </summary>
        public override bool AllowUserRotation => false;

        public StairsPlacer(CatalogInfo placeableCatalog, IPlaceAbility ability, GameObject requester) :
            base(placeableCatalog, ability, requester)
        {
            mLayerMask = Utils.LayersMasks.UnityTerrainCollider;
        }

        public override string GetInstructions()
        {
            return Localization.LocalizeString(GlobalGameData.Tuning.BuildInstructionStairs);
        }

        public override void BeginPlacement()
        {
            base.BeginPlacement();
            mStairsComp = mVisualizer.GetComponent<StairsComponent>();
            ResetPlacer();
        }

        protected override void ResetPlacer()
        {
            mStairsComp.ResetLength();
            ChangeMaterialToTransparent();
        }

        protected override void SetUpFinalizedObject(GameObject finalizedObject)
        {
            // The length previewed on the visualizer is copied before base finalization runs.
            finalizedObject.GetComponent<StairsComponent>().SetLength(mStairsComp.GetLength());
            base.SetUpFinalizedObject(finalizedObject);
        }

        protected override void SetMaterialColor(bool isValidPlacement)
        {
            base.SetMaterialColor(isValidPlacement);

            // Runs after the base call, so this color is the last one set. It goes on every child
            // mesh renderer so every part of the stairs shows the tint.
            Color materialColor = isValidPlacement ? GlobalGameData.Tuning.HalfTransparentColor : GlobalGameData.Tuning.InvalidPlacementColor;
            foreach (MeshRenderer renderer in mVisualizer.GetComponentsInChildren<MeshRenderer>())
            {
                renderer.material.color = materialColor;
            }
        }

        protected override bool TryPlaceVisualizerAtCurrentMouseLocation()
        {
            // Cleared first so the gizmos draw nothing when the raycast misses.
            mHasLastHit = false;
            bool didHit = Physics.Raycast(Services.UI.MainCamera.ScreenPointToRay(Input.mousePosition), out RaycastHit hit, 100, Utils.LayersMasks.UnityTerrainCollider);
            if (!didHit)
            {
                return false;
            }

            Services.UI.SetDebugText(UIService.DebuggerMessageType.OBJECT_PLACEMENT, "Try place stairs:\nHit point=" + hit.point.ToString() + "\nHit normal=" + hit.normal.ToString());

            mHasLastHit = true;
            mLastHit = hit;
            // Find the cliff top
            Vector3 cliffTop;
            // Removing the vertical part of the normal leaves the direction pointing out of the
            // face; the top is searched against it and the bottom along it. Example: normal (0.6,
            // 0.8, 0) gives direction (1, 0, 0).
            Vector3 cliffDirection = new Vector3(hit.normal.x, 0f, hit.normal.z).normalized;
            bool foundTop = FindTerrainRoutable(hit.point, -cliffDirection, out cliffTop);
            if(!foundTop)
            {
                Services.UI.SetDebugText(UIService.DebuggerMessageType.OBJECT_PLACEMENT, "Could not find cliff top for start point " + hit.point.ToString() + " direction: " + (-cliffDirection).ToString(), true);
                return false;
            }
            mCliffTop = cliffTop;
            Services.UI.SetDebugText(UIService.DebuggerMessageType.OBJECT_PLACEMENT, "Got cliff Top " + cliffTop.ToString(), true);
            // we know that we hit the cliff. Lets try find the bottom
            Vector3 cliffBottom;
            bool foundBottom = FindTerrainRoutable(hit.point, cliffDirection, out cliffBottom);
            if (!foundBottom)
            {
                Services.UI.SetDebugText(UIService.DebuggerMessageType.OBJECT_PLACEMENT, "Could not find cliff bottom for start point "+ hit.point.ToString() + " direction: "+ cliffDirection.ToString(), true);
                return false;
            }
            mCliffBottom = cliffBottom;
            Services.UI.SetDebugText(UIService.DebuggerMessageType.OBJECT_PLACEMENT, "Got cliff Bottom " + cliffBottom.ToString(), true);
            // Only exactly equal heights stop here. A difference under half a unit still passes
            // and rounds to a height of 0 below.
            if (cliffTop.y == cliffBottom.y)
            {
                {
                    Services.UI.SetDebugText(UIService.DebuggerMessageType.OBJECT_PLACEMENT, "Stairs top and bottom same height. no dice ", true);
                    return false;
                }
            }
            // how many steps it needs
            int height = Mathf.RoundToInt(cliffTop.y - cliffBottom.y);
            // Set the stairs component
            Vector3 stairsPos = cliffDirection * (height + 2) + cliffTop;
            // Height is the rounded top-minus-bottom difference. The base sits (height + 2) units
            // out from the top along the cliff direction, at the rounded bottom height, and the
            // length is height + 1. Example: top y 5.2 and bottom y 1.9 give height 3, a base 5
            // units out at y 2, and length 4.
            stairsPos.y = Mathf.RoundToInt(cliffBottom.y);
            mVisualizer.transform.position = stairsPos;
            mStairsComp.SetLength(height+1);
            ChangeMaterialToTransparent();

            // Calculate rotation. stairs don't have forward for some reason but they'll be placing "forward" to our direction
            float angle = Vector3.SignedAngle(cliffDirection, Vector3.back, Vector3.down);
            Services.UI.SetDebugText(UIService.DebuggerMessageType.OBJECT_PLACEMENT, "Stairs Placer Start: \nposition: " + stairsPos + " Angle: " + angle + " Height: " + height, true);
            // The yaw rotates the stairs' local back onto the cliff direction. Example: direction
            // (0, 0, -1) gives an angle of 0.
            Quaternion rotation = Quaternion.Euler(0, angle, 0);
            mVisualizer.transform.rotation = rotation;

            // Placement fails if the stairs component cannot produce start and end points for this
            // length and pose.
            bool calculated = mStairsComp.CalculateStartAndEndPoint(out Vector3 startPoint, out Vector3 endPoint);
            if (!calculated)
            {
                Services.UI.SetDebugText(UIService.DebuggerMessageType.OBJECT_PLACEMENT, "Failed to Calculate start and end point! start " + startPoint.ToString() + " and end " + endPoint.ToString(), true);
                return false;
            }

            return CanPlaceAtLocation(stairsPos, mVisualizer.transform.rotation);
        }

        private Vector3 mCliffTop;
        private Vector3 mCliffBottom;

        /// <summary>
        /// Steps one unit at a time from startPoint and snaps each sample to terrain height. It
        /// returns the first sample the terrain service reports as routable within 0.25. After
        /// kMaxStairsHeight samples, counting the start, it fails and sets terrainPos to negative
        /// infinity. A vertical hit normal gives a zero direction, so every sample repeats the
        /// start point.
        /// </summary>
        private bool FindTerrainRoutable(Vector3 startPoint, Vector3 advanceDirection, out Vector3 terrainPos)
        {
            // First, get the terrain height at our current position
            float currentTerrainHeight = Services.Terrain.GetTerrainHeight(startPoint);

            // Start from position near where user hit the cliff face
            // Then go forward. try at most kMaxStairsHeight times
            for (int i = 0; i < kMaxStairsHeight; i++)
            {
                Vector3 rootOfStairs = startPoint + i * advanceDirection;
                // try get the terrain height
                float terrainHeight = Services.Terrain.GetTerrainHeight(rootOfStairs);
                rootOfStairs.y = terrainHeight;

                if (TerrainService.GetClosestRoutablePosition(rootOfStairs, 0.25f, out Vector3 routablePoint))
                {
                    terrainPos = routablePoint;
                    return true;
                }
            }

            terrainPos = Vector3.negativeInfinity;
            return false;
        }

        private int TryGuessHeightOfCliff(RaycastHit hit)
        {
            // Normal is pointing forward, so we need to start from the next point going forward
            // We want to make sure this cliff advances along y. No slopes
            Vector3 forwardNormalized = Vector3.ProjectOnPlane(hit.normal, Vector3.down).normalized;
            for (int i = 1; i <= kMaxStairsHeight; i++)
            {
                Vector3 advancedPosition = forwardNormalized * i;
                advancedPosition.x = Mathf.RoundToInt(advancedPosition.x + hit.point.x);
                advancedPosition.z = Mathf.RoundToInt(advancedPosition.z + hit.point.z);

                bool foundRoutable = TerrainService.GetClosestRoutablePosition(hit.point, 0.25f, out Vector3 routablePoint);
                if (foundRoutable)
                {
                    advancedPosition.y = routablePoint.y;
                    return i;
                }
            }

            return 0;
        }

        /// <summary>
        /// Draws the last hit normal as a one-unit cyan line with a cube at the cliff top, and a
        /// blue cube at the cliff bottom. If the latest search failed partway, the cliff points can
        /// still be from an earlier hit.
        /// </summary>
        public override void OnDrawGizmos()
        {
            if (mHasLastHit)
            {
                Gizmos.color = Color.cyan;
                Gizmos.DrawLine(mLastHit.point, mLastHit.normal + mLastHit.point);
                Gizmos.DrawCube(mCliffTop, Vector3.one);
                Gizmos.color = Color.blue;
                Gizmos.DrawCube(mCliffBottom, Vector3.one);
            }
        }
    }
}
