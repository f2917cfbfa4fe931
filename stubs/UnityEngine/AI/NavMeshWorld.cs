// Part of the UnityEngine stand-in: the headless navigation mesh, a walkable ground with area bits, and the host API that declares it.
// The walkable surface is the ground (Terrain.activeTerrain, else y = 0) inside the built regions (the host's walkable bounds,
// LocalNavMeshBuilder / NavMeshSurface builds). Modifier volumes set the area of the ground below them (Not Walkable ones cut it),
// carving NavMeshObstacles cut it. Volumes, obstacles and regions are tested on the ground plane (x, z), ignoring their height.
using System;
using System.Collections.Generic;
using UnityEngine.AI;

namespace UnityEngine.Headless
{
    // A box that sets the area of the walkable ground inside it; NavMeshModifierVolume registers itself as one.
    public interface INavMeshVolume
    {
        Transform VolumeTransform { get; }

        Vector3 VolumeCenter { get; }

        Vector3 VolumeSize { get; }

        int VolumeArea { get; }

        // Whether the volume takes part in the mesh right now (enabled, and its NavMeshSourceTag enabled if it has one).
        bool VolumeApplies { get; }
    }

    public static class NavMeshWorld
    {
        // Unity's built-in area indices; game areas use 3 and up.
        public const int WalkableArea = 0;
        public const int NotWalkableArea = 1;
        public const int JumpArea = 2;

        // How far from the ground an agent (or a path's start) may be to be mapped onto it, and how far a destination may be.
        internal const float kMapDistance = 2f;
        internal const float kDestinationMapDistance = 5f;

        private const float kBucket = 8f;
        private const int kMaxBucketsPerItem = 4096;

        private sealed class Region
        {
            public object Owner;
            public Bounds Bounds;
            public int DefaultArea;
        }

        private struct Box
        {
            public Matrix4x4 WorldToLocal;
            public Vector3 Center;
            public Vector3 Half;
            public float Radius;
            public bool Round;
            public int Area;
            public float MinX, MinZ, MaxX, MaxZ;
            public INavMeshVolume Volume;
            public NavMeshObstacle Obstacle;
        }

        private static readonly object sHostKey = new object();
        private static readonly List<Region> sRegions = new List<Region>();
        private static readonly List<INavMeshVolume> sVolumes = new List<INavMeshVolume>();
        private static readonly List<NavMeshObstacle> sObstacles = new List<NavMeshObstacle>();

        // The per-frame snapshot the queries read.
        private static readonly List<Box> sBoxes = new List<Box>();
        private static readonly Dictionary<long, List<int>> sBuckets = new Dictionary<long, List<int>>(CellComparer.Instance);
        private static readonly List<int> sUnbucketed = new List<int>();
        private static readonly Dictionary<long, int> sCellAreas = new Dictionary<long, int>(CellComparer.Instance);
        private static Terrain sTerrain;
        private static int sSnapshotFrame = -1;
        private static bool sDirty = true;
        private static int sContentHash;

        // Grid of the path search, in metres, and how many cells one search may expand before it settles for a partial path.
        public static float CellSize { get; set; } = 0.5f;

        public static int MaxSearchCells { get; set; } = 200000;

        private static int sContentVersion;

        // Changes whenever the walkable area changes; agents re-plan their paths when it does.
        internal static int ContentVersion
        {
            get
            {
                EnsureSnapshot();
                return sContentVersion;
            }
        }

        // Declares the level's walkable ground: the (x, z) extent of bounds, with defaultArea where no volume says otherwise.
        public static void SetWalkableBounds(Bounds bounds, int defaultArea)
        {
            AddRegion(sHostKey, bounds, defaultArea);
        }

        public static void ClearWalkableBounds()
        {
            RemoveRegion(sHostKey);
        }

        // A built piece of mesh, keyed by its owner (a builder or surface); adding again with the same owner replaces it.
        // Where regions overlap, the default area of the one added last counts.
        public static void AddRegion(object owner, Bounds bounds, int defaultArea)
        {
            sRegions.RemoveAll(r => r.Owner == owner);
            sRegions.Add(new Region { Owner = owner, Bounds = bounds, DefaultArea = defaultArea });
            Invalidate();
        }

