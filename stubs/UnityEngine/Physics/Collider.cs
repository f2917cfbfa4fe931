// Stand-in for UnityEngine.Collider, BoxCollider and MeshCollider: shapes in the registry the physics queries and trigger check read.
using System;
using UnityEngine.Headless;

namespace UnityEngine
{
    public class Collider : Component
    {
        internal bool mEnabled = true;
        internal bool mIsTrigger;
        [NonSerialized] internal bool mRegistered;

        // Registered from the start, so a scene's colliders are all queryable before its scripts wake, as in Unity
        // (queries only see those on objects active in the hierarchy, so prefab colliders never show).
        public Collider()
        {
            PhysicsWorld.Register(this);
        }

        public bool enabled
        {
            get { return mEnabled; }
            set { mEnabled = value; }
        }

        public bool isTrigger
        {
            get { return mIsTrigger; }
            set { mIsTrigger = value; }
        }

        // The world axis-aligned box around the shape.
        public Bounds bounds
        {
            get { return GetWorldBounds(); }
        }

        /// <summary>
        /// Unity gives an empty box for a disabled collider or one on an object inactive in the
        /// hierarchy, but this stub returns the shape's box whatever enabled and activeInHierarchy
        /// say, and only a collider without a shape gets a zero-size box at its position.
        /// </summary>
        internal virtual Bounds GetWorldBounds()
        {
            if (!TryGetBox(out Box box))
            {
                return new Bounds(transform != null ? transform.position : Vector3.zero, Vector3.zero);
            }
            return box.WorldBounds;
        }

        // The shape in the collider's local space, before the transform is applied.
        internal virtual bool TryGetLocalBox(out Vector3 center, out Vector3 size)
        {
            center = Vector3.zero;
            size = Vector3.zero;
            return false;
        }

        internal bool TryGetBox(out Box box)
        {
            if (mGameObject == null || !TryGetLocalBox(out Vector3 center, out Vector3 size))
            {
                box = default(Box);
                return false;
            }
            box = Box.FromTransform(transform, center, size);
            return true;
        }

        internal virtual bool RaycastShape(Vector3 origin, Vector3 direction, float maxDistance, out float distance, out Vector3 normal)
        {
            distance = 0f;
            normal = Vector3.zero;
            return TryGetBox(out Box box) && box.Raycast(origin, direction, maxDistance, out distance, out normal);
        }

        internal virtual bool OverlapsSphere(Vector3 center, float radius)
        {
            return TryGetBox(out Box box) && box.SqrDistance(center) <= radius * radius;
        }

        internal virtual bool OverlapsBox(Box query)
        {
            return TryGetBox(out Box box) && box.Intersects(query);
        }

        internal virtual bool OverlapsCapsule(Vector3 point0, Vector3 point1, float radius)
        {
            return TryGetBox(out Box box) && box.SqrDistanceToSegment(point0, point1) <= radius * radius;
        }

        internal override void OnEngineDestroy()
        {
            PhysicsWorld.Unregister(this);
        }
    }

    public class BoxCollider : Collider
    {
        private Vector3 mCenter = Vector3.zero;
        private Vector3 mSize = Vector3.one;

        public Vector3 center
        {
            get { return mCenter; }
            set { mCenter = value; }
        }

        public Vector3 size
        {
            get { return mSize; }
            set { mSize = value; }
        }

        internal override bool TryGetLocalBox(out Vector3 center, out Vector3 size)
        {
            center = mCenter;
            size = mSize;
            return true;
        }
    }

    // Queried through the box around its mesh.
    public class MeshCollider : Collider
    {
        private Mesh mSharedMesh;

        public Mesh sharedMesh
        {
            get { return mSharedMesh; }
            set { mSharedMesh = value; }
        }

        internal override bool TryGetLocalBox(out Vector3 center, out Vector3 size)
        {
            if (mSharedMesh == null)
            {
                center = Vector3.zero;
                size = Vector3.zero;
                return false;
            }
            Bounds b = mSharedMesh.bounds;
            center = b.center;
            size = b.size;
            return true;
        }
    }
}
