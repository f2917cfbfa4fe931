/*
 * Per-owner runtime state for one motive. It holds the current value, a maximum that a linked stat
 * can override, and a reference to its MotiveDefinition, which supplies range, decay and
 * intensity. Start links stats and applies a zero-length update; later Update calls advance the
 * value through the tuning's GetNextValue. SetValue clamps every change to Min..overridden max,
 * and GetIntensity turns the value into a percentage and asks the tuning for an intensity. Freeze
 * flags can pin the value or the intensity.
 */
using Assets.Scripts.Components.Stats;
using Assets.Scripts.Service.Persistence;
using UnityEngine;

namespace Assets.Scripts.Components.Motives
{
    [PersistedClass]
    public class MotiveIntensityPair
    {
        protected TuningDefinitionRef mTuning;
        private float mValue;
        /// <summary>
        /// Starts as the tuning's Max and is replaced by OverrideMaxValue when a linked stat
        /// applies.
        /// </summary>
        private float mMaxValueWithOverride;
        protected GameObjectRef mOwnerRef;

        protected enum FreezeType
        {
            None,
            FrozenAtMin,
            FrozenAtMax
        }

        /// <summary>
        /// Marked NotPersisted; in a newly constructed pair both freeze states start as None, the
        /// enum's first member.
        /// </summary>
        [NotPersisted]
        protected FreezeType mIntensityFreezeType;
        [NotPersisted]
        protected FreezeType mValueFreezeType;

        /// <summary>
        /// False when there is no tuning reference or the reference cannot be resolved.
        /// </summary>
        public bool IsValidOnLoad { get { return mTuning != null && mTuning.IsValidOnLoad(); } }

        public MotiveDefinition Tuning { get { return mTuning.GetTuning<MotiveDefinition>(); } }
        public float Value { get { return mValue; } }
        public float MaxValueWithOverride { get { return mMaxValueWithOverride; } }

        public MotiveIntensityPair(GameObject owner, MotiveDefinition tuning)
        {
            mOwnerRef = new GameObjectRef(owner);
            mTuning = new TuningDefinitionRef(tuning);
            mValue = tuning.GetStartingValue();
            mMaxValueWithOverride = Tuning.Max;
        }

        public virtual void Start(GameObject owner)
        {
            // Repairs a missing owner reference with the owner passed in, because the stat lookup
            // goes through mOwnerRef.
            if (mOwnerRef == null)
            {
                Debug.Log("Owner ref was null for move tuning. trying to fix it up");
                mOwnerRef = new GameObjectRef(owner);
            }
            // Recomputes the linked-stat maximum first. Update(0) then advances nothing but runs
            // the value back through SetValue, which clamps it and lets subclasses refresh effects
            // tied to the value. The value is left untouched when it is frozen.
            OnStatsChanged();
            Update(0);
        }

        public void OnStatsChanged()
        {
            var tuning = Tuning;

            if (tuning.LinkedStat != StatType.UNDEFINED)
            {
                var statComp = GetOwnerStatComp();

                if(statComp != null)
                {
                    var statData = statComp.GetStatData(tuning.LinkedStat);
                    if (statData != null)
                    {
                        ProcessLinkedStat(statData, tuning);
                    }
                }
            }
        }

        protected virtual void ProcessLinkedStat(StatData linkedStat, MotiveDefinition tuning)
        {
            // The current fill fraction is kept, as OverrideMaxValue rescales the value to the new
            // maximum.
            OverrideMaxValue(linkedStat.Value * tuning.StatMultiplier);
        }

        /// <summary>
        /// Returns null when neither lookup finds stats; OnStatsChanged then treats the motive as
        /// having no linked stat.
        /// </summary>
        private StatisticComponent GetOwnerStatComp()
        {
            var owner = mOwnerRef.Get();
            var comp = owner.GetComponent<StatisticComponent>();
            // If it's null, try getting it off of CharacterInstance
            if(comp == null)
            {
                var charInst = owner.GetComponent<CharacterInstanceComponent>();
                if(charInst != null)
                {
                    comp = charInst.Stats;
                }
            }
            return comp;
        }

