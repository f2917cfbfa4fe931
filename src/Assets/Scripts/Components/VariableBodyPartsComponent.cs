/*
 * Lets a character's body be customized at runtime by named part: swapping which mesh variant is
 * shown, applying blend-shape presets, and setting textures, colors and shader values on a part's
 * material. Parts, mesh variation sets and blend shapes are inspector lists searched linearly by
 * exact, case-sensitive name. SelectMeshVariation repoints a part's Mesh at the chosen renderer.
 * Visual changes made afterwards through ApplyBaseVisualsToPart, ApplyPatternVisualsToPart or
 * ApplyAnimatedTileIndex then land on that variant, and visuals applied before a switch stay on
 * the old renderer. Names that match nothing make the setters do nothing and the getters return
 * null.
 */
using System.Collections.Generic;
using Assets.Scripts.HelperClasses;
using UnityEngine;
using UnityEngine.Serialization;

namespace Assets.Scripts.Components
{
    public class VariableBodyPartsComponent : MonoBehaviour
    {

        [System.Serializable]
        public class PartNameToSkinnedMeshPair
        {
            public string PartName;
            public SkinnedMeshRenderer Mesh;
            
            public ColorTextureTuning MainTextureData;
            public ColorTextureTuning PatternTextureData;

            /// <summary>
            /// Pattern calls are skipped for any part where this is false.
            /// </summary>
            public bool HasPattern => PatternTextureData != null && !PatternTextureData.IsEmpty();
            
            public string ShaderTextureVariableName = "_MainTex";
            public string ShaderColorVariableName = "_Color";
        }
        
        [System.Serializable]
        public class ColorTextureTuning
        {
            public ColorSetTuning Colors;
            public TextureSet Textures;

            /// <summary>
            /// True only when both shader variable names are null, empty or whitespace; set either
            /// one and the data counts as present.
            /// </summary>
            public bool IsEmpty()
            {
                return string.IsNullOrWhiteSpace(ShaderTextureVariableName) &&
                       string.IsNullOrWhiteSpace(ShaderColorVariableName);
            }
            
            public string ShaderTextureVariableName = "_MainTex";
            public string ShaderColorVariableName = "_Color";
        }

        [System.Serializable]
        public class SkinnedMeshVariation
        {
            public string PartName;
            public SkinnedMeshRenderer[] Variations;
            public MeshVariationSet Tuning;
        }

        [System.Serializable]
        public class BlendShapeVariation
        {
            public string ShapeName;
            public SkinnedMeshRenderer[] AffectedRenderers;
            public BlendSet Tuning;
        }
        
        /// <summary>
        /// Each part's Mesh is the renderer the Apply methods write to, and SelectMeshVariation
        /// replaces it.
        /// </summary>
        public PartNameToSkinnedMeshPair[] Parts;

        public SkinnedMeshVariation[] MeshVariations;
        public List<BlendShapeVariation> BlendShapes = new ();
        
        /// <summary>
        /// Applies the named preset to every renderer listed for the first shape with that name; an
        /// unknown shape name does nothing.
        /// </summary>
        public void SelectBlendShapePreset(string shapeName, string presetName)
        {
            BlendShapeVariation _shape = BlendShapes.Find((x) => x.ShapeName.Equals(shapeName));
            if (_shape != null)
            {
                foreach (SkinnedMeshRenderer renderer in _shape.AffectedRenderers)
                {
                    _shape.Tuning.ApplyPresetToSkinnedMesh(presetName, renderer);
                }
            }
        }

        /// <summary>
        /// Returns the stored renderer array of the first shape with that name, not a copy, or null
        /// when no shape matches.
        /// </summary>
        public SkinnedMeshRenderer[] GetBlendShapeByName(string shapeName)
        {
            BlendShapeVariation _shape = BlendShapes.Find((x) => x.ShapeName.Equals(shapeName));
            if (_shape != null)
            {
                return _shape.AffectedRenderers;
            }

            return null;
        }
        
        /// <summary>
        /// Turns a variant name into an index through the set's tuning, then hands off to the index
        /// overload; an unknown part name returns early.
        /// </summary>
        public void SelectMeshVariation(string partName, string meshName)
        {
            SkinnedMeshVariation _variation = GetMeshVariationByName(partName);
            if (_variation == null) return;
            int foundIndex = _variation.Tuning.GetIndex(meshName);
            SelectMeshVariation(partName, foundIndex);
        }

        /// <summary>
        /// Needs both a variation set and a part with this name. The chosen renderer is activated
        /// and becomes the part's Mesh, and every other variant is deactivated. An index at or
        /// above the count changes nothing, while a negative index matches no slot, so all variants
        /// are hidden and Mesh keeps its old value.
        /// </summary>
        public void SelectMeshVariation(string partName, int partIndex)
        {
            SkinnedMeshVariation _currPartVariations = GetMeshVariationByName(partName);
            PartNameToSkinnedMeshPair _mesh = GetPartByName(partName);
            
            if( _currPartVariations != null && _mesh != null && partIndex < _currPartVariations.Variations.Length)
            {
                for(int i = 0; i < _currPartVariations.Variations.Length; ++i)
                {
                    SkinnedMeshRenderer _skinnedMeshRenderer = _currPartVariations.Variations[i];
                    if (i == partIndex)
                    {
                        _mesh.Mesh = _skinnedMeshRenderer;
                        _skinnedMeshRenderer.gameObject.SetActive(true);
                    }
                    else
                    {
                        _skinnedMeshRenderer.gameObject.SetActive(false);
                    }
                }
            }
        }

