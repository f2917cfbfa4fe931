/*
 * Objective comparing town popularity from GetPopularity0To5 against a threshold, as at most or at
 * least per Comparison.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace Assets.Scripts.Service.Objectives.Definitions
{
    public class PopularityObjective : ObjectiveAssetDefinition
    {
        [Tooltip("A value 0 to 4")]
        public int PopularityThreshold = 3;
        public ComparisonType Comparison;
        public override bool IsMet(GameObject owner, BaseEventData eventData)
        {
            float popularity = Services.Town.GetPopularity0To5();

            // Because && binds tighter than ||, each comparison pairs with its own mode; a
            // popularity of 3.2 meets GreaterThanOrEqual at threshold 3.
            if (Comparison == ComparisonType.LessThanOrEqual && popularity <= PopularityThreshold || Comparison == ComparisonType.GreaterThanOrEqual && popularity >= PopularityThreshold)
            {
                return true;
            }
            return false;
        }

        public enum ComparisonType
        {
            LessThanOrEqual = 0,
            GreaterThanOrEqual = 1,
        }
    }
}
