/*
 * Flight state that hands movement to the flocking component. Entering increments the
 * FlyerRoutingComponent's disable-nav-agent counter and enables its flock component, and exiting
 * reverses both. Routing is forced to the Fly walk style, socials are refused and can't interrupt
 * it, and the hands are hidden. StartIdle and StopIdle are overridden, so the base Posture's
 * nav-agent increment never happens and its release in OnExitWrapper has nothing to undo. OnEnter
 * and OnExit are the only pair that touch the counter.
 */
using Assets.Scripts.Components.Combat;
using Assets.Scripts.Components.Interactions;
using Assets.Scripts.Interactions;
using Assets.Scripts.Service.Persistence;
using UnityEngine;

namespace Assets.Scripts.Components.Postures
{
    [PersistedClass]
    public class FlyingPosture : Posture, IPreventAggroPosture
    {
        public FlyingPosture(PostureAssetDefinition tuning, GameObject actor) : base(tuning, actor)
        {
        }

        public override Interaction GetTransitionToStanding()
        {
            InteractionAssetDefinition transitionToStanding = Tuning.TransitionToStandingInteraction;
            GameObject actorRef = mActorRef.Get();
            InteractionData data = new(actorRef, actorRef, Interaction.InteractionPriority.POSTURE_TRANSITION);

            return transitionToStanding.CreateAndSetupInstance(data);
        }

        public override bool AllowSocials => false;

        public override bool CanBeInterruptedForSocials => false;

        public override bool ShowMainHandOffHand()
        {
            return false;
        }

        protected override void OnEnter()
        {
            FlyerRoutingComponent routingComp = mActorRef.Get().GetComponent<FlyerRoutingComponent>();
            routingComp.IncDisableNavAgent();
            routingComp.FlockComp.enabled = true;
        }

        protected override void OnExit()
        {
            GameObject actorRef = mActorRef.Get();

            // If the actor no longer resolves, the counter decrement and the flock switch-off are
            // both skipped.
            if (actorRef != null)
            {
                FlyerRoutingComponent routingComp = actorRef.GetComponent<FlyerRoutingComponent>();
                routingComp.DecDisableNavAgent();
                routingComp.FlockComp.enabled = false;
            }
        }

        public override RoutingComponent.WalkStyle GetGoHereWalkStyle()
        {
            return RoutingComponent.WalkStyle.Fly;
        }

        public override bool ForceWalkStyleAlways => true;

        /// <summary>
        /// Valid while the reference exists and still resolves to a live actor.
        /// </summary>
        public override bool StillValidAtStart()
        {
            return mActorRef != null && mActorRef.Get() != null;
        }

        public override void StartIdle()
        {
            // Intentionally do not disable nav agent, it's how we route!
        }

        public override void StopIdle()
        {
            // Intentionally do not disable nav agent, it's how we route!
        }
    }
}
