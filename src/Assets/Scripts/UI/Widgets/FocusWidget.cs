/*
 * Darkens a parent rect everywhere except a square window. Left, Right, Top and Bottom panels are
 * sized around a Focus square using a normalized position and a size in parent units. The public
 * focus methods store the target, offset, size and ratio flag in shared fields and then call
 * RecalculateSize, which turns them into insets from the parent's edges. A negative size hides the
 * side panels; a size of zero leaves no window, so the panels cover the whole parent.
 */
using Assets.Scripts.Service;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Assets.Scripts.UI.Widgets
{
    public class FocusWidget : UIBehaviour
    {
        public RectTransform Left;
        public RectTransform Right;
        public RectTransform MiddleRow;
        public RectTransform Focus;
        public RectTransform Top;
        public RectTransform Bottom;

        public Color ImageColor = Color.black;
        public float FadeTime = 1.0f;
        public float ResizeSpeed = 10.0f;
        public int SizeFadeInMultiplier = 3;

        /// <summary>
        /// Size in parent units. ClearFocus sets it to -1 to hide the side panels, and ResizeIn
        /// rewrites it every frame while it animates.
        /// </summary>
        private int mDesiredSize = 100;
        /// <summary>
        /// When nothing is tracked, this is the normalized position, with y measured from the top.
        /// Otherwise it is an offset added to the tracked object's viewport position.
        /// </summary>
        private Vector2 mDesiredPosition = Vector2.zero;
        private Transform mTracked = null;
        private bool mResizeBasedOnCanvasRatio = false;

        /// <summary>
        /// Returns the stored size before any canvas-ratio scaling, so during ResizeIn it reports
        /// the current animated value rather than the final one.
        /// </summary>
        public int DesiredSize
        {
            get { return mDesiredSize; }
        }

        // Removes focus from the currently focused rect
        public void ClearFocus()
        {
            mTracked = null;
            mDesiredSize = -1;
            mDesiredPosition = Vector2.zero;
            mResizeBasedOnCanvasRatio = false;
            RecalculateSize();

            gameObject.SetActive(false);
        }

        // Focus widget fills entire rect of parent
        public void FillFocus()
        {
            mTracked = null;
            mDesiredSize = 0;
            mDesiredPosition = Vector2.zero;
            mResizeBasedOnCanvasRatio = false;
            RecalculateSize();

            gameObject.SetActive(true);
        }

        // Focus on the transform and ignore the Rect on the UI element
        public void FocusOnTransform(Transform tracked, Vector2 offset, int size, bool fadeIn = true, bool resizeBasedOnCanvasRatio = false)
        {
            mTracked = tracked;
            mDesiredSize = size;
            mDesiredPosition = offset;
            mResizeBasedOnCanvasRatio = resizeBasedOnCanvasRatio;
            RecalculateSize();

            gameObject.SetActive(true);

            // Fading and shrinking are skipped for a size of zero or below, where there is no
            // window to animate.
            if (fadeIn && mDesiredSize > 0)
            {
                FadeIn(Left);
                FadeIn(Right);
                FadeIn(Top);
                FadeIn(Bottom);
                FadeIn(Focus);

                StartCoroutine(ResizeIn());
            }
        }


        protected override void OnEnable()
        {
            base.OnEnable();
        }

        private System.Collections.IEnumerator ResizeIn()
        {
            int finalSize = mDesiredSize;
            // Example with a multiplier of 3 and a size of 100: the window starts at 300. With
            // ResizeSpeed 10 and a 0.016 s unscaled frame, t is 0.16, so the next size is 268.
            // Truncating to int lets the loop end: from 101 the lerp gives 100.84, which truncates
            // to 100 and stops.
            int currentSize = finalSize * SizeFadeInMultiplier;

            while (currentSize > finalSize)
            {
                currentSize = (int)Mathf.Lerp(currentSize, finalSize, Time.unscaledDeltaTime * ResizeSpeed);
                mDesiredSize = currentSize;
                RecalculateSize();

                yield return null;
            }
        }

        private void FadeIn(RectTransform rectTrans)
        {
            var image = rectTrans.GetComponent<Image>();
            image.color = ImageColor;
            image.CrossFadeAlpha(0.0f, 0.0f, true);
            image.CrossFadeAlpha(1.0f, FadeTime, true);
        }

        private Vector2 GetDesiredPosition()
        {
            if (mTracked != null
                && !Services.IsShuttingDown)
            {
                var transformAsRect = mTracked as RectTransform;
                if (transformAsRect != null)
                {
                    // here for debugging raycast issues
                    Vector2 pos = Services.UI.CanvasTransform.InverseTransformPoint(transformAsRect.position);
                    
                    // The RectTransform's position is read as screen coordinates and y is flipped
                    // to count from the top, matching how RecalculateSize measures insets from the
                    // top edge.
                    Vector3 pos2 = Services.UI.MainCamera.ScreenToViewportPoint(transformAsRect.position);
                    return new Vector2(pos2.x, 1.0f - pos2.y) + mDesiredPosition;
                }
                else
                {
                    Vector3 viewportPos = Services.UI.MainCamera.WorldToViewportPoint(mTracked.position);
                    return new Vector2(viewportPos.x, 1.0f - viewportPos.y) + mDesiredPosition;
                }
            }

            return mDesiredPosition;
        }

        private int GetDesiredSize()
        {
            if (mResizeBasedOnCanvasRatio
                && !Services.IsShuttingDown)
            {
                // adjust the sizes based on the screen ratio to keep the focus constant in the play area, particularly important for widescreen tablets etc
                var canvasSize = Services.UI.CanvasSize;
                var ratio = canvasSize.y / canvasSize.x;

                // Example: on a 1920x1080 canvas the ratio is 0.5625, so a size of 100 becomes
                // (int)156.25 = 156.
                return (int)(mDesiredSize * (1f + ratio));
            }

            return mDesiredSize;
        }

        private void RecalculateSize()
        {
            float desiredSize = GetDesiredSize();

            if (desiredSize < 0)
            {
                // Disable focus widget objects
                Left.gameObject.SetActive(false);
                Right.gameObject.SetActive(false);
                MiddleRow.gameObject.SetActive(false);
                return;
            }
            else
            {
                Left.gameObject.SetActive(true);
                Right.gameObject.SetActive(true);
                MiddleRow.gameObject.SetActive(true);
            }

            // Parent of associated rect
            Vector2 boundaryBoxSize = (transform.parent as RectTransform).sizeDelta;
            Vector2 desiredPosition = GetDesiredPosition();

            // Calculate position in units
            float leftSize = desiredPosition.x * boundaryBoxSize.x - desiredSize / 2.0f;
            // Example: with a 1000x500 parent, position (0.5, 0.5) and size 100, leftSize is 450
            // and topSize is 200. The window then spans x 450 to 550 and y 200 to 300, measured
            // from the top-left.
            float topSize = desiredPosition.y * boundaryBoxSize.y - desiredSize / 2.0f;

            // Set sizes
            MiddleRow.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, desiredSize);
            Left.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, leftSize);
            MiddleRow.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Left, leftSize, desiredSize);
            
            Top.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Top, 0.0f, topSize);
            Focus.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Top, topSize, desiredSize);

            float rightSizeStart = leftSize + desiredSize;
            // Right gets the full parent width from its start point instead of the remaining
            // width, so for any non-negative start it reaches at least the parent's right edge.
            Right.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Left, rightSizeStart, boundaryBoxSize.x);
            
            float bottomSize = topSize + desiredSize;
            Bottom.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Top, bottomSize, boundaryBoxSize.y);
        }

        protected override void OnRectTransformDimensionsChange()
        {
            base.OnRectTransformDimensionsChange();

            // Re-runs the layout when the rect changes size, because every inset depends on the
            // parent's sizeDelta.
            RecalculateSize();
        }
    }
}
