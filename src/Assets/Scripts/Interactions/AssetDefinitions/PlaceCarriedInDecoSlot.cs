/*
 * Defines the interaction that carries the targeted object to a placed object of the
 * DesiredContainer catalog and sets it into a free decoration slot there. The nested planner
 * offers as destinations only placed containers that currently have a free decoration slot. On
 * arrival, Run takes the first slot still free, drops the carry posture and parents the object to
 * that container. Test allows the interaction only while such containers exist in town, the actor
 * is carrying the target and the target is not already in a decoration slot.
 */
using Assets.Scripts.Animation;
using Assets.Scripts.Components;
using Assets.Scripts.Components.Building;
using Assets.Scripts.Components.Catalog;
using Assets.Scripts.Components.Interactions;
using Assets.Scripts.Components.Postures;
using Assets.Scripts.Components.Routing;
using Assets.Scripts.Service;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using static Assets.Scripts.Components.SlotComponent;
using static Assets.Scripts.Components.Routing.RoutePlanner;

namespace Assets.Scripts.Interactions.AssetDefinitions
{
    public class PlaceCarriedInDecoSlot : InteractionAssetDefinition
    {
        /// <summary>
        /// Test and the planner both read its AssetPath, so it must be assigned.
        /// </summary>
        public CatalogInfo DesiredContainer;
        /// <summary>
        /// Used as the stop distance for every candidate container alike.
        /// </summary>
        public float StopDistance = 4;

        protected override Interaction CreateInteractionInstance()
        {
            return new PlaceCarriedInDecoSlotInteraction();
        }

        public override bool Test(GameObject actor, GameObject target, bool isAutonomous)
        {
            // Counts placed objects only; whether any of them has a free slot is left to the
            // planner.
            if (Services.Town.GetPlacedObjectCount(DesiredContainer.AssetPath) <= 0)
            {
                return false;
            }

            if (!CarryPosture.IsCarryingTarget(actor, target))
            {
                return false;
            }

            DecorationComponent deco = target.GetComponent<DecorationComponent>();
            if ((deco != null) && deco.IsParentedToDecoSlot())
            {
                return false;
            }

            return true;
        }

        class PlaceCarriedInDecoSlotInteraction : Interaction
        {
            public override IEnumerator Run()
            {
                PlaceCarriedInDecoSlot def = Definition as PlaceCarriedInDecoSlot;
                List<long> placedContainers = Services.Town.GetPlacedObjects(def.DesiredContainer.AssetPath);

                RouteToBestPlacedObject router = new RouteToBestPlacedObject(def.DesiredContainer, def.StopDistance);
                yield return router.ExecuteRoute(this, mActorRoutingComponent, ReferenceListComponent.ReferenceType.ROUTING_SINGLE);
                if (HasAnyExitReason)
                {
                    yield break;
                }

                // Any other route status ends Run without changes, leaving the actor still
                // carrying the object.
                if (router.Status == RouteStatus.RoutedToDestination)
                {
                    // The target of this interaction is the carried object being placed; the
                    // container is the route destination.
                    GameObject placedObject = Target;
                    SlotComponent slotComponent = router.CurrentRouteDestination.GetComponent<SlotComponent>();

                    List<SlotName> decoSlots = slotComponent.GetAllSlotsOfType(SlotComponent.SlotType.DECORATION);
                    SlotName slot = SlotName.UNKNOWN;
                    // Slots are checked again on arrival, because one that was free when the route
                    // was planned may have been filled since; the first free slot in list order is
                    // taken.
                    foreach (SlotName decoSlot in decoSlots)
                    {
                        if (!slotComponent.IsDecoSlotOccupied(decoSlot))
                        {
                            slot = decoSlot;
                            break;
                        }
                    }

                    // If every slot is now occupied, nothing changes and the object stays carried.
                    if (slot != SlotName.UNKNOWN)
                    {
                        // The carry posture is popped first, then the object is moved onto the
                        // slot's world position and parented to the container's transform so it
                        // follows the container.
                        Actor.GetComponent<PostureComponent>().PopPosture();

                        placedObject.transform.position = slotComponent.GetSlotWorldPosition(slot);
                        placedObject.transform.parent = slotComponent.transform;
                        DecorationComponent deco = placedObject.GetComponent<DecorationComponent>();
                        // Only objects that have a DecorationComponent register themselves with
                        // the parent slot.
                        if (deco != null)
                        {
                            deco.RegisterToParentSlot();
                        }
                    }
                }
            }
        }

        class RouteToBestPlacedObject : RouteToBestDestinationPlanner
        {
            private float mStopDistance;
            private CatalogInfo mCatalog;

            public RouteToBestPlacedObject(CatalogInfo destCatalog, float stopDistance)
            {
                mCatalog = destCatalog;
                mStopDistance = stopDistance;
            }

            /// <summary>
            /// Builds a new list on each call from the placed-object ids. It skips ids with no live
            /// object, objects without a SlotComponent, and objects whose decoration slots are all
            /// occupied. Example: of three placed containers, if one is destroyed and one is full,
            /// a single destination is returned; if none qualify, the list is empty.
            /// </summary>
            public override IEnumerable<GameObject> GetPossibleDestinations(GameObject actor)
            {
                List<long> placedContainers = Services.Town.GetPlacedObjects(mCatalog.AssetPath);
                List<GameObject> destinations = new List<GameObject>();

                foreach (long objectId in placedContainers)
                {
                    GameObject gameObject = Services.ObjectManager.GetObject(objectId);
                    if (gameObject == null)
                    {
                        continue;
                    }

                    SlotComponent slotComponent = gameObject.GetComponent<SlotComponent>();
                    if (slotComponent == null)
                    {
                        continue;
                    }

                    List<SlotName> decoSlots = slotComponent.GetAllSlotsOfType(SlotComponent.SlotType.DECORATION);
                    bool slotFree = false;
                    foreach (SlotName decoSlot in decoSlots)
                    {
                        if (!slotComponent.IsDecoSlotOccupied(decoSlot))
                        {
                            slotFree = true;
                            break;
                        }
                    }

                    if (slotFree)
                    {
                        destinations.Add(gameObject);
                    }
                }

                return destinations;
            }

            protected override float GetStopDistance(GameObject destination)
            {
                return mStopDistance;
            }
        }
    }
}
