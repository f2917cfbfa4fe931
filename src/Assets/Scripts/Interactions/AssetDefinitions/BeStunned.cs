/*
 * Keeps a character in an uncancellable looping stun animation for as long as it has at least one
 * required buff. On each loop tick OnStunnedLoop searches RequiredBuffs and ends the interaction
 * with SUCCESS once none remain. A higher-priority interaction can also end the stun.
 */
using System.Collections;
using Assets.Scripts.Animation;
using Assets.Scripts.Components;
using Assets.Scripts.Components.Buff;
using UnityEngine;

namespace Assets.Scripts.Interactions.AssetDefinitions
{
    public class BeStunned : InteractionAssetDefinition
    {
        private class BeStunnedInteraction : Interaction
        {
            public override void Setup(InteractionAssetDefinition definition, InteractionData data)
            {
                base.Setup(definition, data);
                IsCancellable = false;
            }

            public override IEnumerator Run()
            {
                BeStunned def = Definition as BeStunned;
                // The loop has no end of its own. OnStunnedLoop and higher-priority interactions
                // are what stop it.
                yield return DoLoop(-1, ExitReason.SUCCESS | ExitReason.HIGHER_PRIORITY_NEXT, OnStunnedLoop, def.LoopingAnim, 1f);
            }

            private void OnStunnedLoop(float minutesDelta)
            {
                BeStunned def = Definition as BeStunned;
                // The first buff found keeps the stun going. With an empty RequiredBuffs array
                // nothing matches, so the stun ends on the first tick.
                foreach (BuffAssetDefinition buffReq in def.RequiredBuffs)
                {
                    if (mActorBuffComponent.HasBuff(buffReq))
                    { // cool we have at least one of the required buffs
                        return;
                    }
                }
                // couldn't find our required buffs, our stun timer must have expired!
                AddExitReason(ExitReason.SUCCESS);
            }
        }

        protected override Interaction CreateInteractionInstance()
        {
            return new BeStunnedInteraction();
        }

        public override bool Test(GameObject actor, GameObject target, bool isAutonomous)
        {
            return true;
        }

        public LoopingAnimState LoopingAnim = LoopingAnimState.CollapseOnGround;
        /// <summary>
        /// The stun lasts while any one of these buffs remains on the actor.
        /// </summary>
        public BuffAssetDefinition[] RequiredBuffs;
    }
}
