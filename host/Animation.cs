// The cats' animator controller asset: its states, transitions and the state behaviours its clips carry.
using Assets.Scripts.Animation;
using Assets.Scripts.Components;
using UnityEngine;
using UnityEngine.Headless;

namespace Catizens.Host
{
    public static class Animation
    {
        public const string Idle = "Idle";
        public const string Locomotion = "Locomotion";

        // Idle is the main state; walking and running play Locomotion while the Walkstyle parameter is set, and its clips
        // animate RoutingComponent.IsInRoutingAnimationState, which routing waits for.
        public static RuntimeAnimatorController MakeCatController()
        {
            RuntimeAnimatorController controller = AnimatorStates.CreateController("Cat");
            AnimatorStates.AddState(controller, Idle, 1f, true);
            AnimatorStates.AddState(controller, Locomotion, 1f, true);
            AnimatorStates.SetDefaultState(controller, Idle);
            AnimatorStates.AddTransition(controller, null, Locomotion, false, new AnimatorCondition(RoutingComponent.kWalkStyleParamName, AnimatorConditionMode.NotEqual, 0f));
            AnimatorStates.AddTransition(controller, Locomotion, Idle, false, new AnimatorCondition(RoutingComponent.kWalkStyleParamName, AnimatorConditionMode.Equals, 0f));

            AnimEventTrigger mainState = ScriptableObject.CreateInstance<AnimEventTrigger>();
            mainState.EnumEventId = AnimationEventId.ENTERED_MAIN_STATE;
            AnimatorStates.AddBehaviour(controller, Idle, mainState);

            AnimatorStates.AddBehaviour(controller, Locomotion, ScriptableObject.CreateInstance<RoutingClip>());
            return controller;
        }

        // The locomotion clips' curve on RoutingComponent.IsInRoutingAnimationState: true while they play, false after (write defaults).
        private class RoutingClip : StateMachineBehaviour
        {
            public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
            {
                animator.GetComponent<RoutingComponent>().IsInRoutingAnimationState = true;
            }

            public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
            {
                animator.GetComponent<RoutingComponent>().IsInRoutingAnimationState = false;
            }
        }
    }
}
