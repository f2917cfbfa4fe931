/*
 * Routes the actor to the lowest-scoring candidate from GetPossibleDestinations, using the
 * inherited radial-slot planner, and moves on to other candidates when one fails. OnRouteStopped
 * counts failed tries for the current object and its radial slots. When either limit is reached,
 * the object's instance id is ignored and selection runs again. This continues until
 * kMaxObjectsToTry objects have failed. ExecuteRoute resets the counters, but not the ignore set.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Scripts.Components.Routing
{
	/// <summary>
	/// Picks the best scoring object from GetPossibleDestinations and routes to a radial position around it.
	/// Objects that could not be reached are ignored when selecting again.
	/// </summary>
	public abstract class RouteToBestDestinationPlanner : RouteToRadiusDestinationPlanner
	{
		/// <summary>
		/// Instance ids are only ever added here, so an ignored object stays ignored across later
		/// ExecuteRoute runs.
		/// </summary>
		private HashSet<int> mIgnoredGameObjects = new HashSet<int>();

		/// <summary>
		/// How many attempts will be made to reach the same object, once the object is known to be unreachable 
		/// it will not be tried again.
		/// </summary>
		private const int kMaxTriesPerObject = 3;

		/// <summary>
		/// Tries on the current object, and objects abandoned in this run; both are reset by
		/// ExecuteRoute.
		/// </summary>
		private int mNumTriesThisObject = 0;
		private int mNumTriedObjects = 0;

		private const int kMaxObjectsToTry = 5;

		public abstract IEnumerable<GameObject> GetPossibleDestinations(GameObject actor);

		public void ForceIgnoreObject(int id)
		{
			mIgnoredGameObjects.Add(id);
		}

		protected virtual float GetScore(GameObject actor, GameObject destination)
		{
			// Squared distance avoids a square root, and lower wins: a score of 4 (2 units away)
			// beats 9 (3 units away).
			return (destination.transform.position - actor.transform.position).sqrMagnitude;
		}

		protected virtual float GetStopDistance(GameObject destination)
		{
			return 1.5f;
		}

		public override IEnumerator ExecuteRoute(IRoutePlanOwner owner, RoutingComponent routingComponent,
			ReferenceListComponent.ReferenceType reservationType)
		{
			mNumTriedObjects = 0;
			mNumTriesThisObject = 0;
			mCurrentDestinationIndex = 0;
			return base.ExecuteRoute(owner, routingComponent, reservationType);
		}

		protected override void SelectDestinationAndRequestRoute()
		{
			mCurrentRouteDestination = null;
			float bestScore = float.MaxValue;
			GameObject scoreResult = null;
			foreach (GameObject go in GetPossibleDestinations(mRoutingComponent.gameObject))
			{
				if (go != null && !mIgnoredGameObjects.Contains(go.GetInstanceID()))
				{
					float score = GetScore(mRoutingComponent.gameObject, go);
					if (score < bestScore)
					{
						bestScore = score;
						scoreResult = go;
					}
				}
			}

			if (scoreResult == null)
			{
				// Saturating the counters makes the following OnRouteStopped push mNumTriedObjects
				// past kMaxObjectsToTry, so the route ends as failed instead of reselecting.
				mNumTriedObjects = kMaxObjectsToTry;
				mNumTriesThisObject = kMaxTriesPerObject;
				OnRouteStopped(RoutingComponent.RouteStopReason.CouldNotReachDestination);
				return;
			}
			
			mCurrentRouteDestination = scoreResult;
			SetDestination(scoreResult);
			GenerateDestinations();
			// If no radial slot can be chosen, this counts as one failed try on the object.
			if (!SelectCurrentRadialDestinationIndex())
			{
				OnRouteStopped(RoutingComponent.RouteStopReason.CouldNotReachDestination);
			}
		}

		public override void OnRouteStopped(RoutingComponent.RouteStopReason reason)
		{
			// Every stop counts as a try and advances to the next radial slot, even on success.
			mNumTriesThisObject++;
			mCurrentDestinationIndex++;
			ReleaseDestination();
			switch (reason)
			{
				case RoutingComponent.RouteStopReason.Success:
					mRouteStatus = RouteStatus.RoutedToDestination;
					break;
				case RoutingComponent.RouteStopReason.CouldNotReachDestination:
					// With three radial slots, the third failure hits both limits at once; the
					// object is ignored and the counters restart for the next one.
					if (mNumTriesThisObject >= kMaxTriesPerObject || mCurrentDestinationIndex >= mDestinationsToTry.Count)
					{
						mNumTriedObjects++;
						if (mCurrentRouteDestination != null)
						{
							mIgnoredGameObjects.Add(mCurrentRouteDestination.GetInstanceID());
						}

						mCurrentDestinationIndex = 0;
						mNumTriesThisObject = 0;
						mCurrentRouteDestination = null;
					}

					if (mNumTriedObjects >= kMaxObjectsToTry)
					{
						mRouteStatus = RouteStatus.RouteFailed;
					}
					else
					{
						mRouteStatus = RouteStatus.Requested;
						// Selection can call OnRouteStopped recursively and change mRouteStatus,
						// so the reservation is made only if a route is still requested.
						SelectDestinationAndRequestRoute();
						if (mRouteStatus == RouteStatus.Requested)
						{
							ReserveDestination();
						}
					}

					break;
				case RoutingComponent.RouteStopReason.Cancelled:
					mCurrentRouteDestination = null;
					mRouteStatus = RouteStatus.RouteFailed;
					break;
				default:
					Debug.LogError("Unsported route stop reason " + reason);
					break;
			}

			// The owner is told only of a final result, not while a replacement route is pending.
			if (mRouteStatus != RouteStatus.Requested && mOwner != null) mOwner.OnRouteStatusChanged();
		}

		public void Clear()
		{
			mRoutingComponent = null;
		}
	}
}
