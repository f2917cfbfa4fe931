/*
 * Abstract ScriptableObject base for sets of selectable entries. Each entry exposes a reference
 * name, a localized display name and a thumbnail texture, and subclasses list their entries
 * through GetValidValues.
 */
namespace Assets.Scripts.HelperClasses
{
    using System.Collections.Generic;
    using UnityEngine;
    using UnityEngine.Localization;

    public abstract class SetTuning : ScriptableObject
    {
        public interface ITuningData
        {
            string RefName { get; }
            LocalizedString LocalizedName { get; }
            Texture ThumbnailTexture { get; }
        }

        public abstract IEnumerable<ITuningData> GetValidValues();
    }
}
