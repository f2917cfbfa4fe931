/*
 * Generic idle posture with no linked object and no enter or exit work, and it is always valid at
 * start. Its transition to standing targets the actor itself.
 */
using Assets.Scripts.Interactions;
using Assets.Scripts.Service.Persistence;
using UnityEngine;

namespace Assets.Scripts.Components.Postures
{
    [PersistedClass]
    public class SimpleIdlePosture : Posture
    {
        bool mShowMainHandOffHand;
        /// <summary>
        /// Stays false, refusing socials, until SetAllowSocials is called; the constructor never
        /// sets it.
        /// </summary>
        bool mAllowSocials;

        public SimpleIdlePosture(PostureAssetDefinition tuning, GameObject actor, bool showMainHandOffHand = false) : base(tuning, actor)
        {
            // DyingOnGroundPosture passes false here.
            mShowMainHandOffHand = showMainHandOffHand;
        }

        public override Interaction GetTransitionToStanding()
        {
            InteractionAssetDefinition transitionToStanding = Tuning.TransitionToStandingInteraction;
            GameObject actorRef = mActorRef.Get();
            InteractionData data = new InteractionData(actorRef, actorRef, Interaction.InteractionPriority.POSTURE_TRANSITION);

            return transitionToStanding.CreateAndSetupInstance(data);
        }

        public void SetAllowSocials(bool shouldAllow)
        {
            mAllowSocials = shouldAllow;
        }

        /// <summary>
        /// Subclasses such as DyingOnGroundPosture override this again and ignore the flag.
        /// </summary>
        public override bool AllowSocials => mAllowSocials;

        public override bool ShowMainHandOffHand()
        {
            return mShowMainHandOffHand;
        }

        protected override void OnEnter()
        {
            ;
        }

        protected override void OnExit()
        {
            ;
        }

        public override bool StillValidAtStart() { return true; }
    }
}
