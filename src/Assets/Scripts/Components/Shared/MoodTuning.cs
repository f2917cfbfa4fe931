/*
 * Holds ordered mood bands that turn a numeric mood value into a named band with its display and
 * gameplay settings. On load it copies the ReallyBad, ReallyGood and Neutral band thresholds into
 * static fields that code without the asset can read. Lookups scan Thresholds in array order, so
 * bands need to be listed by rising threshold for value lookups to work.
 */
using System;
using Assets.Scripts.Components.Tuning;
using Assets.Scripts.Service;
using UnityEngine;
using UnityEngine.Localization;

namespace Assets.Scripts.Components.Stats
{
    [CreateAssetMenu(fileName = "BuffNameHere", menuName = "Catadel/MoodTuning", order = 1)]
    public class MoodTuning : AssetTuningDefinition
    {
        public MoodBand[] Thresholds;
        public LocalizedString MoodNameWrapper;

        /// <summary>
        /// These defaults hold only until OnLoadedByResourceDB runs. After that, a band missing
        /// from Thresholds sets its field to 0.
        /// </summary>
        public static int sMinMoodValue = 0;
        public static int sMaxMoodValue = 10;
        public static int sNeutralMoodValue = 5;
	
        public override void OnLoadedByResourceDB()
        {
            sMinMoodValue = GetThreshold(MoodName.ReallyBad);
			sMaxMoodValue = GetThreshold(MoodName.ReallyGood);
			sNeutralMoodValue = GetThreshold(MoodName.Neutral);
        }

        /// <summary>
        /// Returns the first band whose threshold is at or above the value, or the last band if
        /// none is. With thresholds -500, 0, 500, a value of 120 returns the 500 band and 900
        /// returns the last band.
        /// </summary>
        public MoodBand GetMoodBand(float moodValue)
        {
            for (int i = 0; i < Thresholds.Length; i++)
            {
                if (moodValue <= Thresholds[i].Threshold)
                {
                    return Thresholds[i];
                }
            }

            return Thresholds[Thresholds.Length - 1];
        }

		public MoodBand GetMoodBand(MoodName moodType)
		{
			for (int i = 0; i < Thresholds.Length; i++)
			{
				if (moodType == Thresholds[i].MoodType)
				{
					return Thresholds[i];
				}
			}
			// Null when no band has this MoodType.
			return null;
		}

		public int GetThreshold(MoodName moodType)
		{
			for (int i = 0; i < Thresholds.Length; i++)
			{
				if (moodType == Thresholds[i].MoodType)
				{
					return Thresholds[i].Threshold;
				}
			}

			// Returns 0 when no band has this MoodType, which cannot be told apart from a band
			// whose threshold really is 0.
			return 0;
		}

		public enum MoodName
        {
            ReallyBad = -1000,
            Bad = -500,
            Unhappy = -250,
            Neutral = 0,
            Content = 250,
            Good = 500,
            ReallyGood = 1000
        };

        [System.Serializable]
        public class MoodBand
        {
            public MoodName MoodType;
            public LocalizedString Name;
            public LocalizedString Description;
            public int Threshold = 0;
            public Sprite Icon;
            public float HasteModifier = 0f;
            public Color UIColor = Color.white;
            public int MinutesToStressExit = -1;
        };
    }
}
