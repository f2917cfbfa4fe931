// Stand-in for UnityEngine.Terrain: the behaviour that places a TerrainData heightfield at its transform's position (no rotation or scale).
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Terrain : Behaviour
    {
        private static readonly List<Terrain> sTerrains = new List<Terrain>();

        private TerrainData mTerrainData;

        public Terrain()
        {
            sTerrains.Add(this);
        }

        public TerrainData terrainData
        {
            get { return mTerrainData; }
            set { mTerrainData = value; }
        }

        // The most recently created terrain that is still active and enabled.
        public static Terrain activeTerrain
        {
            get
            {
                sTerrains.RemoveAll(t => t.mDestroyed || t.mGameObject == null || t.mGameObject.mDestroyed);
                for (int i = sTerrains.Count - 1; i >= 0; i--)
                {
                    if (sTerrains[i].isActiveAndEnabled)
                    {
                        return sTerrains[i];
                    }
                }
                return null;
            }
        }

        // The height of the surface below a world position, relative to the terrain's own position (add transform.position.y for world y).
        public float SampleHeight(Vector3 worldPosition)
        {
            if (mTerrainData == null)
            {
                return 0f;
            }
            Vector3 origin = transform.position;
            return mTerrainData.SurfaceHeight(worldPosition.x - origin.x, worldPosition.z - origin.z);
        }

        // A "Terrain" object with a Terrain and a TerrainCollider sharing the data, as Unity's menu makes one.
        public static GameObject CreateTerrainGameObject(TerrainData assignTerrain)
        {
            GameObject go = new GameObject("Terrain");
            Terrain terrain = go.AddComponent<Terrain>();
            terrain.terrainData = assignTerrain;
            TerrainCollider collider = go.AddComponent<TerrainCollider>();
            collider.terrainData = assignTerrain;
            return go;
        }

        internal override void OnEngineDestroy()
        {
            sTerrains.Remove(this);
        }
    }
}
