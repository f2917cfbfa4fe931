/*
 * A non-cancellable interaction that plays a one-shot animation and then switches the actor into a
 * StalkingPosture. Test rejects actors that are in combat or already stalking.
 */
using System.Collections;
using Assets.Scripts.Components;
using Assets.Scripts.Components.Postures;
using UnityEngine;
using Assets.Scripts.Service;
using Assets.Scripts.Animation;

namespace Assets.Scripts.Interactions.AssetDefinitions
{
    public class EnterStalkingPosture : InteractionAssetDefinition
    {
        public AnimationEventId WaitForAnimEvent;

        public override bool Test(GameObject actor, GameObject target, bool isAutonomous)
        {
            // An actor in combat can't start stalking.
            if (Services.Combat.IsInCombat(actor))
            {
                return false;
            }

            var postureComp = actor.GetComponent<PostureComponent>();
            // Already stalking: there is nothing to enter.
            if (postureComp.CurrentPostureType == PostureType.STALKING)
            {
                return false;
            }

            return true;
        }

        protected override Interaction CreateInteractionInstance()
        {
            return new EnterStalkingPostureInteraction();
        }

        public class EnterStalkingPostureInteraction : Interaction
        {
            public override void Setup(InteractionAssetDefinition definition, InteractionData data)
            {
                base.Setup(definition, data);
                // Set after base.Setup runs, so this value is the one that holds for the
                // interaction's lifetime.
                IsCancellable = false;
            }

            public override IEnumerator Run()
            {
                yield return PlayAnimation(OneShotAnimState.PickUp);

                // An exit reason raised during the animation stops here, before the posture
                // changes.
                if (HasAnyExitReason)
                {
                    yield break;
                }

                var postureComp = Actor.GetComponent<PostureComponent>();
                var postureDef = postureComp.GetDefForPosture(PostureType.STALKING);

                // The posture is built from the actor's own definition for STALKING.
                var newPosture = new StalkingPosture(postureDef, Actor);
                postureComp.SetPosture(newPosture);

                yield break;
            }
        }
    }
}
