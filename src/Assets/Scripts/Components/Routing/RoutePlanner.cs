/*
 * Base for route planners. ExecuteRoute stores the owner, routing component and reservation type,
 * then lets the subclass choose a destination and request a route. If the request is still
 * pending, it reserves the destination object and returns a WaitUntil that ends once the status
 * leaves Requested. The routing component reports back through OnRouteStopped, which releases the
 * reservation, sets the final status and notifies the owner. StopRouteImmediately cancels a
 * pending route and detaches the owner.
 */
using System.Collections;
using UnityEngine;
using static Utils;

namespace Assets.Scripts.Components.Routing
{
	public abstract class RoutePlanner : RoutingComponent.IRouteCallback
	{
		public interface IRoutePlanOwner : ReferenceListComponent.IReferer
		{
			void OnRouteStatusChanged();
			void AttachToRoutePlanner(RoutePlanner planner);
			Vector3 GetDestination();
		}

		public enum RouteStatus
		{
			NoRouteRequested,
			Requested,
			RoutedToDestination,
			RouteFailed
		}

		public RoutingComponent RoutingComponent
		{
			get { return mRoutingComponent; }
		}

		public GameObject CurrentRouteDestination
		{
			get { return mCurrentRouteDestination; }
		}

		public RouteStatus Status
		{
			get { return mRouteStatus; }
		}

		protected IRoutePlanOwner mOwner;
		protected RoutingComponent mRoutingComponent;
		protected RouteStatus mRouteStatus;
		protected GameObject mCurrentRouteDestination;
		protected ReferenceListComponent.ReferenceType mReservationType;
		/// <summary>
		/// Set by ReserveDestination so that ReleaseDestination removes the reference only once,
		/// and only after a reservation was made.
		/// </summary>
		protected bool mReserved;
		
		/// <summary>
		/// Captured in ExecuteRoute so the log in ReserveDestination can still name the owner after
		/// mOwner has been cleared.
		/// </summary>
		private string mOwnerDebugInfo;

		protected abstract void SelectDestinationAndRequestRoute();

		public virtual IEnumerator ExecuteRoute(IRoutePlanOwner owner, RoutingComponent routingComponent, ReferenceListComponent.ReferenceType reservationType)
		{
			mOwner = owner;
			mOwnerDebugInfo = mOwner.GetDebugInfo();
			owner.AttachToRoutePlanner(this);
			mRoutingComponent = routingComponent;
			mRouteStatus = RouteStatus.Requested;
			mReservationType = reservationType;
			SelectDestinationAndRequestRoute();
			// A subclass may finish synchronously inside SelectDestinationAndRequestRoute, for
			// example when already in range or with no destination, and that path calls
			// OnRouteStopped. Reserving only while the status is still Requested avoids reserving
			// after the release has already run.
			if (mRouteStatus == RouteStatus.Requested)
			{
				ReserveDestination();
			}

			// The caller yields this. Unity polls WaitUntilRouteStatusChanges each frame, which
			// lets subclasses override it to do per-frame work.
			return new WaitUntil(WaitUntilRouteStatusChanges);
		}

		public virtual bool WaitUntilRouteStatusChanges()
		{
			return mRouteStatus != RouteStatus.Requested;
		}
		
		public void ReserveDestination()
		{
			if (mCurrentRouteDestination != null)
			{
				ReferenceListComponent refList = mCurrentRouteDestination.GetOrAddComponent<ReferenceListComponent>();
				if (mOwner == null)
				{
					Debug.Log("Owner " + mOwnerDebugInfo + " became null");
				}
				refList.TryReserve(mReservationType, mOwner, true);
				mReserved = true;
			}
		}
		
		public void ReleaseDestination()
		{
			if (mCurrentRouteDestination != null && mReserved)
			{
				mCurrentRouteDestination.GetComponent<ReferenceListComponent>().RemoveFromReferenceList(mReservationType, mOwner);
				mReserved = false;
			}
		}

		#region IRouteCallback implementation

		public virtual void OnRouteStopped(RoutingComponent.RouteStopReason reason)
		{
			ReleaseDestination();
			// Any reason other than Success counts as a failure here.
			mRouteStatus = (reason == RoutingComponent.RouteStopReason.Success) ? RouteStatus.RoutedToDestination : RouteStatus.RouteFailed; 
			if (mOwner != null) mOwner.OnRouteStatusChanged();
		}

		#endregion

		public void StopRouteImmediately()
		{ 
			switch (mRouteStatus)
			{
				case RouteStatus.Requested:
					if (mRoutingComponent != null)
					{
						mRoutingComponent.CancelRoute();
					}
					break;

				case RouteStatus.NoRouteRequested:
				case RouteStatus.RoutedToDestination:
				case RouteStatus.RouteFailed:
					break;
			}
			if (mOwner != null)
			{
				ReleaseDestination();
				// With the owner cleared, a later OnRouteStopped releases nothing further and
				// notifies no one.
				mOwner = null;
			}
		}
	}
}
