// Stand-in for ModelShark.TooltipTrigger (ProTips): keeps the texts, images and sections it was given and shows or hides its style's Tooltip as plain state.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ModelShark
{
    public class TooltipTrigger : MonoBehaviour
    {
        // The style of tooltip this trigger shows (none: a shared unstyled tooltip).
        public TooltipStyle tooltipStyle;

        [NonSerialized]
        private Dictionary<string, string> mTexts;
        [NonSerialized]
        private Dictionary<string, Sprite> mImages;
        [NonSerialized]
        private HashSet<string> mSectionsOff;

        public Tooltip Tooltip
        {
            get
            {
                Tooltip tooltip = TooltipManager.Instance.GetTooltip(tooltipStyle);
                if (tooltip.TooltipTrigger == null)
                {
                    tooltip.TooltipTrigger = this;
                }
                return tooltip;
            }
        }

        public void SetText(string section, string text)
        {
            if (mTexts == null)
            {
                mTexts = new Dictionary<string, string>();
            }
            if (section != null)
            {
                mTexts[section] = text;
                Tooltip shown = TooltipManager.Existing != null ? TooltipManager.Existing.GetTooltip(tooltipStyle) : null;
                if (shown != null && shown.mVisible && ReferenceEquals(shown.TooltipTrigger, this))
                {
                    shown.ShowTexts(mTexts);
                }
            }
        }

        internal Dictionary<string, string> Texts
        {
            get { return mTexts; }
        }

        public void SetImage(string section, Sprite sprite)
        {
            if (mImages == null)
            {
                mImages = new Dictionary<string, Sprite>();
            }
            if (section != null)
            {
                // The sprite is only stored; in ProTips this sets the image shown in that tooltip
                // section.
                mImages[section] = sprite;
            }
        }

        public void TurnSectionOn(string section)
        {
            if (mSectionsOff != null && section != null)
            {
                mSectionsOff.Remove(section);
            }
        }

        public void TurnSectionOff(string section)
        {
            if (mSectionsOff == null)
            {
                mSectionsOff = new HashSet<string>();
            }
            if (section != null)
            {
                // The set is never read by this class, so nothing is hidden; in ProTips turning a
                // section off hides it.
                mSectionsOff.Add(section);
            }
        }

        public void StartHover()
        {
            if (isActiveAndEnabled)
            {
                TooltipManager.Instance.GetTooltip(tooltipStyle).Show(this);
            }
        }

        public void StopHover()
        {
            HideIfShown();
        }

        public void ForceHideTooltip()
        {
            HideIfShown();
        }

        private void OnDisable()
        {
            HideIfShown();
        }

        private void HideIfShown()
        {
            TooltipManager manager = TooltipManager.Existing;
            if (manager == null)
            {
                return;
            }
            Tooltip tooltip = manager.GetTooltip(tooltipStyle);
            if (tooltip.mVisible && ReferenceEquals(tooltip.TooltipTrigger, this))
            {
                tooltip.Hide();
            }
        }
    }
}
