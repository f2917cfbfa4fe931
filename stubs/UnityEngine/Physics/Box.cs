// Part of the UnityEngine stand-in for Physics: an oriented box in world space and its overlap, distance and ray tests.
namespace UnityEngine.Headless
{
    internal struct Box
    {
        internal Vector3 Center;
        internal Vector3 AxisX;
        internal Vector3 AxisY;
        internal Vector3 AxisZ;
        internal Vector3 Half;

        // A collider's local box placed by its transform (position, rotation, lossy scale).
        internal static Box FromTransform(Transform t, Vector3 localCenter, Vector3 localSize)
        {
            Quaternion r = t.rotation;
            Vector3 s = Vector3.Scale(localSize, t.lossyScale);
            Box b;
            b.Center = t.TransformPoint(localCenter);
            b.AxisX = r * Vector3.right;
            b.AxisY = r * Vector3.up;
            b.AxisZ = r * Vector3.forward;
            b.Half = new Vector3(Mathf.Abs(s.x), Mathf.Abs(s.y), Mathf.Abs(s.z)) * 0.5f;
            return b;
        }

        internal static Box FromQuery(Vector3 center, Vector3 halfExtents, Quaternion orientation)
        {
            Box b;
            b.Center = center;
            b.AxisX = orientation * Vector3.right;
            b.AxisY = orientation * Vector3.up;
            b.AxisZ = orientation * Vector3.forward;
            b.Half = new Vector3(Mathf.Abs(halfExtents.x), Mathf.Abs(halfExtents.y), Mathf.Abs(halfExtents.z));
            return b;
        }

        internal Vector3 Axis(int i)
        {
            return i == 0 ? AxisX : i == 1 ? AxisY : AxisZ;
        }

        internal Vector3 ToLocal(Vector3 p)
        {
            Vector3 d = p - Center;
            return new Vector3(Vector3.Dot(d, AxisX), Vector3.Dot(d, AxisY), Vector3.Dot(d, AxisZ));
        }

        internal Bounds WorldBounds
        {
            get
            {
                Vector3 e = Abs(AxisX) * Half.x + Abs(AxisY) * Half.y + Abs(AxisZ) * Half.z;
                return new Bounds(Center, e * 2f);
            }
        }

        internal float SqrDistance(Vector3 p)
        {
            Vector3 q = ToLocal(p);
            float sum = 0f;
            for (int i = 0; i < 3; i++)
            {
                float excess = Mathf.Abs(q[i]) - Half[i];
                if (excess > 0f)
                {
                    sum += excess * excess;
                }
            }
            return sum;
        }

        // The squared distance of a segment to the box: convex along the segment, so a ternary search finds it.
        internal float SqrDistanceToSegment(Vector3 a, Vector3 b)
        {
            float lo = 0f;
            float hi = 1f;
            for (int i = 0; i < 40; i++)
            {
                float m1 = lo + (hi - lo) / 3f;
                float m2 = hi - (hi - lo) / 3f;
                if (SqrDistance(a + (b - a) * m1) <= SqrDistance(a + (b - a) * m2))
                {
                    hi = m2;
                }
                else
                {
                    lo = m1;
                }
            }
            return Mathf.Min(SqrDistance(a + (b - a) * ((lo + hi) * 0.5f)), Mathf.Min(SqrDistance(a), SqrDistance(b)));
        }

        // Separating axis test between two oriented boxes (touching counts as overlapping).
        internal bool Intersects(Box o)
        {
            Vector3 d = o.Center - Center;
            for (int i = 0; i < 3; i++)
            {
                if (Separated(Axis(i), d, o) || Separated(o.Axis(i), d, o))
                {
                    return false;
                }
            }
            for (int i = 0; i < 3; i++)
            {
                for (int j = 0; j < 3; j++)
                {
                    Vector3 axis = Vector3.Cross(Axis(i), o.Axis(j));
                    if (axis.sqrMagnitude > 1e-8f && Separated(axis, d, o))
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        private bool Separated(Vector3 axis, Vector3 d, Box o)
        {
            float ra = Half.x * Mathf.Abs(Vector3.Dot(AxisX, axis)) + Half.y * Mathf.Abs(Vector3.Dot(AxisY, axis)) + Half.z * Mathf.Abs(Vector3.Dot(AxisZ, axis));
            float rb = o.Half.x * Mathf.Abs(Vector3.Dot(o.AxisX, axis)) + o.Half.y * Mathf.Abs(Vector3.Dot(o.AxisY, axis)) + o.Half.z * Mathf.Abs(Vector3.Dot(o.AxisZ, axis));
            return Mathf.Abs(Vector3.Dot(d, axis)) > (ra + rb) * 1.00001f + 1e-6f;
        }

        // Slab test in the box's frame; a ray starting inside the box doesn't hit it, as in Unity.
        internal bool Raycast(Vector3 origin, Vector3 direction, float maxDistance, out float distance, out Vector3 normal)
        {
            distance = 0f;
            normal = Vector3.zero;
            Vector3 o = ToLocal(origin);
            Vector3 d = new Vector3(Vector3.Dot(direction, AxisX), Vector3.Dot(direction, AxisY), Vector3.Dot(direction, AxisZ));
            float tMin = float.NegativeInfinity;
            float tMax = float.PositiveInfinity;
            int face = -1;
            float sign = 0f;
            for (int i = 0; i < 3; i++)
            {
                if (Mathf.Abs(d[i]) < 1e-9f)
                {
                    if (Mathf.Abs(o[i]) > Half[i])
                    {
                        return false;
                    }
                    continue;
                }
                float t1 = (-Half[i] - o[i]) / d[i];
                float t2 = (Half[i] - o[i]) / d[i];
                if (t1 > t2)
                {
                    float swap = t1;
                    t1 = t2;
                    t2 = swap;
                }
                if (t1 > tMin)
                {
                    tMin = t1;
                    face = i;
                    sign = d[i] > 0f ? -1f : 1f;
                }
                tMax = Mathf.Min(tMax, t2);
                if (tMin > tMax)
                {
                    return false;
                }
            }
            if (face < 0 || tMin < 0f || tMin > maxDistance)
            {
                return false;
            }
            distance = tMin;
            normal = Axis(face) * sign;
            return true;
        }

        private static Vector3 Abs(Vector3 v)
        {
            return new Vector3(Mathf.Abs(v.x), Mathf.Abs(v.y), Mathf.Abs(v.z));
        }
    }
}
