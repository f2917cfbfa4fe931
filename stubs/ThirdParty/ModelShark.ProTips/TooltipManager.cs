// Stand-in for ModelShark.TooltipManager (ProTips): the scene's tooltip registry, one Tooltip per TooltipStyle; made on first use when the scene has none.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ModelShark
{
    public class TooltipManager : MonoBehaviour
    {
        private static TooltipManager sInstance;

        public Canvas DefaultGuiCanvas;

        [NonSerialized]
        private Dictionary<TooltipStyle, Tooltip> mTooltips;
        [NonSerialized]
        private Tooltip mUnstyledTooltip;

        public static TooltipManager Instance
        {
            get
            {
                if (sInstance == null)
                {
                    sInstance = FindObjectOfType<TooltipManager>();
                }
                if (sInstance == null)
                {
                    sInstance = new GameObject("TooltipManager").AddComponent<TooltipManager>();
                }
                return sInstance;
            }
        }

        // The live manager if there is one, without making one.
        internal static TooltipManager Existing
        {
            get { return sInstance != null ? sInstance : null; }
        }

        public Dictionary<TooltipStyle, Tooltip> Tooltips
        {
            get
            {
                if (mTooltips == null)
                {
                    mTooltips = new Dictionary<TooltipStyle, Tooltip>();
                }
                return mTooltips;
            }
        }

        // The tooltip of a style, made the first time it is needed (triggers without a style share one that is not listed).
        internal Tooltip GetTooltip(TooltipStyle style)
        {
            if (style == null)
            {
                if (mUnstyledTooltip == null)
                {
                    mUnstyledTooltip = new Tooltip(null, transform);
                }
                return mUnstyledTooltip;
            }
            if (!Tooltips.TryGetValue(style, out Tooltip tooltip))
            {
                tooltip = new Tooltip(style, transform);
                Tooltips[style] = tooltip;
            }
            return tooltip;
        }

        private void Awake()
        {
            if (sInstance == null)
            {
                sInstance = this;
            }
        }

        private void OnDestroy()
        {
            if (ReferenceEquals(sInstance, this))
            {
                sInstance = null;
            }
        }
    }
}
