/*
 * Routes an actor to a point on a ring or arc around a destination object. If
 * SetRadialRouteParameters was never called, ExecuteRoute takes candidates from the object's
 * RouteDestinationCacheComponent. Otherwise it steps radius and jittered angle around the object's
 * centre and orientation, keeping the points that snap to routable ground within the radius band.
 * Selection drops points near other referers' reserved positions, sorts by the chosen preference
 * and requests a route to one candidate at a time. OnRouteStopped advances to the next candidate
 * after each unreachable attempt, up to five tries, and on final failure marks the object
 * unreachable.
 */
using System.Collections;
using System.Collections.Generic;
using Assets.Scripts.Service;
using UnityEngine;

namespace Assets.Scripts.Components.Routing
{
	public class RouteToRadiusDestinationPlanner : RoutePlanner
	{
		public enum DestinationSortPreference
		{
			ClosestToActor,
			ClosestToTarget,
			FurthestFromTarget,
			Random,
			ClosestToPreviousDestination
		}

		/// <summary>
		/// Spacing is a fraction of a full turn: SetRadialRouteParameters multiplies it by 2π. So
		/// 0.1 gives a step of about 0.63 radians (ten points per full ring), and 1 gives one point
		/// per full ring.
		/// </summary>
		public const float kDefaultSpacing = kSpacingLarge;
		public const float kSpacingLarge = 0.1f; // just enough for arc routing
		public const float kSpacingHuge = 1f; // for multiple choice destinations, like different table points
        
		public const float kDefaultStep = kStepLarge;
		public const float kStepLarge = 0.25f; // just enough for arc routing
		public const float kStepHuge = 1f; // for multiple choice destinations, like different table points

		private const int kDefaultMaxTries = 5;

		public const float k2PI = 2 * Mathf.PI;
		public const float kDefaultJitter = 0.1f * Mathf.PI;
		protected const float kCheckTerrainRoutableDistance = 0.25f;

		protected float mMaxRadius = 1f;
		private float mAngleStepRadians = kSpacingHuge;
		private float mRadiusStep = kStepLarge;
		private float mJitterRadians = kDefaultJitter;
		/// <summary>
		/// This stays true until SetRadialRouteParameters is called. While true, candidates come
		/// from the destination's cache component instead of the radial generator.
		/// </summary>
		private bool mAutoGenerateParameters = true;
		private int mMaxTries = kDefaultMaxTries;
		protected int mCurrentDestinationIndex;
		protected int mAllowedAreaMask = Utils.NavMeshAreas.ReacheableMask;

		protected float mMinRadius;
		private float mStartAngle = 0.75f*Mathf.PI;
		private float mEndAngle = 1.25f*Mathf.PI;

		protected Vector3 mCenter;
		private Matrix4x4 mTransformMatrix;

		protected List<Vector3> mDestinationsToTry;
		protected List<Vector3> mFailedDestinations;

		private bool mForceRouteEvenWithinRadius = false;
		private DestinationSortPreference mDestinationSortPref;


		public void SetDestination(GameObject destObj)
		{
			mCurrentRouteDestination = destObj;
		}

		public void SetDestinationSort(DestinationSortPreference pref)
		{
			mDestinationSortPref = pref;
		}

		public void SetAreaMask(int areaMask)
		{
			mAllowedAreaMask = areaMask;
		}

		public void SetForceRoute(bool force)
		{
			mForceRouteEvenWithinRadius = force;
		}

		public void SetRadialRouteParameters(float minRadius, float maxRadius, float spacing, float step = kDefaultStep, 
			float startAngle = 0, float endAngle = Mathf.PI*2, float angleJitter = kDefaultJitter)
		{
			mAutoGenerateParameters = false;
			mMinRadius = minRadius;
			mMaxRadius = maxRadius;
			mRadiusStep = step;
			mStartAngle = startAngle;
			mEndAngle = endAngle;

			if (mMaxRadius < mMinRadius)
			{
				Debug.LogError("Max radius is less than min radius for Route to radius destination");
				// An inverted band becomes one unit wide above the minimum, for example min 3 and
				// max 2 become 3 to 4.
				mMaxRadius = mMinRadius + 1;
			}

			mAngleStepRadians = k2PI * spacing;
			mJitterRadians = angleJitter;
		}

