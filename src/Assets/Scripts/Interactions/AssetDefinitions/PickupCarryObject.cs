/*
 * Defines the interaction in which the actor picks up the target as a carried object: it turns to
 * face the target, plays the pick-up animation, then attaches the target through the carry
 * posture.
 */
using Assets.Scripts.Animation;
using Assets.Scripts.Components;
using Assets.Scripts.Components.Interactions;
using Assets.Scripts.Components.Postures;
using Assets.Scripts.Components.Routing;
using Assets.Scripts.Service;
using System.Collections;
using UnityEngine;
using static Assets.Scripts.Components.Routing.RoutePlanner;

namespace Assets.Scripts.Interactions.AssetDefinitions
{
    public class PickupCarryObject : InteractionAssetDefinition
    {
        /// <summary>
        /// Serves only a carrying-object posture requirement whose stipulation is none or that the
        /// carried thing is the target.
        /// </summary>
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
            return new PickupCarryObjectInteraction();
        }

        public override bool Test(GameObject actor, GameObject target, bool isAutonomous)
        {
            return true;
        }

        class PickupCarryObjectInteraction : Interaction
        {
            public override IEnumerator Run()
            {
                // Each yield is followed by an exit check, so an interrupted turn or animation
                // leaves the target where it is.
                yield return RouteTurnToFace(Target);
                if (HasAnyExitReason)
                {
                    yield break;
                }

                yield return PlayAnimation(OneShotAnimState.PickUp);
                if (HasAnyExitReason)
                {
                    yield break;
                }

                // Reached only after both the turn and the animation finish without an exit
                // reason.
                CarryPosture.PickUpCarryTarget(Actor, Target);
            }
        }
    }
}
