/*
 * Turns a mesh name into its position in MeshNames. The name-to-index dictionary is built lazily
 * on the first lookup. Unknown or null names are logged and fall back to index 0.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Scripts.HelperClasses
{
    public partial class MeshVariationSet : SetTuning
    {
        public string[] MeshNames;
        public string[] LocalizedMeshNames;
        public Sprite[] Thumbnails;

        private Dictionary<string, int> mNameToMeshIndexMapping;
        private void GenerateMapping()
        {
            mNameToMeshIndexMapping = new Dictionary<string, int>();
            for (int i = 0; i < MeshNames.Length; i++)
            {
                // If a name appears twice, the later index overwrites the earlier one.
                mNameToMeshIndexMapping[MeshNames[i]] = i;
            }
        }

        public int GetIndex(string meshName)
        {
            // Built only once, so later edits to MeshNames are not picked up.
            if (mNameToMeshIndexMapping == null)
            {
                GenerateMapping();
            }

            int index;
            if (meshName != null && mNameToMeshIndexMapping.TryGetValue(meshName, out index))
            {
                return index;
            }

            Debug.Log("Trying to get index for " + meshName + " that does not exist in MeshVariationSet " + name);

            // A fallback of 0 cannot be told apart from a genuine match on the first entry.
            return 0;
        }
    }
}
