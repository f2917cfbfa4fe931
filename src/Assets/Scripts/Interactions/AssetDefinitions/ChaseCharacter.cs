/*
 * Chases a moving target with a planner that rechecks the destination every half second. The
 * caller-supplied delegate decides whether the chase should go on. The routing runs on the actor's
 * RoutingComponent. Test rejects only an actor trying to chase itself.
 */
using System.Collections;
using Assets.Scripts.Animation;
using Assets.Scripts.Components;
using Assets.Scripts.Components.Routing;
using UnityEngine;

namespace Assets.Scripts.Interactions.AssetDefinitions
{
    public class ChaseCharacter : InteractionAssetDefinition
    {
        public class ChaseCharacterInteraction : Interaction
        {
            /// <summary>
            /// Set by the caller before Run. It is passed to the planner to decide whether the
            /// chase continues.
            /// </summary>
            public RouteToMovingDestinationPlanner.IsDestinationStillValid ShouldKeepChasingDelegate;

            public override IEnumerator Run()
            {
                RouteToMovingDestinationPlanner routePlanner = new RouteToMovingDestinationPlanner();
                routePlanner.SetCheckDestinationInterval(0.5f);
                routePlanner.ChaseDestination(Target, 1.0f, 5.0f, 5.0f, ShouldKeepChasingDelegate);
                // The interaction lasts as long as this route runs.
                yield return routePlanner.ExecuteRoute(this, Actor.GetComponent<RoutingComponent>(), ReferenceListComponent.ReferenceType.GENERIC);
            }
        }

        protected override Interaction CreateInteractionInstance()
        {
            return new ChaseCharacterInteraction();
        }

        public override bool Test(GameObject actor, GameObject target, bool isAutonomous)
        {
            return actor != target;
        }
    }
}
