// Stand-in for ModelShark.Tooltip (ProTips; a plain class, not an attribute): the tooltip of one style, its RectTransform and the trigger showing it; nothing is drawn.
using UnityEngine;

namespace ModelShark
{
    public class Tooltip
    {
        internal readonly TooltipStyle mStyle;
        internal bool mVisible;

        internal Tooltip(TooltipStyle style, Transform parent)
        {
            mStyle = style;
            GameObject go = new GameObject(style != null ? style.name + " Tooltip" : "Tooltip");
            RectTransform = go.AddComponent<RectTransform>();
            if (parent != null)
            {
                RectTransform.SetParent(parent, false);
            }
            go.SetActive(false);
        }

        public TooltipTrigger TooltipTrigger { get; internal set; }

        public RectTransform RectTransform { get; }

        internal void Show(TooltipTrigger trigger)
        {
            TooltipTrigger = trigger;
            mVisible = true;
            if (RectTransform != null)
            {
                RectTransform.gameObject.SetActive(true);
            }
        }

        internal void Hide()
        {
            mVisible = false;
            if (RectTransform != null)
            {
                RectTransform.gameObject.SetActive(false);
            }
        }
    }
}
