/*
 * Turns the parallel arrays MeshNames, LocalizedMeshNames and Thumbnails into one tuning choice
 * per mesh name. Each choice is produced only as the caller enumerates.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Localization;

namespace Assets.Scripts.HelperClasses
{
    public partial class MeshVariationSet
    {
        private class MeshData : ITuningData
        {
            public string MeshName;
            public LocalizedString DisplayName;
            public Sprite Thumbnail;

            public string RefName { get { return MeshName; } }
            public LocalizedString LocalizedName { get { return DisplayName; } }
            public Texture ThumbnailTexture { get { return Thumbnail == null ? null : Thumbnail.texture; } }
        }

        public override IEnumerable<ITuningData> GetValidValues()
        {
            for (int i = 0; i < MeshNames.Length; i++)
            {
                MeshData data = new MeshData();
                data.MeshName = MeshNames[i];
                data.DisplayName = new LocalizedString();
                // A missing or shorter localized array falls back to the mesh name as the table
                // entry key. Example: with 3 mesh names and 2 localized names, the third choice
                // uses its mesh name.
                data.DisplayName.TableEntryReference = (LocalizedMeshNames != null && i < LocalizedMeshNames.Length) ? LocalizedMeshNames[i] : MeshNames[i];
                // Thumbnails missing for a given index leave that choice without one.
                data.Thumbnail = (Thumbnails != null && i < Thumbnails.Length) ? Thumbnails[i] : null;
                yield return data;
            }
        }
    }
}
