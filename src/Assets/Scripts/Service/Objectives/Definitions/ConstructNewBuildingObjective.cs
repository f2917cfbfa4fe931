/*
 * Decides whether the object named by a placement event is an instance of one configured catalog
 * entry, and builds the objective's name and description by inserting that entry's localized name
 * or description.
 */
using Assets.Scripts.Components.Catalog;
using Assets.Scripts.Service.Events;
using UnityEngine;
using UnityEngine.EventSystems;
namespace Assets.Scripts.Service.Objectives.Definitions
{
	/// <summary>
	/// Checks to see if the placed object given by the event's ObjectId is the set building.
	/// </summary>
	[CreateAssetMenu(fileName = "NewObjective", menuName = "Catadel/Objective/ConstructNewBuildingObjective", order = 1)]
	public class ConstructNewBuildingObjective : ObjectiveAssetDefinition
    {
	    public CatalogInfo Building;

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
			var placeEventData = eventData as ObjectIdEventData;
			if (placeEventData == null)
				return false;

			var placedObject = Services.ObjectManager.GetObject(placeEventData.ObjectId);
			if (placedObject == null)
				return false;

			// Returns false for any event that is not ObjectIdEventData or whose id the object
			// manager cannot resolve; otherwise compares the placed object's catalog entry with
			// Building.
			return Services.Catalog.GetCatalog(placedObject) == Building;
		}
	}
}
