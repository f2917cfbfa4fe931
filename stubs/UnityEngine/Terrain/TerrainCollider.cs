// Stand-in for UnityEngine.TerrainCollider: answers the physics queries with the heightfield of its TerrainData
// (or of the Terrain on the same object when none is set), placed at the transform's position.
using UnityEngine.Headless;

namespace UnityEngine
{
    public class TerrainCollider : Collider
    {
        private TerrainData mTerrainData;

        public TerrainData terrainData
        {
            get
            {
                // Falling back to the Terrain on the same GameObject goes beyond Unity, where an
                // unassigned terrainData stays null.
                if (mTerrainData != null || mGameObject == null)
                {
                    return mTerrainData;
                }
                Terrain terrain = mGameObject.GetComponent<Terrain>();
                return terrain != null ? terrain.terrainData : null;
            }
            set { mTerrainData = value; }
        }

        internal override Bounds GetWorldBounds()
        {
            TerrainData data = terrainData;
            Vector3 origin = transform.position;
            if (data == null)
            {
                return new Bounds(origin, Vector3.zero);
            }
            data.HeightRange(out float min, out float max);
            Bounds b = new Bounds();
            b.SetMinMax(origin + new Vector3(0f, min, 0f), origin + new Vector3(data.size.x, max, data.size.z));
            return b;
        }

        // March along the ray inside the terrain's box until it passes from above the surface to below, then bisect.
        internal override bool RaycastShape(Vector3 origin, Vector3 direction, float maxDistance, out float distance, out Vector3 normal)
        {
            distance = 0f;
            normal = Vector3.up;
            TerrainData data = terrainData;
            if (data == null)
            {
                return false;
            }
            Bounds box = GetWorldBounds();
            box.Expand(0.02f);
            if (!ClipToBox(box, origin, direction, out float t0, out float t1))
            {
                return false;
            }
            t0 = Mathf.Max(t0, 0f);
            t1 = Mathf.Min(t1, maxDistance);
            if (t0 > t1)
            {
                return false;
            }
            Vector3 pos = transform.position;
            float step = Mathf.Max(data.SampleSpacing * 0.5f, 0.001f);
            float prevT = t0;
            float prevF = Above(data, pos, origin + direction * t0);
            while (prevT < t1)
            {
                float t = Mathf.Min(prevT + step, t1);
                float f = Above(data, pos, origin + direction * t);
                if (prevF >= 0f && f <= 0f && !(prevF == 0f && f == 0f))
                {
                    float lo = prevT;
                    float hi = t;
                    for (int i = 0; i < 50 && hi - lo > 1e-6f; i++)
                    {
                        float mid = (lo + hi) * 0.5f;
                        if (Above(data, pos, origin + direction * mid) > 0f)
                        {
                            lo = mid;
                        }
                        else
                        {
                            hi = mid;
                        }
                    }
                    float th = prevF == 0f ? prevT : (lo + hi) * 0.5f;
                    Vector3 p = origin + direction * th;
                    if (data.IsSolid(p.x - pos.x, p.z - pos.z))
                    {
                        distance = th;
                        normal = SurfaceNormal(data, p.x - pos.x, p.z - pos.z);
                        return true;
                    }
                }
                prevT = t;
                prevF = f;
            }
            return false;
        }

        internal override bool OverlapsSphere(Vector3 center, float radius)
        {
            // A sphere, and a capsule below, are tested as their bounding box against the highest
            // height sample beneath, so contact can be reported where Unity's exact shape test
            // finds none.
            Vector3 r = new Vector3(radius, radius, radius);
            return OverlapsRegion(center - r, center + r);
        }

        internal override bool OverlapsBox(Box query)
        {
            Bounds b = query.WorldBounds;
            return OverlapsRegion(b.min, b.max);
        }

        internal override bool OverlapsCapsule(Vector3 point0, Vector3 point1, float radius)
        {
            Vector3 r = new Vector3(radius, radius, radius);
            return OverlapsRegion(Vector3.Min(point0, point1) - r, Vector3.Max(point0, point1) + r);
        }

        // A query volume touches the terrain when, over the terrain's area, some of it lies at or below the surface.
        private bool OverlapsRegion(Vector3 min, Vector3 max)
        {
            TerrainData data = terrainData;
            if (data == null)
            {
                return false;
            }
            Vector3 pos = transform.position;
            Vector3 size = data.size;
            float x0 = Mathf.Max(min.x - pos.x, 0f);
            float x1 = Mathf.Min(max.x - pos.x, size.x);
            float z0 = Mathf.Max(min.z - pos.z, 0f);
            float z1 = Mathf.Min(max.z - pos.z, size.z);
            if (x0 > x1 || z0 > z1)
            {
                return false;
            }
            data.HeightRange(out float lowest, out float _);
            if (max.y < pos.y + lowest)
            {
                return false;
            }
            return min.y <= pos.y + data.MaxHeightIn(x0, z0, x1, z1);
        }

        private static float Above(TerrainData data, Vector3 pos, Vector3 p)
        {
            return p.y - (pos.y + data.SurfaceHeight(p.x - pos.x, p.z - pos.z));
        }

        private static Vector3 SurfaceNormal(TerrainData data, float x, float z)
        {
            // The normal comes from central differences over one sample spacing on the bilinear
            // surface, so it is smoothed, whereas Unity reports the normal of the heightfield
            // triangle that was hit.
            float e = Mathf.Max(data.SampleSpacing, 0.001f);
            float dx = (data.SurfaceHeight(x + e, z) - data.SurfaceHeight(x - e, z)) / (2f * e);
            float dz = (data.SurfaceHeight(x, z + e) - data.SurfaceHeight(x, z - e)) / (2f * e);
            return new Vector3(-dx, 1f, -dz).normalized;
        }

        private static bool ClipToBox(Bounds box, Vector3 origin, Vector3 direction, out float tMin, out float tMax)
        {
            tMin = float.NegativeInfinity;
            tMax = float.PositiveInfinity;
            Vector3 lo = box.min;
            Vector3 hi = box.max;
            for (int i = 0; i < 3; i++)
            {
                if (Mathf.Abs(direction[i]) < 1e-9f)
                {
                    if (origin[i] < lo[i] || origin[i] > hi[i])
                    {
                        return false;
                    }
                    continue;
                }
                float a = (lo[i] - origin[i]) / direction[i];
                float b = (hi[i] - origin[i]) / direction[i];
                tMin = Mathf.Max(tMin, Mathf.Min(a, b));
                tMax = Mathf.Min(tMax, Mathf.Max(a, b));
            }
            return tMin <= tMax && tMax >= 0f;
        }
    }
}
