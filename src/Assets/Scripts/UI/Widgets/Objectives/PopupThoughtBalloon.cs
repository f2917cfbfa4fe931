/*
 * Gives a tooltip balloon accept and decline buttons. At Start it searches TooltipManager's
 * tooltips for the one whose style name matches this object's TooltipStyle. Clicks then send
 * OnTooltipAccept or OnTooltipDeclined up the hierarchy of that tooltip's trigger, and moving the
 * pointer off the balloon force-hides the tooltip. Clicks before Start, or with no matching style,
 * have no tooltip to act on.
 */
using ModelShark;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Assets.Scripts.UI.Widgets.Objectives
{
    [DisallowMultipleComponent]
    public class PopupThoughtBalloon : UnityEngine.MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        private Tooltip mTooltip = null;
        private TooltipStyle mStyle;

        void Awake()
        {
            mStyle = GetComponent<TooltipStyle>();
        }

        void Start()
        {
            // If several styles share the name, the last one listed wins.
            foreach(KeyValuePair<TooltipStyle, Tooltip> pair in TooltipManager.Instance.Tooltips)
            {
                if(pair.Key.name == mStyle.name)
                {
                    mTooltip = pair.Value;
                }
            }
        }

        public void OnAcceptClicked()
        {
            mTooltip.TooltipTrigger.SendMessageUpwards("OnTooltipAccept");
        }

        public void OnDeclineClicked()
        {
            mTooltip.TooltipTrigger.SendMessageUpwards("OnTooltipDeclined");
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            mTooltip.TooltipTrigger.ForceHideTooltip();
        }
    }
}
