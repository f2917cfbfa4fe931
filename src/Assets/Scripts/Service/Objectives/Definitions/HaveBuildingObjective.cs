/*
 * Treats the objective as met while the town's placed-object count for the configured building's
 * asset path is at least Count; the name and description embed that building's localized name or
 * description.
 */
using Assets.Scripts.Components.Catalog;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Localization;

namespace Assets.Scripts.Service.Objectives.Definitions
{
	/// <summary>
	/// Checks to see if the player owns the specified number of certain buildings.
	/// </summary>
	[CreateAssetMenu(fileName = "NewObjective", menuName = "Catadel/Objective/HaveBuildingObjective", order = 1)]
	public class HaveBuildingObjective : ObjectiveAssetDefinition
	{
		public CatalogInfo Building;
		public int Count;

		public override string GetLocalizedName()
		{
			return Localization.LocalizeString(this.Name, Localization.LocalizeString(Building.Name));
		}

		public override string GetLocalizedDescription()
		{
			return Localization.LocalizeString(this.Description, Localization.LocalizeString(Building.Description));
		}

		public override bool IsMet(GameObject owner, BaseEventData eventData)
		{
			// eventData is ignored, so the result depends only on the town's state when the check
			// runs.
			return Services.Town.GetPlacedObjectCount(Building.AssetPath) >= Count;
		}
	}
}
