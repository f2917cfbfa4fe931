// Stand-in for UnityEngine.AI.NavMeshAgent: stands on the headless walkable ground and moves its transform along a path to its destination each frame.
using System;
using System.Collections.Generic;
using UnityEngine.Headless;

namespace UnityEngine.AI
{
    public sealed class NavMeshAgent : Behaviour
    {
        private const float kMapDistance = NavMeshWorld.kMapDistance;
        private const float kDestinationMapDistance = NavMeshWorld.kDestinationMapDistance;
        private const float kArrivalSlack = 0.001f;

        internal float mSpeed = 3.5f;
        internal float mAngularSpeed = 120f;
        internal float mAcceleration = 8f;
        internal float mStoppingDistance;
        internal float mBaseOffset;
        internal float mRadius = 0.5f;
        internal float mHeight = 2f;
        internal int mAvoidancePriority = 50;
        internal int mAreaMask = NavMesh.AllAreas;
        internal bool mUpdatePosition = true;
        internal bool mUpdateRotation = true;
        internal bool mAutoTraverseOffMeshLink = true;

        [NonSerialized] private bool mPlaced;
        [NonSerialized] private bool mOnMesh;
        [NonSerialized] private bool mWarned;
        [NonSerialized] private bool mStopped;
        [NonSerialized] private bool mHasPath;
        [NonSerialized] private int mLastSyncFrame;
        [NonSerialized] private int mPathVersion;
        [NonSerialized] private int mMeshVersion;
        [NonSerialized] private int mNextCorner;
        [NonSerialized] private Vector3 mNavPosition;
        [NonSerialized] private Vector3 mWritten;
        [NonSerialized] private Vector3 mDestination;
        [NonSerialized] private Vector3 mVelocity;
        [NonSerialized] private NavMeshPathStatus mStatus = NavMeshPathStatus.PathComplete;
        [NonSerialized] private List<Vector3> mCorners;

        public float speed
        {
            get { return mSpeed; }
            set { mSpeed = value; }
        }

        public float angularSpeed
        {
            get { return mAngularSpeed; }
            set { mAngularSpeed = value; }
        }

        public float acceleration
        {
            get { return mAcceleration; }
            set { mAcceleration = value; }
        }

        public float stoppingDistance
        {
            get { return mStoppingDistance; }
            set { mStoppingDistance = value; }
        }

        public float baseOffset
        {
            get { return mBaseOffset; }
            set { mBaseOffset = value; }
        }

        public float radius
        {
            get { return mRadius; }
            set { mRadius = value; }
        }

        public float height
        {
            get { return mHeight; }
            set { mHeight = value; }
        }

        public int avoidancePriority
        {
            get { return mAvoidancePriority; }
            set { mAvoidancePriority = value; }
        }

        public int areaMask
        {
            get { return mAreaMask; }
            set { mAreaMask = value; }
        }

        public bool updatePosition
        {
            get { return mUpdatePosition; }
            set { mUpdatePosition = value; }
        }

        public bool updateRotation
        {
            get { return mUpdateRotation; }
            set { mUpdateRotation = value; }
        }

        public bool autoTraverseOffMeshLink
        {
            get { return mAutoTraverseOffMeshLink; }
            set { mAutoTraverseOffMeshLink = value; }
        }

        public bool isOnNavMesh
        {
            get { return Sync(); }
        }

        public bool isStopped
        {
            get { return mStopped; }
            set { mStopped = value; }
        }

        // Paths are computed as soon as they are asked for.
        public bool pathPending
        {
            get { return false; }
        }

        public bool hasPath
        {
            get { return Sync() && mHasPath; }
        }

        public bool isPathStale
        {
            // Always false, unlike Unity, which reports true once a change to the mesh outdates
            // the path; here EngineUpdate compares the path's mesh version with the current one
            // and re-plans at once instead.
            get { return false; }
        }

        public NavMeshPathStatus pathStatus
        {
            get
            {
                Sync();
                return mStatus;
            }
        }

        public Vector3 destination
        {
            get
            {
                Sync();
                return mHasPath ? mDestination : mNavPosition;
            }
            set { SetDestination(value); }
        }

        // Along the path from the agent to its end.
        public float remainingDistance
        {
            get { return Sync() && mHasPath ? Remaining() : 0f; }
        }

