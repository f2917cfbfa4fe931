/*
 * Connects an object to the weather service. It registers on Start and on later re-enables, and
 * unregisters on disable unless services are shutting down. The service can call SnowUpdate to set
 * the renderer's _SnowStrength through a cached MaterialPropertyBlock.
 */
using Assets.Scripts.Service;
using UnityEngine;

namespace Assets.Scripts.HelperClasses
{
    [DisallowMultipleComponent]
    public class WeatherEffectComponent: MonoBehaviour
    {
        /// <summary>
        /// OnEnable runs before Start, so this flag stops the first enable from registering ahead
        /// of Start.
        /// </summary>
        private bool mStarted;

        public bool MaterialAffectedBySnow = true; //usually false for clouds, but true for everything else
        
        private void Start()
        {
            mStarted = true;
            Services.Weather.RegisterWeatherEffect(this);
        }

        private void OnEnable()
        {
            if (!mStarted)
            {
                return;
            }

            Services.Weather.RegisterWeatherEffect(this);
        }

        private void OnDisable()
        {
            if (!Services.IsShuttingDown)
            {
                Services.Weather.UnregisterWeatherEffect(this);
            }
        }

        /// <summary>
        /// Filled from the renderer's block only once, so later calls overwrite any properties set
        /// on the renderer afterwards with the cached values.
        /// </summary>
        MaterialPropertyBlock mSnowPropertyBlock;
        /// <summary>
        /// slow until/unless needed
        /// </summary>
        /// <param name="snowStrength">0-1</param>
        public void SnowUpdate(float snowStrength)
        {
            Renderer render = GetComponent<Renderer>();

            if (mSnowPropertyBlock == null)
            {
                mSnowPropertyBlock = new MaterialPropertyBlock();
                render.GetPropertyBlock(mSnowPropertyBlock);
            }

            mSnowPropertyBlock.SetFloat("_SnowStrength", snowStrength);
            // A property block changes this renderer's shader input without creating a material
            // instance.
            render.SetPropertyBlock(mSnowPropertyBlock);           
        }
    }
}