        public float GetCurrentValuePercentage()
        {
            // Divides the value by (max − Min) and clamps the result to 0..1. For example, value
            // 30, max 60 and Min 0 give 0.5. A range of zero or less gives 1.
            return Mathf.Clamp(MaxValueWithOverride - Tuning.Min > 0 ? mValue / (mMaxValueWithOverride - Tuning.Min) : 1, 0, 1);
        }

        public void OverrideMaxValue(float newMaxValue)
        {
            // Keeps the same fill fraction across a change of maximum: 0.5 of an old maximum of 60
            // becomes 50 when the maximum becomes 100. SetValue then clamps the result.
            var currentPercentage = GetCurrentValuePercentage();

            mMaxValueWithOverride = newMaxValue;

            float newValue = currentPercentage * mMaxValueWithOverride;

            SetValue(newValue);
        }

        public virtual void Update(float hourDelta)
        {
            if(mValueFreezeType == FreezeType.None)
            {
                SetValue(Tuning.GetNextValue(mValue, hourDelta));
            }
        }

        public void ChangeValue(float change)
        {
            SetValue(mValue + change);
        }

        public virtual void SetValue(float newValue)
        {
            // The lower bound comes from the tuning and the upper bound is the overridden maximum.
            // With Min 0 and max 100, 130 becomes 100 and −5 becomes 0.
            mValue = Mathf.Clamp(newValue, Tuning.Min, mMaxValueWithOverride);
        }

        public virtual bool IsInStressExitRange()
        {
            return false;
        }

        public float GetIntensity()
        {
            float normalizedMax = MaxValueWithOverride - Tuning.Min;

            float valueToUse = mValue;

            if(mIntensityFreezeType == FreezeType.FrozenAtMin)
            {
                valueToUse = Tuning.Min;
            }
            else if(mIntensityFreezeType == FreezeType.FrozenAtMax)
            {
                // Frozen values use Tuning.Min or Tuning.Max rather than the overridden maximum,
                // so a frozen-at-max percentage is 1 only when the overridden maximum equals
                // Tuning.Max.
                valueToUse = Tuning.Max;
            }

            // For example, value 25, Min 0 and max 100 give 0.25. When the range is zero or less,
            // the raw value is passed instead of a fraction.
            float percentage = normalizedMax > 0 ?
                (valueToUse - Tuning.Min) / (MaxValueWithOverride - Tuning.Min) : valueToUse;
 
            float intensity = Tuning.GetIntensity(percentage);

            return intensity;
        }

        public void FreezeIntensity(bool isMax)
        {
            mIntensityFreezeType = isMax ? FreezeType.FrozenAtMax : FreezeType.FrozenAtMin;
        }

        public void UnfreezeIntensity()
        {
            mIntensityFreezeType = FreezeType.None;
        }

        public void FreezeValue(bool isMax)
        {
            mValueFreezeType = isMax ? FreezeType.FrozenAtMax : FreezeType.FrozenAtMin;
        }

        public void UnfreezeValue()
        {
            mValueFreezeType = FreezeType.None;
        }

        /// <summary>
        /// Copies only the value and both freeze states; the tuning, the owner and the overridden
        /// maximum stay as they are.
        /// </summary>
        public void Copy(MotiveIntensityPair other)
        {
            mValue = other.mValue;
            mValueFreezeType = other.mValueFreezeType;
            mIntensityFreezeType = other.mIntensityFreezeType;
        }

        public virtual void OnDestroy()
        {
            // MotiveIntensityPairWithBuffs removes its buffs before calling this, because it needs
            // the owner reference to do so.
            mOwnerRef = null;
        }
    }
}