        public static void RemoveRegion(object owner)
        {
            if (sRegions.RemoveAll(r => r.Owner == owner) > 0)
            {
                Invalidate();
            }
        }

        public static bool HasRegion(object owner)
        {
            return sRegions.Exists(r => r.Owner == owner);
        }

        public static void AddVolume(INavMeshVolume volume)
        {
            if (volume != null && !sVolumes.Contains(volume))
            {
                sVolumes.Add(volume);
                Invalidate();
            }
        }

        public static void RemoveVolume(INavMeshVolume volume)
        {
            if (sVolumes.Remove(volume))
            {
                Invalidate();
            }
        }

        // Call after changing something the mesh reads (a volume's box or area, a source tag) to see it in the same frame.
        public static void Invalidate()
        {
            sDirty = true;
        }

        // Forgets every region, volume and obstacle (with Player.Reset, between levels).
        public static void Reset()
        {
            sRegions.Clear();
            sVolumes.Clear();
            sObstacles.Clear();
            sBoxes.Clear();
            sBuckets.Clear();
            sUnbucketed.Clear();
            sCellAreas.Clear();
            sTerrain = null;
            sDirty = true;
            sContentHash = 0;
            sContentVersion++;
        }

        // The area of the walkable ground below (x, z) of position, or -1 where there is none.
        public static int AreaAt(Vector3 position)
        {
            return Evaluate(position.x, position.z, out int area, out float _) ? area : -1;
        }

        // The height of the ground at (x, z) of position.
        public static float GroundHeight(Vector3 position)
        {
            return GroundHeight(Terrain.activeTerrain, position.x, position.z);
        }

        private static float GroundHeight(Terrain t, float x, float z)
        {
            if (t == null)
            {
                return 0f;
            }
            return t.SampleHeight(new Vector3(x, 0f, z)) + t.transform.position.y;
        }

        internal static void AddObstacle(NavMeshObstacle obstacle)
        {
            if (!sObstacles.Contains(obstacle))
            {
                sObstacles.Add(obstacle);
                Invalidate();
            }
        }

        internal static void RemoveObstacle(NavMeshObstacle obstacle)
        {
            if (sObstacles.Remove(obstacle))
            {
                Invalidate();
            }
        }

        // Cell keys pack (x, z) into a long; long's own hash (x ^ z) would put whole diagonals in one bucket.
        private sealed class CellComparer : IEqualityComparer<long>
        {
            public static readonly CellComparer Instance = new CellComparer();

            public bool Equals(long a, long b)
            {
                return a == b;
            }

            public int GetHashCode(long v)
            {
                return (int)(((ulong)v * 0x9E3779B97F4A7C15UL) >> 32);
            }
        }

        private static long Key(int x, int z)
        {
            return ((long)x << 32) ^ (uint)z;
        }

        private static void EnsureSnapshot()
        {
            if (!sDirty && sSnapshotFrame == Time.frameCount && sTerrain == Terrain.activeTerrain)
            {
                return;
            }
            sDirty = false;
            sSnapshotFrame = Time.frameCount;
            sBoxes.Clear();
            sBuckets.Clear();
            sUnbucketed.Clear();
            sCellAreas.Clear();
            sTerrain = Terrain.activeTerrain;
            sRegions.RemoveAll(r => r.Owner is Object o && (o == null || (o is Component c && c.gameObject == null)));
            HashCode hash = new HashCode();
            if (sTerrain != null)
            {
                hash.Add(sTerrain.GetInstanceID());
                hash.Add(sTerrain.transform.position);
            }
            foreach (Region r in sRegions)
            {
                hash.Add(r.Bounds.center);
                hash.Add(r.Bounds.size);
                hash.Add(r.DefaultArea);
            }
            sVolumes.RemoveAll(v => v == null || v.VolumeTransform == null || v.VolumeTransform.gameObject == null);
            foreach (INavMeshVolume v in sVolumes)
            {
                Transform t = v.VolumeTransform;
                Box b = MakeBox(t, v.VolumeCenter, v.VolumeSize * 0.5f);
                b.Volume = v;
                b.Area = v.VolumeArea;
                AddBox(b);
                if (v.VolumeApplies)
                {
                    hash.Add(t.position);
                    hash.Add(t.rotation);
                    hash.Add(t.lossyScale);
                    hash.Add(v.VolumeCenter);
                    hash.Add(v.VolumeSize);
                    hash.Add(b.Area);
                }
            }
            sObstacles.RemoveAll(o => o == null || o.gameObject == null);
            foreach (NavMeshObstacle o in sObstacles)
            {
                Transform t = o.transform;
                bool box = o.mShape == NavMeshObstacleShape.Box;
                Box b = MakeBox(t, o.mCenter, box ? o.mSize * 0.5f : new Vector3(o.mRadius, o.mHeight * 0.5f, o.mRadius));
                b.Round = !box;
                b.Radius = o.mRadius;
                b.Obstacle = o;
                b.Area = NotWalkableArea;
                AddBox(b);
                if (o.Carves)
                {
                    hash.Add(t.position);
                    hash.Add(t.rotation);
                    hash.Add(t.lossyScale);
                    hash.Add(o.mCenter);
                    hash.Add(box ? o.mSize : new Vector3(o.mRadius, o.mHeight, o.mRadius));
                }
            }
            int h = hash.ToHashCode();
            if (h != sContentHash)
            {
                sContentHash = h;
                sContentVersion++;
            }
        }

