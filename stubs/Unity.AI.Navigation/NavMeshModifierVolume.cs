// Stand-in for the AI Navigation package's NavMeshModifierVolume: a box that sets the area of the headless walkable ground inside it.
using UnityEngine.Headless;

namespace UnityEngine.AI
{
    public class NavMeshModifierVolume : MonoBehaviour, INavMeshVolume
    {
        [SerializeField] private Vector3 mSize = Vector3.one;
        [SerializeField] private Vector3 mCenter = Vector3.zero;
        [SerializeField] private int mArea;

        public Vector3 size
        {
            get { return mSize; }
            // Each setter also calls NavMeshWorld.Invalidate at once; the AI Navigation package's
            // setters only store the value, and a change shows only after a surface builds again.
            set { mSize = value; NavMeshWorld.Invalidate(); }
        }

        public Vector3 center
        {
            get { return mCenter; }
            set { mCenter = value; NavMeshWorld.Invalidate(); }
        }

        public int area
        {
            get { return mArea; }
            set { mArea = value; NavMeshWorld.Invalidate(); }
        }

        Transform INavMeshVolume.VolumeTransform
        {
            get { return transform; }
        }

        Vector3 INavMeshVolume.VolumeCenter
        {
            get { return mCenter; }
        }

        Vector3 INavMeshVolume.VolumeSize
        {
            get { return mSize; }
        }

        int INavMeshVolume.VolumeArea
        {
            get { return mArea; }
        }

        // A volume with a NavMeshSourceTag is only collected while the tag is enabled.
        bool INavMeshVolume.VolumeApplies
        {
            get
            {
                if (!isActiveAndEnabled)
                {
                    return false;
                }
                NavMeshSourceTag tag = GetComponent<NavMeshSourceTag>();
                return tag == null || tag.enabled;
            }
        }

        private void OnEnable()
        {
            NavMeshWorld.AddVolume(this);
        }

        private void OnDisable()
        {
            NavMeshWorld.RemoveVolume(this);
        }
    }
}
