/*
 * Runs weather changes and snow visuals. A current weather is set first from level tuning, then a
 * next weather is picked at random among the other WeatherData entries, weighted by Weight, and an
 * alarm is set for the end of the current weather. When the alarm fires, the queued weather
 * becomes current and a new next one is chosen. Each change swaps the effect prefab, the sun
 * curves and the ambient audio. While snow falls or remains, Update accumulates it and spreads the
 * work over frames: one grass-bearing terrain cell per frame, plus up to
 * MaxMaterialUpdatesPerCycle registered effects.
 */
using System.Collections.Generic;
using UnityEngine;
using Assets.Scripts.Components;
using Assets.Scripts.Components.Professions;
using Assets.Scripts.Components.Tuning;
using Assets.Scripts.HelperClasses;
using Assets.Scripts.Service.DateTime;
using Assets.Scripts.Service.Events;
using Assets.Scripts.Service.Persistence;

namespace Assets.Scripts.Service
{
    [DisallowMultipleComponent]
    public class WeatherService : MonoBehaviour, IPersistable, IService
    {
        /// <summary>
        /// A value of -1 means no transition has been scheduled yet. ServiceStart uses this to
        /// choose between picking weather from scratch and resuming a saved alarm.
        /// </summary>
        [Persistence.PersistedField]
        private long mNextWeatherTransitionTime = -1;

        /// <summary>
        /// Weight sets this entry's odds of being picked as the next weather. The length of the
        /// current weather is drawn with Random.Range between DurationHoursMin and
        /// DurationHoursMax, in hours.
        /// </summary>
        [System.Serializable]
        public class WeatherTuning
        {
            public WeatherDefinition Def;
            public int               Weight;
            public float DurationHoursMin = 5;
            public float DurationHoursMax = 24;
        }

        public long NextWeatherTransitionTime {
            get { return mNextWeatherTransitionTime; }
        }

        public WeatherDefinition CurrentWeatherDef
        {
            get
            {
                return mCurrentWeatherTuning == null ? null : mCurrentWeatherTuning.Def;
            }
        }

        public WeatherDefinition.WeatherTypes CurrentWeatherType
        {
            get { return mCurrentWeather; }
        }

        /// <summary>
        /// Indexes WeatherDefinition.sAllDefs by mNextWeather, so that value must be a valid key
        /// there.
        /// </summary>
        public WeatherDefinition NextWeatherDef
        {
            get
            {
                return WeatherDefinition.sAllDefs[mNextWeather];
            }
        }

        public bool EnableWeather = true;
        public DayNightController SunScript;

        public WeatherTuning[] WeatherData;

        public AnimationCurve SnowTerrainOpacityCurve;

        /// <summary>
        /// The effect instance stays where it is until the camera's look-at point moves farther
        /// than this distance.
        /// </summary>
        public float MaxCameraMoveBeforeRecenter = 10;

        [Persistence.PersistedField]
        private WeatherDefinition.WeatherTypes mCurrentWeather;
        [Persistence.PersistedField]
        private WeatherDefinition.WeatherTypes mNextWeather;

        /// <summary>
        /// A handle of 0 means no alarm is pending.
        /// </summary>
        private int mAlarmHandle = 0;

        /// <summary>
        /// Not persisted. ServiceStart recovers it from mCurrentWeather, and each weather change
        /// sets it again.
        /// </summary>
        private WeatherTuning mCurrentWeatherTuning = null;

        private GameObject mCurrentEffectInstance;
        private Vector3 mPreviousCameraPos;

        /// <summary>
        /// Terrain alpha maps are split into square cells of AlphaMapSplitSize samples per side.
        /// </summary>
        [HeaderAttribute("Snow")]

        public int AlphaMapSplitSize = 32;

        /// <summary>
        /// Only samples whose original grass weight is at least this value are turned to snow.
        /// </summary>
        public float GrassThresholdCutoff = 0.5f;
        public float SnowMaterialStrengthMultiplier = 2;
        public float MaxSnowMaterialValue = 0.75f;

        public int MaxMaterialUpdatesPerCycle = 10;