        private static Box MakeBox(Transform t, Vector3 center, Vector3 half)
        {
            Box b = new Box();
            Matrix4x4 toWorld = t.localToWorldMatrix;
            b.WorldToLocal = toWorld.inverse;
            b.Center = center;
            b.Half = new Vector3(Math.Abs(half.x), Math.Abs(half.y), Math.Abs(half.z));
            b.MinX = b.MinZ = float.PositiveInfinity;
            b.MaxX = b.MaxZ = float.NegativeInfinity;
            for (int i = 0; i < 8; i++)
            {
                Vector3 corner = center + new Vector3((i & 1) == 0 ? -b.Half.x : b.Half.x, (i & 2) == 0 ? -b.Half.y : b.Half.y, (i & 4) == 0 ? -b.Half.z : b.Half.z);
                Vector3 w = toWorld.MultiplyPoint3x4(corner);
                b.MinX = Math.Min(b.MinX, w.x);
                b.MaxX = Math.Max(b.MaxX, w.x);
                b.MinZ = Math.Min(b.MinZ, w.z);
                b.MaxZ = Math.Max(b.MaxZ, w.z);
            }
            return b;
        }

        private static void AddBox(Box b)
        {
            int index = sBoxes.Count;
            sBoxes.Add(b);
            if (float.IsNaN(b.MinX) || float.IsNaN(b.MinZ) || float.IsNaN(b.MaxX) || float.IsNaN(b.MaxZ))
            {
                return;
            }
            int x0 = (int)Math.Floor(b.MinX / kBucket), x1 = (int)Math.Floor(b.MaxX / kBucket);
            int z0 = (int)Math.Floor(b.MinZ / kBucket), z1 = (int)Math.Floor(b.MaxZ / kBucket);
            if ((long)(x1 - x0 + 1) * (z1 - z0 + 1) > kMaxBucketsPerItem)
            {
                sUnbucketed.Add(index);
                return;
            }
            for (int x = x0; x <= x1; x++)
            {
                for (int z = z0; z <= z1; z++)
                {
                    long k = Key(x, z);
                    if (!sBuckets.TryGetValue(k, out List<int> list))
                    {
                        list = new List<int>();
                        sBuckets[k] = list;
                    }
                    list.Add(index);
                }
            }
        }

