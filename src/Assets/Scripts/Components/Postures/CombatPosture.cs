/*
 * Combat stance for an actor. Socials are allowed but can't interrupt it, go-here routing is
 * always forced to running, and the main and off hand are shown. The animator gets the equipped
 * weapon's range type. Entering and exiting add nothing beyond Posture's wrappers.
 */
using Assets.Scripts.Components.Equipment;
using Assets.Scripts.Components.Interactions;
using Assets.Scripts.Interactions;
using Assets.Scripts.Service.Persistence;
using UnityEngine;

namespace Assets.Scripts.Components.Postures
{
    [PersistedClass]
    public class CombatPosture : Posture
    {
        public CombatPosture(PostureAssetDefinition tuning, GameObject actor) : base(tuning, actor)
        {
        }

        public override Interaction GetTransitionToStanding()
        {
            InteractionAssetDefinition transitionToStanding = Tuning.TransitionToStandingInteraction;
            GameObject actorRef = mActorRef.Get();
            // The actor is both actor and target of the transition interaction, which runs at
            // posture-transition priority.
            InteractionData data = new(actorRef, actorRef, Interaction.InteractionPriority.POSTURE_TRANSITION);

            return transitionToStanding.CreateAndSetupInstance(data);
        }

        public override bool AllowSocials => true;

        public override bool CanBeInterruptedForSocials => false;

        public override bool ShowMainHandOffHand()
        {
            return true;
        }

        protected override void OnEnter()
        {
            ;
        }

        protected override void OnExit()
        {
            ;
        }

        public override RoutingComponent.WalkStyle GetGoHereWalkStyle()
        {
            return RoutingComponent.WalkStyle.Run;
        }

        public override bool ForceWalkStyleAlways => true;

        public override bool StillValidAtStart()
        {
            return mActorRef != null && mActorRef.Get() != null;
        }

        public override void SetAnimatorParams(Animator mAnimator)
        {
            WeaponComponent weaponComp = EquipmentRendererComponent.GetWeapon(mActorRef.Get());
            if (weaponComp != null)
            {
                // RangeType is cast to int and mapped onto Blend as (type - 1) / 2, so type 1
                // gives 0, 2 gives 0.5 and 3 gives 1; with no weapon found, neither parameter is
                // touched.
                int weaponType = (int)weaponComp.Tuning.RangeType;
                mAnimator.SetInteger("WeaponType", weaponType);
                mAnimator.SetFloat("Blend", (weaponType - 1) / 2.0f);
            }
        }
    }
}
