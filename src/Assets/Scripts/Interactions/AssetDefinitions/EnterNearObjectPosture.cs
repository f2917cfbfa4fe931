/*
 * Walks an actor to the closest point around a target and then puts it into a BeNearObjectPosture
 * linked to that target. ProvidesPosture lets this definition satisfy a requirement for
 * ProvidedPostureType whose stipulation is NONE or IS_TARGET. After routing, Run looks up the
 * actor's ObjectLinkedPostureAssetDefinition for that posture. It then sets the posture in one of
 * three ways: after an enter animation on a replacement animator, when an animation event fires,
 * or at once.
 */
using Assets.Scripts.Animation;
using Assets.Scripts.Components;
using Assets.Scripts.Components.Interactions;
using Assets.Scripts.Components.Postures;
using Assets.Scripts.Components.Routing;
using Assets.Scripts.HelperClasses;
using UnityEngine;

namespace Assets.Scripts.Interactions.AssetDefinitions
{
    public class EnterNearObjectPosture : InteractionAssetDefinition
    {
        public PostureType ProvidedPostureType;
        public AnimationEventId WaitForAnimEvent;
        /// <summary>
        /// RestrictedEnum limits this field to OneShotAnimState values from 6000 to 6999.
        /// </summary>
        [RestrictedEnum(typeof(OneShotAnimState), 6000, 6999)]
        public OneShotAnimState PostureAnimatorEnterState;

        public override bool ProvidesPosture(AllowedPosture requiredPosture)
        {
            if (requiredPosture.PostureType != ProvidedPostureType)
            {
                return false;
            }

            // Any other stipulation means this definition can't provide the posture.
            return (requiredPosture.Stipulation == PostureStipulation.NONE ||
                    requiredPosture.Stipulation == PostureStipulation.IS_TARGET);
        }

        public override bool Test(GameObject actor, GameObject target, bool isAutonomous)
        {
            return true;
        }

        protected override Interaction CreateInteractionInstance()
        {
            return new EnterNearObjectPostureInteraction();
        }

        private class EnterNearObjectPostureInteraction : Interaction
        {
            ObjectLinkedPostureAssetDefinition mPostureDef = null;

            public override System.Collections.IEnumerator Run()
            {
                var def = Definition as EnterNearObjectPosture;

                var routeStage = new RouteToRadiusDestinationPlanner();
                routeStage.SetDestination(Target);
                // Candidate points around the target are sorted so the one nearest the actor is
                // preferred.
                routeStage.SetDestinationSort(RouteToRadiusDestinationPlanner.DestinationSortPreference.ClosestToActor);

                yield return routeStage.ExecuteRoute(this, mActorRoutingComponent, Definition.RoutingReserve);
                if (HasAnyExitReason)
                {
                    yield break;
                }

                var postureComp = Actor.GetComponent<PostureComponent>();
                // The as-cast yields null for any other definition type. The field is kept because
                // SetPosture, which may run as an animation callback, reads it.
                mPostureDef = postureComp.GetDefForPosture(def.ProvidedPostureType) as ObjectLinkedPostureAssetDefinition;

                // This branch needs both an enter state and a replacement controller. The
                // controller is swapped first so the enter state plays on it.
                if (def.PostureAnimatorEnterState != OneShotAnimState.None &&
                    mPostureDef.ReplacementAnimatorController != null)
                {
                    mAnimator.runtimeAnimatorController = mPostureDef.ReplacementAnimatorController;
                    yield return PlayAnimation(def.PostureAnimatorEnterState);
                    // Here the posture is set directly once the animation ends. The event id is
                    // passed only to fit SetPosture's callback signature.
                    SetPosture(def.WaitForAnimEvent);
                } else if (def.WaitForAnimEvent != AnimationEventId.UNKNOWN)
                {
                    // The callback is registered before the animator's Posture integer changes, so
                    // the event raised by the transition reaches SetPosture.
                    AddAnimationCallback(def.WaitForAnimEvent, SetPosture);
                    mAnimator.SetInteger("Posture", (int)def.ProvidedPostureType);
                    yield return WaitForAnimCallback();
                }
                else
                {
                    SetPosture(def.WaitForAnimEvent);
                }
            }

            /// <summary>
            /// Used both as an animation callback and as a direct call, so eventId is ignored. Each
            /// call builds a new posture from the cached definition, the actor and the target.
            /// </summary>
            public void SetPosture(AnimationEventId eventId)
            {
                var postureComp = Actor.GetComponent<PostureComponent>();
                var newPosture = new BeNearObjectPosture(mPostureDef, Actor, Target);
                postureComp.SetPosture(newPosture);
            }
        }
    }
}