        // The walkable ground at (x, z): its height and area. False where there is no ground, or it is Not Walkable or carved.
        private static bool Evaluate(float x, float z, out int area, out float y)
        {
            EnsureSnapshot();
            y = GroundHeight(sTerrain, x, z);
            area = -1;
            for (int i = sRegions.Count - 1; i >= 0; i--)
            {
                Bounds rb = sRegions[i].Bounds;
                Vector3 lo = rb.min, hi = rb.max;
                if (x >= lo.x && x <= hi.x && z >= lo.z && z <= hi.z)
                {
                    area = sRegions[i].DefaultArea;
                    break;
                }
            }
            if (area < 0)
            {
                return false;
            }
            int best = -1;
            Vector3 p = new Vector3(x, y, z);
            if (sBuckets.TryGetValue(Key((int)Math.Floor(x / kBucket), (int)Math.Floor(z / kBucket)), out List<int> near))
            {
                foreach (int i in near)
                {
                    if (!Apply(i, p, ref best))
                    {
                        area = -1;
                        return false;
                    }
                }
            }
            foreach (int i in sUnbucketed)
            {
                if (!Apply(i, p, ref best))
                {
                    area = -1;
                    return false;
                }
            }
            if (best >= 0)
            {
                area = best;
            }
            if (area == NotWalkableArea)
            {
                area = -1;
                return false;
            }
            return true;
        }

        // Applies box i at p: false if it cuts the ground there, else raises best to its area (the highest area index wins).
        private static bool Apply(int i, Vector3 p, ref int best)
        {
            Box b = sBoxes[i];
            if (p.x < b.MinX || p.x > b.MaxX || p.z < b.MinZ || p.z > b.MaxZ)
            {
                return true;
            }
            if (b.Volume != null ? !b.Volume.VolumeApplies : !b.Obstacle.Carves)
            {
                return true;
            }
            Vector3 local = b.WorldToLocal.MultiplyPoint3x4(p) - b.Center;
            bool inside = b.Round
                ? local.x * local.x + local.z * local.z <= b.Radius * b.Radius
                : Math.Abs(local.x) <= b.Half.x && Math.Abs(local.z) <= b.Half.z;
            if (!inside)
            {
                return true;
            }
            if (b.Area == NotWalkableArea)
            {
                return false;
            }
            best = Math.Max(best, b.Area);
            return true;
        }

        private static bool InMask(int area, int areaMask)
        {
            return area >= 0 && area < 32 && (areaMask & (1 << area)) != 0;
        }

        // The nearest point of the walkable ground to source, within maxDistance, whose area is in areaMask.
        internal static bool Sample(Vector3 source, float maxDistance, int areaMask, out Vector3 position, out int area)
        {
            position = Vector3.zero;
            area = -1;
            if (!(maxDistance >= 0f) || float.IsNaN(source.x) || float.IsNaN(source.z) || float.IsInfinity(source.x) || float.IsInfinity(source.z))
            {
                return false;
            }
            float step = Mathf.Clamp(maxDistance / 16f, 0.05f, 1f);
            int rings = Math.Min((int)Math.Ceiling(maxDistance / step), 4096);
            float bestDistance = float.PositiveInfinity;
            int bestRing = -1;
            Vector3 bestPos = Vector3.zero;
            int bestArea = -1;
            for (int k = 0; k <= rings; k++)
            {
                if (bestRing >= 0 && k * step > bestDistance)
                {
                    break;
                }
                for (int i = -k; i <= k; i++)
                {
                    for (int j = -k; j <= k; j++)
                    {
                        if (Math.Abs(i) != k && Math.Abs(j) != k)
                        {
                            continue;
                        }
                        if (Probe(source, source.x + i * step, source.z + j * step, maxDistance, areaMask, ref bestDistance, ref bestPos, ref bestArea))
                        {
                            bestRing = k;
                        }
                    }
                }
            }
            if (bestRing < 0)
            {
                return false;
            }
            if (bestRing > 0)
            {
                // Near an edge: refine around the best grid point.
                float fine = step / 8f;
                Vector3 around = bestPos;
                for (int i = -8; i <= 8; i++)
                {
                    for (int j = -8; j <= 8; j++)
                    {
                        Probe(source, around.x + i * fine, around.z + j * fine, maxDistance, areaMask, ref bestDistance, ref bestPos, ref bestArea);
                    }
                }
            }
            position = bestPos;
            area = bestArea;
            return true;
        }

