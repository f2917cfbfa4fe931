/*
 * Describes one weather type's visuals, ambient sound, per-hour motive changes and snow rates for
 * day and night. It registers itself by type on load so lookups go through sAllDefs.
 * LevelSpecificTuning names a level's starting weather with the WeatherTypes enum defined here.
 */
using System.Collections.Generic;
using Assets.Scripts.Components.Interactions;
using Assets.Scripts.Components.Tuning;
using Assets.Scripts.HelperClasses;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;

namespace Assets.Scripts.Components.Tuning
{  
    [CreateAssetMenu(fileName = "WeatherNameHere", menuName = "Catadel/WeatherDef", order = 1)]
    public class WeatherDefinition : AssetTuningDefinition
    {
        /// <summary>
        /// Keyed by WeatherType; a later asset with the same type overwrites an earlier one.
        /// </summary>
        public static Dictionary<WeatherTypes, WeatherDefinition> sAllDefs = new ();
        public enum WeatherTypes
        {
            Sunny,
            Cloudy,
            Rain,
            Snow
        }
        
        public WeatherTypes WeatherType;
        public LocalizedString Name;
        public GameObject EffectPrefab;
        public Gradient SunLightColorCurve;
        public Gradient AmbientLightColorCurve;
        public AudioClip LoopingAmbientSoundDay;
        public AudioClip LoopingAmbientSoundNight;

        public float ShadowStrength = 0.75f;

        public bool PlayOneshotAmbientSounds = true;
        
        /// <summary>
        /// Each entry names a motive and the amount it changes by per game hour under this weather.
        /// </summary>
        public MotiveFloatPair[] MotiveChangePerHour;
        
        [Header("Snow")] 
        public float SnowChangePerSecDay;
        public float SnowChangePerSecNight;
        
        #region AssetTuningDefinition
        public override void OnLoadedByResourceDB()
        {
            sAllDefs[WeatherType] = this;
            base.OnLoadedByResourceDB();
        }
        #endregion
    }
}
