/*
 * Makes the actor collapse and sleep on the ground. The interaction cannot be cancelled. Run
 * broadcasts a HadMisfortune event to nearby receivers and then loops the collapse animation for
 * SleepOnFloorMinutes game minutes. Meanwhile OnSleepLoop adds 0.1 energy per minute. Afterward,
 * an actor with the Domestic trait receives the slept-not-in-bed buff. Test always passes.
 */
using System.Collections;
using Assets.Scripts.Animation;
using Assets.Scripts.Components;
using Assets.Scripts.Components.Autonomy;
using Assets.Scripts.Components.Motives;
using Assets.Scripts.Components.Trait;
using Assets.Scripts.Service;
using Assets.Scripts.Service.Events;
using UnityEngine;
using Trait = Assets.Scripts.Components.Trait;

namespace Assets.Scripts.Interactions.AssetDefinitions
{
    public class CollapseFromExhaustion : InteractionAssetDefinition
    {
        /// <summary>
        /// Length of the loop in game minutes. At 0.1 energy per minute, the default of 60 restores
        /// about 6 energy.
        /// </summary>
        public int SleepOnFloorMinutes = 60;

        protected override Interaction CreateInteractionInstance()
        {
            return new CollapseFromExhaustionInteraction();
        }

        public override bool Test(GameObject actor, GameObject target, bool isAutonomous)
        {
            return true;
        }

        private class CollapseFromExhaustionInteraction : Interaction
        {
            /// <summary>
            /// Energy restored per game minute, multiplied by the delta passed to OnSleepLoop.
            /// </summary>
            private float mEnergyGainPerMinute = 0.1f;

            public override void Setup(InteractionAssetDefinition definition, InteractionData data)
            {
                base.Setup(definition, data);
                IsCancellable = false;
            }

            public override IEnumerator Run()
            {
                CollapseFromExhaustion def = Definition as CollapseFromExhaustion;
                // Sent before the loop starts, using the default broadcast radius around the
                // actor.
                BroadcastReceiverComponent.BroadcastEvent(BroadcastEventType.HadMisfortune, Actor, BroadcastReceiverComponent.kDefaultBroadcastRadius);

                // The two exit flags are combined with |, so the loop is given both reasons rather
                // than the default set.
                yield return DoLoop(
                    def.SleepOnFloorMinutes,
                    ExitReason.SUCCESS | ExitReason.HIGHER_PRIORITY_NEXT,
                    OnSleepLoop,
                    LoopingAnimState.CollapseOnGround,
                    10f);

                // DOMESTIC
                if (TraitComponent.HasTrait(Actor, Trait.TraitType.Domestic))
                {
                    mActorBuffComponent.AddBuff(GlobalTraitTuning.sInstance.Buff_Domestic_SleptNotInBed);
                }
                // End
            }

            private void OnSleepLoop(float minutesDelta)
            {
                mActorMotiveComponent.GetMotiveData(Motive.ENERGY).ChangeValue(mEnergyGainPerMinute * minutesDelta);
            }
        }
    }
}