        private List<WeatherEffectComponent> mWeatherEffects = new List<WeatherEffectComponent>();
        private List<AlphaMapSplit> mAlphaMapSplits = new List<AlphaMapSplit>();
        
        /// <summary>
        /// A cell is tracked only if at least one of its samples has a grass weight of 0.1 or more.
        /// </summary>
        private const float kAlphaThresholdGrass = 0.1f;

        public float MaxSnowAccumulation = 1.0f;
        /// <summary>
        /// Snow accumulation persists, so a loaded game can show snow at once even if it is no
        /// longer snowing.
        /// </summary>
        [Persistence.PersistedField]
        [SerializeField, ReadOnly]
        private float mSnowAccumulation = 0;

        [ContextMenu("Set Snow Max")]
        public void SetSnowMaxValue()
        {
            mSnowAccumulation = MaxSnowAccumulation;
        }
        
        [ContextMenu("Clear Snow")]
        public void SetSnowMin()
        {
            mSnowAccumulation = 0;
        }

        private int mAlphaMapWidth = 0;
        private int mAlphaMapHeight = 0;

        public void ServiceInit()
        {
        }

        /// <summary>
        /// ChangedAlphaMap is created lazily as a clone of OriginalAlphaMap. The original is never
        /// written, so each update works from the pre-snow grass.
        /// </summary>
        private class AlphaMapSplit
        {
            public Vector2Int Cell;
            public float[,,] ChangedAlphaMap;
            public float[,,] OriginalAlphaMap;
        }

        /// <summary>
        /// The snow cells are computed before the weather is resumed, so saved snow is painted on
        /// load. With no saved transition time, weather starts from the level's initial weather.
        /// Otherwise the alarm is re-armed at the saved exact time and the tuning for the saved
        /// current weather is looked up again.
        /// </summary>
        public void ServiceStart()
        {
            if (!EnableWeather)
            {
                return;
            }

            CalculateSnowAlphaMaps();

            if (mNextWeatherTransitionTime < 0)
            {
                SetCurrentAndDecideNextWeather(Services.LevelTuning.InitialWeather);
            }
            else
            {
                mAlarmHandle = Services.AlarmService.AddAlarmForExactTriggerTime(gameObject,
                    "Weather Change Alarm", mNextWeatherTransitionTime, OnWeatherAlarm);

                // If no entry matches, mCurrentWeatherTuning stays null, CurrentWeatherDef returns
                // null, and UpdateWeatherVisuals applies nothing.
                foreach (var weatherData in WeatherData)
                {
                    if (weatherData.Def.WeatherType == mCurrentWeather)
                    {
                        mCurrentWeatherTuning = weatherData;
                        break;
                    }
                }
            }

            UpdateWeatherVisuals();
        }

        public void RegisterWeatherEffect(WeatherEffectComponent weatherEffect)
        {
            mWeatherEffects.Add(weatherEffect);
        }

        public void UnregisterWeatherEffect(WeatherEffectComponent weatherEffect)
        {
            mWeatherEffects.Remove(weatherEffect);
        }

        private void CalculateSnowAlphaMaps()
        {
            if (Services.Terrain.MainTerrain == null)
            {
                return;
            }

            TerrainData terrainData = Services.Terrain.MainTerrain.terrainData;
            mAlphaMapWidth = terrainData.alphamapWidth;
            mAlphaMapHeight = terrainData.alphamapHeight;
            // Steps through the map in cell-sized strides. For example, a 512×512 map with a split
            // size of 32 gives 16 cells per axis, 256 in all, and only those with grass are kept.
            for (int cellX = 0; cellX < mAlphaMapWidth; cellX += AlphaMapSplitSize)
            {
                for (int cellY = 0; cellY < mAlphaMapHeight; cellY += AlphaMapSplitSize)
                {
                    float[,,] splitAlphaMap = terrainData.GetAlphamaps(cellX, cellY, AlphaMapSplitSize, AlphaMapSplitSize);
                    if (AlphaMapHasGrass(splitAlphaMap))
                    {
                        AlphaMapSplit newSplit = new AlphaMapSplit();
                        newSplit.Cell = new Vector2Int(cellX, cellY);
                        newSplit.OriginalAlphaMap = splitAlphaMap;
                        mAlphaMapSplits.Add(newSplit);
                        // Cells are painted here only when snow has already accumulated; otherwise
                        // they wait for PeriodicSnowUpdate.
                        if (mSnowAccumulation > 0)
                        {
                            //terrain already has snow, so update the cell right away
                            if (newSplit.ChangedAlphaMap == null)
                            {
                                newSplit.ChangedAlphaMap = (float[,,])newSplit.OriginalAlphaMap.Clone();
                            }
                            UpdateAlphaSplit(newSplit);
                        }
                    }
                }
            }

            // Shuffling makes the one-cell-per-frame updates visit cells in random order rather
            // than sweeping row by row.
            mAlphaMapSplits.Shuffle();
        }

