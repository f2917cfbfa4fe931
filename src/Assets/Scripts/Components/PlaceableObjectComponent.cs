/*
 * Describes the placement footprint of an object as boxes in local space and uses it to clear the
 * ground where the object stands. That means destroying overlapping ground clutter colliders,
 * thinning grass and optionally cutting a terrain hole. The same boxes drive the editor gizmos,
 * and OnLevelLoaded applies the clearing at the object's current transform when the flags ask for
 * it.
 */
using Assets.Scripts.Service;
using Assets.Scripts.Service.Persistence;
using static Assets.Scripts.Service.UIService;
using System;
using UnityEngine;
using static Assets.Scripts.Components.PlaceableObjectComponent;

namespace Assets.Scripts.Components
{
    [DisallowMultipleComponent]
    public class PlaceableObjectComponent : MonoBehaviour, ILevelLoadedListener
    {
        [Serializable]
        public class PlacementBox
        {
            public Vector3 Center;
            public Vector3 Size;
        }

        public PlacementBox[] PlacementBlockers;
        public int InitialRotation = 0;
        public CameraShakeType CameraShake;
        public bool AllowVariableLengthPlacement = false;
        public bool RemoveGroundClutterOnLoad;
        public bool ApplyTerrainHole;
        public PlacementBox TerrainHole;
        /// <summary>
        /// Starts from a zero-size box at the origin and grows it around each blocker, so the
        /// result always contains the local origin. Example: a single box centred at (2,0,0) with
        /// size (2,2,2) gives bounds spanning x 0 to 3.
        /// </summary>
        public Bounds Get2DBoundingBox()
        {
            Bounds bounds = new Bounds(Vector3.zero, Vector3.zero);
            foreach (PlacementBox placementBlockerBox in PlacementBlockers)
            {
                Bounds encapsulatedBounds = new Bounds(placementBlockerBox.Center, placementBlockerBox.Size);
                bounds.Encapsulate(encapsulatedBounds);
            }
            return bounds;
        }

        /// <summary>
        /// Destroys clutter colliders across the blocker boxes and then removes grass within the 2D
        /// bounding box under the same position and rotation.
        /// </summary>
        public void RemoveGroundClutter(Vector3 pos, Quaternion rotation, float lengthChange = 0.0f)
        {
            RemoveCollidingObjects(pos, rotation, Utils.LayersMasks.GroundClutter, lengthChange);

            TerrainComponent terrainComp = Services.Terrain.TerrainComp;
            Matrix4x4 matrix = Matrix4x4.TRS(pos, rotation, Vector3.one);
            terrainComp.RemoveGrassOptimal(pos, matrix, Get2DBoundingBox(), false);
        }

        /// <summary>
        /// lengthChange lengthens each box along local z and moves its centre by half that, so the
        /// box grows forward while its back edge stays put. Example: centre z 0, size z 4,
        /// lengthChange 2 gives size 6 and centre 1, spanning -2 to 4 instead of -2 to 2.
        /// OverlapBox takes half extents, hence the division.
        /// </summary>
        public void RemoveCollidingObjects(Vector3 pos, Quaternion rotation, int layerMask, float lengthChange = 0.0f)
        {
            Matrix4x4 matrix = Matrix4x4.TRS(pos, rotation, Vector3.one);
            foreach (PlacementBox box in PlacementBlockers)
            {
                Vector3 extents = box.Size;
                extents.z += lengthChange;
                Vector3 pivotToCenter = box.Center;
                pivotToCenter.z += lengthChange / 2;
                pivotToCenter = matrix.MultiplyPoint(pivotToCenter);
                Collider[] colliders = Physics.OverlapBox(pivotToCenter, extents / 2, rotation, layerMask);
                foreach (Collider col in colliders)
                {
                    GameObject go = col.gameObject;
                    Utils.DestroyObjectSafe(go);
                }
            }
        }

        /// <summary>
        /// Draws boxes in the object's local space; the blockers are shown as red wireframes and
        /// the terrain hole as a solid black cube when enabled.
        /// </summary>
        void OnDrawGizmosSelected()
        {
            Gizmos.matrix = Matrix4x4.TRS(transform.position, transform.rotation, Vector3.one);
            Gizmos.color = Color.red;
            foreach (PlacementBox box in PlacementBlockers)
            {
                Gizmos.DrawWireCube(box.Center, box.Size);
            }
            if (ApplyTerrainHole)
            {
                Gizmos.color = Color.black;
                Gizmos.DrawCube(TerrainHole.Center, TerrainHole.Size);
            }
        }

        [ContextMenu("Try Make Holes")]
        public void TryMakeHoles()
        {
            CreateTerrainHoles(this.transform.position, this.transform.rotation);
        }

        /// <summary>
        /// Does nothing unless ApplyTerrainHole is set and a hole box exists; the hole box is
        /// passed in local space along with the transform matrix.
        /// </summary>
        public void CreateTerrainHoles(Vector3 pos, Quaternion rotation)
        {
            if (!ApplyTerrainHole || TerrainHole == null)
                return;
            TerrainComponent terrainComp = Services.Terrain.TerrainComp;
            Matrix4x4 matrix = Matrix4x4.TRS(pos, rotation, Vector3.one);
            Bounds tBounds = new Bounds(TerrainHole.Center, TerrainHole.Size);
            terrainComp.MakeTerrainHole(pos, matrix, tBounds);
        }

        public void OnLevelLoaded()
        {
            if (RemoveGroundClutterOnLoad)
            {
                RemoveGroundClutter(transform.position, transform.rotation);
            }
            if (ApplyTerrainHole)
            {
                CreateTerrainHoles(transform.position, transform.rotation);
            }
        }

    }
}