        public Vector3 desiredVelocity
        {
            get
            {
                if (!Sync() || !mHasPath || mStopped || mNextCorner >= mCorners.Count || Remaining() <= mStoppingDistance)
                {
                    return Vector3.zero;
                }
                Vector3 dir = mCorners[mNextCorner] - mNavPosition;
                float length = dir.magnitude;
                return length > 1e-5f ? dir * (mSpeed / length) : Vector3.zero;
            }
        }

        public Vector3 velocity
        {
            // Read-only in this stub, unlike Unity, where velocity can also be set; it holds the
            // distance moved in the last EngineUpdate divided by that frame's delta time, and zero
            // when the agent did not move.
            get { return mVelocity; }
        }

        public NavMeshPath path
        {
            get
            {
                NavMeshPath p = new NavMeshPath();
                if (Sync() && mHasPath)
                {
                    List<Vector3> rest = new List<Vector3> { mNavPosition };
                    for (int i = mNextCorner; i < mCorners.Count; i++)
                    {
                        rest.Add(mCorners[i]);
                    }
                    p.mCorners = rest.ToArray();
                    p.mStatus = mStatus;
                }
                return p;
            }
        }

        // The headless mesh has no off-mesh links: agents are never on one.
        public bool isOnOffMeshLink
        {
            get { return false; }
        }

        public OffMeshLinkData currentOffMeshLinkData
        {
            get { return new OffMeshLinkData(); }
        }

        public Object navMeshOwner
        {
            // Always null, unlike Unity, which gives the object that owns the mesh the agent
            // stands on.
            get { return null; }
        }

        public void CompleteOffMeshLink()
        {
        }

        public bool SetDestination(Vector3 target)
        {
            if (!Sync())
            {
                return false;
            }
            if (!NavMeshWorld.Sample(target, kDestinationMapDistance, mAreaMask, out Vector3 end, out int _))
            {
                return false;
            }
            mDestination = end;
            mHasPath = true;
            Repath();
            return true;
        }

        public void ResetPath()
        {
            ClearPath();
        }

        public bool Warp(Vector3 newPosition)
        {
            if (!isActiveAndEnabled)
            {
                return false;
            }
            mPlaced = true;
            mLastSyncFrame = Time.frameCount;
            ClearPath();
            if (!NavMeshWorld.Sample(newPosition, kMapDistance, NavMesh.AllAreas, out Vector3 pos, out int _))
            {
                return false;
            }
            mOnMesh = true;
            mNavPosition = pos;
            mMeshVersion = NavMeshWorld.ContentVersion;
            Write(true);
            return true;
        }

        internal override bool HasEngineUpdate
        {
            get { return true; }
        }

        internal override void EngineUpdate()
        {
            mVelocity = Vector3.zero;
            if (!Sync())
            {
                return;
            }
            if (mHasPath && mPathVersion != NavMeshWorld.ContentVersion)
            {
                Repath();
            }
            float dt = Time.deltaTime;
            if (mHasPath && !mStopped && dt > 0f && mNextCorner < mCorners.Count)
            {
                float remaining = Remaining();
                float allowed = remaining - mStoppingDistance;
                if (allowed > 0f)
                {
                    // The agent moves at full speed from its first frame and passes through other
                    // agents, unlike Unity, which ramps speed up and down by acceleration and
                    // steers around other agents using radius and avoidancePriority.
                    float budget = mSpeed * dt;
                    if (budget >= allowed)
                    {
                        budget = Math.Min(remaining, allowed + kArrivalSlack);
                    }
                    Vector3 start = mNavPosition;
                    Advance(budget);
                    mVelocity = (mNavPosition - start) / dt;
                }
            }
            Write(false);
            if (mUpdateRotation)
            {
                Vector3 flat = new Vector3(mVelocity.x, 0f, mVelocity.z);
                if (flat.sqrMagnitude > 1e-8f)
                {
                    Quaternion current = transform.rotation;
                    Quaternion wanted = Quaternion.LookRotation(flat);
                    float angle = Quaternion.Angle(current, wanted);
                    float step = mAngularSpeed * dt;
                    transform.rotation = angle <= step ? wanted : Quaternion.Slerp(current, wanted, step / angle);
                }
            }
        }

