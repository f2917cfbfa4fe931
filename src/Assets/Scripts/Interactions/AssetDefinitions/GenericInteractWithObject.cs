/*
 * Defines a configurable interaction in which an actor goes to a target object, may broadcast an
 * event, plays an animation, and then may gain buffs and drop loot. The nested interaction's Run
 * coroutine reads the definition's serialized fields through Definition, so one class covers many
 * objects by tuning alone. An actor with SpecialTrait gets a different display name and, when
 * SpecialAnim or SpecialBuff are set, a different loop and an extra buff.
 */
using Assets.Scripts.Animation;
using Assets.Scripts.Components;
using Assets.Scripts.Components.Buff;
using Assets.Scripts.Components.Interactions;
using Assets.Scripts.Components.Postures;
using Assets.Scripts.Components.Trait;
using Assets.Scripts.HelperClasses;
using Assets.Scripts.Service;
using Assets.Scripts.Service.Events;
using UnityEngine;
using UnityEngine.Localization;

namespace Assets.Scripts.Interactions.AssetDefinitions
{
    public class GenericInteractWithObject : InteractionAssetDefinition
    {
        public SlotComponent.SlotName[] RoutingSlots;
        [Header("Animation - only select one")]
        public LoopingAnimState LoopingAnim;
        /// <summary>
        /// Duration passed to DoLoop for LoopingAnim; it is unused when the special loop or the
        /// one-shot plays.
        /// </summary>
        public int LoopMins = 15;
        public OneShotAnimState OneshotAnim = OneShotAnimState.Idle_BeSad;
        public BuffIntPair[] BuffsAdded;

        [Header("Dropped Items")]
        public LootDropsTable DroppedItems;
        public float DropRadius = 4.0f;
        /// <summary>
        /// When true and loot was spawned, the actor carries the spawned object and a gather
        /// interaction is queued on it.
        /// </summary>
        public bool AutoPickupDroppedItems;

        [Header("Events")]
        public BroadcastEventType BroadcastedEvent;
        public float BroadcastRadius = 20.0f;

        [Header("Special Trait Things")]
        public TraitType SpecialTrait;
        public LocalizedString SpecialTraitName;
        public BuffAssetDefinition SpecialBuff;
        public LoopingAnimState SpecialAnim;
        public int SpecialLoopMins = 15;

        public override string GetLocalizedName(InteractionData data) {
            // The name swap depends only on the trait, not on whether SpecialAnim or SpecialBuff
            // are set.
            if (TraitComponent.HasTrait(data.Actor, SpecialTrait))
            {
                return Service.Localization.LocalizeString(SpecialTraitName, data.Actor, data.Target);
            }
            return base.GetLocalizedName(data);
        }

        protected override Interaction CreateInteractionInstance()
        {
            return new GenericInteractWithObjectInteraction();
        }

        public override bool Test(GameObject actor, GameObject target, bool isAutonomous)
        {
            return true;
        }

        private class GenericInteractWithObjectInteraction : Interaction
        {
            public override System.Collections.IEnumerator Run()
            {
                GenericInteractWithObject def = Definition as GenericInteractWithObject;

                // With no routing slots listed, the actor does not move to a slot and only turns
                // to face the target.
                if(def.RoutingSlots != null && def.RoutingSlots.Length > 0)
                    yield return RouteToSlot(Target, def.RoutingSlots);
                else
                    yield return RouteTurnToFace(Target);

                if (HasAnyExitReason)
                    yield break;

                if(def.BroadcastedEvent != BroadcastEventType.Unknown)
                {
                    BroadcastReceiverComponent.BroadcastEvent(def.BroadcastedEvent, Actor, def.BroadcastRadius);
                }

                // Animations are chosen in a fixed order: the special loop for a trait holder when
                // SpecialAnim is set, then LoopingAnim, then OneshotAnim, so setting both
                // LoopingAnim and OneshotAnim plays only the loop.
                if(def.SpecialTrait != TraitType.Unknown && mActorTraitComponent != null && mActorTraitComponent.HasTrait(def.SpecialTrait) && def.SpecialAnim != LoopingAnimState.None)
                {
                    yield return DoLoop(def.SpecialLoopMins, ExitReason.DEFAULT, null, def.SpecialAnim);
                }
                else if (def.LoopingAnim != LoopingAnimState.None)
                    yield return DoLoop(def.LoopMins, ExitReason.DEFAULT, null, def.LoopingAnim);
                else
                    yield return PlayAnimation(def.OneshotAnim);

                // The special buff is added before the exit check below, so a trait holder still
                // gets it when the animation ended with an exit reason, unlike BuffsAdded and the
                // loot.
                if (def.SpecialTrait != TraitType.Unknown && mActorTraitComponent != null && mActorTraitComponent.HasTrait(def.SpecialTrait) && def.SpecialBuff != null)
                {
                    mActorBuffComponent.AddBuff(def.SpecialBuff);
                }

                if (HasAnyExitReason)
                    yield break;

                mActorBuffComponent.RollForBuffs(def.BuffsAdded);

                if (def.DroppedItems != null && def.DroppedItems.HasLootTuning())
                {
                    // Loot is spread within DropRadius of the actor's position, not the target's.
                    GameObject droppedItems = LootComponent.SpawnLoot(def.DroppedItems.RollLoot(), Actor.transform.position, def.DropRadius);
                    if (droppedItems != null && def.AutoPickupDroppedItems)
                    {
                        CarryPosture.PickUpCarryTarget(Actor, droppedItems);
                        TryPushAsContinuation(Service.GlobalGameData.Tuning.GatherItemInteraction2, droppedItems, InteractionPriority.AUTONOMOUS_CONTINUATION);
                    }
                }
            }
        }
    }

}
