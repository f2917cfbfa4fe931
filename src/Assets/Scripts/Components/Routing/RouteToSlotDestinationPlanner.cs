/*
 * A route planner that sends the router to the nearest free slot among several named slots on a
 * destination object. ExecuteRoute first keeps only the slots that have a routable position within
 * 0.3 of the slot. Each request then drops the slots within 0.2 of a blocking referer's
 * destination, picks the closest remaining slot and removes it from the list before routing to it.
 * When a slot can't be reached, OnRouteStopped retries with the next closest slot until none are
 * left. On success it snaps the router exactly to the slot's position and rotation.
 */
using System.Collections.Generic;

using Assets.Scripts.Service;
using UnityEngine;
using System.Collections;

namespace Assets.Scripts.Components.Routing
{
    public class RouteToSlotDestinationPlanner : RoutePlanner
    {
        private const float kMaxDistanceFromSlotNavTest = 0.3f;
        private const float kEpsilonFromSlotToBlock = 0.2f;
        private SlotComponent.SlotName mChosenSlot;
        private List<SlotComponent.SlotName> mValidSlots;
        private IEnumerable<SlotComponent.SlotName> mSlots;

        /// <summary>
        /// This must be called before ExecuteRoute. The destination object is expected to carry a
        /// SlotComponent, because it is read without a null check.
        /// </summary>
        public void SetDestination(GameObject destObj, IEnumerable<SlotComponent.SlotName> slots)
        {
            mCurrentRouteDestination = destObj;
            mSlots = slots;
        }

        public override IEnumerator ExecuteRoute(IRoutePlanOwner owner, RoutingComponent routingComponent, ReferenceListComponent.ReferenceType reservationType)
        {
            // Because this override contains no yield, the filtering runs as soon as ExecuteRoute
            // is called, before the base enumerator is advanced.
            SetInitialValidSlots();
            return base.ExecuteRoute(owner, routingComponent, reservationType);
        }

        // Remove any slots that don't have a routable position near to the slot.
        private void SetInitialValidSlots()
        {
            mValidSlots = new List<SlotComponent.SlotName>();
            SlotComponent slotComp = mCurrentRouteDestination.GetComponent<SlotComponent>();
            foreach (SlotComponent.SlotName slot in mSlots)
            {
                Vector3 closestRoutablePosition;
                if (TerrainService.GetClosestRoutablePosition(slotComp.GetSlotWorldPosition(slot),
                    kMaxDistanceFromSlotNavTest, out closestRoutablePosition, 0))
                {
                    mValidSlots.Add(slot);
                }
            }
        }

        // Currently, it will request the routing to the nearest slot, and if it fails to route to that slot,
        // it will select the next nearest slot.
        protected override void SelectDestinationAndRequestRoute()
        {
            SelectSlotAndRequestRoute();
        }

        private void SelectSlotAndRequestRoute()
        {
            // Ties go to the slot that comes first in the list, because the comparison is strict.
            float closestSoFar = float.MaxValue;
            SlotComponent.SlotName closestSlot = SlotComponent.SlotName.UNKNOWN;
            SlotComponent slotComp = mCurrentRouteDestination.GetComponent<SlotComponent>();
            Vector3 currPos = mRoutingComponent.gameObject.transform.position;
            // Pruning runs on every selection, so reservations made after the route started are
            // also respected.
            PruneReservedSlots();
            foreach (SlotComponent.SlotName slot in mValidSlots)
            {
                float currDist = Vector3.Distance(currPos, slotComp.GetSlotWorldPosition(slot));
                if (currDist < closestSoFar)
                {
                    closestSoFar = currDist;
                    closestSlot = slot;
                }
            }

            // If no slot is left, the route ends as unreachable. Since the list is then empty,
            // OnRouteStopped marks the route failed instead of retrying.
            if (closestSlot == SlotComponent.SlotName.UNKNOWN)
            {
                mValidSlots.Clear();
                OnRouteStopped(RoutingComponent.RouteStopReason.CouldNotReachDestination);
                return;
            }

            mChosenSlot = closestSlot;
            // The chosen slot is removed now, so a failed route to it won't choose it again.
            mValidSlots.Remove(closestSlot);

            {
                // currently want room for at least 2 successful routes.
                RoutingComponent.RouteOptions options = RoutingComponent.RouteOptions.None;
                // Example with three valid slots: the first pick leaves two, so partial routes
                // fail immediately. The next pick leaves one, so that attempt and the last one
                // accept partial routes.
                if (mValidSlots.Count > 1)
                {
                    options |= RoutingComponent.RouteOptions.FAIL_IMMEDIATELY_IF_PARTIAL;
                }
                mRoutingComponent.DestinationSlot = mChosenSlot;
                mRoutingComponent.RouteToLocation(slotComp.GetSlotWorldPosition(mChosenSlot), 0.01f, mCurrentRouteDestination, this, options);
            }
        }

