/*
 * Holds inspector settings only, with no behaviour of its own: navmesh surfaces, level heights, a
 * local navmesh builder, a DisabledWhileBaking object list, a level tolerance, a mesh parent and
 * two flags.
 */
using System;
using UnityEngine;
using UnityEngine.AI;
using Object = UnityEngine.Object;


namespace Assets.Scripts.Components
{
    public class TerrainExportHelper : MonoBehaviour
    {
        [Serializable]
        public class SurfaceData
        {
            public NavMeshSurface Surface;
            public float Height;
        }

        public NavMeshSurface[] Surfaces;

        public float UVSizeMultiplier = 0.1f;

        public float[] Levels;

        public LocalNavMeshBuilder BuilderWithBounds;

        public GameObject[] DisabledWhileBaking;

        public float TerrainLevelEpisolon = 0.4f;

        public Transform TerrainMeshParent;

        public bool CreateAndCutOutFlats = true;

        public bool ClampToLevel = false;
    }
}
