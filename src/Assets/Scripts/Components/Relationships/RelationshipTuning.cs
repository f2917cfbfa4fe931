/*
 * A tuning asset for relationships. It holds a threshold table that maps relationship values to
 * relationship types, and a table of change amounts for each change kind. OnLoadedByResourceDB
 * turns RelChanges into a dictionary, and if a kind appears twice, the later entry wins.
 * GetChangeValue and GetChangeTypeData use the dictionary indexer, so they need that hook to have
 * run and an entry for the requested kind; otherwise the indexer throws.
 */
using Assets.Scripts.Components.Tuning;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Scripts.Components.Relationships
{
    [CreateAssetMenu(fileName = "RelationshipTuning" , menuName = "Sylador/Relationship Tuning" , order = 1)]
    public class RelationshipTuning : AssetTuningDefinition
    {
        [Serializable]
        public class RelChangeTypeData
        {
            public RelationshipTuning.RelChangeType RelChange;
            public int ChangeValue;
            public Sprite Headline;    
            public ParticleSystem HeadlineVFXPrefab;   // Optional
        }

        /// <summary>
        /// The numeric values run from worst to best, so relationship types can be compared with
        /// &lt; and &gt;, as SocialOutcome does.
        /// </summary>
        public enum RelationshipType
        {
            Mortal_Enemy = -3,
            Adversary = -2,
            Dislike = -1,
            Acquaintance = 0,
            Friend = 1,
            Good_Friend = 2,
            Best_Friend = 3,
        }

        [Serializable]
        public class RelationshipTypeData
        {
            public RelationshipTuning.RelationshipType RelType;
            public UnityEngine.Localization.LocalizedString Name;
            public int Threshold;
            public Sprite Icon;
            public UnityEngine.Localization.LocalizedString MessageOnChange;
            public string Emote;    // Emote to play when the people are such
        }

        public RelationshipTypeData[] Thresholds;

        public enum RelChangeType
        {
            OverTimeDecay = -3,
            NegativeLarge = -2,
            NegativeSmall = -1,
            NoChange = 0,
            PositiveSmall = 1,
            PositiveLarge = 2,
        }

        public RelChangeTypeData[] RelChanges;
        private Dictionary<RelChangeType, RelChangeTypeData> mRelChangeMapping;

        public override void OnLoadedByResourceDB()
        {
            mRelChangeMapping = new Dictionary<RelChangeType, RelChangeTypeData>();
            foreach (RelChangeTypeData data in RelChanges)
            {
                mRelChangeMapping[data.RelChange] = data;
            }
        }

        /// <summary>
        /// Returns the first entry, in array order, whose Threshold is at least the value, so
        /// Thresholds must be sorted in ascending order. With thresholds -50, 0, 50, a value of 10
        /// gives the 50 entry. A value of 80, above every threshold, falls back to the last entry.
        /// An empty array leaves nothing to return, and the final index throws.
        /// </summary>
        public RelationshipTypeData GetRelationshipTypeData(int relValue)
        {
            for (int i = 0; i < Thresholds.Length; i++)
            {
                if (relValue <= Thresholds[i].Threshold)
                {
                    return Thresholds[i];
                }
            }

            return Thresholds[Thresholds.Length - 1];
        }

        public int GetChangeValue(RelationshipTuning.RelChangeType changeType)
        {
            return mRelChangeMapping[changeType].ChangeValue;
        }

        public RelationshipTuning.RelChangeTypeData GetChangeTypeData(RelationshipTuning.RelChangeType changeType)
        {
            return mRelChangeMapping[changeType];
        }
    }
}
