using UnityEngine;
using UnityEngine.EventSystems;
namespace Assets.Scripts.Service.Objectives.Definitions
{
    /// <summary>
    /// Checks the total number of members in the set factions against a count.
    /// </summary>
    public class FactionCountObjective : ObjectiveAssetDefinition
    {
        public FactionManager.FactionType[] FactionsToCheck;
        public int TotalCount;
        public ComparisonType Comparison;

		public override string GetLocalizedName()
		{
			return Localization.LocalizeString(this.Name, TotalCount);
		}

		public override string GetLocalizedDescription()
		{
			// this says we're counting the number of these objects in the faction
			return Localization.LocalizeString(this.Description, GetCountInFaction(), TotalCount);
		}

		private int GetCountInFaction()
		{
			int numFound = 0;
			foreach (var faction in FactionsToCheck)
			{
				numFound += Services.Factions.GetFactionMemberCount(faction);
			}

			return numFound;
		}

		public override bool IsMet(GameObject owner, BaseEventData eventData)
		{
			int numFound = GetCountInFaction();

			if (Comparison == ComparisonType.LessThanOrEqual && numFound <= TotalCount)
			{
				return true;
			}

			if (Comparison == ComparisonType.GreaterThanOrEqual && numFound >= TotalCount)
			{
				return true;
			}

			return false;
		}
	}
}
