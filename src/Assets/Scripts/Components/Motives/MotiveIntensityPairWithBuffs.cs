/*
 * Tracker for DecayWithBuffsMotiveDefinition motives. Besides the base clamping, each SetValue
 * refreshes the owner's buffs from the tuning's BuffTimes thresholds and, once the value has
 * reached Min, asks the tuning to queue its distress interaction. Decay pauses during combat
 * unless the tuning allows it, and stress-exit checks read a threshold chosen by the town's work
 * directive. OnDestroy removes the owner's BuffTimes buffs.
 */
using Assets.Scripts.Components.Interactions;
using Assets.Scripts.Components.Tuning;
using Assets.Scripts.Service;
using Assets.Scripts.Service.Persistence;
using UnityEngine;

namespace Assets.Scripts.Components.Motives
{
    [PersistedClass]
    public class MotiveIntensityPairWithBuffs : MotiveIntensityPair
    {
        public MotiveIntensityPairWithBuffs(GameObject owner, DecayWithBuffsMotiveDefinition tuning) : base(owner, tuning)
        {
            if(tuning.DesireType == Motive.ENERGY && TraitComponent.HasTrait(owner, Trait.TraitType.Nocturnal))
            {
                float startingValue = MaxValueWithOverride;
                // Nocturnal energy starts mirrored around three quarters of the maximum. With max
                // 100, a starting value of 60 becomes 100 − (60 − 75) = 115, clamped to 100, and a
                // start of 90 becomes 85.
                SetValue(startingValue - (Value - 0.75f * startingValue));
            }
        }

        protected DecayWithBuffsMotiveDefinition DecayTuning { get { return mTuning.GetTuning<DecayWithBuffsMotiveDefinition>(); } }

        public override void Update(float hourDelta)
        {
            // Returning before base.Update leaves the value, and so the buffs, unchanged for this
            // tick.
            if (!DecayTuning.DecayWhileInCombat && Services.Combat.IsInCombat(mOwnerRef.Get()))
                return;                

            base.Update(hourDelta);
        }

        public override bool IsInStressExitRange()
        {
            // With both thresholds at their default of -1 and a Min of 0 or above, the clamped
            // value can never be in range.
            if (Services.Town.CurrentWorkDirective == TownManager.WorkDirective.WorkHard)
                return Value <= DecayTuning.WorkHardStressStartValue;
            else
                return Value <= DecayTuning.StressExitStartValue;
        }

        public override void OnDestroy()
        {
            if (mOwnerRef != null)
            {
                var decayTuning = DecayTuning;

                var owner = mOwnerRef.Get();

                // Runs only with a live owner and a BuffTimes list; entries without a buff asset
                // are skipped.
                if (owner != null && decayTuning.BuffTimes != null)
                {
                    // Remove any buffs added
                    var buffComp = owner.GetComponent<BuffComponent>();

                    foreach (var check in decayTuning.BuffTimes)
                    {
                        if (check.Buff != null)
                        {
                            buffComp.RemoveBuff(check.Buff.AssetPath);
                        }
                    }
                }
            }
            base.OnDestroy();
        }

        public override void SetValue(float newValue)
        {
            base.SetValue(newValue);

            var decayTuning = DecayTuning;

            var statComp = mOwnerRef.Get();

            // The base value has already been set at this point; only the buff refresh and the
            // distress check are skipped.
            if (statComp == null)
            {
                Debug.LogError("Owner is null in SetValue for a motiveintensity pair. what?");
                return;
            }

            if(decayTuning.BuffTimes != null && decayTuning.BuffTimes.Length > 0)
            {
                // Percentage mode compares the value on a 0..100 scale against each threshold:
                // value 30 with max 120 compares as 25.
                float valueToCompare = decayTuning.UsePercentageTimes ? Value * 100f / MaxValueWithOverride : Value;

                var buffComp = statComp.GetComponent<BuffComponent>();
                // Make sure we're up to date
                for (int i = 0; i < decayTuning.BuffTimes.Length; i++)
                {
                    var curBuff = decayTuning.BuffTimes[i];
                    // Each entry's band runs from its own Value up to, but not including, the
                    // previous entry's Value, and the first entry has no upper bound. For example,
                    // thresholds 75, 40, 0 and value 50 add only the 40 buff: 75 fails the lower
                    // bound, and 0 fails the upper bound.
                    var nextBuff = i > 0 ? decayTuning.BuffTimes[i - 1] : null;
                    if (curBuff.Buff != null)
                    {
                        // If our stat is below it, make sure we display the correct buffs.
                        // Can't just always add it, as we may have already met the threshold, which would check against the one below it
                        // (Which would result in yellowing future stats)
                        if (valueToCompare >= curBuff.Value)
                        {
                            // It's also possible that our val is greater than this but less than the one lower
                            // (the addition is basically 1 way)
                            if (nextBuff == null || valueToCompare < nextBuff.Value)
                            {
                                buffComp.AddBuff(curBuff.Buff);
                                continue;
                            }
                        }
                        // Reached for every entry whose band does not hold the value, whether the
                        // value lies above or below that band.
                        buffComp.RemoveBuff(curBuff.Buff.AssetPath);
                    }
                }
            }

            // Uses the clamped value, so each SetValue while the value sits at Min tries again;
            // ApplyMotiveDistress blocks duplicate interactions.
            if (Value <= Tuning.Min)
            {
                decayTuning.ApplyMotiveDistress(statComp);
            }
        }
    }
}
