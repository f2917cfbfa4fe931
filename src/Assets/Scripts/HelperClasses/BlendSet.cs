/*
 * Holds named presets of blend-shape weights, which are offered as tuning choices.
 * ApplyPresetToSkinnedMesh finds a preset by name. It then visits every shape named by any preset
 * and gives each one the chosen preset's weight, or 0 when that preset doesn't list it. Example:
 * with A {Smile 50} and B {Frown 80}, applying A sets Smile to 50 and Frown to 0.
 */
namespace Assets.Scripts.HelperClasses
{
    using System;
    using System.Collections.Generic;
    using UnityEngine;
    using UnityEngine.Localization;

    [CreateAssetMenu(fileName = "BlendSet", menuName = "Catadel/Blend Set")]
    public class BlendSet : SetTuning
    {
        [Serializable]
        public class BlendShapeWeight
        {
            public string BlendShapeName;
            public float Weight;
        }

        [Serializable]
        public class BlendPreset : ITuningData
        {
            public string PresetName;
            public LocalizedString DisplayName;
            public Sprite Thumbnail;
            public BlendShapeWeight[] Weights;

            public string RefName { get { return PresetName; } }
            public LocalizedString LocalizedName { get { return DisplayName; } }
            /// <summary>
            /// Null when the preset has no sprite.
            /// </summary>
            public Texture ThumbnailTexture { get { return Thumbnail == null ? null : Thumbnail.texture; } }

            /// <summary>
            /// Linear search in which the first entry with a matching name wins. A null Weights
            /// array or an unlisted name gives 0.
            /// </summary>
            public float GetWeight(string blendShapeName)
            {
                if (Weights != null)
                {
                    foreach (BlendShapeWeight weight in Weights)
                    {
                        if (weight.BlendShapeName == blendShapeName)
                        {
                            return weight.Weight;
                        }
                    }
                }

                return 0f;
            }
        }

        public BlendPreset[] Presets;

        /// <summary>
        /// The array is returned as is. IEnumerable covariance lets a BlendPreset array pass as
        /// ITuningData items.
        /// </summary>
        public override IEnumerable<ITuningData> GetValidValues()
        {
            return Presets;
        }

        public void ApplyPresetToSkinnedMesh(string presetName, SkinnedMeshRenderer renderer)
        {
            BlendPreset preset = null;
            // The first preset whose RefName matches is used, so later duplicates are never
            // applied.
            foreach (BlendPreset blendPreset in Presets)
            {
                if (blendPreset.RefName == presetName)
                {
                    preset = blendPreset;
                    break;
                }
            }

            // An unknown preset name only logs, and the renderer keeps its current weights.
            if (preset == null)
            {
                Debug.Log("Trying to apply preset " + presetName + " that does not exist in BlendSet " + name);
                return;
            }

            Mesh mesh = renderer.sharedMesh;
            // Without a shared mesh there are no shape indices to look up, so nothing changes.
            if (mesh == null)
            {
                return;
            }

            // Every shape driven by this set is set, so the shapes of the previously applied preset are cleared.
            foreach (BlendPreset blendPreset in Presets)
            {
                if (blendPreset.Weights == null)
                {
                    continue;
                }

                foreach (BlendShapeWeight weight in blendPreset.Weights)
                {
                    int index = mesh.GetBlendShapeIndex(weight.BlendShapeName);
                    // GetBlendShapeIndex gives -1 for a shape this mesh lacks. Such names are
                    // skipped, so one set can serve meshes that carry only some of its shapes.
                    if (index >= 0)
                    {
                        renderer.SetBlendShapeWeight(index, preset.GetWeight(weight.BlendShapeName));
                    }
                }
            }
        }
    }
}
