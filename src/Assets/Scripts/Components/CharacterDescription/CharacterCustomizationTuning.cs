/*
 * Rolls random looks, rarity, stats and traits for a character and caches per-part UI data built
 * from set tunings. RandomizeCharacter fills a throwaway description: one random valid string per
 * randomized part, a weighted rarity that fixes the stat point total, stats spread from MinStats
 * up to MaxPerStat, then three rolled trait alignments. OverrideFromCustomizer then copies the
 * parts, traits, stats and rarity onto the caller's description. The rarity selector and the part
 * lookup are each built lazily on first use, and nothing shown resets them, so later tuning edits
 * are not seen.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.Components.Trait;
using Assets.Scripts.HelperClasses;
using UnityEngine;
using UnityEngine.Localization;

namespace Assets.Scripts.Components.CharacterDescription
{
    [CreateAssetMenu(fileName = "CharTuning", menuName = "Catadel/Customization Tuning", order = 1)]
    public class CharacterCustomizationTuning : Tuning.AssetTuningDefinition
    {
        #region Randomization

        #region Parts
        /// <summary>
        /// Source for the part lookup; each entry's set tuning provides the names, stored strings,
        /// thumbnails and, for color sets, the colors of one part.
        /// </summary>
        public PartToValidStrings[] PartValues;
        [Header("Randomization - Parts")]
        public SimpleCharacterDescription.VariablePartType[] RandomizedParts;
        #endregion

        #region Stats
        [Header("Randomization - Stats")]
        #region Rarities
        public RarityTuning[] RarityTunings;
        /// <summary>
        /// Built from RarityTunings on first use by EnsureRaritySelector.
        /// </summary>
        private WeightedRandomSelector mRaritySelector;
        #endregion Rarities

        public StatisticComponent.StatValuePair[] MinStats;
        /// <summary>
        /// Upper bound used only while placing random points; a MinStats value already above it is
        /// kept as is.
        /// </summary>
        public int MaxPerStat = 5;
        #endregion Stats

        #region Traits
        [Header("Randomization - Traits")]
        public float ChanceFirstTraitNeutral = 0.1f;
        public float ChanceSecondTraitNeutral = 0.5f;
        public float ChanceThirdTraitPositive = 0.5f;
        #endregion Traits

        private void EnsureRaritySelector()
        {
            if (mRaritySelector == null)
            {
                mRaritySelector = new WeightedRandomSelector();
                // Each rarity's Weight is its relative chance, so weights 3 and 1 give about 75%
                // and 25%.
                foreach (RarityTuning rarity in RarityTunings)
                {
                    mRaritySelector.AddWeightedOption(rarity, rarity.Weight);
                }
            }
        }

        public void RandomizeCharacter(SimpleCharacterDescription desc)
        {
            // Id 0 is harmless because OverrideFromCustomizer does not copy the id, so the target
            // keeps its own.
            SimpleCharacterDescription randomDesc = new SimpleCharacterDescription(0);

            // Randomizes variable parts first.
            Dictionary<SimpleCharacterDescription.VariablePartType, string> randomParts = GetRandomizeVariableParts();
            foreach (KeyValuePair<SimpleCharacterDescription.VariablePartType, string> kvp in randomParts)
            {
                randomDesc.AddVariablePartData(kvp.Key, kvp.Value);
            }

            EnsureRaritySelector();
            RarityTuning chosenRarity = mRaritySelector.ChooseWeightedRandom() as RarityTuning;
            // Stats is always set below, which is what makes OverrideFromCustomizer copy this
            // rarity too.
            randomDesc.CharRarity = chosenRarity.RarityType;

            // Next randomizes rarity and stats.
            StatisticComponent.StatValuePair[] rndStats = GetRandomizeStats(chosenRarity.StatPoints);
            // Only the base values are kept, in MinStats order, so the array lines up with the
            // stat types there.
            randomDesc.Stats = new int[rndStats.Length];
            for (int i = 0; i < rndStats.Length; ++i)
            {
                randomDesc.Stats[i] = rndStats[i].BaseValue;
            }

            // Then randomizes traits.
            List<TraitType> pickedTraits = new List<TraitType>();
            RandomizeTraits(pickedTraits, 0);
            randomDesc.Traits = pickedTraits.ToArray();

            // Finally, overrides values like parts, stats, and traits.
            desc.OverrideFromCustomizer(randomDesc);
        }

        public Dictionary<SimpleCharacterDescription.VariablePartType, string> GetRandomizeVariableParts()
        {
            // Needs the part lookup, so any part in RandomizedParts without a PartValues entry
            // throws KeyNotFoundException.
            Dictionary<SimpleCharacterDescription.VariablePartType, string> partStrings = new Dictionary<SimpleCharacterDescription.VariablePartType, string>();
            EnsurePartUIData();   // Builds the part lookup.
            foreach (SimpleCharacterDescription.VariablePartType part in RandomizedParts)
            {
                List<string> validStrings = mPartUIData[part].ValidValues;
                // The integer overload excludes the upper bound, so the index runs from 0 to Count
                // - 1; an empty list still gives 0 and the indexing throws.
                int random = UnityEngine.Random.Range(0, validStrings.Count);
                partStrings[part] = validStrings[random];
            }
            return partStrings;
        }

        public void RandomizeTraits(List<TraitType> existingTraits, int startIndex = 0)
        {
            TraitAlignment[] alignments = new TraitAlignment[3];
            // First trait is Neutral with chance ChanceFirstTraitNeutral, else Negative; the
            // second uses the same rule with its own chance; the third is Positive or else
            // Neutral.
            if (UnityEngine.Random.value < ChanceFirstTraitNeutral)
            {
                alignments[0] = TraitAlignment.Neutral;
            }
            else
            {
                alignments[0] = TraitAlignment.Negative;
            }

            if (UnityEngine.Random.value < ChanceSecondTraitNeutral)
            {
                alignments[1] = TraitAlignment.Neutral;
            }
            else
            {
                alignments[1] = TraitAlignment.Negative;
            }

            if (UnityEngine.Random.value < ChanceThirdTraitPositive)
            {
                alignments[2] = TraitAlignment.Positive;
            }
            else
            {
                alignments[2] = TraitAlignment.Neutral;
            }
            TraitDefinition.AddRandomValidTraits(existingTraits, alignments, startIndex);
        }

        public StatisticComponent.StatValuePair[] GetRandomizeStats(int numStatsTotal)
        {
            // Start with all mins.
            StatisticComponent.StatValuePair[] stats = (StatisticComponent.StatValuePair[])MinStats.Clone();
            for (int i = 0; i < stats.Length; ++i)
            {
                // Clone alone would share the tuned pairs, so each entry gets its own pair and the
                // increments below never reach MinStats.
                stats[i] = new StatisticComponent.StatValuePair { Type = MinStats[i].Type, BaseValue = MinStats[i].BaseValue };
            }
            int currentTotalStartingPoints = 0;
            foreach (StatisticComponent.StatValuePair stat in stats)
            {
                currentTotalStartingPoints += stat.BaseValue;
            }
            // Example: three stats at minimum 1 and a rarity worth 7 points gives 7 - 3 = 4 points
            // to place; a total at or below the minimums places none.
            int numPointsLeftToPlace = numStatsTotal - currentTotalStartingPoints;
            int numSuccesses = 0;
            while (numSuccesses < numPointsLeftToPlace)
            {
                // A draw on a stat already at MaxPerStat is retried without counting, so only
                // accepted increments advance the loop.
                int statIndex = UnityEngine.Random.Range(0, stats.Length);
                StatisticComponent.StatValuePair stat = stats[statIndex];
                if (stat.BaseValue < MaxPerStat)
                {
                    stat.BaseValue += 1;
                    ++numSuccesses;
                }
            }
            return stats;
        }

        #endregion Randomization

        /// <summary>
        /// This is a runtime-only lookup cache for caching strings/thumbnails etc for all the PartType enums.
        /// </summary>
        public class PartUIData
        {
            public SimpleCharacterDescription.VariablePartType Part;
            public List<LocalizedString> Names;     // String to display in UI.
            public List<string> ValidValues;        // String value to save into the SimpleCharacterDescription.
            public List<Texture> Textures;
            public List<Color> Colors;
        }

        [Serializable]
        public class PartToValidStrings
        {
            public SimpleCharacterDescription.VariablePartType Part;
            public SetTuning Tuning;
        }

        [Serializable]
        public class RarityTuning
        {
            public SimpleCharacterDescription.Rarity RarityType;
            public int StatPoints;
            public float Weight;
        }

        public CharacterCustomizationTuning.PartUIData GetPartUIData(SimpleCharacterDescription.VariablePartType partType)
        {
            EnsurePartUIData();
            return mPartUIData[partType];
        }

        public void EnsurePartUIData()
        {
            // Built once; later calls reuse the first lookup.
            if (mPartUIData != null)
            {
                return;
            }
            mPartUIData = new Dictionary<SimpleCharacterDescription.VariablePartType, CharacterCustomizationTuning.PartUIData>();
            foreach (PartToValidStrings uiTuning in PartValues)
            {
                CharacterCustomizationTuning.PartUIData newData = new CharacterCustomizationTuning.PartUIData();
                newData.Part = uiTuning.Part;
                SetTuning tuning = uiTuning.Tuning;
                newData.Names = new List<LocalizedString>();
                newData.ValidValues = new List<string>();
                newData.Textures = new List<Texture>();
                foreach (SetTuning.ITuningData data in tuning.GetValidValues())
                {
                    newData.Names.Add(data.LocalizedName);
                    newData.ValidValues.Add(data.RefName);
                    // Only values with thumbnails are added, so Textures can be shorter than
                    // ValidValues and its indices need not match it.
                    if (data.ThumbnailTexture != null)
                    {
                        newData.Textures.Add(data.ThumbnailTexture);
                    }
                }
                ColorSetTuning asColorSet = tuning as ColorSetTuning;
                // Colors is filled only for color sets, one per stored string in the same order;
                // for other tunings it stays null.
                if (asColorSet != null)
                {
                    newData.Colors = new List<Color>();
                    foreach (string str in newData.ValidValues)
                    {
                        newData.Colors.Add(asColorSet.GetColor(str));
                    }
                }
                // A later PartValues entry for the same part replaces the earlier one.
                mPartUIData[newData.Part] = newData;
            }
        }

        /// <summary>
        /// Filled only by EnsurePartUIData, keyed by part type.
        /// </summary>
        private Dictionary<SimpleCharacterDescription.VariablePartType, PartUIData> mPartUIData;
    }
}
