// Stand-in for UnityEngine.Canvas and CanvasGroup: UI-root and group settings as plain state.
namespace UnityEngine
{
    public sealed class Canvas : Behaviour
    {
        private float mScaleFactor = 1f;
        private float mReferencePixelsPerUnit = 100f;
        private int mSortingOrder;
        private bool mOverrideSorting;
        private Camera mWorldCamera;
        private float mPlaneDistance = 100f;

        public float scaleFactor
        {
            get { return mScaleFactor; }
            set { mScaleFactor = value; }
        }

        public float referencePixelsPerUnit
        {
            get { return mReferencePixelsPerUnit; }
            set { mReferencePixelsPerUnit = value; }
        }

        public int sortingOrder
        {
            get { return mSortingOrder; }
            set { mSortingOrder = value; }
        }

        public bool overrideSorting
        {
            get { return mOverrideSorting; }
            set { mOverrideSorting = value; }
        }

        public Camera worldCamera
        {
            get { return mWorldCamera; }
            set { mWorldCamera = value; }
        }

        public float planeDistance
        {
            get { return mPlaneDistance; }
            set { mPlaneDistance = value; }
        }

        public bool isRootCanvas
        {
            get { return rootCanvas == this; }
        }

        // The outermost canvas this one is nested in (itself when it is not nested).
        public Canvas rootCanvas
        {
            get
            {
                Canvas root = this;
                for (Transform t = transform.parent; t != null; t = t.parent)
                {
                    Canvas c = t.GetComponent<Canvas>();
                    if (c != null)
                    {
                        root = c;
                    }
                }
                return root;
            }
        }

        public Rect pixelRect
        {
            get { return new Rect(0f, 0f, Screen.width, Screen.height); }
        }

        /// <summary>
        /// Does nothing in this stub, while Unity brings the layout and geometry of every canvas up
        /// to date at once.
        /// </summary>
        public static void ForceUpdateCanvases()
        {
        }
    }

    public sealed class CanvasGroup : Behaviour
    {
        private float mAlpha = 1f;
        private bool mInteractable = true;
        private bool mBlocksRaycasts = true;
        private bool mIgnoreParentGroups;

        public float alpha
        {
            get { return mAlpha; }
            set { mAlpha = Mathf.Clamp01(value); }
        }

        public bool interactable
        {
            get { return mInteractable; }
            set { mInteractable = value; }
        }

        public bool blocksRaycasts
        {
            get { return mBlocksRaycasts; }
            set { mBlocksRaycasts = value; }
        }

        public bool ignoreParentGroups
        {
            get { return mIgnoreParentGroups; }
            set { mIgnoreParentGroups = value; }
        }
    }
}
