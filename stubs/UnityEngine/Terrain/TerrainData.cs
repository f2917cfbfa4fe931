// Stand-in for UnityEngine.TerrainData and TerrainLayer: the heightfield (normalized heights scaled by size.y), splat alphamaps,
// detail layers and holes, sized and filled from code as in Unity.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class TerrainData : Object
    {
        private int mHeightmapResolution = 513;
        private Vector3 mSize = new Vector3(1000f, 600f, 1000f);
        private float[] mHeights;
        private bool[] mHoles;
        private int mAlphamapResolution = 512;
        private float[] mAlphamaps;
        private TerrainLayer[] mTerrainLayers = new TerrainLayer[0];
        private int mDetailResolution = 1024;
        private int mDetailResolutionPerPatch = 32;
        private List<int[]> mDetailLayers = new List<int[]>();
        private int mVersion;
        private int mRangeVersion = -1;
        private float mMinHeight;
        private float mMaxHeight;

        public int heightmapResolution
        {
            get { return mHeightmapResolution; }
            set
            {
                int res = Mathf.Clamp(value, 33, 4097);
                int pow = 32;
                while (pow + 1 < res)
                {
                    pow *= 2;
                }
                mHeightmapResolution = pow + 1;
                mHeights = null;
                mHoles = null;
                mVersion++;
            }
        }

        public Vector3 size
        {
            get { return mSize; }
            set
            {
                mSize = value;
                mVersion++;
            }
        }

        public int holesResolution
        {
            get { return mHeightmapResolution - 1; }
        }

        public int alphamapResolution
        {
            get { return mAlphamapResolution; }
            set
            {
                int res = Mathf.Clamp(value, 16, 2048);
                int pow = 16;
                while (pow < res)
                {
                    pow *= 2;
                }
                mAlphamapResolution = pow;
                mAlphamaps = null;
            }
        }

        public int alphamapWidth
        {
            get { return mAlphamapResolution; }
        }

        public int alphamapHeight
        {
            get { return mAlphamapResolution; }
        }

        public int alphamapLayers
        {
            get { return mTerrainLayers.Length; }
        }

        public TerrainLayer[] terrainLayers
        {
            get { return (TerrainLayer[])mTerrainLayers.Clone(); }
            set
            {
                TerrainLayer[] layers = value ?? new TerrainLayer[0];
                if (layers.Length != mTerrainLayers.Length)
                {
                    ResizeAlphamaps(mTerrainLayers.Length, layers.Length);
                }
                mTerrainLayers = (TerrainLayer[])layers.Clone();
            }
        }

        public int detailResolution
        {
            get { return mDetailResolution; }
        }

        public int detailResolutionPerPatch
        {
            get { return mDetailResolutionPerPatch; }
        }

        public int detailWidth
        {
            get { return mDetailResolution; }
        }

        public int detailHeight
        {
            get { return mDetailResolution; }
        }

        public void SetDetailResolution(int detailResolution, int resolutionPerPatch)
        {
            mDetailResolution = Mathf.Clamp(detailResolution, 0, 4048);
            mDetailResolutionPerPatch = Mathf.Clamp(resolutionPerPatch, 8, 128);
            mDetailLayers.Clear();
        }

        // Heights: [y, x] arrays of normalized 0..1 values, y along the terrain's length (z), x along its width.
        public float GetHeight(int x, int y)
        {
            int res = mHeightmapResolution;
            float[] heights = Heights();
            return heights[Mathf.Clamp(y, 0, res - 1) * res + Mathf.Clamp(x, 0, res - 1)] * mSize.y;
        }

        public float[,] GetHeights(int xBase, int yBase, int width, int height)
        {
            // Parts of the block that fall outside the heightmap read as 0 here, whereas Unity
            // throws an ArgumentException for an out-of-bounds request.
            return Read(Heights(), mHeightmapResolution, mHeightmapResolution, xBase, yBase, Math.Max(width, 0), Math.Max(height, 0), 0f);
        }

        public void SetHeights(int xBase, int yBase, float[,] heights)
        {
            if (heights == null)
            {
                return;
            }
            float[] data = Heights();
            int res = mHeightmapResolution;
            for (int y = 0; y < heights.GetLength(0); y++)
            {
                for (int x = 0; x < heights.GetLength(1); x++)
                {
                    int tx = xBase + x;
                    int ty = yBase + y;
                    // Samples that fall outside the heightmap are skipped silently, whereas Unity
                    // rejects such a write with an ArgumentException.
                    if (tx >= 0 && ty >= 0 && tx < res && ty < res)
                    {
                        data[ty * res + tx] = Mathf.Clamp01(heights[y, x]);
                    }
                }
            }
            mVersion++;
        }

        // Alphamaps: [y, x, layer] splat weights.
        public float[,,] GetAlphamaps(int x, int y, int width, int height)
        {
            int layers = mTerrainLayers.Length;
            width = Math.Max(width, 0);
            height = Math.Max(height, 0);
            float[,,] result = new float[height, width, layers];
            float[] data = Alphamaps();
            int res = mAlphamapResolution;
            for (int j = 0; j < height; j++)
            {
                for (int i = 0; i < width; i++)
                {
                    int sx = x + i;
                    int sy = y + j;
                    // Cells outside the alphamap are left at 0 in the result, whereas Unity throws
                    // for an out-of-bounds request.
                    if (sx < 0 || sy < 0 || sx >= res || sy >= res)
                    {
                        continue;
                    }
                    for (int l = 0; l < layers; l++)
                    {
                        result[j, i, l] = data[(sy * res + sx) * layers + l];
                    }
                }
            }
            return result;
        }

        public void SetAlphamaps(int x, int y, float[,,] map)
        {
            if (map == null)
            {
                return;
            }
            int layers = mTerrainLayers.Length;
            float[] data = Alphamaps();
            int res = mAlphamapResolution;
            int count = Math.Min(map.GetLength(2), layers);
            for (int j = 0; j < map.GetLength(0); j++)
            {
                for (int i = 0; i < map.GetLength(1); i++)
                {
                    int tx = x + i;
                    int ty = y + j;
                    if (tx < 0 || ty < 0 || tx >= res || ty >= res)
                    {
                        continue;
                    }
                    for (int l = 0; l < count; l++)
                    {
                        data[(ty * res + tx) * layers + l] = map[j, i, l];
                    }
                }
            }
        }

        // Detail layers: [y, x] densities per detail prototype; a layer never written reads as zeros.
        public int[,] GetDetailLayer(int xBase, int yBase, int width, int height, int layer)
        {
            return Read(DetailLayer(layer), mDetailResolution, mDetailResolution, xBase, yBase, Math.Max(width, 0), Math.Max(height, 0), 0);
        }

        public void SetDetailLayer(int xBase, int yBase, int layer, int[,] details)
        {
            if (details != null && layer >= 0)
            {
                Write(DetailLayer(layer), mDetailResolution, mDetailResolution, xBase, yBase, details);
            }
        }

        // Holes: [y, x], true where the surface is solid, false where there is a hole.
        public bool[,] GetHoles(int xBase, int yBase, int width, int height)
        {
            return Read(Holes(), holesResolution, holesResolution, xBase, yBase, Math.Max(width, 0), Math.Max(height, 0), true);
        }

        public void SetHoles(int xBase, int yBase, bool[,] holes)
        {
            if (holes != null)
            {
                Write(Holes(), holesResolution, holesResolution, xBase, yBase, holes);
            }
        }

        public void SetHolesDelayLOD(int xBase, int yBase, bool[,] holes)
        {
            // No LOD work is deferred here, so this is the same as SetHoles, whereas Unity needs a
            // later SyncTexture call to apply delayed holes.
            SetHoles(xBase, yBase, holes);
        }

        // World-unit height above the terrain's origin at a local x/z, interpolated between samples and clamped to the edges.
        internal float SurfaceHeight(float localX, float localZ)
        {
            int res = mHeightmapResolution;
            float[] heights = Heights();
            float fx = mSize.x > 0f ? Mathf.Clamp(localX / mSize.x, 0f, 1f) * (res - 1) : 0f;
            float fz = mSize.z > 0f ? Mathf.Clamp(localZ / mSize.z, 0f, 1f) * (res - 1) : 0f;
            int x0 = Math.Min((int)fx, res - 2);
            int z0 = Math.Min((int)fz, res - 2);
            float tx = fx - x0;
            float tz = fz - z0;
            float h00 = heights[z0 * res + x0];
            float h10 = heights[z0 * res + x0 + 1];
            float h01 = heights[(z0 + 1) * res + x0];
            float h11 = heights[(z0 + 1) * res + x0 + 1];
            float h = (h00 * (1f - tx) + h10 * tx) * (1f - tz) + (h01 * (1f - tx) + h11 * tx) * tz;
            return h * mSize.y;
        }

        internal bool IsSolid(float localX, float localZ)
        {
            if (mHoles == null || mHoles.Length == 0)
            {
                return true;
            }
            int res = holesResolution;
            int x = mSize.x > 0f ? Mathf.Clamp((int)(localX / mSize.x * res), 0, res - 1) : 0;
            int z = mSize.z > 0f ? Mathf.Clamp((int)(localZ / mSize.z * res), 0, res - 1) : 0;
            return mHoles[z * res + x];
        }

        internal float SampleSpacing
        {
            get { return Mathf.Min(mSize.x, mSize.z) / (mHeightmapResolution - 1); }
        }

        // Lowest and highest surface heights (world units above the origin) over the whole terrain.
        internal void HeightRange(out float min, out float max)
        {
            if (mRangeVersion != mVersion)
            {
                float[] heights = Heights();
                float lo = float.PositiveInfinity;
                float hi = float.NegativeInfinity;
                foreach (float h in heights)
                {
                    lo = Math.Min(lo, h);
                    hi = Math.Max(hi, h);
                }
                mMinHeight = lo * mSize.y;
                mMaxHeight = hi * mSize.y;
                mRangeVersion = mVersion;
            }
            min = mMinHeight;
            max = mMaxHeight;
        }

        // Highest surface height over the samples around a local x/z rectangle.
        internal float MaxHeightIn(float x0, float z0, float x1, float z1)
        {
            int res = mHeightmapResolution;
            float[] heights = Heights();
            int ix0 = SampleIndex(x0, mSize.x, false);
            int ix1 = SampleIndex(x1, mSize.x, true);
            int iz0 = SampleIndex(z0, mSize.z, false);
            int iz1 = SampleIndex(z1, mSize.z, true);
            float hi = float.NegativeInfinity;
            for (int z = iz0; z <= iz1; z++)
            {
                for (int x = ix0; x <= ix1; x++)
                {
                    hi = Math.Max(hi, heights[z * res + x]);
                }
            }
            return hi * mSize.y;
        }

        private int SampleIndex(float local, float extent, bool up)
        {
            int res = mHeightmapResolution;
            float f = extent > 0f ? Mathf.Clamp(local / extent, 0f, 1f) * (res - 1) : 0f;
            return Mathf.Clamp(up ? Mathf.CeilToInt(f) : Mathf.FloorToInt(f), 0, res - 1);
        }

        private float[] Heights()
        {
            int count = mHeightmapResolution * mHeightmapResolution;
            if (mHeights == null || mHeights.Length != count)
            {
                mHeights = new float[count];
                mVersion++;
            }
            return mHeights;
        }

        private bool[] Holes()
        {
            int count = holesResolution * holesResolution;
            if (mHoles == null || mHoles.Length != count)
            {
                mHoles = new bool[count];
                Array.Fill(mHoles, true);
            }
            return mHoles;
        }

        // A new alphamap is all first layer, as Unity paints a fresh terrain.
        private float[] Alphamaps()
        {
            int layers = mTerrainLayers.Length;
            int count = mAlphamapResolution * mAlphamapResolution * layers;
            if (mAlphamaps == null || mAlphamaps.Length != count)
            {
                mAlphamaps = new float[count];
                for (int i = 0; i < count; i += layers)
                {
                    mAlphamaps[i] = 1f;
                }
            }
            return mAlphamaps;
        }

        private void ResizeAlphamaps(int oldLayers, int newLayers)
        {
            int cells = mAlphamapResolution * mAlphamapResolution;
            if (mAlphamaps == null || oldLayers == 0 || mAlphamaps.Length != cells * oldLayers)
            {
                mAlphamaps = null;
                return;
            }
            float[] resized = new float[cells * newLayers];
            int keep = Math.Min(oldLayers, newLayers);
            for (int c = 0; c < cells; c++)
            {
                for (int l = 0; l < keep; l++)
                {
                    resized[c * newLayers + l] = mAlphamaps[c * oldLayers + l];
                }
            }
            mAlphamaps = resized;
        }

        private int[] DetailLayer(int layer)
        {
            int count = mDetailResolution * mDetailResolution;
            while (mDetailLayers.Count <= layer)
            {
                mDetailLayers.Add(null);
            }
            if (layer < 0)
            {
                return new int[count];
            }
            if (mDetailLayers[layer] == null || mDetailLayers[layer].Length != count)
            {
                mDetailLayers[layer] = new int[count];
            }
            return mDetailLayers[layer];
        }

        private static T[,] Read<T>(T[] data, int resX, int resY, int xBase, int yBase, int width, int height, T outside)
        {
            T[,] result = new T[height, width];
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    int sx = xBase + x;
                    int sy = yBase + y;
                    result[y, x] = sx >= 0 && sy >= 0 && sx < resX && sy < resY ? data[sy * resX + sx] : outside;
                }
            }
            return result;
        }

        private static void Write<T>(T[] data, int resX, int resY, int xBase, int yBase, T[,] values)
        {
            for (int y = 0; y < values.GetLength(0); y++)
            {
                for (int x = 0; x < values.GetLength(1); x++)
                {
                    int tx = xBase + x;
                    int ty = yBase + y;
                    if (tx >= 0 && ty >= 0 && tx < resX && ty < resY)
                    {
                        data[ty * resX + tx] = values[y, x];
                    }
                }
            }
        }
    }

    public sealed class TerrainLayer : Object
    {
    }
}
