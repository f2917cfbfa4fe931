/*
 * Interaction that routes an actor to one of a target's slots and puts the actor into a posture
 * parented to that object. Run routes, records which routing slot was reached and whether it is
 * mirrored, looks up the posture definition for ProvidedPosture, and then applies the posture
 * through SetPosture after an enter animation, on an animation event, or at once. SetPosture picks
 * the containment slot by the reached routing slot's index and builds the posture through the
 * overridable CreatePosture. ProvidesPosture lets the definition be matched against a required
 * posture.
 */
using Assets.Scripts.Animation;
using Assets.Scripts.Components;
using Assets.Scripts.Components.Interactions;
using Assets.Scripts.Components.Postures;
using Assets.Scripts.HelperClasses;
using UnityEngine;

namespace Assets.Scripts.Interactions.AssetDefinitions
{
    public class GetInParentedObject : InteractionAssetDefinition
    {
        public SlotComponent.SlotName[] RoutingSlots;
        /// <summary>
        /// Reaching one of these slots sets the animator's IsMirrored bool and, on the event path,
        /// selects WaitForAnimEventMirrored.
        /// </summary>
        public SlotComponent.SlotName[] MirroredSlots;
        /// <summary>
        /// Read in parallel with RoutingSlots: the entry at the reached routing slot's index
        /// becomes the containment slot.
        /// </summary>
        public SlotComponent.SlotName[] ContainmentSlots;
        public AllowedPosture ProvidedPosture;
        [RestrictedEnum(typeof(OneShotAnimState), 6000, 6999)]
        public OneShotAnimState PostureAnimatorEnterState;
        public AnimationEventId WaitForAnimEvent;
        public AnimationEventId WaitForAnimEventMirrored;
        public string TargetAnimationState = string.Empty; // Animation state to play on the target once the actor takes the parented posture

        public override bool ProvidesPosture(AllowedPosture requiredPosture)
        {
            // Example: providing type T with stipulation S matches a required T with no
            // stipulation or with S, but never a different type, and a NONE-type provision matches
            // nothing.
            if (ProvidedPosture.PostureType == PostureType.NONE)
                return false;

            if (ProvidedPosture.PostureType != requiredPosture.PostureType)
                return false;

            if (requiredPosture.Stipulation == PostureStipulation.NONE)
                return true;

            return ProvidedPosture.Stipulation == requiredPosture.Stipulation;
        }

        protected override Interaction CreateInteractionInstance()
        {
            return new GetInParentedObjectInteraction();
        }

        public override bool Test(GameObject actor, GameObject target, bool isAutonomous)
        {
            return true;
        }

        internal class GetInParentedObjectInteraction : Interaction
        {
            /// <summary>
            /// Stays -1 when the reached slot is not in RoutingSlots, which makes SetPosture use
            /// the posture definition's attachment slot.
            /// </summary>
            private int mRoutingSlotIndex = -1;

            protected ObjectLinkedPostureAssetDefinition mPostureDef;