        protected void PruneReservedSlots()
        {
            ReferenceListComponent refComp = mCurrentRouteDestination.GetComponent<ReferenceListComponent>();
            if (refComp != null)
            {
                SlotComponent slotComp = mCurrentRouteDestination.GetComponent<SlotComponent>();
                foreach (ReferenceListComponent.IReferer referer in refComp.GetBlockingReferers())
                {
                    //this is a bad way to do this, but I couldn't think of a better one.
                    ReferenceListComponent.IRefererWithPosition posReferer = referer as ReferenceListComponent.IRefererWithPosition;
                    if (posReferer != null)
                    {
                        Vector3 refererPos = posReferer.GetDestination();
                        // Referers without a position are ignored, and having no
                        // ReferenceListComponent means nothing is pruned.
                        mValidSlots.RemoveAll(x => Vector3.Distance(slotComp.GetSlotWorldPosition(x), refererPos) < kEpsilonFromSlotToBlock);
                    }
                }
            }
        }

        public override void OnRouteStopped(RoutingComponent.RouteStopReason reason)
        {
            // The reservation is released before handling the result. A retry reserves again only
            // if the new request is still pending.
            ReleaseDestination();
            switch (reason)
            {
                case RoutingComponent.RouteStopReason.Success:
                    SlotComponent slotComp = mCurrentRouteDestination.GetComponent<SlotComponent>();
                    mRoutingComponent.transform.position = slotComp.GetSlotWorldPosition(mChosenSlot);
                    mRoutingComponent.transform.rotation = slotComp.GetSlotWorldRotation(mChosenSlot);

                    mRouteStatus = RoutePlanner.RouteStatus.RoutedToDestination;
                    break;
                case RoutingComponent.RouteStopReason.CouldNotReachDestination:
                    if (mValidSlots.Count > 0)
                    {
                        mRouteStatus = RoutePlanner.RouteStatus.Requested;
                        mChosenSlot = SlotComponent.SlotName.UNKNOWN;
                        SelectDestinationAndRequestRoute();
                        // The status can change here when selection finds no slot left and ends
                        // the route from inside this call. In that case nothing is reserved.
                        if (mRouteStatus == RoutePlanner.RouteStatus.Requested)
                        {
                            ReserveDestination();
                        }
                    }
                    else
                    {
                        mRouteStatus = RoutePlanner.RouteStatus.RouteFailed;
                    }
                    break;
                case RoutingComponent.RouteStopReason.Cancelled:
                    mRouteStatus = RoutePlanner.RouteStatus.RouteFailed;
                    break;
                default:
                    Debug.LogError("Unsported route stop reason " + reason);
                    break;
            }

            // The owner is told only about a final outcome. Unknown reasons leave the status
            // unchanged.
            if (mRouteStatus != RoutePlanner.RouteStatus.Requested && mOwner != null)
            {
                mOwner.OnRouteStatusChanged();
            }
        }
    }
}
