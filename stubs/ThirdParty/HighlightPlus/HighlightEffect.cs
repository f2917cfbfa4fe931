// Stand-in for HighlightPlus.HighlightEffect (Kronnect Highlight Plus): the outline settings and highlighted state as plain state, nothing is drawn.
using UnityEngine;

namespace HighlightPlus
{
    public enum SeeThroughMode
    {
        Never,
        AlwaysWhenOccluded
    }

    public class HighlightEffect : MonoBehaviour
    {
        public Color outlineColor = Color.black;
        public SeeThroughMode seeThrough = SeeThroughMode.Never;

        private bool mHighlighted;
        private HighlightProfile mProfile;
        private Color mHitColor;
        private float mHitFadeOutDuration;
        private float mHitInitialIntensity;

        public void ProfileLoad(HighlightProfile profile)
        {
            mProfile = profile;
        }

        public void SetHighlighted(bool state)
        {
            mHighlighted = state;
        }

        public void HitFX(Color color, float fadeOutDuration, float initialIntensity)
        {
            mHitColor = color;
            mHitFadeOutDuration = fadeOutDuration;
            mHitInitialIntensity = initialIntensity;
        }

        /// <summary>
        /// This body is empty here, while in Highlight Plus it pushes the current settings into the
        /// effect's materials.
        /// </summary>
        public void UpdateMaterialProperties()
        {
        }

        public void Refresh()
        {
        }
    }
}
