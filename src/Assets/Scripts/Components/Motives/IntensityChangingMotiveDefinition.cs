/*
 * Motive tuning with a tunable Min..Max range and no decay. Its intensity is BaseIntensity times
 * IntensityCurve evaluated at the tracker's fill percentage, so intensity changes only when
 * something else moves the value or the maximum.
 */
using UnityEngine;

namespace Assets.Scripts.Components.Motives
{
    [CreateAssetMenu(fileName = "MotiveName", menuName = "Sylador/Motive/IntensityChanging", order = 1)]

    public class IntensityChangingMotiveDefinition : MotiveDefinition
    {
        public int MinValue;
        public int MaxValue = 1;

        public AnimationCurve IntensityCurve;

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

        public override float GetIntensity(float percentage)
        {
            return BaseIntensity * IntensityCurve.Evaluate(percentage);
        }
    }
}
