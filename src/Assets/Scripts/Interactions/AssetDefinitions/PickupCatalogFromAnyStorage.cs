/*
 * Defines the interaction that fetches one item of a given catalog from storage. It routes to a
 * storage container for that item type, plays the pick-up animation, takes one unit out of
 * inventory, spawns a new object for it, puts that object into the actor's carry posture and
 * pushes a follow-up interaction on it. The catalog and the follow-up are public fields that must
 * be set on the instance before Run.
 */
using Assets.Scripts.Animation;
using Assets.Scripts.Components;
using Assets.Scripts.Components.Building;
using Assets.Scripts.Components.Catalog;
using Assets.Scripts.Components.Container;
using Assets.Scripts.Components.Interactions;
using Assets.Scripts.Components.Postures;
using Assets.Scripts.Components.Routing;
using Assets.Scripts.Service;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using static Assets.Scripts.Components.Routing.RoutePlanner;

namespace Assets.Scripts.Interactions.AssetDefinitions
{
    public class PickupCatalogFromAnyStorage : InteractionAssetDefinition
    {
        public override bool ProvidesPosture(AllowedPosture requiredPosture)
        {
            if (requiredPosture.PostureType != PostureType.CARRYING_OBJECT)
            {
                return false;
            }

            return requiredPosture.Stipulation == PostureStipulation.NONE ||
                requiredPosture.Stipulation == PostureStipulation.IS_TARGET;
        }

        protected override Interaction CreateInteractionInstance()
        {
            return new PickupCatalogFromAnyStorageInteraction();
        }

        public override bool Test(GameObject actor, GameObject target, bool isAutonomous)
        {
            return true;
        }

        public class PickupCatalogFromAnyStorageInteraction : Interaction
        {
            public CatalogInfo CatalogToPickUp;
            public InteractionAssetDefinition Continuation;

            public override string GetTargetLocalizedName()
            {
                // The name shown for the target is the catalog's name, since the object to carry
                // does not exist until Run spawns it.
                return Localization.LocalizeString(CatalogToPickUp.Name);
            }

            public override IEnumerator Run()
            {
                RouteToStorageContainerPlanner router = new RouteToStorageContainerPlanner(CatalogToPickUp.ItemType);
                // The planner receives only the item type, so any storage container for that type
                // can be the destination.
                yield return router.ExecuteRoute(this, mActorRoutingComponent, ReferenceListComponent.ReferenceType.ROUTING_MULTIPLE);
                if (HasAnyExitReason)
                {
                    yield break;
                }

                yield return PlayAnimation(OneShotAnimState.PickUp);
                if (HasAnyExitReason)
                {
                    yield break;
                }

                // Inventory is reduced only after the route and the animation succeed; if the
                // removal fails, the interaction ends with a generic failure and nothing is
                // spawned.
                if (!Services.InventoryManager.RemoveOne(CatalogToPickUp))
                {
                    AddExitReason(ExitReason.GENERIC_FAILURE);
                    yield break;
                }

                GameObject gameObject = CatalogToPickUp.CreateNewObject(true);
                CarryPosture.PickUpCarryTarget(Actor, gameObject);

                // The new object, not the storage container, becomes the continuation's target, at
                // this interaction's own priority.
                TryPushAsContinuation(Continuation, gameObject, Data.Priority);
            }
        }
    }
}
