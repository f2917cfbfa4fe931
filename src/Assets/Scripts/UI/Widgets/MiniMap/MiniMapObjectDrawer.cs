/*
 * Draws one minimap marker taken from MiniMapDisplay's pool. OnFirstSet runs once, when the
 * display assigns the marker to an object, and fixes its sprite, tooltip, size and facing.
 * DrawObject runs every frame after that to set colour and position, and to pulse
 * concentric-circle markers. All sizes are multiples of the size captured in Awake.
 */
using ModelShark;
using UnityEngine;
using UnityEngine.UI;
using Assets.Scripts.Service;

namespace Assets.Scripts.UI.Widgets.MiniMap
{
    public class MiniMapObjectDrawer : MonoBehaviour
    {
        private RectTransform mTransform;
        private Image mImage;
        private TooltipTrigger mTooltip;
        private float mScale = 1.0f;
        private Vector2 mInitialSizeDelta;

        void Awake()
        {
            mTransform = transform as RectTransform;
            mImage = GetComponent<Image>();
            mTooltip = GetComponent<TooltipTrigger>();
            mInitialSizeDelta = mTransform.sizeDelta;
        }

        public void OnFirstSet(MiniMapDisplay display, MiniMapObject obj)
        {
            mImage.sprite = display.ShapeSprites[(int) obj.Shape];
            mTooltip.SetText("BodyText", Localization.GetName(obj.gameObject, false));
            mTransform.sizeDelta = mInitialSizeDelta * obj.Size;
            // Facing is copied from the object's yaw only here, so later turns of the object are
            // not shown.
            float rotY = obj.transform.rotation.eulerAngles.y;
            Vector3 newTransform = mTransform.localEulerAngles;
            newTransform.z = rotY;
            mTransform.localEulerAngles = newTransform;
        }

        public void DrawObject(MiniMapDisplay display, Vector3 offset2D, int zoom, MiniMapObject obj)
        {
            mImage.color = obj.DefaultColor;
            Vector3 objPos = zoom * obj.transform.position;
            objPos.y = objPos.z;
            objPos.z = 0;
            mTransform.localPosition = objPos + offset2D;

            if (obj.Shape == MiniMapDisplay.Shape.ConcentricCircles)
            {
                // Pulses from 1 toward Size, each frame closing a fraction unscaledDeltaTime of
                // the gap. For example, Size 3, scale 1 and a 0.02 s frame give 1.04. Once the
                // scale is within 0.1 of Size it restarts at 1.
                if (mScale >= obj.Size - 0.1f)
                {
                    mScale = 1.0f;
                }
                mScale = Mathf.Lerp(mScale, obj.Size, Time.unscaledDeltaTime);
                Vector2 scaleSize = mInitialSizeDelta * mScale;
                mTransform.sizeDelta = scaleSize;
            }
        }
    }
}
