/*
 * Wraps the scene's main terrain for runtime edits and queries: it finds the grass, snow and dirt
 * texture layers by name, snapshots the grass detail layer, alphamaps and hole map in Awake, and
 * lets other code clear grass, cut holes and sample texture strength or height. Grass removal
 * edits a runtime copy of the detail layer, which is written back whole after each call, while
 * texture queries read the Awake alphamap snapshot. On destroy or quit the snapshots are written
 * back to the terrain data, undoing the runtime edits.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.Interactions;
using Assets.Scripts.Service;
using UnityEngine;

namespace Assets.Scripts.Components
{
    public class TerrainComponent : MonoBehaviour
    {
        public Terrain MainTerrain;

        /// <summary>
        /// Added to the footprint before RemoveGrassOptimal picks cells; Bounds.Expand grows the
        /// size, so each side moves out by half of it, 7.5 units by default.
        /// </summary>
        public float BoundsExpandForGrassRemoval = 15f;
        /// <summary>
        /// Index of the detail layer holding grass, used for reading, editing and restoring.
        /// </summary>
        public int GrassDetailLayer;

        public ImmediateInteractionDefinition[] DebugInteractions;

        /// <summary>
        /// -1 means no terrain layer name matched; GetTextureStrength returns 0 for a negative
        /// layer.
        /// </summary>
        public int GrassTextureLayer { get; private set; } = -1;
        public int SnowTextureLayer { get; private set; } = -1;
        public int DirtTextureLayer { get; private set; } = -1;

        /// <summary>
        /// Working copy of the grass layer; null when the terrain has no detail cells, which makes
        /// both grass removal methods return at once.
        /// </summary>
        private int[,] mRuntimeGrassDetailLayer;
        private int[,] mOriginalMap;
        private bool[,] mOriginalHoles;

        /// <summary>
        /// Indexed [z, x, layer] in alphamap cells, as GetTextureStrength reads it.
        /// </summary>
        private float[,,] mOriginalAlphaMap;

        private int mAlphaMapWidth;
        private int mAlphaMapHeight;




        private void Awake()
        {
            if (MainTerrain == null)
            {
                // Without an assigned terrain, the active terrain is used.
                MainTerrain = Terrain.activeTerrain;
                Debug.Log("Main Terrain is not set on TerrainGameObject. Please set it directly to avoid errors.");
            }

            if (MainTerrain != null)
            {
                var terrainLayers = MainTerrain.terrainData.terrainLayers;

                for (int i = 0; i < terrainLayers.Length; i++)
                {
                    var name = terrainLayers[i].name;
                    Debug.Log($"analyzing terrain layer {name}");
                    // Matching is by substring and the checks run in order, so a name holding both
                    // Grass and Snow counts as grass; if several layers match, the last one wins.
                    if (name.Contains("Grass"))
                    {
                        GrassTextureLayer = i;
                        Debug.Log($"Setting grass texture layer index to {i}");
                    }
                    else if (name.Contains("Snow"))
                    {
                        SnowTextureLayer = i;
                        Debug.Log($"Setting snow texture layer index to {i}");
                    }
                    else if (name.Contains("Dirt"))
                    {
                        DirtTextureLayer = i;
                    }
                }

                var d = MainTerrain.terrainData;
                // Only warns; loading goes on for a non-square terrain.
                if (d.size.x != d.size.z)
                {
                    Debug.LogWarning("Terrain width and height must be the same! Because Robin didn't bother to do the math otherwise.");
                }

                mOriginalMap = d.GetDetailLayer(0, 0, d.detailWidth, d.detailHeight, GrassDetailLayer);

                // Cloned so that edits never touch the snapshot kept for restoring.
                mRuntimeGrassDetailLayer = mOriginalMap.Length > 0 ? (int[,])mOriginalMap.Clone() : null;


                mAlphaMapWidth = d.alphamapWidth;
                mAlphaMapHeight = d.alphamapHeight;

                mOriginalAlphaMap = d.GetAlphamaps(0, 0, d.alphamapWidth, d.alphamapHeight);

                // The hole map is square, holesResolution on both axes.
                mOriginalHoles = d.GetHoles(0, 0, d.holesResolution, d.holesResolution);
            }
        }

        public List<InteractionAssetDefinition> GetPassingDebugInteractions(InteractionData data)
        {
            List<InteractionAssetDefinition> results = new List<InteractionAssetDefinition>();
            if(DebugInteractions != null)
            {
                foreach(var def in DebugInteractions)
                {
                    // Null entries are skipped; a definition is returned only if its full test
                    // passes for this data.
                    if(def != null && def.ComprehensiveTest(data).Passed)
                        results.Add(def);
                }
            }
            return results;
        }

        #region Grass

        /// <summary>
        /// Visits every detail cell, so the cost grows with detail resolution; RemoveGrassOptimal
        /// narrows the scan to a window around the bounds.
        /// </summary>
        public void RemoveGrass(Matrix4x4 worldToLocalMatrix, Bounds bounds)
        {
            if (MainTerrain == null || mRuntimeGrassDetailLayer == null) 
                return;

            var d = MainTerrain.terrainData;
            var terrainPos = MainTerrain.transform.position;
            var terrainXZ = MainTerrain.transform.position.y;

            for (int i = 0; i < d.detailHeight; i++)
            {
                for (int j = 0; j < d.detailWidth; j++)
                {
                    // Maps cell (i, j) to world space, i along X and j along Z, at the terrain's
                    // base height.
                    Vector3 checkPos = new Vector3(i * d.size.x/d.detailHeight + terrainPos.x,                       terrainXZ, j * d.size.z/ d.detailWidth + terrainPos.z);

                    Vector3 localPos = worldToLocalMatrix.MultiplyPoint(checkPos);
                    // Pinning local y to 1 makes the test depend on the XZ footprint, as long as
                    // the bounds span local height 1.
                    localPos.y = 1;
                    if (bounds.Contains(localPos))
                    {
                        // The copy is indexed [row, column] with rows along Z, so j comes first.
                        mRuntimeGrassDetailLayer[j, i] = 0;

                        Debug.Log($"Remove Grass at world pos: {checkPos} x, y: {j},{i}");
                    }
                }
            }

            // Writes the whole layer back, including removals from earlier calls.
            MainTerrain.terrainData.SetDetailLayer(0, 0, GrassDetailLayer, mRuntimeGrassDetailLayer);
        }

        private Vector3 WorldToTerrainCoord(Vector3 worldCoord)
        {
            Vector3 terCor = new Vector3();
            Terrain ter = MainTerrain;
            Vector3 terPosition = ter.transform.position;

            // Converts to alphamap cells, e.g. a point 25 units into a 100-unit terrain with a
            // 512-wide alphamap gives x = 128.
            terCor.x = ((worldCoord.x - terPosition.x) / ter.terrainData.size.x) * mAlphaMapWidth;
            terCor.z = ((worldCoord.z - terPosition.z) / ter.terrainData.size.z) * mAlphaMapHeight;
            terCor.y = ter.terrainData.GetHeight((int)terCor.x, (int)terCor.z);

            return terCor;
        }

        private Vector3 WorldToDetailCoord(Vector3 worldPos)
        {
            Vector3 detailPos = new Vector3();
            Terrain ter = MainTerrain;
            Vector3 terPosition = ter.transform.position;

            // Same mapping in detail cells; y holds the sampled height, while callers here use
            // only x and z.
            detailPos.x = ((worldPos.x - terPosition.x) / ter.terrainData.size.x) * ter.terrainData.detailWidth;
            detailPos.z = ((worldPos.z - terPosition.z) / ter.terrainData.size.z) * ter.terrainData.detailHeight;
            detailPos.y += ter.SampleHeight(worldPos);
            return detailPos;
        }

        public void RemoveGrassOptimal(Vector3 originPos, Matrix4x4 localToWorldMatrix, Bounds bounds, bool drawGizmos)
        {
            if (MainTerrain == null || mRuntimeGrassDetailLayer == null)
                return;

            var detailData = MainTerrain.terrainData;


            Matrix4x4 worldToLocalMatrix = localToWorldMatrix.inverse;
            // The expanded bounds serve both for the scan window and for the per-cell test below.
            bounds.Expand(BoundsExpandForGrassRemoval);
            // Only the min and max corners are mapped, to find the window in detail cells.
            var b0 = WorldToDetailCoord(localToWorldMatrix.MultiplyPoint(bounds.min));
            var b1 = WorldToDetailCoord(localToWorldMatrix.MultiplyPoint(bounds.max));
            var terrainPos = MainTerrain.transform.position;

            var stride = detailData.size.x / detailData.detailHeight;
            var dstride = detailData.size.z / detailData.detailWidth;

            // Example: corner x values 10.3 and 20.7 give startY = 11 and sizeY = ceil(10.4) - 1 =
            // 10, so rows 11 to 20 are scanned; the +1 and -1 drop partial cells at both edges,
            // and starts are clamped at 0.
            var startY = Mathf.Max(0, Mathf.FloorToInt(Mathf.Min(b0.x, b1.x)) + 1);
            var startX = Mathf.Max(0, Mathf.FloorToInt(Mathf.Min(b0.z, b1.z)) + 1);
            var sizeY = Mathf.CeilToInt(Mathf.Abs(b1.x - b0.x)) - 1;
            var sizeX = Mathf.CeilToInt(Mathf.Abs(b1.z - b0.z)) - 1;

            if(sizeX+startY  > detailData.detailHeight)
                Debug.Log("Y too large");
            if(sizeY+startX > detailData.detailWidth)
                Debug.Log("X too large");

            // Ends are clamped to the detail grid so the loops stay in range.
            int endY = Mathf.Min(sizeY + startY, detailData.detailHeight);
            int endX = Mathf.Min(sizeX + startX, detailData.detailWidth);

            var terrainXZ = terrainPos.y;
            for (int i = startY; i < endY; i++)
            {
                for (int j = startX; j < endX; j++)
                { 
                    Vector3 checkPos = new Vector3(i * stride + terrainPos.x, terrainXZ, j * dstride + terrainPos.z);

                    Vector3 localPos = worldToLocalMatrix.MultiplyPoint(checkPos);
                    localPos.y = 1;
                    if (bounds.Contains(localPos))
                    {
                        // Magenta lines mark cleared cells and cyan ones kept cells; Gizmos calls
                        // take effect only inside Unity's gizmo drawing callbacks.
                        if (drawGizmos)
                        {
                            Gizmos.color = Color.magenta;
                            Gizmos.DrawLine(checkPos, checkPos + Vector3.up * 10);
                        }

                        mRuntimeGrassDetailLayer[j, i] = 0;
                    }
                    else
                    {
                        if (drawGizmos)
                        {
                            Gizmos.color = Color.cyan;
                            Gizmos.DrawLine(checkPos, checkPos + Vector3.up * 10);
                        }
                    }
                }
            }

            MainTerrain.terrainData.SetDetailLayer(0, 0, GrassDetailLayer, mRuntimeGrassDetailLayer);
        }

        #endregion

        #region Terrain Holes

        [ContextMenu("Print Holes")]
        public void PrintTerrainHole()
        {
            var res = MainTerrain.terrainData.holesResolution;
            var holes = MainTerrain.terrainData.GetHoles(0, 0, res, res);
            for (int i = 0; i < res; i++)
            {
                for (int j = 0; j < res; j++)
                {
                    if (!holes[i, j])
                    {
                        Debug.Log($"Got hole at i: {i} j: {j}");
                    }
                }
            }
        }

        public void MakeTerrainHole(Vector3 position, Matrix4x4 localToWorldMatrix, Bounds bounds)
        {
            if (MainTerrain == null)
                return;

            var res = MainTerrain.terrainData.holesResolution;
            var holes = MainTerrain.terrainData.GetHoles(0, 0, res, res);
            var width = MainTerrain.terrainData.size.x;
            var height = MainTerrain.terrainData.size.z;
            var terrainPos = MainTerrain.transform.position;

            Matrix4x4 worldToLocalMatrix = localToWorldMatrix.inverse;
            for (int i = 0; i < res; i++)
            {
                for (int j = 0; j < res; j++)
                {
                    // Scans the whole hole map, placing each cell in world space the same way as
                    // RemoveGrass.
                    Vector3 checkPos = new Vector3(i * width / res + terrainPos.x, terrainPos.y, j * height / res + terrainPos.z);
                    Vector3 localPos = worldToLocalMatrix.MultiplyPoint(checkPos);
                    localPos.y = 1;
                    if (bounds.Contains(localPos))
                    {
                        // false cuts a hole; indexed [j, i] like the detail layer.
                        holes[j, i] = false;
                    }
                }
            }
            // Applies the holes without regenerating the terrain LOD at once.
            MainTerrain.terrainData.SetHolesDelayLOD(0, 0, holes);
        }

        #endregion

        #region Height / Texture Utils

        public float GetTextureStrength(Vector3 worldPos, int textureLayer)
        {
            if (textureLayer < 0)
                return 0;

            var terrainCor = WorldToTerrainCoord(worldPos);

            // Reads the Awake snapshot, so later alphamap changes are not seen; coordinates are
            // truncated to whole cells.
            return mOriginalAlphaMap[(int)terrainCor.z, (int)terrainCor.x, textureLayer];
        }

        public float GetTerrainHeight(Vector3 worldPos)
        {
            if (MainTerrain == null)
                return 0;

            // SampleHeight is relative to the terrain, so its Y position is added to get a world
            // height.
            return MainTerrain.SampleHeight(worldPos) + MainTerrain.transform.position.y;
        }
        #endregion

        #region Lifecycle

        /// <summary>
        /// Writes each snapshot back once and nulls it, so a second call, such as quit followed by
        /// destroy, does nothing.
        /// </summary>
        private void ResetDetailsAndHoles()
        {
            if (mOriginalMap != null)
            {
                MainTerrain.terrainData.SetDetailLayer(0, 0, GrassDetailLayer, mOriginalMap);
                mOriginalMap = null;
            }
            if (mOriginalHoles != null)
            {
                MainTerrain.terrainData.SetHoles(0, 0, mOriginalHoles);
                mOriginalHoles = null;
            }
            if (mOriginalAlphaMap != null)
            {
                MainTerrain.terrainData.SetAlphamaps(0, 0, mOriginalAlphaMap);
                mOriginalAlphaMap = null;
            }
        }

        private void OnApplicationQuit()
        {
            if (MainTerrain != null)
            {
                Debug.Log("Resetting terrain details and holes");
                ResetDetailsAndHoles();
                // Clearing MainTerrain keeps OnDestroy from resetting again.
                MainTerrain = null;
            }
        }

        private void OnDestroy()
        {
            if (MainTerrain != null)
            {
                Debug.Log("Resetting terrain details and holes");
                ResetDetailsAndHoles();
                MainTerrain = null;
            }
        }

        private void OnValidate()
        {
            if (isActiveAndEnabled)
            {
                // Ensures an object id component exists; when its Id is not -1 it is replaced with
                // ObjectManager's fixed terrain object id.
                var objId = Utils.GetOrAddComponent<ObjectIdComponent>(gameObject);
                if (objId.Id != -1)
                {
                    objId.ForceAssignNewStaticObjectId(ObjectManager.kTerrainObjectId);
                }
            }
        }
        #endregion
    }
}
