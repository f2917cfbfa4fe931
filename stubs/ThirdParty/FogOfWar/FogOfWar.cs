// Stand-in for FoW.FogOfWar (FoW fog-of-war asset): a fog grid over the XZ plane, one byte a cell (255 = full fog, 0 = clear),
// cleared each frame by the enabled FogOfWarUnits of its team; cells seen once fade back to partial fog when no unit sees them.
using System;
using UnityEngine;

namespace FoW
{
    public class FogOfWar : MonoBehaviour
    {
        public int team = 0;
        // Cells along x (world X) and y (world Z).
        public Vector2Int mapResolution = new Vector2Int(128, 128);
        // World width (along X) of the map; cells are square, so the map is mapSize * mapResolution.y / mapResolution.x deep (along Z).
        public float mapSize = 128f;
        // World X and Z of the map's centre.
        public Vector2 mapOffset = Vector2.zero;
        // Fog of cells seen before and not seen now, as a fraction of full fog.
        public float partialFogAmount = 0.5f;
        // How fast cells no longer seen fog up again: fractions of full fog per second (0 or less: at once).
        public float fadeSpeed = 1f;
        public int blurIterations = 2;

        [NonSerialized]
        private float[] mFog;
        [NonSerialized]
        private bool[] mExplored;
        [NonSerialized]
        private bool[] mSeen;
        [NonSerialized]
        private Texture2D mFogTexture;
        [NonSerialized]
        private Texture mRenderedFogTexture;

        public Texture2D fogTexture
        {
            get
            {
                EnsureMap();
                return mFogTexture;
            }
        }

        public Texture RenderedFogTexture
        {
            get { return mRenderedFogTexture != null ? mRenderedFogTexture : fogTexture; }
            set { mRenderedFogTexture = value; }
        }

        // A copy of the fog, one byte a cell, row by row along Z; assigning an array of the map's size restores it.
        public byte[] fogValues
        {
            get
            {
                EnsureMap();
                byte[] values = new byte[mFog.Length];
                for (int i = 0; i < values.Length; i++)
                {
                    values[i] = ToByte(mFog[i]);
                }
                return values;
            }
            set
            {
                EnsureMap();
                if (value == null || value.Length != mFog.Length)
                {
                    Debug.LogWarning("FogOfWar: fog values of length " + (value == null ? 0 : value.Length) + " do not fit a map of " + mFog.Length + " cells; ignored.");
                    return;
                }
                for (int i = 0; i < value.Length; i++)
                {
                    mFog[i] = value[i];
                    mExplored[i] = value[i] < 255;
                }
            }
        }

        // Fills the whole map with full fog and forgets what was seen.
        public void Reinitialize()
        {
            int cells = Math.Max(1, mapResolution.x) * Math.Max(1, mapResolution.y);
            mFog = new float[cells];
            mExplored = new bool[cells];
            mSeen = new bool[cells];
            for (int i = 0; i < cells; i++)
            {
                mFog[i] = 255f;
            }
            if (mFogTexture == null || mFogTexture.width != Math.Max(1, mapResolution.x) || mFogTexture.height != Math.Max(1, mapResolution.y))
            {
                mFogTexture = new Texture2D(Math.Max(1, mapResolution.x), Math.Max(1, mapResolution.y));
            }
        }

        // The fog of the cell under a world position; outside the map is full fog.
        public byte GetFogValue(Vector3 position)
        {
            EnsureMap();
            int index = CellIndex(position);
            return index < 0 ? (byte)255 : ToByte(mFog[index]);
        }

        private void Awake()
        {
            EnsureMap();
        }

        private void Update()
        {
            EnsureMap();
            Array.Clear(mSeen, 0, mSeen.Length);
            for (int i = FogOfWarUnit.sUnits.Count - 1; i >= 0; i--)
            {
                FogOfWarUnit unit = FogOfWarUnit.sUnits[i];
                if (unit == null)
                {
                    FogOfWarUnit.sUnits.RemoveAt(i);
                    continue;
                }
                if (unit.team == team && unit.isActiveAndEnabled)
                {
                    MarkSeen(unit.transform.position, unit.radius);
                }
            }
            float partial = Mathf.Clamp01(partialFogAmount) * 255f;
            float step = fadeSpeed > 0f ? fadeSpeed * 255f * Time.deltaTime : float.MaxValue;
            for (int i = 0; i < mFog.Length; i++)
            {
                if (mSeen[i])
                {
                    mFog[i] = 0f;
                    mExplored[i] = true;
                    continue;
                }
                float target = mExplored[i] ? partial : 255f;
                mFog[i] = mFog[i] < target ? Math.Min(target, mFog[i] + step) : Math.Max(target, mFog[i] - step);
            }
        }

        private int Width
        {
            get { return Math.Max(1, mapResolution.x); }
        }

        private int Height
        {
            get { return Math.Max(1, mapResolution.y); }
        }

        private float CellSize
        {
            get { return mapSize > 0f ? mapSize / Width : 1f; }
        }

        private void EnsureMap()
        {
            if (mFog == null || mFog.Length != Width * Height)
            {
                Reinitialize();
            }
        }

        private static byte ToByte(float value)
        {
            return (byte)Mathf.Clamp(Mathf.RoundToInt(value), 0, 255);
        }

        private int CellIndex(Vector3 position)
        {
            float cell = CellSize;
            float fx = (position.x - mapOffset.x) / cell + Width * 0.5f;
            float fz = (position.z - mapOffset.y) / cell + Height * 0.5f;
            if (float.IsNaN(fx) || float.IsNaN(fz) || fx < 0f || fz < 0f || fx >= Width || fz >= Height)
            {
                return -1;
            }
            return (int)fz * Width + (int)fx;
        }

        // Marks the cells whose centres lie within radius of the position.
        private void MarkSeen(Vector3 position, float radius)
        {
            if (!(radius > 0f) || float.IsNaN(position.x) || float.IsNaN(position.z) || float.IsInfinity(position.x) || float.IsInfinity(position.z))
            {
                return;
            }
            float cell = CellSize;
            float cx = (position.x - mapOffset.x) / cell + Width * 0.5f;
            float cz = (position.z - mapOffset.y) / cell + Height * 0.5f;
            float r = radius / cell;
            int x0 = Math.Max(0, (int)Math.Floor(cx - r));
            int x1 = Math.Min(Width - 1, (int)Math.Ceiling(cx + r));
            int z0 = Math.Max(0, (int)Math.Floor(cz - r));
            int z1 = Math.Min(Height - 1, (int)Math.Ceiling(cz + r));
            float r2 = r * r;
            for (int z = z0; z <= z1; z++)
            {
                float dz = z + 0.5f - cz;
                for (int x = x0; x <= x1; x++)
                {
                    float dx = x + 0.5f - cx;
                    if (dx * dx + dz * dz <= r2)
                    {
                        mSeen[z * Width + x] = true;
                    }
                }
            }
        }
    }
}
