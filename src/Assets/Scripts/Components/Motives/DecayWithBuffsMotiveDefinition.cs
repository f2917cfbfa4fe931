/*
 * Motive tuning whose value falls by DecayPerHour each game hour, can start from a time-of-day
 * curve, maps its fill percentage through IntensityCurve, and creates MotiveIntensityPairWithBuffs
 * trackers that apply the BuffTimes thresholds. When a tracker's value reaches Min, the tracker
 * calls ApplyMotiveDistress. That method queues DistressInteractionDef on the owner unless an
 * interaction of that definition type is already queued or the visible interaction has a higher
 * priority.
 */
using Assets.Scripts.Components.Interactions;
using Assets.Scripts.Components.Stats;
using Assets.Scripts.Interactions;
using Assets.Scripts.Service;
using UnityEngine;

namespace Assets.Scripts.Components.Motives
{
    [CreateAssetMenu(fileName = "MotiveName", menuName = "Sylador/Motive/WithDecay", order = 1)]

    public class DecayWithBuffsMotiveDefinition : MotiveDefinition
    {
        public int MinValue;
        public int MaxValue = 1;
        /// <summary>
        /// A value below Min, together with a non-empty StartValueBasedOnTime, selects the
        /// time-of-day start in GetStartingValue; the default -1 does this when MinValue is 0.
        /// </summary>
        public float StartingValue = -1;
        [Tooltip("Note this is relative to DECAY! So if something goes down over time, the number should be positive")]
        public float DecayPerHour = 1;

        public int StressExitStartValue = -1;
        public int WorkHardStressStartValue = -1;

        public AnimationCurve IntensityCurve;

        public bool DecayWhileInCombat;

        public BuffIntPair[] BuffTimes;
        public bool UsePercentageTimes;

        public Interaction.InteractionPriority DistressPushPriority = Interaction.InteractionPriority.MOTIVE_DISTRESS;

        public InteractionAssetDefinition DistressInteractionDef;

        const float kStartingValueVariance = 0.05f;

        public AnimationCurve StartValueBasedOnTime;

        public override int Min
        {
            get
            {
                return MinValue;
            }
        }
        public override int Max
        {
            get
            {
                return MaxValue;
            }
        }

        public override float GetStartingValue()
        {
            // The curve result plus a random jitter of up to ±0.05 is clamped to 0..1 and scaled
            // by Max. For example, a curve value of 0.6 at this hour, jitter +0.03 and Max 100
            // give 63. In every other case the base starting value is used.
            if (StartingValue < Min && StartValueBasedOnTime.length > 0)
            {
                var rand = UnityEngine.Random.Range(-kStartingValueVariance, kStartingValueVariance);
                return Mathf.Clamp(StartValueBasedOnTime.Evaluate(Services.DateTime.GetHourOfDay()) + rand, 0, 1) * Max;
            }

            return base.GetStartingValue();
        }

        public override float GetIntensity(float percentage)
        {
            return BaseIntensity * IntensityCurve.Evaluate(percentage);
        }

        public override MotiveIntensityPair CreateMotiveIntensityTracker(GameObject owner)
        {
            return new MotiveIntensityPairWithBuffs(owner, this);
        }

        public override float GetNextValue(float currentValue, float hourDelta)
        {
            // A positive DecayPerHour lowers the value over time: 80 with 1.5 hours elapsed at 4
            // per hour gives 74, and the tracker then clamps the result to its range.
            return currentValue - hourDelta * DecayPerHour;
        }

        public void ApplyMotiveDistress(GameObject owner)
        {
            if (DistressInteractionDef == null)
                return;

            var queue = owner.GetComponent<InteractionQueueComponent>();

            var intDefType = DistressInteractionDef.GetType();

            // The check uses the definition's runtime type, so any queued interaction built from
            // the same definition class blocks a second push.
            if (queue.HasInteractionWithDefinitionOfType(intDefType))
                return;

            // The push is skipped only while the visible interaction outranks
            // DistressPushPriority; an equal priority still allows it.
            if (queue.CurrentVisibleInteraction != null &&
                queue.CurrentVisibleInteraction.Priority > DistressPushPriority)
                return;

            // The owner is both the actor and the target of the distress interaction.
            var data = new InteractionData(owner, owner, DistressPushPriority);

            queue.Add(DistressInteractionDef.CreateAndSetupInstance(data), true);
        }
    }
}