        /// <summary>
        /// Returns on the first qualifying sample. Alpha maps are indexed [y, x, layer].
        /// </summary>
        private bool AlphaMapHasGrass(float[,,] alphaMap)
        {
            for (int x = 0; x < AlphaMapSplitSize; x++)
            {
                for (int y = 0; y < AlphaMapSplitSize; y++)
                {
                    if (alphaMap[y, x, Services.Terrain.TerrainComp.GrassTextureLayer] >= kAlphaThresholdGrass)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Example: with entries Clear (weight 3), Rain (weight 1) and Snow (weight 2) and Rain
        /// current, the next weather is Clear or Snow at 3:2 odds, and the duration comes from
        /// Rain's range unless a non-negative override is given. The current weather is never
        /// picked as next. If the current weather has no entry, the duration stays at 1 hour and
        /// mCurrentWeatherTuning keeps its previous value.
        /// </summary>
        private void SetCurrentAndDecideNextWeather(WeatherDefinition.WeatherTypes currentWeather, float currentWeatherDurationOverride = -1.0f)
        {
            mCurrentWeather = currentWeather;

            WeightedRandomSelector nextSelector = new WeightedRandomSelector();
            float currentWeatherDuration = 1.0f;

            foreach (var weatherData in WeatherData)
            {
                var weatherType = weatherData.Def.WeatherType;
                if (weatherType == mCurrentWeather)
                {
                    mCurrentWeatherTuning = weatherData;
                    currentWeatherDuration = currentWeatherDurationOverride < 0
                        ? Random.Range(weatherData.DurationHoursMin, weatherData.DurationHoursMax)
                        : currentWeatherDurationOverride;
                }
                else
                {
                    nextSelector.AddWeightedOption(weatherType, weatherData.Weight);
                }
            }
            
            mNextWeather = (WeatherDefinition.WeatherTypes)nextSelector.ChooseWeightedRandom();
            
            SetWeatherAlarmAndTriggerEvent(currentWeatherDuration);
        }

        /// <summary>
        /// Cancels any pending alarm first so only one is ever pending, and clamps negative delays
        /// to 0. It then stores the alarm's trigger time for saving and raises kWeatherChanged as a
        /// delayed event.
        /// </summary>
        private void SetWeatherAlarmAndTriggerEvent(float hoursAway)
        {
            if (mAlarmHandle != 0)
            {
                Services.AlarmService.CancelAlarm(mAlarmHandle);
                mAlarmHandle = 0;
            }

            if (hoursAway < 0)
            {
                hoursAway = 0;
            }
            
            mAlarmHandle = Services.AlarmService.AddAlarm(gameObject,
                "Weather Change Alarm", hoursAway, OnWeatherAlarm);

            mNextWeatherTransitionTime = Services.AlarmService.GetAlarmTriggerTime(mAlarmHandle);

            Debug.Log($"Current Weather = {mCurrentWeather.ToString()} Next weather = {mNextWeather.ToString()} will occur in {hoursAway.ToString()}");
            Services.EventsManager.TriggerDelayedEvent(GlobalEventType.kWeatherChanged);
        }

        /// <summary>
        /// The queued next weather becomes current, a new next weather is drawn, and the visuals
        /// are rebuilt.
        /// </summary>
        private void OnWeatherAlarm()
        {
            SetCurrentAndDecideNextWeather(mNextWeather);
            UpdateWeatherVisuals();
        }

        /// <summary>
        /// Only reschedules. The current weather and visuals stay as they are until the alarm fires
        /// and makes weatherType current.
        /// </summary>
        public void RequestNextWeather(WeatherDefinition.WeatherTypes weatherType, float hoursAway)
        {
            mNextWeather = weatherType;
            SetWeatherAlarmAndTriggerEvent(hoursAway);
        }

        /// <summary>
        /// The duration is passed as an override; a negative duration falls back to the random
        /// range.
        /// </summary>
        public void ForceSetCurrentWeather(WeatherDefinition.WeatherTypes currentWeather, float duration)
        {
            SetCurrentAndDecideNextWeather(currentWeather, duration);
            UpdateWeatherVisuals();
        }

        /// <summary>
        /// The old effect is always destroyed first. When the current definition is null, no new
        /// effect is created and the lighting and audio are left unchanged.
        /// </summary>
        private void UpdateWeatherVisuals()
        {
            if (mCurrentEffectInstance != null)
            {
                Utils.DestroyObjectSafe(mCurrentEffectInstance);
                mCurrentEffectInstance = null;
            }
            
            WeatherDefinition def = CurrentWeatherDef;
            
            if (def != null)
            {
                if (mCurrentEffectInstance != null)
                {
                    Utils.DestroyObjectSafe(mCurrentEffectInstance);
                    mCurrentEffectInstance = null;
                }
                
                if (def.EffectPrefab != null)
                {
                    // The effect is placed at the camera's look-at point, and that point is
                    // recorded as the baseline for recentering in Update.
                    mCurrentEffectInstance = Instantiate(def.EffectPrefab);
                    mPreviousCameraPos = Services.UI.CameraMovementScript.CurrentCameraLookAtPos;
                    mCurrentEffectInstance.transform.position = mPreviousCameraPos;                    
                }

                SunScript.SunLightColorCurve = def.SunLightColorCurve;
                SunScript.AmbientLightColorCurve = def.AmbientLightColorCurve;
                SunScript.SetShadowStrength(def.ShadowStrength);

                Services.Audio.LoopingAmbientSoundDay = def.LoopingAmbientSoundDay;
                Services.Audio.LoopingAmbientSoundNight = def.LoopingAmbientSoundNight;
                Services.Audio.PlayOneShotAmbientSounds = def.PlayOneshotAmbientSounds;
                
                Services.Audio.StartAmbientLoop();
            }
        }

        /// <summary>
        /// The effect follows the camera in jumps. With the default threshold of 10, it moves only
        /// after the look-at point drifts more than 10 units from where it was last placed.
        /// </summary>
        private void Update()
        {
            if (mCurrentEffectInstance != null)
            {
                Vector3 cameraPos = Services.UI.CameraMovementScript.CurrentCameraLookAtPos;
                if (Vector3.Distance(mPreviousCameraPos, cameraPos) > MaxCameraMoveBeforeRecenter)
                {
                    mCurrentEffectInstance.transform.position = cameraPos;
                    mPreviousCameraPos = cameraPos;
                }
            }

            // Snow keeps updating after snowfall ends while accumulation is positive, so it can
            // melt back and the terrain can return toward its original grass.
            if (mCurrentWeather == WeatherDefinition.WeatherTypes.Snow || mSnowAccumulation > 0)
            {
                PeriodicSnowUpdate();
            }
        }

        private int mSnowTerrainIndex = 0;
        private int mSnowMaterialIndex = 0;

        private void PeriodicSnowUpdate()
        {
            // The day or night rate of the current weather's definition sets the per-frame change;
            // a negative rate melts snow.
            bool isDay = Services.DateTime.IsDayTime();
            float deltaSnow = Time.deltaTime * (isDay
                ? mCurrentWeatherTuning.Def.SnowChangePerSecDay
                : mCurrentWeatherTuning.Def.SnowChangePerSecNight);

            // Growth stops once accumulation reaches MaxSnowAccumulation, but negative changes
            // always apply. Accumulation can therefore pass the max by one frame's worth or dip
            // below 0; for example, 0.01 minus 0.05 gives -0.04, and Update then stops calling
            // this method unless the weather is Snow.
            if (mSnowAccumulation < MaxSnowAccumulation || deltaSnow < 0)
            {
                mSnowAccumulation += deltaSnow;
            }


            //for performance reasons, we will limit the number of terrain tiles we will update per frame, and then
            //Cycle through all of the others over subsequent updates
            if (mSnowTerrainIndex < mAlphaMapSplits.Count)
            {
                // Only one terrain cell is repainted per frame, so a full pass over N cells takes
                // N frames.
                AlphaMapSplit split = mAlphaMapSplits[mSnowTerrainIndex];
                if (split.ChangedAlphaMap == null)
                {
                    split.ChangedAlphaMap = (float[,,])split.OriginalAlphaMap.Clone();
                }
                UpdateAlphaSplit(split);
            }

            // With no cells, the index wraps back to 0 right away.
            mSnowTerrainIndex++;

            //wrap around to the start
            if (mSnowTerrainIndex >= mAlphaMapSplits.Count)
            {
                mSnowTerrainIndex = 0;
            }

            //update X number of materials, stop at the end of the list and start back from zero
            for (int i = 0; i < MaxMaterialUpdatesPerCycle;)
            {
                if (mSnowMaterialIndex < mWeatherEffects.Count)
                {
                    WeatherEffectComponent weatherEffect = mWeatherEffects[mSnowMaterialIndex];
                    // Example: an accumulation of 0.5 with a multiplier of 2 gives 1.0, which is
                    // clamped to 0.75.
                    float snowStrength = Mathf.Clamp(mSnowAccumulation * SnowMaterialStrengthMultiplier, 0, MaxSnowMaterialValue);
                    weatherEffect.SnowUpdate(snowStrength);
                    ++i;
                }
                mSnowMaterialIndex++;
                if (mSnowMaterialIndex >= mWeatherEffects.Count)
                {
                    mSnowMaterialIndex = 0;
                    //break out of the for loop because we reached the end.
                    i = MaxMaterialUpdatesPerCycle;
                }
            }
        }

        /// <summary>
        /// Each sample is recomputed from its original grass weight, so lowering accumulation
        /// brings grass back. Samples below GrassThresholdCutoff are left as they were.
        /// </summary>
        private void UpdateAlphaSplit(AlphaMapSplit split)
        {
            for (int x = 0; x < AlphaMapSplitSize; x++)
            {
                for (int y = 0; y < AlphaMapSplitSize; y++)
                {
                    float curCellGrass = split.ChangedAlphaMap[y, x, Services.Terrain.TerrainComp.GrassTextureLayer];
                    float originalGrass = split.OriginalAlphaMap[y, x, Services.Terrain.TerrainComp.GrassTextureLayer];

                    float curCellSnow = split.ChangedAlphaMap[y, x, Services.Terrain.TerrainComp.SnowTextureLayer];

                    float snowOpacity = SnowTerrainOpacityCurve.Evaluate(mSnowAccumulation);

                    if (originalGrass >= GrassThresholdCutoff)
                    {
                        // Example: with original grass 0.8, accumulation 0.3 and curve(0.3) = 0.4,
                        // grass becomes 0.4 and snow 0.4. With accumulation 0.9, grass becomes 0
                        // and snow becomes curve(0.9).
                        if (originalGrass - mSnowAccumulation > 0)
                        {
                            split.ChangedAlphaMap[y, x, Services.Terrain.TerrainComp.GrassTextureLayer] = originalGrass - snowOpacity;
                            split.ChangedAlphaMap[y, x, Services.Terrain.TerrainComp.SnowTextureLayer] = snowOpacity;
                        }
                        else
                        {
                            split.ChangedAlphaMap[y, x, Services.Terrain.TerrainComp.GrassTextureLayer] = 0;
                            split.ChangedAlphaMap[y, x, Services.Terrain.TerrainComp.SnowTextureLayer] = snowOpacity;
                        }
                    }
                }
            }

            // The whole cell is written back at its offset, so a single call repaints every sample
            // in the cell.
            Services.Terrain.MainTerrain.terrainData.SetAlphamaps(split.Cell.x, split.Cell.y, split.ChangedAlphaMap);
        }
    }
}
