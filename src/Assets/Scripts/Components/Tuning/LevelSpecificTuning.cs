/*
 * Scene component carrying one level's layout and rules: camera bounds, entry and exit points,
 * starting weather, known professions, available activities, starting inventory, objectives,
 * population limits and popularity tuning. Popularity thresholds are scaled by the current
 * difficulty's multiplier on first read and cached. MaxPopularity sums that cached array, so both
 * reflect the difficulty in effect at first access. GetBestEnterPoint chooses where arrivals
 * appear, and the camera bounds are drawn as a gizmo while the object is selected in the editor.
 */
using System;
using Assets.Scripts.Components.CharacterDescription;
using Assets.Scripts.Components.Professions;
using Assets.Scripts.Components.Tuning;
using Assets.Scripts.HelperClasses;
using Assets.Scripts.Service;
using Assets.Scripts.Components.Interactions;
using Assets.Scripts.Service.Objectives;
using UnityEngine;
using UnityEngine.Localization;

namespace Assets.Scripts.Components.Tuning
{
    public class LevelSpecificTuning : MonoBehaviour
    {
        /// <summary>
        /// Bit flags let a level allow any mix, e.g. Fishing | CraftingMetal is 1 + 8 = 9; All is
        /// ~0 with every bit set, so it also covers any flag added later.
        /// </summary>
        [Flags]
        public enum LevelActivities
        {
            None = 0,
            Fishing = 1 << 0,
            ChoppingTrees = 1 << 1,
            CraftingLeather= 1 << 2,
            CraftingMetal = 1 << 3,
            
            All = ~0
        }
        
        [EnumNoFlags]
        public GameMode DesignedForGameMode = GameMode.Campaign;
      
        public LocalizedString LevelDescription;

        [Header("Camera & Bounds")] public Transform InitialCameraLookAt;
        public Vector3 CameraBoundsCenter = new Vector3(0.0f, 25.0f, 0.0f);
        public Vector3 CameraBoundsSize = new Vector3(100.0f, 50.0f, 100.0f);
        public float HeightMeshOffset = -0.1f;
        public float StartingGameHour = 8.0f;

        [Header("Level Design Data")] 
        public Transform EnterPoint;
        public Transform ExitPoint;
        public Transform[] AllEnterExitPoints;
        public WeatherDefinition.WeatherTypes InitialWeather = WeatherDefinition.WeatherTypes.Sunny;
        public ProfessionType[] ForcedKnownProfessions;
        public LevelActivities AvailableActivites = LevelActivities.All;
        public CatalogDataIntPair[] InitialInventoryItems;
        
        [Header("Objectives")]
        public int DaysToCompleteObjectives = 5;
        public ObjectiveAssetDefinition[] ObjectiveDefinitions;

        public int MaxPopulation = 50;
        public int MinHousing = 3;

        [Header("Town Management")]
        public int[] PopularityThresholds;
        public int[] ApplicationsPerPopularityLevel;
        [FlagsChecklist(typeof(SimpleCharacterDescription.Rarity))]
        public SimpleCharacterDescription.Rarity[] RarityOfCitizensPerPopularityLevel;
        public bool ForceAcceptTownApplicants = false;
        public Transform StartingCampFocusPos;
        public bool PlaceStartingCampInEditMode = false;
        
        /// <summary>
        /// -1 marks the sum as not yet computed; a sum of 0 is a valid cached result.
        /// </summary>
        private int mMaxPopularity = -1;
        /// <summary>
        /// Sums the adjusted thresholds once: thresholds 10, 20 and 30 under a 1.5 multiplier
        /// become 15, 30 and 45, giving 90.
        /// </summary>
        public int MaxPopularity
        {
            get
            {
                if (mMaxPopularity < 0)
                {
                    mMaxPopularity = 0;
                    foreach (int level in DifficultyAdjustedPopularityThresholds)
                    {
                        mMaxPopularity += level;
                    }
                }
                
                return mMaxPopularity;
            }
        }

        private int[] mDifficultyAdjustedPop;
        /// <summary>
        /// Built on first read from GlobalGameData.Tuning.Difficulty, so that must be set before
        /// this runs; later changes to the difficulty or to PopularityThresholds are not picked up.
        /// </summary>
        public int[] DifficultyAdjustedPopularityThresholds
        {
            get
            {
                if (mDifficultyAdjustedPop == null)
                {
                    GameDifficultyDefinition _difficulty = GlobalGameData.Tuning.Difficulty;
                    mDifficultyAdjustedPop = new int[this.PopularityThresholds.Length];
                    for (int i = 0; i < this.PopularityThresholds.Length; ++i)
                    {
                        // Mathf.RoundToInt rounds halves to the even integer, so a threshold of 5
                        // under a 0.5 multiplier gives 2, not 3.
                        mDifficultyAdjustedPop[i] = Mathf.RoundToInt(PopularityThresholds[i] * _difficulty.PopularityThresholdsMultiplier);
                    }
                }
                
                return mDifficultyAdjustedPop;
            }
        }

        /// <summary>
        /// Campaign games, and levels with no listed points, use EnterPoint as it is. Other modes
        /// pick the listed point nearest the starting camp, keeping the earlier one on a tie. They
        /// return the position Utils.GetFogTransitionPoint gives between the camp and that point,
        /// with that point's rotation.
        /// </summary>
        public Vector3 GetBestEnterPoint(out Quaternion bestRotation)
        {
            if (GlobalGameData.Instance.CurrentSaveMetaData.Mode == GameMode.Campaign)
            {
                bestRotation = EnterPoint.rotation;
                return EnterPoint.position;
            }

            if (AllEnterExitPoints == null || AllEnterExitPoints.Length == 0)
            {
                bestRotation = EnterPoint.rotation;
                return EnterPoint.position;
            }
            
            Vector3 startCampPos = Services.Town.StartingCampLocation;
            
            Transform bestPoint = EnterPoint;
            // Holds the smallest distance found so far, starting above any real distance.
            float maxDist = float.MaxValue;
            foreach (Transform point in AllEnterExitPoints)
            {
                float dist = Vector3.Distance(point.position, startCampPos);
                if (dist < maxDist)
                {
                    maxDist = dist;
                    bestPoint = point;
                }
            }
 
            bestRotation = bestPoint.rotation;
            return Utils.GetFogTransitionPoint(startCampPos, bestPoint.position);
        }
    
        void OnDrawGizmosSelected()
        {
            Gizmos.color = Color.magenta;
            Gizmos.DrawWireCube(CameraBoundsCenter, CameraBoundsSize);
        }
        
    }
}
