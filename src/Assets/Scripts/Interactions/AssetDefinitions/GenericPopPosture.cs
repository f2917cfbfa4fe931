/*
 * Interaction that ends the actor's current posture by popping it off the PostureComponent, either
 * when a chosen animation event fires or at once. With WaitForAnimEvent set, the animator's
 * Posture parameter is first set to standing and the pop is deferred to that event. Otherwise the
 * pop happens immediately and the optional wait is for ENTERED_MAIN_STATE.
 */
using Assets.Scripts.Animation;
using Assets.Scripts.Components;
using UnityEngine;

namespace Assets.Scripts.Interactions.AssetDefinitions
{
    public class GenericPopPosture : InteractionAssetDefinition
    {
        public AnimationEventId WaitForAnimEvent;
        public bool WaitForAnimCallback = true;

        protected override Interaction CreateInteractionInstance()
        {
            return new GenericPopPostureInteraction();
        }

        public override bool Test(GameObject actor, GameObject target, bool isAutonomous)
        {
            return true;
        }

        private class GenericPopPostureInteraction : Interaction
        {
            public override System.Collections.IEnumerator Run()
            {
                GenericPopPosture def = Definition as GenericPopPosture;
                if(def.WaitForAnimEvent != AnimationEventId.UNKNOWN)
                {
                    AddAnimationCallback(def.WaitForAnimEvent, PopPosture);

                    mAnimator.SetInteger("Posture", (int)Components.Postures.PostureType.STANDING);
                    if (def.WaitForAnimCallback)
                        yield return WaitForAnimCallback();
                    ClearAllAnimCallbacks();
                }
                else
                {
                    // A null handler only gives WaitForAnimCallback an event to wait for; the pop
                    // itself happens on the next line.
                    AddAnimationCallback(AnimationEventId.ENTERED_MAIN_STATE, null);

                    PopPosture(AnimationEventId.UNKNOWN);
                    if (def.WaitForAnimCallback)
                        yield return WaitForAnimCallback();
                    ClearAllAnimCallbacks();
                }
            }

            public void PopPosture(AnimationEventId eventId)
            {
                Actor.GetComponent<PostureComponent>().PopPosture();
            }
        }

    }

}
