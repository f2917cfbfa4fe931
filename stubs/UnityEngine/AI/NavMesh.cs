// Stand-in for UnityEngine.AI.NavMesh and its small value types: point queries over the headless walkable area (Headless/NavMeshWorld).
using System.Collections.Generic;
using UnityEngine.Headless;

namespace UnityEngine.AI
{
    public static class NavMesh
    {
        public const int AllAreas = -1;

        // The nearest walkable point within maxDistance whose area is in areaMask.
        public static bool SamplePosition(Vector3 sourcePosition, out NavMeshHit hit, float maxDistance, int areaMask)
        {
            hit = new NavMeshHit();
            if (NavMeshWorld.Sample(sourcePosition, maxDistance, areaMask, out Vector3 position, out int area))
            {
                hit.mPosition = position;
                hit.mMask = 1 << area;
                hit.mHit = true;
                hit.mDistance = Vector3.Distance(sourcePosition, position);
                return true;
            }
            hit.mPosition = Vector3.positiveInfinity;
            hit.mDistance = float.PositiveInfinity;
            return false;
        }

        // A path over the walkable ground between the points nearest source and target: complete, or partial where target is out of reach.
        public static bool CalculatePath(Vector3 sourcePosition, Vector3 targetPosition, int areaMask, NavMeshPath path)
        {
            path.mCorners = new Vector3[0];
            path.mStatus = NavMeshPathStatus.PathInvalid;
            if (!NavMeshWorld.Sample(sourcePosition, NavMeshWorld.kMapDistance, areaMask, out Vector3 start, out int _)
                || !NavMeshWorld.Sample(targetPosition, NavMeshWorld.kDestinationMapDistance, areaMask, out Vector3 end, out int _))
            {
                return false;
            }
            List<Vector3> corners = new List<Vector3>();
            path.mStatus = NavMeshWorld.FindPath(start, end, areaMask, corners);
            path.mCorners = corners.ToArray();
            return true;
        }
    }

    /// <summary>
    /// Unlike Unity's NavMeshHit, this stub has no normal, so callers cannot read the surface
    /// normal at the hit.
    /// </summary>
    public struct NavMeshHit
    {
        internal Vector3 mPosition;
        internal float mDistance;
        internal int mMask;
        internal bool mHit;

        public Vector3 position
        {
            get { return mPosition; }
            set { mPosition = value; }
        }

        public float distance
        {
            get { return mDistance; }
            set { mDistance = value; }
        }

        public int mask
        {
            get { return mMask; }
            set { mMask = value; }
        }

        public bool hit
        {
            get { return mHit; }
            set { mHit = value; }
        }
    }

    public enum NavMeshPathStatus
    {
        PathComplete = 0,
        PathPartial = 1,
        PathInvalid = 2
    }

    /// <summary>
    /// Unlike Unity's NavMeshPath, this stub has only corners and status, with no ClearCorners or
    /// GetCornersNonAlloc, so each read of corners allocates a new array.
    /// </summary>
    public sealed class NavMeshPath
    {
        internal Vector3[] mCorners = new Vector3[0];
        internal NavMeshPathStatus mStatus = NavMeshPathStatus.PathInvalid;

        public NavMeshPath()
        {
        }

        public Vector3[] corners
        {
            get { return (Vector3[])mCorners.Clone(); }
        }

        public NavMeshPathStatus status
        {
            get { return mStatus; }
        }
    }

    public enum NavMeshObstacleShape
    {
        Capsule = 0,
        Box = 1
    }

    // The link an agent is crossing; the headless navigation has no links, so agents never stand on one.
    public struct OffMeshLinkData
    {
        internal Vector3 mStartPos;
        internal Vector3 mEndPos;
        internal bool mValid;

        public Vector3 startPos
        {
            get { return mStartPos; }
        }

        public Vector3 endPos
        {
            get { return mEndPos; }
        }

        public bool valid
        {
            get { return mValid; }
        }
    }
}
