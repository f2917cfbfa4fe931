/*
 * Builds an interaction that routes the actor toward a storage container chosen by
 * RouteToStorageContainerPlanner for uncategorized items, and ends early if the route leaves an
 * exit reason.
 */
using Assets.Scripts.Components;
using Assets.Scripts.Components.Container;
using System.Collections;
using UnityEngine;

namespace Assets.Scripts.Interactions.AssetDefinitions
{
    /// <summary>
    /// Helper interaction that goes to the nearest storage container.
    /// </summary>
    public class GoToNearestStorage : InteractionAssetDefinition
    {
        protected override Interaction CreateInteractionInstance()
        {
            return new GoToNearestStorageInteraction();
        }

        public override bool Test(GameObject actor, GameObject target, bool isAutonomous)
        {
            // There is no precondition, so every actor and target pass.
            return true;
        }

        private class GoToNearestStorageInteraction : Interaction
        {
            public override IEnumerator Run()
            {
                // Route to the closest storage container
                RouteToStorageContainerPlanner routeToStorage = new RouteToStorageContainerPlanner(InventoryItemType.UNCATEGORIZED);
                // The coroutine waits here until the planner's routing, registered under the
                // ROUTING_MULTIPLE reference type, finishes.
                yield return routeToStorage.ExecuteRoute(this, Actor.GetComponent<RoutingComponent>(), ReferenceListComponent.ReferenceType.ROUTING_MULTIPLE);

                if (HasAnyExitReason)
                {
                    // The route failed
                    yield break;
                }
            }
        }
    }
}