		protected void GenerateDestinations()
		{
			mDestinationsToTry = new List<Vector3>();
			// Both lists are recreated on each generation, so earlier prunes and failures are
			// discarded.
			mFailedDestinations = new List<Vector3>();
			if (mAutoGenerateParameters)
			{
				RouteDestinationCacheComponent cacheComponent = mCurrentRouteDestination.GetOrAddComponent<RouteDestinationCacheComponent>();
				mCenter = cacheComponent.AutoGenerate();
				mDestinationsToTry = new List<Vector3>(cacheComponent.Destinations);
				return;
			}

			mCenter = GetBestCenterOfDestination(mCurrentRouteDestination);

			Quaternion orientationQuaternion = mCurrentRouteDestination.transform.rotation;
			
			// Local ring points are rotated by the object's rotation and moved to the centre, so
			// angle 0 lies along the object's local +z axis.
			mTransformMatrix = Matrix4x4.TRS(mCenter, orientationQuaternion, Vector3.one); 
			
			GenerateRadialDestinations();
		}

		private void GenerateRadialDestinations()
		{
			// first create all the possible destinations, so we can sort by shortest path later
			for (float iRadius = mMinRadius; iRadius <= mMaxRadius; iRadius += mRadiusStep)
			{
				for (float iAngle = mStartAngle; iAngle < mEndAngle; iAngle += mAngleStepRadians)
				{
					// Each angle is shifted by a random amount within ±mJitterRadians, so the same
					// parameters give different points on each generation.
					float angleToTest = iAngle + Random.Range(-mJitterRadians, mJitterRadians);
					float x = Mathf.Sin(angleToTest) * iRadius;
					float z = Mathf.Cos(angleToTest) * iRadius;
					Vector3 localDestinationPosition = new Vector3(x, 0f, z);
					Vector3 transformed = mTransformMatrix.MultiplyPoint(localDestinationPosition);
					Vector3 hitPos;
					// Valid points are stored at their snapped ground position, while failed ones
					// keep the raw point for the debug drawing.
					if (IsValidPosition(transformed, out hitPos))
					{
						mDestinationsToTry.Add(hitPos);
					}
					else
					{
						mFailedDestinations.Add(transformed);
					}
				}
			}
		}

		public virtual bool IsValidPosition(Vector3 possibleDestPos, out Vector3 hitPos, bool checkLineOfSight = false)
		{
			// A point is valid only if routable ground lies within 0.25 of it and that ground
			// point's distance to mCenter falls within the band.
			if (TerrainService.GetClosestRoutablePosition(possibleDestPos, kCheckTerrainRoutableDistance, 
				out hitPos, mAllowedAreaMask))
			{
				var distance = Vector3.Distance(hitPos, mCenter);
				if (distance >= mMinRadius && distance <= mMaxRadius)
				{
					{
						return true;
					}
				}

				return false;
			}

			return false;
		}

		/// <summary>
		/// When the object is in a ParentedToObjectPosture, the linked object's position is used as
		/// the centre instead of its own.
		/// </summary>
		public Vector3 GetBestCenterOfDestination(GameObject destination)
		{
			var postureComponent = destination.GetComponent<PostureComponent>();
			if (postureComponent != null)
			{
				var parentedToObjectPosture = postureComponent.CurrentPosture as Postures.ParentedToObjectPosture;
				if (parentedToObjectPosture != null)
				{
					return parentedToObjectPosture.GetLinkedObject().transform.position;
				}
			}

			return destination.transform.position;
		}

		public override IEnumerator ExecuteRoute(IRoutePlanOwner owner, RoutingComponent routingComponent,
			ReferenceListComponent.ReferenceType reservationType)
		{
			// Without a destination object no candidates are built, and
			// SelectDestinationAndRequestRoute then reports failure.
			if (mCurrentRouteDestination != null)
			{
				GenerateDestinations();
			}

			mCurrentDestinationIndex = 0;
			return base.ExecuteRoute(owner, routingComponent, reservationType);
		}

