/*
 * Interaction that takes an actor out of a posture parented to an object by popping that posture.
 * It stops with GENERIC_FAILURE unless the current posture is parented, picks the exit slot
 * nearest the point where the actor entered, uses that slot only to decide mirroring, and can play
 * an animation on the target. The pop happens either on a chosen animation event, after the
 * animator is told to go to standing, or immediately. Both paths end by waiting for
 * ENTERED_MAIN_STATE.
 */
using Assets.Scripts.Animation;
using Assets.Scripts.Components;
using Assets.Scripts.Components.Postures;
using UnityEngine;

namespace Assets.Scripts.Interactions.AssetDefinitions
{
    public class GetOutOfParentedObject : InteractionAssetDefinition
    {
        public SlotComponent.SlotName[] ExitSlots;
        public SlotComponent.SlotName[] MirroredSlots;
        public AnimationEventId WaitForAnimEvent;
        public AnimationEventId WaitForAnimEventMirrored;
        public string TargetAnimationState = string.Empty; // Animation state to play on the target as the actor exits the parented posture

        protected override Interaction CreateInteractionInstance()
        {
            return new GetOutOfParentedObjectInteraction();
        }

        public override bool Test(GameObject actor, GameObject target, bool isAutonomous)
        {
            return true;
        }

        private class GetOutOfParentedObjectInteraction : Interaction
        {
            private Animator mTargetAnimator;

            /// <summary>
            /// Linear scan for the smallest distance; ties keep the earlier slot, and an empty
            /// ExitSlots yields UNKNOWN. Example: slots 3 and 1 units from the enter point pick the
            /// second.
            /// </summary>
            private SlotComponent.SlotName GetClosestSlot(Vector3 enterPoint)
            {
                SlotComponent slotComponent = Target.GetComponent<SlotComponent>();
                GetOutOfParentedObject def = Definition as GetOutOfParentedObject;

                float minDistance = float.MaxValue;
                SlotComponent.SlotName resultSlot = SlotComponent.SlotName.UNKNOWN;
                foreach (SlotComponent.SlotName exit in def.ExitSlots)
                {
                    float dist = Vector3.Distance(slotComponent.GetSlotWorldPosition(exit), enterPoint);
                    if(dist < minDistance)
                    {
                        minDistance = dist;
                        resultSlot = exit;
                    }
                }

                return resultSlot;
            }

            public override System.Collections.IEnumerator Run()
            {
                PostureComponent postureComponent = Actor.GetComponent<PostureComponent>();
                ParentedToObjectPosture postureComponentPosture = postureComponent.CurrentPosture as ParentedToObjectPosture;
                if(postureComponentPosture == null)
                {
                    AddExitReason(ExitReason.GENERIC_FAILURE);
                    yield break;
                }

                GetOutOfParentedObject def = Definition as GetOutOfParentedObject;

                // The actor is not routed to this slot; it only decides whether the exit is
                // mirrored.
                var slot = GetClosestSlot(postureComponentPosture.EnterPosition);

                bool mirroredSlot = false;

                if (def.MirroredSlots != null && def.MirroredSlots.Length != 0)
                {
                    for (int mirror = 0; mirror < def.MirroredSlots.Length; mirror++)
                    {
                        if (slot == def.MirroredSlots[mirror])
                        {
                            mirroredSlot = true;
                            break;
                        }
                    }
                }

                if (!string.IsNullOrEmpty(def.TargetAnimationState))
                {
                    mTargetAnimator = Target.GetComponent<Animator>();
                    if (mTargetAnimator != null)
                    {
                        mTargetAnimator.Play(def.TargetAnimationState);
                    }
                }

                if(def.WaitForAnimEvent != AnimationEventId.UNKNOWN)
                {
                    // The event waited for follows the mirroring, so a mirrored slot uses
                    // WaitForAnimEventMirrored.
                    AddAnimationCallback(mirroredSlot ? def.WaitForAnimEventMirrored : def.WaitForAnimEvent, PopPosture);

                    SetAnimBool("IsMirrored", mirroredSlot);
                    mAnimator.SetInteger("Posture", (int)PostureType.STANDING);
                    yield return WaitForAnimCallback();
                    // After the pop, callbacks are reset and a null-handler ENTERED_MAIN_STATE
                    // callback is added so the final wait below lasts until the animator reaches
                    // its main state.
                    ClearAllAnimCallbacks();
                    AddAnimationCallback(AnimationEventId.ENTERED_MAIN_STATE, null);
                }
                else
                {
                    AddAnimationCallback(AnimationEventId.ENTERED_MAIN_STATE, null);

                    // Immediate pop; PopPosture ignores the event id, so UNKNOWN is passed.
                    PopPosture(AnimationEventId.UNKNOWN);
                }
                yield return WaitForAnimCallback();
            }

            public void PopPosture(AnimationEventId eventId)
            {
                Actor.GetComponent<PostureComponent>().PopPosture();
            }

            /// <summary>
            /// Only releases the cached target animator reference; the target's animation is not
            /// stopped here.
            /// </summary>
            protected override void OnComplete()
            {
                if(mTargetAnimator != null)
                {
                    mTargetAnimator = null;
                }
            }
        }

    }

}
