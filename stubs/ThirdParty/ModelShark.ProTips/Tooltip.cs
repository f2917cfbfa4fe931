// Stand-in for ModelShark.Tooltip (ProTips; a plain class, not an attribute): the tooltip of one style, its RectTransform and the trigger showing it;
// shown on the manager's GUI canvas with a text per section the trigger set (TitleText, BodyText...), as its style's text fields show them.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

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
            Canvas canvas = TooltipManager.Instance.DefaultGuiCanvas;
            if (canvas != null && RectTransform.parent != canvas.transform)
            {
                RectTransform.SetParent(canvas.transform, false);
            }
            ShowTexts(trigger.Texts);
            RectTransform.gameObject.SetActive(true);
        }

        internal void ShowTexts(Dictionary<string, string> texts)
        {
            foreach (Transform child in RectTransform)
            {
                child.GetComponent<Text>().text = "";
            }
            if (texts == null)
            {
                return;
            }
            foreach (KeyValuePair<string, string> section in texts)
            {
                Transform field = RectTransform.Find(section.Key);
                if (field == null)
                {
                    field = new GameObject(section.Key, typeof(RectTransform), typeof(Text)).transform;
                    field.SetParent(RectTransform, false);
                }
                field.GetComponent<Text>().text = section.Value;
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