        // Binds the agent to the ground while it is active and enabled: placed where its transform stands when it becomes enabled,
        // and following its transform when the game moves it. False while it is off the walkable ground (or disabled).
        private bool Sync()
        {
            if (!isActiveAndEnabled)
            {
                if (mPlaced)
                {
                    mPlaced = false;
                    ClearPath();
                }
                return false;
            }
            int frame = Time.frameCount;
            if (mPlaced && frame - mLastSyncFrame > 1)
            {
                // It missed an update: it was disabled or inactive in between, and is placed afresh.
                mPlaced = false;
            }
            mLastSyncFrame = frame;
            if (!mPlaced)
            {
                Place();
            }
            else if (mUpdatePosition && transform.position != mWritten)
            {
                Adopt();
            }
            else if (mMeshVersion != NavMeshWorld.ContentVersion)
            {
                Rebind();
            }
            return mOnMesh;
        }

        private void Place()
        {
            mPlaced = true;
            mMeshVersion = NavMeshWorld.ContentVersion;
            ClearPath();
            if (NavMeshWorld.Sample(Feet(), kMapDistance, NavMesh.AllAreas, out Vector3 pos, out int _))
            {
                mOnMesh = true;
                mNavPosition = pos;
                Write(false);
                return;
            }
            mOnMesh = false;
            mWritten = transform.position;
            if (!mWarned)
            {
                mWarned = true;
                Debug.LogWarning("Failed to create agent because it is not close enough to the NavMesh", this);
            }
        }

        // The game moved the transform: the agent goes where it was put, re-planning its path if it moved far.
        private void Adopt()
        {
            mWritten = transform.position;
            mMeshVersion = NavMeshWorld.ContentVersion;
            if (!NavMeshWorld.Sample(Feet(), kMapDistance, NavMesh.AllAreas, out Vector3 pos, out int _))
            {
                mOnMesh = false;
                return;
            }
            bool far = !mOnMesh || new Vector2(pos.x - mNavPosition.x, pos.z - mNavPosition.z).sqrMagnitude > 0.25f;
            mOnMesh = true;
            mNavPosition = pos;
            if (mHasPath && far)
            {
                Repath();
            }
        }

        // The mesh changed: the agent stays bound to the ground nearest to it, or loses it (and binds again once ground appears below it).
        private void Rebind()
        {
            mMeshVersion = NavMeshWorld.ContentVersion;
            Vector3 from = mOnMesh ? mNavPosition : Feet();
            if (!NavMeshWorld.Sample(from, kMapDistance, NavMesh.AllAreas, out Vector3 pos, out int _))
            {
                if (mOnMesh)
                {
                    mOnMesh = false;
                    ClearPath();
                }
                return;
            }
            mOnMesh = true;
            mNavPosition = pos;
        }

        private Vector3 Feet()
        {
            return transform.position - Vector3.up * mBaseOffset;
        }

        private void Write(bool force)
        {
            if (!mOnMesh || (!mUpdatePosition && !force))
            {
                return;
            }
            Vector3 p = mNavPosition + Vector3.up * mBaseOffset;
            if (transform.position != p)
            {
                transform.position = p;
            }
            mWritten = transform.position;
        }

        private void ClearPath()
        {
            mHasPath = false;
            mStatus = NavMeshPathStatus.PathComplete;
            mCorners?.Clear();
            mNextCorner = 0;
        }

        private void Repath()
        {
            if (mCorners == null)
            {
                mCorners = new List<Vector3>();
            }
            mStatus = NavMeshWorld.FindPath(mNavPosition, mDestination, mAreaMask, mCorners);
            mNextCorner = 1;
            mPathVersion = NavMeshWorld.ContentVersion;
        }

        private float Remaining()
        {
            if (mCorners == null || mNextCorner >= mCorners.Count)
            {
                return 0f;
            }
            float d = Vector3.Distance(mNavPosition, mCorners[mNextCorner]);
            for (int i = mNextCorner + 1; i < mCorners.Count; i++)
            {
                d += Vector3.Distance(mCorners[i - 1], mCorners[i]);
            }
            return d;
        }

        private void Advance(float budget)
        {
            while (budget > 0f && mNextCorner < mCorners.Count)
            {
                Vector3 target = mCorners[mNextCorner];
                float d = Vector3.Distance(mNavPosition, target);
                if (d <= budget)
                {
                    mNavPosition = target;
                    budget -= d;
                    mNextCorner++;
                }
                else
                {
                    mNavPosition += (target - mNavPosition) * (budget / d);
                    mNavPosition.y = NavMeshWorld.GroundHeight(mNavPosition);
                    budget = 0f;
                }
            }
        }
    }
}
