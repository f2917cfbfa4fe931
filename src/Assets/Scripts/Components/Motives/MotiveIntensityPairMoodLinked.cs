/*
 * Tracker for mood-linked motives. When stats change, it resets the maximum to the tuning's Max
 * and then sets the value directly to the linked stat's value, so the motive mirrors the stat
 * instead of scaling its maximum by StatMultiplier.
 */
using Assets.Scripts.Components.Stats;
using Assets.Scripts.Components.Tuning;
using Assets.Scripts.Service;
using Assets.Scripts.Service.Persistence;
using UnityEngine;

namespace Assets.Scripts.Components.Motives
{
    [PersistedClass]
    public class MotiveIntensityPairMoodLinked : MotiveIntensityPair
    {
        public MotiveIntensityPairMoodLinked(GameObject owner, MotiveDefinition tuning) : base(owner, tuning)
        {
        }

        protected override void ProcessLinkedStat(StatData linkedStat, MotiveDefinition tuning)
        {
            OverrideMaxValue(tuning.Max);
            SetValue(linkedStat.Value);
        }    
    }
}
