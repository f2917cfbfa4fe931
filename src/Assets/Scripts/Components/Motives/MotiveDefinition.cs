/*
 * Base motive tuning asset: a constant motive whose Min, Max, starting value and intensity all
 * equal BaseIntensity, and whose value does not change over time. Subclasses override these
 * members to add ranges, decay or curves, and they override CreateMotiveIntensityTracker to choose
 * the tracker class.
 */
using Assets.Scripts.Components.Stats;
using UnityEngine;

namespace Assets.Scripts.Components.Motives
{
    [CreateAssetMenu(fileName = "MotiveName", menuName = "Sylador/Motive/Simple", order = 1)]

    public class MotiveDefinition : Tuning.AssetTuningDefinition
    {
        public Motive DesireType;
        public int BaseIntensity = 1;
        /// <summary>
        /// Multiplies the linked stat's value to give the tracker's overridden maximum; for
        /// example, stat 5 with multiplier 20 makes the maximum 100. It has no effect when
        /// LinkedStat is UNDEFINED.
        /// </summary>
        public int StatMultiplier = 1;

        public StatType LinkedStat;

        public virtual int Min { get { return BaseIntensity; } }
        public virtual int Max { get { return BaseIntensity; } }

        public virtual float GetStartingValue()
        {
            return BaseIntensity;
        }

        public virtual float GetNextValue(float currentValue, float hourDelta)
        {
            return currentValue;
        }

        public virtual float GetIntensity(float percentage)
        {
            return BaseIntensity;
        }

        public virtual MotiveIntensityPair CreateMotiveIntensityTracker(GameObject owner)
        {
            return new MotiveIntensityPair(owner, this);
        }
    }
}
