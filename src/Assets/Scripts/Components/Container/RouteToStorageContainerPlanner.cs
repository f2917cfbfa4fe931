/*
 * Collects every non-null container from the inventory manager that allows the planner's item type
 * as a candidate destination. Each candidate is scored by squared distance from the actor, or from
 * an object set through SetDistanceRelativeTo, and every destination uses a fixed stop distance of
 * 2.0.
 */
using Assets.Scripts.Components.Routing;
using Assets.Scripts.Service;
using System.Collections.Generic;
using UnityEngine;
namespace Assets.Scripts.Components.Container
{
	public class RouteToStorageContainerPlanner : RouteToBestDestinationPlanner
	{
		private InventoryItemType mItemType;
		private GameObject mDistanceRelativeTo;
		public RouteToStorageContainerPlanner(InventoryItemType itemType)
		{
			mItemType = itemType;
		}

		protected override float GetStopDistance(GameObject destination)
		{
			return 2.0f;
		}

		public void SetDistanceRelativeTo(GameObject relative)
		{
			mDistanceRelativeTo = relative;
		}

		protected override float GetScore(GameObject actor, GameObject destination)
		{
			// The fallback is chosen on each call, so with no relative object set, or after
			// setting it back to null, distance is measured from the actor.
			GameObject relativeTo = mDistanceRelativeTo != null ? mDistanceRelativeTo : actor;
			// Squared distance keeps the same ordering as true distance without a square root;
			// e.g. a container 3 units away scores 9.
			return (destination.transform.position - relativeTo.transform.position).sqrMagnitude;
		}

		public override IEnumerable<GameObject> GetPossibleDestinations(GameObject actor)
		{
			var possibleDestinations = new List<GameObject>();

			var containers = Services.InventoryManager.GetContainers();
			foreach (ContainerComponent container in containers)
			{
				// A null entry is logged and skipped, so IsAllowed is never called on it.
				if (container == null)
				{
					Debug.LogError("somehow container ended up in get containers but it is null");
					continue;
				}

				if (container.IsAllowed(mItemType))
				{
					possibleDestinations.Add(container.gameObject);
				}
			}

			return possibleDestinations;
		}
	}
}
