/*
 * Describes one difficulty setting: its display text, whether all professions start unlocked,
 * multipliers for popularity thresholds and stat increases, and per-stat adjustments. It registers
 * itself by difficulty type on load so it can be found through sAllDefs. LevelSpecificTuning
 * scales a level's popularity thresholds by PopularityThresholdsMultiplier.
 */
using System.Collections.Generic;
using Assets.Scripts.Components.Stats;
using Assets.Scripts.Components.Tuning;
using UnityEngine;
using UnityEngine.Localization;

namespace Assets.Scripts.Components.Tuning
{
    [CreateAssetMenu(fileName = "DifficultyNameHere", menuName = "Catadel/DifficultyTuning", order = 1)]
    public class GameDifficultyDefinition : AssetTuningDefinition
    {
        /// <summary>
        /// Keyed by DifficultyType; a second asset with the same type replaces the first.
        /// </summary>
        public static Dictionary<GameDifficulty, GameDifficultyDefinition> sAllDefs = new ();
        
        [System.Serializable]
        public class StatChange
        {
            public StatType Stat;
            public float AddedValue;
            public float MultipliedValue = 1.00f;
        }
        
        public GameDifficulty DifficultyType;
        public LocalizedString Name;
        public LocalizedString Description;
        public bool UnlockAllProfessions = false;
        
        public float PopularityThresholdsMultiplier = 1.0f;
        public float StatIncreaseMultiplier = 1.50f;
        
        public StatChange[] StatChanges;


        /// <summary>
        /// Returns the first entry whose Stat matches, or null when none does or the array is null
        /// or empty, so callers must handle a missing adjustment.
        /// </summary>
        public StatChange GetStatChangeTuning(StatType statType)
        {
            if (StatChanges != null && StatChanges.Length > 0)
            {
                foreach (StatChange change in StatChanges)
                {
                    if (change.Stat == statType)
                    {
                        return change;
                    }
                }
            }

            return null;
        }

        public override void OnLoadedByResourceDB()
        {
            sAllDefs[DifficultyType] = this;
            base.OnLoadedByResourceDB();
        }
    }
}