        /// <summary>
        /// Returns the first set whose PartName equals partName; partName must be non-null because
        /// Equals is called on it.
        /// </summary>
        public SkinnedMeshVariation GetMeshVariationByName(string partName)
        {
            if (MeshVariations != null && MeshVariations.Length > 0)
            {
                for( int i = 0; i < MeshVariations.Length; ++i )
                {
                    if(partName.Equals(MeshVariations[i].PartName))
                    {
                        return MeshVariations[i];
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Uses the same search as GetPartByName but only reports whether a match exists.
        /// </summary>
        public bool HasPart(string partName)
        {
            if (Parts != null && Parts.Length > 0)
            {
                for (int i = 0; i < Parts.Length; ++i)
                {
                    if (partName.Equals(Parts[i].PartName))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        public PartNameToSkinnedMeshPair GetPartByName(string partName)
        {
            if (Parts != null && Parts.Length > 0)
            {
                for( int i = 0; i < Parts.Length; ++i )
                {
                    if(partName.Equals(Parts[i].PartName))
                    {
                        return Parts[i];
                    }
                }
            }
            
            return null;
        }

        public SkinnedMeshRenderer GetPartRendererByName(string partName)
        {
            PartNameToSkinnedMeshPair _part = GetPartByName(partName);
            if (_part != null)
            {
                return _part.Mesh;
            }

            return null;
        }

        /// <summary>
        /// Sets the integer _TileIndex property on the part's material; parts without a mesh are
        /// skipped.
        /// </summary>
        public void ApplyAnimatedTileIndex( string partName, int index)
        {
            PartNameToSkinnedMeshPair _part = GetPartByName(partName);
            if (_part != null && _part.Mesh != null)
            {
                _part.Mesh.material.SetInt("_TileIndex", index);
            }
        }
        
        /// <summary>
        /// Runs only for parts that have a mesh and pattern data. The texture is set only when the
        /// named lookup returns one, so an unknown name keeps the current texture. The color is
        /// written with whatever GetColor returns.
        /// </summary>
        public void ApplyPatternVisualsToPart(string partName, string patternTexture, string patternColor)
        {
            PartNameToSkinnedMeshPair _part = GetPartByName(partName);
            if (_part != null && _part.Mesh != null && _part.HasPattern)
            {
                // Apply the pattern texture if possible
                if (_part.PatternTextureData.Textures != null)
                {
                    Texture _patterntexture = _part.PatternTextureData.Textures.GetTexture(patternTexture);
                    if (_patterntexture != null)
                    {
                        _part.Mesh.material.SetTexture(_part.PatternTextureData.ShaderTextureVariableName, _patterntexture);
                    }
                }
                
                // Apply the pattern color if possible
                if (_part.PatternTextureData.Colors != null)
                {
                    Color _patternColorValue = _part.PatternTextureData.Colors.GetColor(patternColor);
                    _part.Mesh.material.SetColor(_part.PatternTextureData.ShaderColorVariableName, _patternColorValue);
                }
            }
            
        }

        /// <summary>
        /// Follows the same steps as ApplyPatternVisualsToPart but for the main texture and color.
        /// It can optionally swap the shader first, so the property names below are set on the new
        /// shader.
        /// </summary>
        public void ApplyBaseVisualsToPart(string partName, string textureName, string colorName, Shader shaderToUse = null)
        {
            PartNameToSkinnedMeshPair _part = GetPartByName(partName);
            if (_part == null || _part.Mesh == null) return;

            // Reading material gives this renderer its own material instance, so the edits below
            // do not change other renderers that share the original material.
            Material _partMaterial = _part.Mesh.material;
            
            // Set shader if we were provided one
            if (shaderToUse != null)
            {
                _partMaterial.shader = shaderToUse;
            }
            
            // Apply the main texture if possible
            if (_part.MainTextureData.Textures != null)
            {
                Texture _texture = _part.MainTextureData.Textures.GetTexture(textureName);
                if (_texture != null)
                {
                    _partMaterial.SetTexture(_part.MainTextureData.ShaderTextureVariableName, _texture);
                }
            }
            
            // Apply the color if possible
            if (_part.MainTextureData.Colors != null)
            {
                Color _colorValue = _part.MainTextureData.Colors.GetColor(colorName);
                _partMaterial.SetColor(_part.MainTextureData.ShaderColorVariableName, _colorValue);
            }

            // Only the part named exactly Eyes gets a blink speed, drawn from 0.5 to 1.5 so each
            // call can give a different rate.
            if (partName == "Eyes")
            {
                _partMaterial.SetFloat("_BlinkSpeed", UnityEngine.Random.Range(0.5f, 1.5f) );
            }
            
            _part.Mesh.material = _partMaterial;
        }
    }
}
