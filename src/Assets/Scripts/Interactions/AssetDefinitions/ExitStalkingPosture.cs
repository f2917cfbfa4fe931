/*
 * Plays a one-shot animation and then pops the actor out of stalking posture. Test always passes,
 * and Run pops only when the current posture is STALKING, so in any other posture the interaction
 * just plays the animation.
 */
using System.Collections;
using Assets.Scripts.Animation;
using Assets.Scripts.Components;
using Assets.Scripts.Components.Postures;
using UnityEngine;

namespace Assets.Scripts.Interactions.AssetDefinitions
{
    public class ExitStalkingPosture : InteractionAssetDefinition
    {
        protected override Interaction CreateInteractionInstance()
        {
            return new ExitStalkingPostureInteraction();
        }

        public override bool Test(GameObject actor, GameObject target, bool isAutonomous)
        {
            return true;
        }

        private class ExitStalkingPostureInteraction : Interaction
        {
            public override IEnumerator Run()
            {
                yield return PlayAnimation(OneShotAnimState.PickUp);

                // An exit reason raised during the animation leaves the posture unchanged.
                if (HasAnyExitReason)
                {
                    yield break;
                }

                var postureComp = Actor.GetComponent<PostureComponent>();
                if (postureComp.CurrentPostureType == PostureType.STALKING)
                {
                    postureComp.PopPosture();
                }

                yield break;
            }
        }
    }
}
