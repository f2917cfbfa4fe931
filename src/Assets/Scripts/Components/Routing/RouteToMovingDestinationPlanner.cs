/*
 * Chases a destination object that may move, using the radius planner's ring of candidate points.
 * ChaseDestination sets the object, ring radii, spacing and the optional callbacks, and is called
 * before ExecuteRoute, which builds the candidates from them. Each frame,
 * WaitUntilRouteStatusChanges measures the distance to the requested point. Once within the
 * constant-adjustment distance, it regenerates the candidates and retargets to the one closest to
 * the actor. After that, it keeps re-aiming at the moving object plus a stored offset until it is
 * within 0.1 of the point, then forces success. At each check interval it cancels if the validity
 * callback fails; otherwise it runs the periodic callback and may re-aim.
 */
using Assets.Scripts.Service;
using UnityEngine;

namespace Assets.Scripts.Components.Routing
{
	/// <summary>
	/// Used when we want to chase something that might possibly move around. Checks periodically iff the destination
	/// has reported having moved and, if so, and it's still a valid destination, corrects course. If the dest becomes
	/// invalid, this stops chasing.
	/// </summary>
	public class RouteToMovingDestinationPlanner : RouteToRadiusDestinationPlanner
	{
		public const float kDefaultCheckDestinationInterval = 2f;
		public const float kCheckDestinationIntervalFast = 0.5f;
		public const float kDistanceToDestPointForSuccess = 0.1f;

		/// <summary>
		/// Spacing is a fraction of a full turn, so 0.14 gives steps of about 0.88 radians, which
		/// is eight points per full ring.
		/// </summary>
		private const float kChaseSpacing = 0.14f;
		private const float kChaseStep = 1f;

		private bool mHasCalledApproach = false;
		
		/// <summary>
		/// This is in game minutes and is converted to ticks only in ChaseDestination, so a change
		/// takes effect on the next chase.
		/// </summary>
		private float mCheckDestinationValidIntervalMinutes = kDefaultCheckDestinationInterval;
		//the amount of time between checking if the destination is valid 
		private long mLastCheckTime = 0;
		private long mCheckDestinationValidIntervalTicks = 0;

		private IsDestinationStillValid mValidCheck;
		private PeriodicCallback mPeriodicCallback;

		private float mDistanceToDest = float.PositiveInfinity;
		private float mDistanceBeforeConstantAdjustment;
		private Vector3 mOffsetFromDestination = Vector3.zero;

		private bool mCheckYPositionBelow = false;

		public void SetCheckDestinationInterval(float intervalInMinutes)
		{
			mCheckDestinationValidIntervalMinutes = intervalInMinutes;
		}

		public void SetCheckYPosition(bool checkBelow)
		{
			mCheckYPositionBelow = checkBelow;
		}
		
		public void ChaseDestination(GameObject destination, float minDistance, float maxDistance, 
			float constantAdjustmentDistance = 0, IsDestinationStillValid validCheck = null, PeriodicCallback periodicCallback = null, 
			float startAngle = 0, float endAngle = 2*Mathf.PI)
		{
			// The default of 2 minutes becomes 120000 ticks, and the fast 0.5 becomes 30000.
			mCheckDestinationValidIntervalTicks = (long) (mCheckDestinationValidIntervalMinutes *
			                                              60000f);
			mLastCheckTime = Services.DateTime.GameTicksElapsed;
			mValidCheck = validCheck;
			mPeriodicCallback = periodicCallback;
			mDistanceBeforeConstantAdjustment = constantAdjustmentDistance;
			SetDestination(destination);
			SetRadialRouteParameters(minDistance, maxDistance, kChaseSpacing, kChaseStep, startAngle, endAngle);
			mHasCalledApproach = false;
			mDistanceToDest = float.PositiveInfinity;
		}

		public override bool IsValidPosition(Vector3 possibleDestPos, out Vector3 hitPos, bool checkLineOfSight = false)
		{
			bool isValidBase = base.IsValidPosition(possibleDestPos, out hitPos, checkLineOfSight);
			// When the base test fails and below-checking is on, a routable hit at or below the
			// point is accepted as is, without the base's min/max radius test on the hit position.
			if (!isValidBase && mCheckYPositionBelow 
			                 && TerrainService.GetClosestRoutablePositionAtOrBelow(possibleDestPos, out hitPos, mAllowedAreaMask))
			{
				return true;
			}

			return isValidBase;
		}

