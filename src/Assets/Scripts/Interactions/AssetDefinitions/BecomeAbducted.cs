/*
 * Puts a character inside a target object, such as a cage, and holds it there. Run first reserves
 * the target. Unless the actor already has the provided posture, it plays an optional particle
 * effect, teleports the actor to the target's teleport slot and sets a posture linked to the
 * target's containment slot. A buff is added while contained and then the interaction loops until
 * it succeeds. The posture is popped at the end of Run, and the buff is removed in OnComplete.
 */
using System.Collections;
using Assets.Scripts.Animation;
using Assets.Scripts.Components;
using Assets.Scripts.Components.Buff;
using Assets.Scripts.Components.Combat;
using Assets.Scripts.Components.Interactions;
using Assets.Scripts.Components.Postures;
using Assets.Scripts.HelperClasses;
using Assets.Scripts.Service;
using UnityEngine;

namespace Assets.Scripts.Interactions.AssetDefinitions
{
    public class BecomeAbducted : InteractionAssetDefinition
    {
        private class BecomeAbductedInteraction : Interaction, IPreventAggroInteraction
        {
            public override void Setup(InteractionAssetDefinition definition, InteractionData data)
            {
                base.Setup(definition, data);
                IsCancellable = false;
            }

            protected override void OnComplete()
            {
                // Removing the buff here pairs with the AddBuff in Run, however the interaction
                // ends.
                mActorBuffComponent.RemoveBuff((Definition as BecomeAbducted).AddedBuff);
                base.OnComplete();
            }

            public override IEnumerator Run()
            {
                // Without the target reserved nothing else runs. No teleport, posture or buff is
                // applied.
                if (!ReserveTarget())
                {
                    AddExitReason(ExitReason.FAILED_TO_RESERVE);
                    yield break;
                }

                PostureComponent postureComp = Actor.GetComponent<PostureComponent>();
                BecomeAbducted defn = Definition as BecomeAbducted;

                // ok might have already been teleported (for example, by a group animation)
                if (postureComp.CurrentPostureType != defn.ProvidedPosture.PostureType)
                {
                    // teleport and play the particle effect
                    if (defn.ParticleEffects)
                    {
                        Object.Instantiate(defn.ParticleEffects, Actor.transform.position, defn.ParticleEffects.transform.rotation);
                        yield return new WaitForSeconds(defn.WaitSecondsBeforeTeleport);
                    }
                    SlotComponent slotComponent = Target.GetComponent<SlotComponent>();
                    // Teleports the actor to the world position of the target's TeleportSlot.
                    mActorRoutingComponent.Teleport(slotComponent.GetSlotWorldPosition(defn.TeleportSlot));
                    ObjectLinkedPostureAssetDefinition cagePostureDef = postureComp.GetDefForPosture(defn.ProvidedPosture.PostureType) as ObjectLinkedPostureAssetDefinition;
                    SlotComponent.SlotName slotName = defn.ContainmentSlot;
                    // The new posture ties the actor to Target and ContainmentSlot, and carries
                    // this interaction's priority.
                    SittingInCagePosture newPosture = new SittingInCagePosture(cagePostureDef, Actor, Target, slotName, defn, Priority);
                    postureComp.SetPosture(newPosture);
                }

                // The buff is added on both paths, including when the posture was already in
                // place.
                mActorBuffComponent.AddBuff(defn.AddedBuff);

                yield return DoLoop(-1, ExitReason.SUCCESS);

                Actor.GetComponent<PostureComponent>().PopPosture();
            }
        }

        protected override Interaction CreateInteractionInstance()
        {
            return new BecomeAbductedInteraction();
        }

        public override bool Test(GameObject actor, GameObject target, bool isAutonomous)
        {
            return true;
        }

        /// <summary>
        /// Delay in real seconds, used only when ParticleEffects is set.
        /// </summary>
        public float WaitSecondsBeforeTeleport = 0.2f;

        public SlotComponent.SlotName TeleportSlot;
        public SlotComponent.SlotName ContainmentSlot;
        public AllowedPosture ProvidedPosture;

        public GameObject ParticleEffects;
        public BuffAssetDefinition AddedBuff;
    }
}
