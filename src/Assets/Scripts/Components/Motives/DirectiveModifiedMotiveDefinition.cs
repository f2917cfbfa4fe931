/*
 * Motive tuning whose intensity is BaseIntensity scaled by one of four multipliers, picked from
 * the town's current work directive. For example, BaseIntensity 2 under Relax with
 * IntensityMultiplierRelax 0.5 gives 1. The percentage argument is not used.
 */
using Assets.Scripts.Service;
using UnityEngine;

namespace Assets.Scripts.Components.Motives
{
    [CreateAssetMenu(fileName = "MotiveName", menuName = "Sylador/Motive/Direciive Linked", order = 1)]

    public class DirectiveModifiedMotiveDefinition : MotiveDefinition
    {
        /// <summary>
        /// These multipliers are set per asset; one left at 0 gives zero intensity under its
        /// directive.
        /// </summary>
        public float IntensityMultiplierDefault;
        public float IntensityMultiplierWorkHard;
        public float IntensityMultiplierTakeShelter;
        public float IntensityMultiplierRelax;

        public override float GetIntensity(float percentage)
        {
            // The multiplier stays 1 when there is no town service or the directive matches none
            // of the four cases, so BaseIntensity is returned unchanged.
            float multiplier = 1;

            if (Services.Town != null)
            {
                switch (Services.Town.CurrentWorkDirective)
                {
                    case TownManager.WorkDirective.Default:
                        multiplier = IntensityMultiplierDefault;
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

            return multiplier * BaseIntensity;
        }
    }
}
