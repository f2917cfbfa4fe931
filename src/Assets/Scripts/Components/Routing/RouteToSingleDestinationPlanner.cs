/*
 * Routes to one fixed position, stopping within the given stop distance, and passes the optional
 * turnTo object and this planner as callback to the routing component. SetDestination is called
 * before ExecuteRoute, and a non-null turnTo is also what the base class reserves.
 */
using UnityEngine;

namespace Assets.Scripts.Components.Routing
{
	public class RouteToSingleDestinationPlanner : RoutePlanner
	{
		private Vector3 mDestinationPosition;
		private float mStopDistance;

		public void SetDestination(Vector3 destinationPosition, float stopDistance)
		{
			SetDestination(destinationPosition, null, stopDistance);
		}

		public void SetDestination(Vector3 destinationPosition, GameObject turnTo, float stopDistance)
		{
			mDestinationPosition = destinationPosition;
			mCurrentRouteDestination = turnTo;
			mStopDistance = stopDistance;
		}

		protected override void SelectDestinationAndRequestRoute()
		{
			mRoutingComponent.RouteToLocation(mDestinationPosition, mStopDistance, mCurrentRouteDestination, this);
		}
	}
}
