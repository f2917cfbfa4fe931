// Stand-in for UnityEngine.AI.NavMeshObstacle: a box or capsule that, while enabled and carving, cuts the walkable ground below it.
using System;
using UnityEngine.Headless;

namespace UnityEngine.AI
{
    public sealed class NavMeshObstacle : Behaviour
    {
        internal NavMeshObstacleShape mShape = NavMeshObstacleShape.Capsule;
        internal Vector3 mCenter = Vector3.zero;
        internal Vector3 mSize = Vector3.one;
        internal float mRadius = 0.5f;
        internal float mHeight = 2f;
        internal bool mCarving;

        public NavMeshObstacleShape shape
        {
            get { return mShape; }
            set { mShape = value; NavMeshWorld.Invalidate(); }
        }

        public Vector3 center
        {
            get { return mCenter; }
            set { mCenter = value; NavMeshWorld.Invalidate(); }
        }

        public Vector3 size
        {
            get { return mSize; }
            set { mSize = new Vector3(Math.Abs(value.x), Math.Abs(value.y), Math.Abs(value.z)); NavMeshWorld.Invalidate(); }
        }

        public float radius
        {
            get { return mRadius; }
            set { mRadius = Math.Abs(value); NavMeshWorld.Invalidate(); }
        }

        public float height
        {
            get { return mHeight; }
            set { mHeight = Math.Abs(value); NavMeshWorld.Invalidate(); }
        }

        public bool carving
        {
            get { return mCarving; }
            set { mCarving = value; NavMeshWorld.Invalidate(); }
        }

        internal bool Carves
        {
            // Only carving obstacles count in this stub, unlike Unity, where an obstacle that does
            // not carve is still avoided by agents.
            get { return mCarving && isActiveAndEnabled; }
        }

        internal override void OnEngineAwake()
        {
            NavMeshWorld.AddObstacle(this);
        }

        internal override void OnEngineDestroy()
        {
            NavMeshWorld.RemoveObstacle(this);
        }
    }
}
