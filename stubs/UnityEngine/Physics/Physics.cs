// Stand-in for UnityEngine.Physics and RaycastHit: overlap and ray queries against the registered colliders (no dynamics).
using UnityEngine.Headless;

namespace UnityEngine
{
    public static class Physics
    {
        public const int AllLayers = -1;
        public const int DefaultRaycastLayers = ~(1 << 2);

        /// <summary>
        /// Unity's overloads also take a QueryTriggerInteraction, but these take none, and their
        /// queries include trigger colliders, as Unity's do by default.
        /// </summary>
        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            return PhysicsWorld.Raycast(origin, direction, maxDistance, layerMask, out RaycastHit _);
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            return PhysicsWorld.Raycast(origin, direction, maxDistance, layerMask, out hitInfo);
        }

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            return PhysicsWorld.Raycast(ray.origin, ray.direction, maxDistance, layerMask, out hitInfo);
        }

        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = AllLayers)
        {
            return PhysicsWorld.Overlap(layerMask, c => c.OverlapsSphere(position, radius));
        }

        public static Collider[] OverlapBox(Vector3 center, Vector3 halfExtents, Quaternion orientation, int layerMask = AllLayers)
        {
            Box query = Box.FromQuery(center, halfExtents, orientation);
            return PhysicsWorld.Overlap(layerMask, c => c.OverlapsBox(query));
        }

        public static Collider[] OverlapCapsule(Vector3 point0, Vector3 point1, float radius, int layerMask = AllLayers)
        {
            return PhysicsWorld.Overlap(layerMask, c => c.OverlapsCapsule(point0, point1, radius));
        }
    }

    public struct RaycastHit
    {
        private Vector3 mPoint;
        private Vector3 mNormal;
        private float mDistance;
        private Collider mCollider;

        internal RaycastHit(Vector3 point, Vector3 normal, float distance, Collider collider)
        {
            mPoint = point;
            mNormal = normal;
            mDistance = distance;
            mCollider = collider;
        }

        public Vector3 point
        {
            get { return mPoint; }
        }

        public Vector3 normal
        {
            get { return mNormal; }
        }

        public float distance
        {
            get { return mDistance; }
        }

        public Collider collider
        {
            get { return mCollider; }
        }

        public Transform transform
        {
            // Unity gives the transform of the hit collider's Rigidbody if it has one, but this
            // stub always gives the collider's own transform.
            get { return mCollider != null ? mCollider.transform : null; }
        }
    }
}
