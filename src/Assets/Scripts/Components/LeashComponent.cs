/*
 * Tethers its object to an area centred on a stored point, either a circle of Radius or a
 * rectangle of HalfWidth by HalfLength turned by the stored yaw. The area is taken from the
 * transform on enable when AutoInit is set, or given through SetLeash, and disabling clears it.
 * While no leash is set, every point counts as inside and none as too far. Callers can test points
 * against the area, check whether a point has strayed far, and pick random points within it.
 */
using System;
using Assets.Scripts.Service.Events;
using Assets.Scripts.Service.Persistence;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Assets.Scripts.Components {
    public class LeashComponent : MonoBehaviour, IPersistable {
        public bool IsCircle = true;
        public int  Radius = 8;
        public float HalfWidth = 1;
        public float HalfLength = 1;

        public bool AutoInit = true;

        [Tooltip("How far away from the radius/halflength a point has to be to be considered too far from leash")]
        public float MultiplierForFarDistance = 1.5f;

        /// <summary>
        /// Guards OnEnable so the area is captured only when none is set.
        /// </summary>
        [PersistedField]
        private bool mLeashSet = false;

        [Assets.Scripts.Service.Persistence.PersistedField]
        [Assets.Scripts.HelperClasses.ReadOnly]
        [SerializeField]
        private Vector3 mLeashCenter = Vector3.zero;

        [PersistedField]
        private Vector3 mLeashFacing = Vector3.zero;

        void OnEnable() {
            if (!mLeashSet && AutoInit) {
                mLeashSet = true;
                mLeashCenter = transform.position;
                mLeashFacing = transform.eulerAngles;
            }
        }

        /// <summary>
        /// Clearing on disable means re-enabling with AutoInit captures the current position again.
        /// </summary>
        void OnDisable() {
            mLeashCenter = Vector3.zero;
            mLeashFacing = Vector3.zero;
            mLeashSet = false;
        }

        public UnityEngine.Vector3 GetLeashCenter() {
            return mLeashCenter;
        }

        public UnityEngine.Vector3 GetLeashFacing() {
            return mLeashFacing;
        }

        public bool IsOwnerWithinLeash() {
            return IsPointWithinLeash(transform.position);
        }

        public bool IsTooFarFromLeash(UnityEngine.Vector3 point) {
            if (!mLeashSet) {
                return false;
            }

            // Example: a rectangle with HalfWidth 2, HalfLength 4 and the default multiplier 1.5
            // gives a threshold of 6. The check is a straight 3D distance from the centre and
            // ignores facing.
            float thresholdDistance = (IsCircle? Radius: Mathf.Max(HalfLength, HalfWidth)) * MultiplierForFarDistance;
            return Vector3.Distance(point, mLeashCenter) >= thresholdDistance;
        }

        public bool IsPointWithinLeash(UnityEngine.Vector3 point) {
            if (!mLeashSet) {
                return true;
            }

            if (IsCircle) {
                float distance = Vector3.Distance(point, mLeashCenter);
                return distance < Radius;
            }
            else {
                // The offset is rotated by the inverse yaw into the leash's own frame, with x as
                // width and z as length. The direction of the subtraction does not matter because
                // of the absolute values, and pitch and roll are ignored.
                Vector3 fromLeashToPoint = Quaternion.Inverse(Quaternion.Euler(0f, mLeashFacing.y, 0f)) * (mLeashCenter - point);
                float xDiff = Mathf.Abs(fromLeashToPoint.x);
                float yDiff = Mathf.Abs(fromLeashToPoint.z);
                return (xDiff < HalfWidth && yDiff < HalfLength);
            }
        }


        /// <summary>
        /// The unit-circle sample is scaled to the circle. For a rectangle it is scaled to the
        /// ellipse inside it, so corners are never picked, and then turned by the yaw. The centre's
        /// y is kept.
        /// </summary>
        public Vector3 GetRandomPointInLeash() {
            Vector2 randomPoint = UnityEngine.Random.insideUnitCircle;
            Vector3 point = mLeashCenter;
            if (IsCircle) {
                randomPoint *= Radius;
            }
            else {
                randomPoint.x *= HalfWidth;
                randomPoint.y *= HalfLength;
                Vector3 rotatedOffset = Quaternion.Euler(0f, mLeashFacing.y, 0f) * new Vector3(randomPoint.x, 0f, randomPoint.y);
                randomPoint = new Vector2(rotatedOffset.x, rotatedOffset.z);
            }

            point.x += randomPoint.x;
            point.z += randomPoint.y;

            return point;
        }

        public void SetLeash(Vector3 pos, Vector3 facing) {
            mLeashCenter = pos;
            mLeashFacing = facing;
            mLeashSet = true;
        }

        private void OnDrawGizmosSelected() {
            // Skipped while the centre is at the origin, and it always draws a sphere of Radius,
            // even for a rectangle.
            if (mLeashCenter != Vector3.zero) {
                Gizmos.color = Color.cyan;
                Gizmos.DrawWireSphere(mLeashCenter, Radius);
            }
        }
    }
}