		private void UpdateIfDestinationMoved()
		{
			Vector3 newPosition = mCurrentRouteDestination.transform.position;
			float distanceBetween = Vector3.Distance(newPosition, mRoutingComponent.transform.position);
			
			mPeriodicCallback?.Invoke(mRoutingComponent.gameObject, mCurrentRouteDestination, distanceBetween);
			
			// Before the approach step, re-aiming happens only with the tuned chance. It recentres
			// on the object's current position and applies the same offset, so the target keeps
			// its place relative to the object.
			if (!mHasCalledApproach && Random.value <= GlobalGameData.Tuning.RouteChaseRecalculateChance)
			{
				mCenter = newPosition;
				var possibleDest = mCenter + mOffsetFromDestination;
				if (IsValidPosition(possibleDest, out var safePos, false))
				{
					mRoutingComponent.UpdateDestinationWithoutCancellingRoute(safePos);
				}
			}
		}

		protected override void SelectDestinationAndRequestRoute()
		{
			base.SelectDestinationAndRequestRoute();

			var dest = mRoutingComponent.RequestedDestination;
			// This records where the chosen point sits relative to the centre, so later re-aims
			// can apply the same offset to a moved centre.
			mOffsetFromDestination = dest - mCenter;
		}

		private void OnApproachDestination()
		{
			RegenerateDestinationPositions();
		}

		/// <summary>
		/// Rebuilds the candidates around the object's current centre and switches the running
		/// route to the nearest one without cancelling it. If no candidate is valid, the route
		/// keeps its old destination.
		/// </summary>
		private void RegenerateDestinationPositions()
		{
			GenerateDestinations();
			mCurrentDestinationIndex = 0;
			if (mCurrentDestinationIndex < mDestinationsToTry.Count)
			{
				SortDestinationsBasedOnPreference(DestinationSortPreference.ClosestToActor);
				// Assignment from the list would be kind of confusing, as the list resorts itself on indexing, but we KNOW because we selected .ClosestToActor
				// that this is the closest destination
				var newDest = mDestinationsToTry[mCurrentDestinationIndex];
				mOffsetFromDestination = newDest - mCenter;
				mRoutingComponent.UpdateDestinationWithoutCancellingRoute(newDest);
			}
		}

		/// <summary>
		/// Checks if destination is valid using user provided callback. Without a callback chasing continues.
		/// </summary>
		private bool ShouldStopChasing()
		{
			if (mValidCheck != null && !mValidCheck(mRoutingComponent.gameObject, mCurrentRouteDestination))
			{
				return true;
			}
			return false;
		}

		public override bool WaitUntilRouteStatusChanges()
		{
			if (mCurrentRouteDestination == null)
			{
				mRoutingComponent.CancelRoute();
			}
			else
			{
				var currentTime = Services.DateTime.GameTicksElapsed;
				var dest = mRoutingComponent.RequestedDestination;
				mDistanceToDest = Vector3.Distance(mRoutingComponent.transform.position, dest);
				// For example, with an adjustment distance of 1.5, a sim 1.2 from its point
				// regenerates candidates once, and from then on it only takes the branch below.
				if (mDistanceToDest <= mDistanceBeforeConstantAdjustment && !mHasCalledApproach)
				{
					OnApproachDestination();
					mHasCalledApproach = true;
				}
				else if (mHasCalledApproach)
				{
					if (mDistanceToDest < kDistanceToDestPointForSuccess)
					{
						// Within 0.1 of the point, the route ends as a success at the sim's
						// current position.
						mRoutingComponent.UpdateDestinationWithoutCancellingRoute(mRoutingComponent.transform.position);
						mRoutingComponent.ForceSuccessStop();
					}
					else if (Random.value <= GlobalGameData.Tuning.RouteChaseRecalculateChance)
					{
						mCenter = mCurrentRouteDestination.transform.position;
						var possibleDest = mCenter + mOffsetFromDestination;
						if (IsValidPosition(possibleDest, out var safePos, false))
						{
							mRoutingComponent.UpdateDestinationWithoutCancellingRoute(safePos);
						}
					}
				}

				// The validity check and the periodic callback run at most once per interval,
				// measured in game ticks.
				if (currentTime - mLastCheckTime > mCheckDestinationValidIntervalTicks)
				{
					mLastCheckTime = currentTime;
					if (ShouldStopChasing())
					{
						mRoutingComponent.CancelRoute();
					}
					else
					{
						UpdateIfDestinationMoved();
					}
				}
			}

			// Chasing ends only when OnRouteStopped moves the status away from Requested.
			return mRouteStatus != RouteStatus.Requested;
		}

		/// <summary>
		/// Returning false at an interval check cancels the chase.
		/// </summary>
		public delegate bool IsDestinationStillValid(GameObject router, GameObject dest);

		/// <summary>
		/// Called at each interval check that passes validity, with the current straight-line
		/// distance from the router to the object.
		/// </summary>
		public delegate void PeriodicCallback(GameObject actor, GameObject dest, float distanceBetween);
	}
}