            public override System.Collections.IEnumerator Run()
            {
                GetInParentedObject def = Definition as GetInParentedObject;

                yield return RouteToSlot(Target, def.RoutingSlots);

                if (HasAnyExitReason)
                    yield break;

                Assets.Scripts.Components.SlotComponent.SlotName destinationSlot = Actor.GetComponent<RoutingComponent>().DestinationSlot;
                bool mirroredSlot = false;
                bool supportsMirroredSlots = def.MirroredSlots != null && def.MirroredSlots.Length != 0;
                if (supportsMirroredSlots)
                {
                    for (int mirror = 0; mirror < def.MirroredSlots.Length; mirror++)
                    {
                        if (destinationSlot == def.MirroredSlots[mirror])
                        {
                            mirroredSlot = true;
                            break;
                        }
                    }
                }

                // There is no break, so a slot listed twice resolves to its last index;
                // RoutingSlots [A, B, A] reached at A gives 2.
                for (int routing = 0; routing < def.RoutingSlots.Length; routing++)
                {
                    if(destinationSlot == def.RoutingSlots[routing])
                    {
                        mRoutingSlotIndex = routing;
                    }
                }

                PostureComponent postureComponent = Actor.GetComponent<PostureComponent>();
                // mPostureDef must be set before any SetPosture callback is registered, because
                // SetPosture and CreatePosture both read it.
                mPostureDef = postureComponent.GetDefForPosture(def.ProvidedPosture.PostureType) as ObjectLinkedPostureAssetDefinition;

                // This path needs both an enter state and a replacement animator controller, and
                // swaps the controller before playing the state.
                if (def.PostureAnimatorEnterState != OneShotAnimState.None && mPostureDef.ReplacementAnimatorController != null)
                {
                    mAnimator.runtimeAnimatorController = mPostureDef.ReplacementAnimatorController;
                    if (supportsMirroredSlots)
                    {
                        SetAnimBool("IsMirrored", mirroredSlot);
                    }

                    if(def.WaitForAnimEvent != AnimationEventId.UNKNOWN)
                    {
                        AddAnimationCallback(def.WaitForAnimEvent, SetPosture);
                        yield return PlayAnimation(def.PostureAnimatorEnterState);
                    }
                    else
                    {
                        yield return PlayAnimation(def.PostureAnimatorEnterState);
                        // Without an event, the posture is applied only after the enter animation
                        // has played.
                        SetPosture(def.WaitForAnimEvent);
                    }
                }
                else if(def.WaitForAnimEvent != AnimationEventId.UNKNOWN)
                {
                    // Here setting the Posture integer drives the transition, and the mirrored or
                    // normal event applies the posture when it fires.
                    AddAnimationCallback(mirroredSlot ? def.WaitForAnimEventMirrored : def.WaitForAnimEvent, SetPosture);
                    SetAnimBool("IsMirrored", mirroredSlot);
                    mAnimator.SetInteger("Posture", (int)def.ProvidedPosture.PostureType);
                    yield return WaitForAnimCallback();
                }
                else
                {
                    // With no event configured, the posture is applied at once; the UNKNOWN id
                    // passed in is not read.
                    SetPosture(def.WaitForAnimEvent);
                }

            }

            protected void SetPosture(AnimationEventId eventId)
            {
                GetInParentedObject def = Definition as GetInParentedObject;
                PostureComponent postureComponent = Actor.GetComponent<PostureComponent>();

                SlotComponent.SlotName containmentSlot = mPostureDef.AttachmentSlotName;
                // Example: RoutingSlots [A, B] and ContainmentSlots [X, Y] with the actor at B
                // give index 1 and containment slot Y; a null or shorter list keeps the attachment
                // slot.
                if(mRoutingSlotIndex >= 0 && def.ContainmentSlots != null && mRoutingSlotIndex < def.ContainmentSlots.Length)
                {
                    containmentSlot = def.ContainmentSlots[mRoutingSlotIndex];
                }

                ParentedToObjectPosture posture = CreatePosture(mPostureDef, containmentSlot);

                postureComponent.SetPosture(posture);

                // The target animation plays only after the posture is set on the actor, and is
                // skipped when the target has no Animator.
                if (!string.IsNullOrEmpty(def.TargetAnimationState))
                {
                    Animator targetAnimator = Target.GetComponent<Animator>();
                    if (targetAnimator != null)
                    {
                        targetAnimator.Play(def.TargetAnimationState);
                    }
                }
            }

            /// <summary>
            /// Subclasses override this to substitute another posture type built from the same
            /// constructor arguments.
            /// </summary>
            protected virtual ParentedToObjectPosture CreatePosture(ObjectLinkedPostureAssetDefinition postureAssetDefinition, SlotComponent.SlotName containmentSlot)
            {
                return new ParentedToObjectPosture(mPostureDef, Actor, Target, containmentSlot, Definition.UseReserve);
            }

        }
    }

}
