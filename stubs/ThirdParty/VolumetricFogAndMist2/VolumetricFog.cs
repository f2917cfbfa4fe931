// Stand-in for VolumetricFogAndMist2.VolumetricFog (Kronnect Volumetric Fog & Mist 2): nothing is rendered; it owns a fog-of-war texture from the start.
using System;
using UnityEngine;

namespace VolumetricFogAndMist2
{
    public class VolumetricFog : MonoBehaviour
    {
        [NonSerialized]
        private Texture mFogOfWarTexture;

        public Texture fogOfWarTexture
        {
            get
            {
                if (mFogOfWarTexture == null)
                {
                    mFogOfWarTexture = new Texture2D(256, 256);
                }
                return mFogOfWarTexture;
            }
        }

        /// <summary>
        /// Empty here, unlike the asset, which updates its fog material.
        /// </summary>
        public void UpdateMaterialProperties()
        {
        }
    }
}
