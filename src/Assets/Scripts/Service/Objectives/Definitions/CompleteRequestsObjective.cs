using UnityEngine;
using UnityEngine.EventSystems;
namespace Assets.Scripts.Service.Objectives.Definitions
{
    /// <summary>
    /// Checks to see the number of requests fulfilled.
    /// </summary>
    [CreateAssetMenu(fileName = "NewObjective", menuName = "Catadel/Objective/CompleteRequestsObjective", order = 1)]
    public class CompleteRequestsObjective : ObjectiveAssetDefinition
    {
	    public int TotalCount;
        public ComparisonType Comparison;

		public override string GetLocalizedName()
		{
			return Localization.LocalizeString(this.Name, TotalCount);
		}

		public override string GetLocalizedDescription()
		{
			// this is safe for the TMPro Markup Tags that are opening, such as <b> or <color=#9C482F>
			// It won't stop what it is formatting at those tags, but to support format specifiers just after the tag,
			// like "<color={0}>", those are right-to-left sequential rendered and do not have priority like the left-to-right
			// processing in C#.
			var numRequests = Services.Objectives.NumRequestsFulfilled;
			return Localization.LocalizeString(this.Description, numRequests, TotalCount);
		}

		public override bool IsMet(GameObject owner, BaseEventData eventData)
		{
			int numRequests = Services.Objectives.NumRequestsFulfilled;

			if (Comparison == ComparisonType.LessThanOrEqual && numRequests <= TotalCount)
			{
				return true;
			}

			if (Comparison == ComparisonType.GreaterThanOrEqual && numRequests >= TotalCount)
			{
				return true;
			}

			return false;
		}
	}
}
