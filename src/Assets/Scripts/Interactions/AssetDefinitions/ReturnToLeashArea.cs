/*
 * Sends an actor back to the center of its LeashComponent and turns it to the leash's facing. It
 * can optionally take the actor out of combat on the way. Test decides when autonomy should offer
 * the return based on combat state and distance. As an IResumableCombatAction it can also be
 * resumed, and rebuilt after loading, as an interaction targeting the actor itself. ShouldResume
 * only allows resuming while the actor is at least MinDistanceFromLeashCenterToResume from the
 * center.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Collections;
using Assets.Scripts.Components;
using Assets.Scripts.Components.Interactions;
using Assets.Scripts.Interactions;
using Assets.Scripts.Service;
using Assets.Scripts.Components.Routing;

namespace Assets.Scripts.Interactions.AssetDefinitions
{
	/// <summary>
	/// Returns to leash area.
	/// </summary>
    public class ReturnToLeashArea : InteractionAssetDefinition, IResumableCombatAction
    {
        private class ReturnToLeashAreaInteraction : Interaction
        {
            /// <summary>
            /// Guards RemoveFromCombat so it is called at most once per run, whether from the route
            /// callback or after the route.
            /// </summary>
            bool mCalledExitCombat;
            public override IEnumerator Run()
            {
                ReturnToLeashArea def = Definition as ReturnToLeashArea;
                
                LeashComponent leash = Actor.GetComponent<LeashComponent>();
                
                //First, exit combat
                if(def.RemoveFromCombat)
                {
                    RouteToSingleDestinationWithCallback route = new RouteToSingleDestinationWithCallback();
                    // ShouldContinueToDestination is passed as the route callback, so the actor
                    // leaves combat while routing, not only on arrival.
                    route.SetDestination(leash.GetLeashCenter(), ShouldContinueToDestination);
                    yield return route.ExecuteRoute(this, mActorRoutingComponent, def.RoutingReserve);

                    // Covers the case where the route ends without the callback ever having fired,
                    // so the actor still leaves combat when it gets back.
                    if(!HasAnyExitReason && !mCalledExitCombat)
                    {
                        Services.Combat.RemoveFromCombat(Actor);
                        mCalledExitCombat = true;
                    }
                }
                else
                {
                    yield return RouteToLocation(leash.GetLeashCenter());
                }
                
                if(!HasAnyExitReason)
                {
                    // Facing is set only after a route that finished cleanly; an interrupted
                    // return leaves the rotation as it was.
                    Actor.transform.eulerAngles = leash.GetLeashFacing();
                }
            }

            public bool ShouldContinueToDestination(GameObject router, Vector3 dest)
            {
                if (!mCalledExitCombat)
                {
                    Services.Combat.RemoveFromCombat(Actor);
                    mCalledExitCombat = true;
                }
                // Always true, so the route is never cut short by this callback; its only effect
                // is leaving combat once.
                return true;
            }
        }


        /// <summary>
        /// When true, Run uses the callback route and takes the actor out of combat; otherwise it
        /// uses a plain route to the center.
        /// </summary>
        public bool RemoveFromCombat;
        protected override Interaction CreateInteractionInstance()
        {
            return new ReturnToLeashAreaInteraction();
        }

        public Interaction GetResumeInteraction(GameObject actor, PersistedInteractionData persistedInteractionData)
        {
            AutonomyComponent autonomy = actor.GetComponent<AutonomyComponent>();

            // Resumed returns target the actor itself at combat-critical priority, whatever the
            // persisted data held.
            InteractionData data = new InteractionData(actor, actor, Interaction.InteractionPriority.COMBAT_CRITICAL);
            return CreateAndSetupInstance(data);
        }

        public bool ShouldResume(GameObject actor, PersistedInteractionData persistedInteractionData)
        {
            LeashComponent leash = actor.GetComponent<LeashComponent>();
            if(leash == null)
            {
                return false;
            }
            // Example: with the default 0.5, an actor 0.3 units from the center is not resumed,
            // while one 0.6 units away is.
            return Vector3.Distance(actor.transform.position, leash.GetLeashCenter()) >= MinDistanceFromLeashCenterToResume;
        }

        public override bool Test(GameObject actor, GameObject target, bool isAutonomous)
        {
            LeashComponent leash = actor.GetComponent<LeashComponent>();
            if(leash == null)
            {
                return false;
            }
            // Player-directed use passes whenever a leash exists; only autonomous use is filtered
            // by the checks below.
            if(isAutonomous)
            {
                bool isInCombat = Services.Combat.IsInCombat(actor);
                if(isInCombat && leash.IsOwnerWithinLeash())
                {
                    return false;
                }

                // Example with the default radius of 5: an actor out of combat and inside the
                // leash is refused at 3 units from the center and allowed at 7. Outside the leash,
                // the return is always offered.
                if(!isInCombat && leash.IsOwnerWithinLeash())
                {
                    Vector3 leashCenter = leash.GetLeashCenter();
                    if(Vector3.Distance(actor.transform.position, leashCenter) < NotInCombatLeashRadius)
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        public float MinDistanceFromLeashCenterToResume = 0.5f;
        public float NotInCombatLeashRadius = 5;

        public Interaction GetResumeOnLoadInteraction(GameObject actor, PersistedInteractionData persistedInteractionData)
        {

            // After loading, the priority and clicked point stored in the persisted data are
            // reused, unlike GetResumeInteraction.
            InteractionData data = new InteractionData(actor, actor, persistedInteractionData.Priority, persistedInteractionData.ClickedPoint);
            return CreateAndSetupInstance(data);
        }
    }
}
