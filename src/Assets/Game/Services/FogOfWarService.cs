/*
 * Links a fog of war calculator to a volumetric fog renderer and reports whether world positions
 * lie in fog. At start it picks blur iterations from the quality level and applies the day or
 * night fog settings. It then waits for the volumetric fog texture before wiring it in and
 * restoring the fog values saved with the game. Before a save, it stores the calculator's current
 * fog values in a persisted field.
 */
using Assets.Scripts.Service.Events;
using Assets.Scripts.Service.Persistence;
using FoW;
using System.Collections;
using UnityEngine;

namespace Assets.Scripts.Service
{
    [DisallowMultipleComponent]
    public class FogOfWarService : MonoBehaviour, IService, IPersistable, ISaveListener
    {
        public int[] BlurIterationsToQualityLevel;
        /// <summary>
        /// Fog values are bytes from 0 to 255. With these defaults, a position in complete fog (254
        /// or more) is also in fog (240 or more).
        /// </summary>
        public int InCompleteFogThreshold = 254;
        public int InFogThreshold = 240;

        public float PartialFogDay = 0.5f;
        public float PartialFogNight = 1f;
        public float FadeSpeedDay = 1f;
        public float FadeSpeedNight = 0.01f;

        // Used to copy the texture on day/night change
        public VolumetricFogAndMist2.VolumetricFog VolFog2;
        public VolumetricFogAndMist2.VolumetricFogManager FogManager;

        [SerializeField]
        private FogOfWar m_FogOfWarCalculator = null;

        [PersistedField]
        private byte[] mPersistedFogTexture;

        public void ServiceInit()
        {

        }

        public void ServiceStart()
        {
            // If the calculator has no texture, none of the setup below runs, including restoring
            // saved fog.
            if (m_FogOfWarCalculator.fogTexture == null)
            {
                Debug.LogWarning("Fog of war texture is null for fog of war calculator at start of fog of war service");
                return;
            }

            int quality = QualitySettings.GetQualityLevel();
            // A quality level past the end of the table uses the last entry. For example, a
            // three-entry table at quality level 5 uses entry 2.
            int iterations = quality >= BlurIterationsToQualityLevel.Length ?
                BlurIterationsToQualityLevel[BlurIterationsToQualityLevel.Length - 1] : BlurIterationsToQualityLevel[quality];

            m_FogOfWarCalculator.blurIterations = iterations;
            OnDayNightChange();
            StartCoroutine(WaitForFogOfWarTexture());
        }

        IEnumerator WaitForFogOfWarTexture()
        {
            // Polls once per frame until the volumetric fog has created its texture.
            while (VolFog2.fogOfWarTexture == null)
            {
                yield return null;
            }

            m_FogOfWarCalculator.RenderedFogTexture = VolFog2.fogOfWarTexture;

            if (mPersistedFogTexture != null)
            {
                m_FogOfWarCalculator.fogValues = mPersistedFogTexture;
                // Clearing the field ensures the saved values are restored only once, and a later
                // save fills the field again.
                mPersistedFogTexture = null;
            }
        }

        public void OnBeforeSave()
        {
            mPersistedFogTexture = m_FogOfWarCalculator.fogValues;
        }

        public Texture GetFogTexture()
        {
            return m_FogOfWarCalculator.RenderedFogTexture;
        }

        private byte GetFogValue(Vector3 position)
        {
            return m_FogOfWarCalculator.GetFogValue(position);
        }

        public bool IsInCompleteFog(Vector3 position)
        {
            return GetFogValue(position) >= InCompleteFogThreshold;
        }

        public bool IsInFog(Vector3 position)
        {
            return GetFogValue(position) >= InFogThreshold;
        }

        public void FillWithFog()
        {
            m_FogOfWarCalculator.Reinitialize();
        }

        public void UpdateVol2NextTick()
        {
            StartCoroutine(UpdateMaterialProperties());
        }

        // The top of our volumetric fog is based on fogOfWarCenter.y
        // We need to wait a tick for the manager before we can update the material properties
        IEnumerator UpdateMaterialProperties()
        {
            yield return null;
            VolFog2.UpdateMaterialProperties();
        }

        public void OnDayNightChange()
        {
            bool day = Services.DateTime.IsDayTime();
            // The day or night choice is read when this is called, so it must be called again at
            // each day and night change for the partial fog amount and fade speed to follow.
            m_FogOfWarCalculator.partialFogAmount = day ? PartialFogDay : PartialFogNight;
            m_FogOfWarCalculator.fadeSpeed = day ? FadeSpeedDay : FadeSpeedNight;
        }
    }
}
