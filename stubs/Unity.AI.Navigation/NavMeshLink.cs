// Stand-in for the AI Navigation package's NavMeshLink: link end points as plain state (the headless path model has no off-mesh links).
namespace UnityEngine.AI
{
    public class NavMeshLink : MonoBehaviour
    {
        [SerializeField] private Vector3 mStartPoint = Vector3.zero;
        [SerializeField] private Vector3 mEndPoint = Vector3.zero;
        [SerializeField] private float mWidth;
        [SerializeField] private int mArea;
        [SerializeField] private bool mBidirectional = true;

        public Vector3 startPoint
        {
            get { return mStartPoint; }
            set { mStartPoint = value; }
        }

        public Vector3 endPoint
        {
            get { return mEndPoint; }
            set { mEndPoint = value; }
        }

        public float width
        {
            get { return mWidth; }
            set { mWidth = value; }
        }

        public int area
        {
            get { return mArea; }
            set { mArea = value; }
        }

        public bool bidirectional
        {
            get { return mBidirectional; }
            set { mBidirectional = value; }
        }
    }
}