		protected bool SelectCurrentRadialDestinationIndex()
		{
			if (mCurrentDestinationIndex >= mDestinationsToTry.Count)
			{
				mRoutingComponent.SetDebugDestinationsToDraw(mDestinationsToTry, mFailedDestinations);
				return false;
			}

			// Pruning, the try limit and sorting happen only on the first attempt, so retries walk
			// the same ordered list. The limit shrinks to the candidate count, so 3 candidates
			// allow 3 tries.
			if (mCurrentDestinationIndex == 0)
			{
				PruneReservedDestinations();
				if (mDestinationsToTry.Count <= 0) return false;

				mMaxTries = Mathf.Min(kDefaultMaxTries, mDestinationsToTry.Count);

				SortDestinationsBasedOnPreference(mDestinationSortPref);
			}

			Vector3 targetRouteDestination = mDestinationsToTry[mCurrentDestinationIndex];

			RoutingComponent.RouteOptions routeOptions = RoutingComponent.RouteOptions.None;
			// Every candidate except the last is requested with FAIL_IMMEDIATELY_IF_PARTIAL, so a
			// partial path moves on to the next one; the last is requested without it.
			if (mCurrentDestinationIndex < mDestinationsToTry.Count - 1)
			{
				routeOptions |= RoutingComponent.RouteOptions.FAIL_IMMEDIATELY_IF_PARTIAL;
			}
			mRoutingComponent.RouteToLocation(targetRouteDestination, 0.0f, mCurrentRouteDestination, this, routeOptions);
			mRoutingComponent.SetDebugDestinationsToDraw(mDestinationsToTry, mFailedDestinations);
			return true;
		}

		protected override void SelectDestinationAndRequestRoute()
		{
			if (mCurrentRouteDestination == null)
			{
				Debug.Log("Route destination was null when trying to select dest and request route for " + mRoutingComponent.name);
				// Setting the index to the try limit makes OnRouteStopped, which increments it
				// first, treat this failure as final instead of retrying.
				mCurrentDestinationIndex = mMaxTries;
				OnRouteStopped(RoutingComponent.RouteStopReason.CouldNotReachDestination);
				return;
			}
			
			// Unless forced, an actor whose straight-line distance to the object's transform
			// position is already within the band turns to face it and succeeds without routing.
			// This check uses the transform position, not mCenter.
			if (!mForceRouteEvenWithinRadius)
			{
				float distanceToDest = Vector3.Distance(mRoutingComponent.transform.position, mCurrentRouteDestination.transform.position);
				if (distanceToDest >= mMinRadius && distanceToDest <= mMaxRadius)
				{
					mRoutingComponent.TurnToFace(mCurrentRouteDestination);
					OnRouteStopped(RoutingComponent.RouteStopReason.Success);
					return; // we are already in a valid destination position
				}
			}

			if (!SelectCurrentRadialDestinationIndex())
			{
				mCurrentDestinationIndex = mMaxTries;
				mRoutingComponent.SetDebugDestinationsToDraw(null, mFailedDestinations);
				OnRouteStopped(RoutingComponent.RouteStopReason.CouldNotReachDestination);
			}
		}

		#region IRouteCallback implementation

		public override void OnRouteStopped(RoutingComponent.RouteStopReason reason)
		{
			// The index advances on every stop, success or not, so a retry requests the next
			// sorted candidate.
			mCurrentDestinationIndex++;
			ReleaseDestination();
			switch (reason)
			{
				case RoutingComponent.RouteStopReason.Success:
					mRouteStatus = RouteStatus.RoutedToDestination;
					break;
				case RoutingComponent.RouteStopReason.CouldNotReachDestination:
					if (mCurrentDestinationIndex >= mMaxTries)
					{
						mRouteStatus = RouteStatus.RouteFailed;
						if (mCurrentRouteDestination != null)
						{
							mRoutingComponent.AddToUnreachableObjects(mCurrentRouteDestination, mCenter, "RouteToRadiusDestinationPlanner failure");
						}
					}
					else
					{
						// Retrying resets the status and re-enters selection synchronously. If
						// that selection fails, it calls OnRouteStopped again, which ends as a
						// final failure.
						mRouteStatus = RouteStatus.Requested;
						SelectDestinationAndRequestRoute();
						if (mRouteStatus == RouteStatus.Requested)
						{
							ReserveDestination();
						}
					}
					break;
				case RoutingComponent.RouteStopReason.Cancelled:
					// A cancelled route clears the destination object, so a later ExecuteRoute
					// builds no candidates until SetDestination is called again.
					mCurrentRouteDestination = null;
					mRouteStatus = RouteStatus.RouteFailed;
					break;
				default:
					Debug.LogError("Unsported route stop reason " + reason);
					break;
			}

			// The owner hears only final outcomes, because retries leave the status at Requested.
			if (mRouteStatus != RouteStatus.Requested && mOwner != null) mOwner.OnRouteStatusChanged();
		}

