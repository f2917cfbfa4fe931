/*
 * Makes an actor put down the object it is carrying. The running interaction first looks for the
 * closest routable point within 100 units of the actor and routes there. It puts the object down
 * only if that route finishes without an exit reason. The target is ignored: Test only checks that
 * the actor is carrying something.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Collections;
using Assets.Scripts.Components;
using Assets.Scripts.Components.Postures;
using Assets.Scripts.Interactions;
using Assets.Scripts.Service;

namespace Assets.Scripts.Interactions.AssetDefinitions
{
	/// <summary>
	/// Interaction which puts down carried object
	/// </summary>
    public class PutDownCarriedObject : InteractionAssetDefinition
    {
        private class PutDownCarriedObjectInteraction : Interaction
        {
            public override IEnumerator Run()
            {
                Vector3 closestRoutablePosition;
                if(!TerrainService.GetClosestRoutablePosition(Actor.transform.position, 
                    100f,
                    out closestRoutablePosition))
                {
                    // With no routable point in range, the interaction ends as a route failure and
                    // the object stays carried.
                    AddExitReason(ExitReason.ROUTE_FAILED);
                    yield break;
                }
                yield return RouteToLocation(closestRoutablePosition);
                if(HasAnyExitReason)
                {
                    // A failed or interrupted route leaves the object in the actor's hands.
                    yield break;
                }
                CarryPosture.PutDown(Actor);
            }
        }

        protected override Interaction CreateInteractionInstance()
        {
            return new PutDownCarriedObjectInteraction();
        }

        public override bool Test(GameObject actor, GameObject target, bool isAutonomous)
        {
            return CarryPosture.IsCarryingAnything(actor);
        }
    }
}
