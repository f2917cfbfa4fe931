/*
 * A route planner that sends the router to one fixed point and re-checks a caller-supplied
 * validity callback while the route is pending. When the callback returns false, the planner
 * cancels the route through the routing component and sets CancelledFromCallbackFailure.
 * SetDestination has to be called before a route is requested, because the request reads the
 * stored point, stop distance and facing target. WaitUntilRouteStatusChanges is polled and returns
 * true once the status is no longer Requested.
 */
using Assets.Scripts.Service;
using System;
using UnityEngine;

namespace Assets.Scripts.Components.Routing
{
    public class RouteToSingleDestinationWithCallback : RoutePlanner
    {
        private Vector3 mDestinationPosition;
        private IsPointDestinationStillValid mValidCheck;
        private bool mCancelledFromCallbackFailure;

        public bool CancelledFromCallbackFailure
        {
            get
            {
                return mCancelledFromCallbackFailure;
            }
        }

        //this is set at a pretty slow interval because the validity check for some route cases is fairly expensive (e.g. running LOS checks)
        private const float mCheckDestinationValidIntervalMinutes = 10f;
        private long mLastCheckTime = 0;
        private long mCheckDestinationValidIntervalTicks;
        private float mStopDistance;

        public delegate bool IsPointDestinationStillValid(GameObject router, Vector3 dest);
        public void SetDestination(Vector3 destinationPosition, IsPointDestinationStillValid check)
        {
            mCheckDestinationValidIntervalTicks = 600000L;
            mDestinationPosition = destinationPosition;
            // Starting the clock here means the first validity check waits a full interval after
            // the destination is set.
            mLastCheckTime = Services.DateTime.GameTicksElapsed;
            mValidCheck = check;
        }

        /// <summary>
        /// This overload also sets the object to turn to and the stop distance. The two-argument
        /// overload leaves those fields as they were.
        /// </summary>
        public void SetDestination(Vector3 destinationPosition, IsPointDestinationStillValid check, GameObject turnTo, float stopDistance)
        {
            mCurrentRouteDestination = turnTo;
            mStopDistance = stopDistance;
            SetDestination(destinationPosition, check);
        }

        protected override void SelectDestinationAndRequestRoute()
        {
            // The flag is reset on every request, so a cancellation from a previous route doesn't
            // carry over.
            mCancelledFromCallbackFailure = false;

            mRoutingComponent.RouteToLocation(mDestinationPosition, mStopDistance, mCurrentRouteDestination, this, RoutingComponent.RouteOptions.None);
        }

        public override bool WaitUntilRouteStatusChanges()
        {
            if(!mCancelledFromCallbackFailure)
            {
                long currTime = Services.DateTime.GameTicksElapsed;
                // A check runs only after strictly more than the interval has passed. Once a
                // cancellation has happened, no further checks run.
                if (currTime - mLastCheckTime > mCheckDestinationValidIntervalTicks)
                {
                    mLastCheckTime = currTime;
                    if (!mValidCheck(mRoutingComponent.gameObject, mDestinationPosition))
                    {
                        mCancelledFromCallbackFailure = true;
                        mRoutingComponent.CancelRoute();
                    }
                }
            }

            return mRouteStatus != RoutePlanner.RouteStatus.Requested;
        }
    }
}
