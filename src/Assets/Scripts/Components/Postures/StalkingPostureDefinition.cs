/*
 * Holds shader pairs and a buff for the stalking posture. It swaps the shaders on every renderer
 * under an actor. The first apply call builds two name-keyed lookups from the pairs: original to
 * pair, and replacement to pair. Apply then walks all child renderers and sets the replacement
 * shader on any material whose shader name matches, while remove uses the reverse lookup to
 * restore the original. Removal depends on the lookups that an earlier apply built.
 */
using Assets.Scripts.Components.Buff;
using static Assets.Scripts.Service.ThumbnailService;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Scripts.Components.Postures
{
    [CreateAssetMenu(fileName = "PostureNameHere", menuName = "Catadel/Posture/Stalking", order = 2)]
    public class StalkingPostureDefinition : PostureAssetDefinition
    {
        public ShaderReplacement[] ShaderReplacements;
        public BuffAssetDefinition BuffToDisplay;
        /// <summary>
        /// The lookups are built once for each asset and shared by every actor using it, so later
        /// edits to ShaderReplacements are not picked up.
        /// </summary>
        Dictionary<string, ShaderReplacement> mShaderReplacements;
        Dictionary<string, ShaderReplacement> mShaderReverse;

        public void ApplyShaderReplacements(GameObject actor)
        {
            if (mShaderReplacements == null)
            {
                mShaderReplacements = new Dictionary<string, ShaderReplacement>();
                mShaderReverse = new Dictionary<string, ShaderReplacement>();
                foreach (ShaderReplacement replacement in this.ShaderReplacements)
                {
                    // If two pairs share a shader name, the later entry wins.
                    mShaderReplacements[replacement.Original.name] = replacement;
                    mShaderReverse[replacement.Replacement.name] = replacement;
                }
            }

            Renderer[] rends = actor.GetComponentsInChildren<Renderer>();
            for (int i = 0; i < rends.Length; i++)
            {
                ChangeShadersIfNecessary(rends[i], true);
            }
        }

        private void ChangeShadersIfNecessary(Renderer objRend, bool isReplace)
        {
            // Renderer.materials gives this renderer its own material instances, so a shader
            // change affects only this actor.
            var allMats = objRend.materials;
            Dictionary<string, ShaderReplacement> replacementDict = isReplace ? mShaderReplacements : mShaderReverse;

            for (int j = 0; j < allMats.Length; j++)
            {
                string originalShader = allMats[j].shader.name;
                ShaderReplacement replacement = null;
                // For example, with pair A→B, apply turns a material using A into B. Remove finds
                // B in the reverse map and sets A back. Shaders that are not in the map are left
                // untouched.
                if (replacementDict.TryGetValue(originalShader, out replacement))
                {
                    allMats[j].shader = isReplace ? replacement.Replacement : replacement.Original;
                }
            }
        }

        public void RemoveShaderReplacements(GameObject actor)
        {
            Renderer[] rends = actor.GetComponentsInChildren<Renderer>();
            for (int i = 0; i < rends.Length; i++)
            {
                ChangeShadersIfNecessary(rends[i], false);
            }
        }
    }
}
