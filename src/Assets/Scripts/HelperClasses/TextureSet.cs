/*
 * A texture set asset whose entries pair a texture with a localized name and an optional
 * thumbnail. Entries are matched by the texture asset's name.
 */
namespace Assets.Scripts.HelperClasses
{
    using System;
    using UnityEngine;
    using UnityEngine.Localization;

    [CreateAssetMenu(fileName = "TextureSet", menuName = "Catadel/Texture Set")]
    public class TextureSet : SetTuning
    {
        [Serializable]
        public class TextureData : ITuningData
        {
            public Texture TextureFile;
            public LocalizedString DisplayName;
            public Sprite Thumbnail;

            /// <summary>
            /// The texture asset's name is the key that GetTexture compares against.
            /// </summary>
            public string RefName { get { return TextureFile.name; } }
            public LocalizedString LocalizedName { get { return DisplayName; } }
            /// <summary>
            /// Falls back to the full texture when no thumbnail sprite is assigned.
            /// </summary>
            public Texture ThumbnailTexture { get { return Thumbnail == null ? TextureFile : Thumbnail.texture; } }
        }

        public TextureData[] ValidTextures;

        public override System.Collections.Generic.IEnumerable<ITuningData> GetValidValues()
        {
            // The array is returned as is and serves directly as the entry sequence.
            return ValidTextures;
        }

        public Texture GetTexture(string name)
        {
            foreach (var textureData in ValidTextures)
            {
                // Linear scan with exact, case-sensitive matching; the first match wins, and null
                // is returned when nothing matches.
                if (textureData.RefName.Equals(name))
                {
                    return textureData.TextureFile;
                }
            }

            return null;
        }
    }
}
