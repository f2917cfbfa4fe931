/*
 * Objective comparing the fulfilled-character count from the objectives service with TotalCount,
 * as at most or at least depending on Comparison. The description shows the current count next to
 * the target.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace Assets.Scripts.Service.Objectives.Definitions
{
    [CreateAssetMenu(fileName = "NewObjective", menuName = "Catadel/Objective/PermanentResidencyObjective", order = 1)]
    public class PermanentResidencyObjective : ObjectiveAssetDefinition
    {
        public int TotalCount;
        public ComparisonType Comparison;

        public override string GetLocalizedName()
        {
            return Localization.LocalizeString(Name, TotalCount);
        }

        public override string GetLocalizedDescription()
        {
            return Localization.LocalizeString(Description, GetPermanentResidentCount(), TotalCount);
        }

        private int GetPermanentResidentCount()
        {
            return Services.Objectives.NumCharactersFulfilled;
        }

        public override bool IsMet(GameObject owner, BaseEventData eventData)
        {
            int permaCount = GetPermanentResidentCount();

            // Example: TotalCount 10 with GreaterThanOrEqual is met at 10 or more; any Comparison
            // value other than these two returns false.
            if (Comparison == ComparisonType.LessThanOrEqual && permaCount <= TotalCount)
            {
                return true;
            }
            else if (Comparison == ComparisonType.GreaterThanOrEqual && permaCount >= TotalCount)
            {
                return true;

            }

            return false;
        }
    }
}
