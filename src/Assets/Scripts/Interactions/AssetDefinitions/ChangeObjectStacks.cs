/*
 * Routes an actor to a slot on a stacked gatherable, plays an animation and then changes the
 * object's stack count by StackChange. Test checks how full the stack is: player-directed use has
 * one ceiling, and autonomous use must also stay under a lower one.
 */
using System.Collections;
using Assets.Scripts.Animation;
using Assets.Scripts.Components;
using UnityEngine;

namespace Assets.Scripts.Interactions.AssetDefinitions
{
    public class ChangeObjectStacks : InteractionAssetDefinition
    {
        private class ChangeObjectStacksInteraction : Interaction
        {
            public override IEnumerator Run()
            {
                ChangeObjectStacks def = Definition as ChangeObjectStacks;

                yield return RouteToSlot(Target, def.RoutingSlots);
                // Routing failure or cancellation adds an exit reason. Stopping here leaves the
                // stacks untouched.
                if (HasAnyExitReason)
                {
                    yield break;
                }

                yield return PlayAnimation(def.AnimationToPlay);
                StackedGatherableComponent stacksComponent = Target.GetComponent<StackedGatherableComponent>();
                // The stack change happens only after the animation completes.
                stacksComponent.ChangeStacks(def.StackChange);
            }
        }

        protected override Interaction CreateInteractionInstance()
        {
            return new ChangeObjectStacksInteraction();
        }

        public override bool Test(GameObject actor, GameObject target, bool isAutonomous)
        {
            StackedGatherableComponent stackedComponent = target.GetComponent<StackedGatherableComponent>();
            // Multiplying by 1.0f forces float division. With 3 of 5 stacks filled the value is
            // 0.6.
            float percentageFilled = stackedComponent.CurrentStacks * 1.0f / stackedComponent.MaxStacks;

            // The user-directed limit also applies to autonomous use. At 0.6, autonomous use is
            // refused because 0.6 > 0.5, while user-directed use is allowed. A value of exactly
            // 0.8 still passes because the comparison is strict.
            if (percentageFilled > PercentageFilledForUserDirected
                || (isAutonomous && percentageFilled > PercentageFilledForAutonomous))
            {
                return false;
            }

            return true;
        }
        public string AnimationStateName;
        /// <summary>
        /// Signed amount passed to ChangeStacks.
        /// </summary>
        public int StackChange = 1;

        public OneShotAnimState AnimationToPlay = OneShotAnimState.PickUp;

        public SlotComponent.SlotName[] RoutingSlots;

        public float PercentageFilledForAutonomous = 0.5f;
        public float PercentageFilledForUserDirected = 0.8f;
    }
}
