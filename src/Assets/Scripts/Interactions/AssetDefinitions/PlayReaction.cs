/*
 * Defines a reaction interaction tuned by the definition's fields. The actor turns to face the
 * target unless it is the target, optionally broadcasts an event within BroadcastRadius, plays
 * ReactionAnimState and rolls BuffsAdded. It may then spawn loot within DropRadius and pick it up
 * for gathering, and finally may push a chance-based continuation. An exit reason after the turn
 * or after the animation stops the remaining steps.
 */
using Assets.Scripts.Animation;
using Assets.Scripts.Components;
using Assets.Scripts.Components.Interactions;
using Assets.Scripts.Components.Tuning;
using Assets.Scripts.Service;
using Assets.Scripts.Service.Events;

using UnityEngine;

namespace Assets.Scripts.Interactions.AssetDefinitions
{
    public class PlayReaction : InteractionAssetDefinition
    {
        public bool PersistAsLastRunInteraction;
        public BuffIntPair[] BuffsAdded;

        [Header("Dropped Items")]
        public LootDropsTable DroppedItems;
        public bool AutoPickupDroppedItems;

        [Header("Events")]
        public BroadcastEventType BroadcastedEvent;

        [Header("Continuations")]
        public InteractionAssetDefinition Continuation;
        /// <summary>
        /// Compared against Random.value, which lies between 0 and 1. Example: 0.25 lets the
        /// continuation be tried in about a quarter of runs.
        /// </summary>
        public float ContinuationChance01;

        protected override Interaction CreateInteractionInstance()
        {
            return new PlayReactionInteraction();
        }

        public override bool Test(GameObject actor, GameObject target, bool isAutonomous)
        {
            return true;
        }

        public OneShotAnimState ReactionAnimState = OneShotAnimState.Neurotic_FreakOut;
        public float DropRadius = 4;
        public float BroadcastRadius = 20;

        class PlayReactionInteraction : Interaction, IdleInteraction
        {
            public bool PersistAsLastInteraction
            {
                get
                {
                    return (Definition as PlayReaction).PersistAsLastRunInteraction;
                }
            }

            public override System.Collections.IEnumerator Run()
            {
                PlayReaction def = Definition as PlayReaction;

                // A reaction aimed at the actor itself skips turning, but the exit check below
                // still runs.
                if (Actor != Target)
                {
                    yield return mActorRoutingComponent.TurnToFaceYielding(Target);
                }

                if (HasAnyExitReason)
                {
                    yield break;
                }

                // The broadcast goes out before the animation plays, and is skipped when the event
                // type is Unknown.
                if (def.BroadcastedEvent != BroadcastEventType.Unknown)
                {
                    BroadcastReceiverComponent.BroadcastEvent(def.BroadcastedEvent, Actor, def.BroadcastRadius);
                }

                yield return PlayAnimation(def.ReactionAnimState);
                if (HasAnyExitReason)
                {
                    yield break;
                }

                mActorBuffComponent.RollForBuffs(def.BuffsAdded);

                bool continuationScheduled = false;
                if ((def.DroppedItems != null) && (def.DroppedItems.HasLootTuning()))
                {
                    LootDropsTable drops = def.DroppedItems;
                    GameObject loot = LootComponent.SpawnLoot(drops.RollLoot(), Actor.transform.position, def.DropRadius);
                    // Auto pickup happens only when loot actually spawned; it puts the loot in the
                    // carry posture and pushes the tuned gather interaction on it at
                    // autonomous-continuation priority.
                    if ((loot != null) && def.AutoPickupDroppedItems)
                    {
                        Assets.Scripts.Components.Postures.CarryPosture.PickUpCarryTarget(Actor, loot);
                        continuationScheduled = TryPushAsContinuation(GlobalGameData.Tuning.GatherItemInteraction2, loot, InteractionPriority.AUTONOMOUS_CONTINUATION);
                    }
                }

                // The chance continuation is rolled only when no gather continuation was
                // scheduled, so a successful auto pickup suppresses it.
                if (!continuationScheduled && (def.Continuation != null) && 
                    (Random.value <= def.ContinuationChance01))
                {
                    TryPushAsContinuation(def.Continuation);
                }
            }
        }
    }
}
