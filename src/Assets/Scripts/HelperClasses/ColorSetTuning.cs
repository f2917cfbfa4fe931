/*
 * Named colors offered as tuning choices. GetColor returns the color of the first entry whose
 * RefName matches. When no entry matches, it logs and returns white.
 */
namespace Assets.Scripts.HelperClasses
{
    using System;
    using System.Collections.Generic;
    using UnityEngine;
    using UnityEngine.Localization;

    [CreateAssetMenu(fileName = "ColorSet", menuName = "Catadel/Color Set")]
    public class ColorSetTuning : SetTuning
    {
        [Serializable]
        public class ColorData : ITuningData
        {
            public string ColorName;
            /// <summary>
            /// New entries start as white, the same value GetColor returns for an unknown name.
            /// </summary>
            public Color Color = Color.white;
            public LocalizedString DisplayName;

            public string RefName { get { return ColorName; } }
            public LocalizedString LocalizedName { get { return DisplayName; } }
            public Texture ThumbnailTexture { get { return null; } }
        }

        public ColorData[] ValidColors;

        public override IEnumerable<ITuningData> GetValidValues()
        {
            return ValidColors;
        }

        public Color GetColor(string colorName)
        {
            // A null ValidColors array is not guarded here.
            foreach (ColorData colorData in ValidColors)
            {
                if (colorData.RefName == colorName)
                {
                    return colorData.Color;
                }
            }

            Debug.Log("Trying to get color " + colorName + " that does not exist in ColorSetTuning " + name);

            return Color.white;
        }
    }
}
