/*
 * Has livestock route to a trough slot and eat in a loop, raising their food motive while using up
 * the trough's stacks. Test needs a stacked gatherable with more than one stack and an actor with
 * a LivestockComponent. Run turns the FOOD advertisement into a per-minute gain and loops for up
 * to 360 minutes. On each tick OnLoop adds food and stops with SUCCESS once the motive is full. It
 * stops with GENERIC_FAILURE when one stack remains, and otherwise removes a stack.
 */
using System.Collections;
using System.Collections.Generic;
using Assets.Scripts.Animation;
using Assets.Scripts.Components;
using Assets.Scripts.Components.Buff;
using Assets.Scripts.Components.Interactions;
using Assets.Scripts.Components.Motives;
using UnityEngine;

namespace Assets.Scripts.Interactions.AssetDefinitions
{
    public class EatFromTrough : InteractionAssetDefinition
    {
        public SlotComponent.SlotName[] RoutingSlots;

        protected override Interaction CreateInteractionInstance()
        {
            return new EatFromTroughInteraction();
        }

        public override bool Test(GameObject actor, GameObject target, bool isAutonomous)
        {
            var stackedGatherComp = target.GetComponent<StackedGatherableComponent>();
            // One stack acts as the floor, so a trough with a single stack counts as empty.
            if (stackedGatherComp == null || stackedGatherComp.CurrentStacks <= 1)
            {
                return false;
            }

            if (actor.GetComponent<LivestockComponent>() == null)
            {
                return false;
            }
            
            return true;
        }
        
        private class EatFromTroughInteraction : Interaction
        {
            private float mFoodGainPerMinute = 1f;
            private StackedGatherableComponent mTargetStackComp = null;

            public override IEnumerator Run()
            {
                var def = Definition as EatFromTrough;

                yield return RouteToSlot(Target, def.RoutingSlots);
                if (HasAnyExitReason)
                {
                    yield break;
                }

                // Without a positive FOOD advertisement this default gives 1 food per minute. If
                // several qualify, the last one wins.
                float totalFoodgainFromLoop = 60f;

                foreach (var motiveAdvertisement in def.AdvertisedMotives)
                {
                    if (motiveAdvertisement.Motive == Motive.FOOD && motiveAdvertisement.GrantedValue > 0f)
                    {
                        totalFoodgainFromLoop = motiveAdvertisement.GrantedValue;
                    }
                }
                // The compound division also stores the result in mFoodGainPerMinute; for example,
                // GrantedValue 90 gives 1.5 per minute.
                mFoodGainPerMinute = totalFoodgainFromLoop /= 60f;

                mTargetStackComp = Target.GetComponent<StackedGatherableComponent>();
                yield return DoLoop(360, ExitReason.DEFAULT, OnLoop, LoopingAnimState.Eat);
            }

            private void OnLoop(float deltaTime)
            {
                var foodMotive = mActorMotiveComponent.GetMotiveData(Motive.FOOD);

                // The gain scales with the deltaTime that DoLoop passes in.
                foodMotive.ChangeValue(mFoodGainPerMinute * deltaTime);
                if (foodMotive.Value >= foodMotive.MaxValueWithOverride)
                {
                    AddExitReason(ExitReason.SUCCESS);
                    return;
                }

                // The last stack is never taken, which matches the threshold in Test.
                if (mTargetStackComp.CurrentStacks <= 1)
                {
                    AddExitReason(ExitReason.GENERIC_FAILURE);
                    return;
                }

                // One stack is removed on every tick, whatever the deltaTime.
                mTargetStackComp.ChangeStacks(-1);
            }
        }
    }
}