        private static bool Probe(Vector3 source, float x, float z, float maxDistance, int areaMask, ref float bestDistance, ref Vector3 bestPos, ref int bestArea)
        {
            float dx = x - source.x, dz = z - source.z;
            if (dx * dx + dz * dz > maxDistance * maxDistance)
            {
                return false;
            }
            if (!Evaluate(x, z, out int area, out float y) || !InMask(area, areaMask))
            {
                return false;
            }
            float dy = y - source.y;
            float d = (float)Math.Sqrt(dx * dx + dy * dy + dz * dz);
            if (d > maxDistance || d >= bestDistance)
            {
                return false;
            }
            bestDistance = d;
            bestPos = new Vector3(x, y, z);
            bestArea = area;
            return true;
        }

        private static int CellOf(float v)
        {
            return (int)Math.Floor(v / CellSize);
        }

        private static Vector3 CellCenter(long cell)
        {
            int cx = (int)(cell >> 32);
            int cz = (int)(uint)cell;
            float x = (cx + 0.5f) * CellSize, z = (cz + 0.5f) * CellSize;
            return new Vector3(x, GroundHeight(sTerrain, x, z), z);
        }

        private static bool CellWalkable(long cell, int areaMask)
        {
            if (!sCellAreas.TryGetValue(cell, out int area))
            {
                int cx = (int)(cell >> 32);
                int cz = (int)(uint)cell;
                if (!Evaluate((cx + 0.5f) * CellSize, (cz + 0.5f) * CellSize, out area, out float _))
                {
                    area = -1;
                }
                sCellAreas[cell] = area;
            }
            return InMask(area, areaMask);
        }

        // Whether the straight line between two cell centres crosses only walkable cells (the two end cells always count as walkable).
        private static bool CellLine(long a, long b, long start, long end, int areaMask)
        {
            if (a == b)
            {
                return true;
            }
            float ax = (int)(a >> 32) + 0.5f, az = (int)(uint)a + 0.5f;
            float bx = (int)(b >> 32) + 0.5f, bz = (int)(uint)b + 0.5f;
            float length = (float)Math.Sqrt((bx - ax) * (bx - ax) + (bz - az) * (bz - az));
            int steps = Math.Max(1, (int)Math.Ceiling(length * 4f));
            long last = a;
            for (int s = 1; s <= steps; s++)
            {
                float t = (float)s / steps;
                long c = Key((int)Math.Floor(ax + (bx - ax) * t), (int)Math.Floor(az + (bz - az) * t));
                if (c == last)
                {
                    continue;
                }
                last = c;
                if (c != start && c != end && !CellWalkable(c, areaMask))
                {
                    return false;
                }
            }
            return true;
        }

