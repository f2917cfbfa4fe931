/*
 * Recolours the mesh renderers of configured paintable parts, such as a roof, through
 * MaterialPropertyBlocks. Chosen colour names are kept per part type in a persisted dictionary,
 * and any part without a saved entry uses its DefaultColorRefName. Each name is turned into a
 * Color by the part's ColorSetTuning. Start applies all colours once. PreviewColor only changes
 * what is drawn, and SavePaintColor only records the choice, so a change that is both visible and
 * kept needs both calls, or SavePaintColor followed by ApplyColors.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.HelperClasses;
using Assets.Scripts.Service.Persistence;
using UnityEngine;

namespace Assets.Scripts.Components.Building
{
    public class PaintableComponent : MonoBehaviour, IPersistable
    {
        public enum PaintPartType
        {
            Unknown,
            Roof,
        }

        [Serializable]
        public class PaintablePart
        {
            public PaintPartType PartType;
            public MeshRenderer[] AffectedRenderers;
            public string ColorPropertyName;
            public ColorSetTuning PossibleColors;
            public string DefaultColorRefName;
        }

        public PaintablePart[] Paintables;

        #region Save Data

        [PersistedField]
        private Dictionary<PaintPartType, string> mSelectedPaintColors;

        #endregion

        #region Init
        
        private void Start()
        {
            ApplyColors();
        }

        #endregion

        #region Paintables

        /// <summary>
        /// Returns the first part whose PartType matches, or null when no part is configured for
        /// that type.
        /// </summary>
        public PaintablePart GetPaintInfo(PaintPartType part)
        {
            foreach (PaintablePart p in Paintables)
            {
                if (p.PartType == part)
                    return p;
            }

            return null;
        }

        /// <summary>
        /// Returns null for an unconfigured part; otherwise it returns the saved colour name, or
        /// the default name when nothing is saved.
        /// </summary>
        public string GetCurrentColor(PaintPartType partType)
        {
            PaintablePart paintInfo = GetPaintInfo(partType);
            if (paintInfo != null)
            {
                if (mSelectedPaintColors != null && mSelectedPaintColors.TryGetValue(paintInfo.PartType, out string color))
                {
                    return color;
                }
                else
                {
                    return paintInfo.DefaultColorRefName;
                }
            }

            return null;
        }

        /// <summary>
        /// The colour is drawn but not recorded, so the next ApplyColors, including a reload,
        /// reverts it unless SavePaintColor was also called.
        /// </summary>
        public void PreviewColor(PaintPartType partType, string colorName)
        {
            PaintablePart paintInfo = GetPaintInfo(partType);
            if (paintInfo != null)
            {
                Color newColor = paintInfo.PossibleColors.GetColor(colorName);
                ApplyColorToPart(paintInfo, newColor);
            }
        }

        /// <summary>
        /// Overwrites any earlier choice for the same part type and does not touch the renderers.
        /// </summary>
        public void SavePaintColor(PaintPartType partType, string colorName)
        {
            if (mSelectedPaintColors == null)
            {
                mSelectedPaintColors = new Dictionary<PaintPartType, string>();
            }

            mSelectedPaintColors[partType] = colorName;
        }
        
        public void ApplyColors()
        {
            if (Paintables == null || Paintables.Length == 0)
                return;

            foreach (PaintablePart paintInfo in Paintables)
            {
                // The default is used as-is when no selections exist at all.
                string colorRef = paintInfo.DefaultColorRefName;
                if (mSelectedPaintColors != null)
                {
                    if (!mSelectedPaintColors.TryGetValue(paintInfo.PartType, out colorRef))
                    {
                        // don't use what we have pulled, because it isn't set
                        colorRef = paintInfo.DefaultColorRefName;
                    }
                }

                Color newColor = paintInfo.PossibleColors.GetColor(colorRef);
                ApplyColorToPart(paintInfo, newColor);
            }
        }

        private void ApplyColorToPart(PaintablePart part, Color color)
        {
            // Renderers
            for (int i = 0; i < part.AffectedRenderers.Length; i++)
            {
                MeshRenderer renderer = part.AffectedRenderers[i];

                // The renderer's current block is read first so that other per-renderer overrides
                // survive and only the named colour property is replaced; property blocks change
                // the colour without duplicating the shared material.
                MaterialPropertyBlock propBlock = new MaterialPropertyBlock();
                renderer.GetPropertyBlock(propBlock);

                propBlock.SetColor(part.ColorPropertyName, color);
                renderer.SetPropertyBlock(propBlock);
            }
        }

        #endregion
    }

}
