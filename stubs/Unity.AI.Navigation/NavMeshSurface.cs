// Stand-in for the AI Navigation package's NavMeshSurface: BuildNavMesh marks its box (or the NavMeshModifierVolumes below it) as built headless ground.
using System;
using UnityEngine.Headless;

namespace UnityEngine.AI
{
    public class NavMeshSurface : MonoBehaviour
    {
        // A zero size builds over the boxes of the modifier volumes below the surface instead.
        [SerializeField] private Vector3 mSize = Vector3.zero;
        [SerializeField] private Vector3 mCenter = Vector3.zero;
        [SerializeField] private int mDefaultArea;
        [NonSerialized] private bool mBuilt;
        [NonSerialized] private Bounds mBuiltBounds;

        public Vector3 size
        {
            get { return mSize; }
            set { mSize = value; }
        }

        public Vector3 center
        {
            get { return mCenter; }
            set { mCenter = value; }
        }

        public int defaultArea
        {
            get { return mDefaultArea; }
            set { mDefaultArea = value; }
        }

        public void BuildNavMesh()
        {
            Bounds? built = null;
            if (mSize != Vector3.zero)
            {
                built = WorldBox(transform, mCenter, mSize);
            }
            else
            {
                foreach (NavMeshModifierVolume v in GetComponentsInChildren<NavMeshModifierVolume>(true))
                {
                    Bounds b = WorldBox(v.transform, v.center, v.size);
                    if (built == null)
                    {
                        built = b;
                    }
                    else
                    {
                        Bounds all = built.Value;
                        all.Encapsulate(b);
                        built = all;
                    }
                }
            }
            mBuilt = built != null;
            if (!mBuilt)
            {
                NavMeshWorld.RemoveRegion(this);
                return;
            }
            mBuiltBounds = built.Value;
            if (isActiveAndEnabled)
            {
                NavMeshWorld.AddRegion(this, mBuiltBounds, mDefaultArea);
            }
        }

        /// <summary>
        /// This returns the world-axis box around the eight transformed corners, so a turned
        /// surface grows: a 2 by 2 footprint turned 45 degrees about y covers about 2.83 by 2.83.
        /// The package instead builds in the surface's own rotated space.
        /// </summary>
        private static Bounds WorldBox(Transform t, Vector3 center, Vector3 size)
        {
            Matrix4x4 m = t.localToWorldMatrix;
            Bounds b = new Bounds(m.MultiplyPoint3x4(center), Vector3.zero);
            for (int i = 0; i < 8; i++)
            {
                Vector3 corner = center + Vector3.Scale(size * 0.5f, new Vector3((i & 1) == 0 ? -1f : 1f, (i & 2) == 0 ? -1f : 1f, (i & 4) == 0 ? -1f : 1f));
                b.Encapsulate(m.MultiplyPoint3x4(corner));
            }
            return b;
        }

        private void OnEnable()
        {
            if (mBuilt)
            {
                NavMeshWorld.AddRegion(this, mBuiltBounds, mDefaultArea);
            }
        }

        private void OnDisable()
        {
            NavMeshWorld.RemoveRegion(this);
        }
    }
}