		#endregion

		protected void PruneReservedDestinations()
		{
			// Only referers other than this actor that expose a position block candidates. Every
			// candidate within kDefaultSpacing (0.1) of such a reserved position is removed.
			ReferenceListComponent reservedComponent = mCurrentRouteDestination.GetComponent<ReferenceListComponent>();
			if (reservedComponent != null)
			{
				foreach (ReferenceListComponent.IReferer r in reservedComponent.GetBlockingReferers())
				{
					if (r.GetRepresentativeObject() != mRoutingComponent.gameObject)
					{
						ReferenceListComponent.IRefererWithPosition dest =
							r as ReferenceListComponent.IRefererWithPosition;
						if (dest != null)
						{
							Vector3 reservedDestination = dest.GetDestination();
							mDestinationsToTry.RemoveAll(x => Vector3.Distance(x, reservedDestination) < kDefaultSpacing);
						}
					}
				}
			}
		}

		protected void SortDestinationsBasedOnPreference(DestinationSortPreference pref)
		{
			switch (pref)
			{
				case DestinationSortPreference.ClosestToActor:
					mDestinationsToTry.Sort(CompareClosestToActor);
					break;
				case DestinationSortPreference.ClosestToTarget:
					mDestinationsToTry.Sort(CompareClosestToTarget);
					break;
				case DestinationSortPreference.FurthestFromTarget:
					mDestinationsToTry.Sort(CompareFurthestFromTarget);
					break;
				case DestinationSortPreference.Random:
					// This is a Fisher–Yates shuffle: each step swaps slot i with a random index
					// in 0..i, since Random.Range's int upper bound is exclusive.
					int i = mDestinationsToTry.Count;
					while (i > 1)
					{
						i--;
						int j = Random.Range(0, i + 1);
						Vector3 temp = mDestinationsToTry[j];
						mDestinationsToTry[j] = mDestinationsToTry[i];
						mDestinationsToTry[i] = temp;
					}
					break;
				case DestinationSortPreference.ClosestToPreviousDestination:
					mDestinationsToTry.Sort(CompareClosestToPreviousDest);
					break;
			}
		}

		private int CompareClosestToActor(Vector3 x, Vector3 y)
		{
			Vector3 actorPosition = mRoutingComponent.transform.position;
			// Squared distances give the same order as distances without taking a square root.
			float distToXSq = Vector3.SqrMagnitude(actorPosition - x);
			float distToYSq = Vector3.SqrMagnitude(actorPosition - y);
			return distToXSq.CompareTo(distToYSq);
		}

		private int CompareClosestToPreviousDest(Vector3 x, Vector3 y)
		{
			// This compares against the routing component's current requested destination, so the
			// order depends on the last route request.
			var previousDest = mRoutingComponent.RequestedDestination;
			float distToXSq = Vector3.SqrMagnitude(previousDest - x);
			float distToYSq = Vector3.SqrMagnitude(previousDest - y);
			return distToXSq.CompareTo(distToYSq);
		}

		private int CompareClosestToTarget(Vector3 x, Vector3 y)
		{
			float distToXSq = Vector3.SqrMagnitude(mCenter - x);
			float distToYSq = Vector3.SqrMagnitude(mCenter - y);
			return distToXSq.CompareTo(distToYSq);
		}
		
		private int CompareFurthestFromTarget(Vector3 x, Vector3 y)
		{
			float distToXSq = Vector3.SqrMagnitude(mCenter - x);
			float distToYSq = Vector3.SqrMagnitude(mCenter - y);
			// The arguments are reversed so the sort runs from furthest to nearest.
			return distToYSq.CompareTo(distToXSq);
		}
	}
}
