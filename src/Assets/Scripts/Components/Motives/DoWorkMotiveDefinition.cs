/*
 * Motive tuning tied to the character's mood. Its range is the global mood range from MoodTuning,
 * and its trackers are MotiveIntensityPairMoodLinked, which copy the linked stat's value in
 * directly. Intensity is BaseIntensity times IntensityCurve at the fill percentage, scaled by a
 * multiplier chosen from the town's work directive.
 */
using Assets.Scripts.Components.Interactions;
using Assets.Scripts.Components.Stats;
using Assets.Scripts.Service;
using UnityEngine;

namespace Assets.Scripts.Components.Motives
{
    [CreateAssetMenu(fileName = "MotiveName", menuName = "Sylador/Motive/MoodLinked", order = 1)]

    public class DoWorkMotiveDefinition : MotiveDefinition
    {
        public AnimationCurve IntensityCurve;

        [Tooltip("Extra multiplier applied to intensity when town is in WorkHard mode")]
        public float IntensityMultiplierWorkHard = 2f;
        /// <summary>
        /// TakeShelter and Relax have no default in code, so leaving them at 0 makes the motive's
        /// intensity zero under those directives.
        /// </summary>
        public float IntensityMultiplierTakeShelter;
        public float IntensityMultiplierRelax;

        public override int Min
        {
            get
            {
                return MoodTuning.sMinMoodValue;
            }
        }
        public override int Max
        {
            get
            {
                return MoodTuning.sMaxMoodValue;
            }
        }


        public override float GetIntensity(float percentage)
        {
            float multiplier = 1f;

            if (Services.Town != null)
            {
                switch (Services.Town.CurrentWorkDirective)
                {
                    case TownManager.WorkDirective.Default:
                        // The Default directive is fixed at 1, while the other directives read
                        // tunable multipliers.
                        multiplier = 1;
                        break;
                    case TownManager.WorkDirective.WorkHard:
                        multiplier = IntensityMultiplierWorkHard;
                        break;
                    case TownManager.WorkDirective.TakeShelter:
                        multiplier = IntensityMultiplierTakeShelter;
                        break;
                    case TownManager.WorkDirective.Relax:
                        multiplier = IntensityMultiplierRelax;
                        break;
                }
            }

            // For example, BaseIntensity 3, a curve value of 0.4 at this percentage and the
            // WorkHard multiplier 2 give 2.4.
            return multiplier * BaseIntensity * IntensityCurve.Evaluate(percentage);
        }

        public override MotiveIntensityPair CreateMotiveIntensityTracker(GameObject owner)
        {
            return new MotiveIntensityPairMoodLinked(owner, this);
        }
    }
}