        // A path over the walkable ground from start to end (both on it): the straight line when it is clear, else an A* search
        // over a grid of CellSize cells, straightened. Unreachable ends give a partial path to the reachable cell closest to end.
        internal static NavMeshPathStatus FindPath(Vector3 start, Vector3 end, int areaMask, List<Vector3> corners)
        {
            EnsureSnapshot();
            corners.Clear();
            corners.Add(start);
            long sc = Key(CellOf(start.x), CellOf(start.z));
            long ec = Key(CellOf(end.x), CellOf(end.z));
            if (CellLine(sc, ec, sc, ec, areaMask))
            {
                corners.Add(end);
                return NavMeshPathStatus.PathComplete;
            }
            int ex = (int)(ec >> 32), ez = (int)(uint)ec;
            // When the end sits in a small pocket the start is not in, only a short search for the nearest reachable cell is needed.
            int budget = MaxSearchCells;
            if (EnclosedPocket(ec, sc, areaMask, Math.Min(budget, kPocketCells)))
            {
                budget = Math.Min(budget, kPocketCells);
            }
            Dictionary<long, Step> steps = new Dictionary<long, Step>(CellComparer.Instance);
            PriorityQueue<long, float> open = new PriorityQueue<long, float>();
            steps[sc] = new Step { Cost = 0f, From = sc };
            open.Enqueue(sc, Heuristic(sc, ex, ez));
            long best = sc;
            float bestH = Heuristic(sc, ex, ez);
            bool found = false;
            while (budget-- > 0 && open.TryDequeue(out long cur, out float priority))
            {
                if (cur == ec)
                {
                    found = true;
                    break;
                }
                float h = Heuristic(cur, ex, ez);
                Step here = steps[cur];
                if (here.Closed || priority > here.Cost + h + 1e-3f)
                {
                    budget++;
                    continue;
                }
                here.Closed = true;
                steps[cur] = here;
                if (h < bestH)
                {
                    bestH = h;
                    best = cur;
                }
                int cx = (int)(cur >> 32), cz = (int)(uint)cur;
                for (int dx = -1; dx <= 1; dx++)
                {
                    for (int dz = -1; dz <= 1; dz++)
                    {
                        if (dx == 0 && dz == 0)
                        {
                            continue;
                        }
                        long next = Key(cx + dx, cz + dz);
                        if (next != ec && !CellWalkable(next, areaMask))
                        {
                            continue;
                        }
                        if (dx != 0 && dz != 0)
                        {
                            long side1 = Key(cx + dx, cz), side2 = Key(cx, cz + dz);
                            if ((side1 != ec && !CellWalkable(side1, areaMask)) || (side2 != ec && !CellWalkable(side2, areaMask)))
                            {
                                continue;
                            }
                        }
                        float ng = here.Cost + (dx != 0 && dz != 0 ? 1.41421356f : 1f);
                        if (!steps.TryGetValue(next, out Step old) || (!old.Closed && ng < old.Cost))
                        {
                            steps[next] = new Step { Cost = ng, From = cur };
                            open.Enqueue(next, ng + Heuristic(next, ex, ez));
                        }
                    }
                }
            }
            long goal = found ? ec : best;
            List<long> cells = new List<long>();
            for (long c = goal; ; c = steps[c].From)
            {
                cells.Add(c);
                if (c == sc)
                {
                    break;
                }
            }
            cells.Reverse();
            // Straighten: from each corner, gallop to the farthest cell still in straight sight.
            int anchor = 0;
            while (anchor < cells.Count - 1)
            {
                int reach = anchor + 1;
                int stride = 1;
                while (reach + stride < cells.Count && CellLine(cells[anchor], cells[reach + stride], sc, ec, areaMask))
                {
                    reach += stride;
                    stride *= 2;
                }
                int lo = reach, hi = Math.Min(reach + stride, cells.Count) - 1;
                while (lo < hi)
                {
                    int mid = (lo + hi + 1) / 2;
                    if (CellLine(cells[anchor], cells[mid], sc, ec, areaMask))
                    {
                        lo = mid;
                    }
                    else
                    {
                        hi = mid - 1;
                    }
                }
                anchor = lo;
                if (anchor < cells.Count - 1)
                {
                    corners.Add(CellCenter(cells[anchor]));
                }
            }
            if (found)
            {
                corners.Add(end);
                return NavMeshPathStatus.PathComplete;
            }
            if (goal != sc)
            {
                corners.Add(CellCenter(goal));
            }
            return NavMeshPathStatus.PathPartial;
        }

        private const int kPocketCells = 20000;

        private struct Step
        {
            public float Cost;
            public long From;
            public bool Closed;
        }

        // Whether the walkable cells connected to end (end itself counts as walkable) number fewer than limit, none of them start.
        private static bool EnclosedPocket(long end, long start, int areaMask, int limit)
        {
            HashSet<long> seen = new HashSet<long>(CellComparer.Instance) { end };
            Queue<long> queue = new Queue<long>();
            queue.Enqueue(end);
            while (queue.Count > 0)
            {
                long cur = queue.Dequeue();
                int cx = (int)(cur >> 32), cz = (int)(uint)cur;
                for (int n = 0; n < 4; n++)
                {
                    long next = Key(cx + (n == 0 ? 1 : n == 1 ? -1 : 0), cz + (n == 2 ? 1 : n == 3 ? -1 : 0));
                    if (next == start)
                    {
                        return false;
                    }
                    if (seen.Contains(next) || !CellWalkable(next, areaMask))
                    {
                        continue;
                    }
                    if (seen.Count >= limit)
                    {
                        return false;
                    }
                    seen.Add(next);
                    queue.Enqueue(next);
                }
            }
            return true;
        }

        private static float Heuristic(long cell, int ex, int ez)
        {
            int dx = Math.Abs((int)(cell >> 32) - ex), dz = Math.Abs((int)(uint)cell - ez);
            return Math.Max(dx, dz) + 0.41421356f * Math.Min(dx, dz);
        }
    }
}
