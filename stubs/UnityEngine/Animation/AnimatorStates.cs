// Part of the Animator stand-in: the host's API to describe animator controllers (states, lengths, behaviours, transitions), since no controller assets exist headless.
using System;
using System.Collections.Generic;

namespace UnityEngine.Headless
{
    public enum AnimatorConditionMode
    {
        If = 1,
        IfNot = 2,
        Greater = 3,
        Less = 4,
        Equals = 6,
        NotEqual = 7
    }

    public struct AnimatorCondition
    {
        public string Parameter;
        public AnimatorConditionMode Mode;
        public float Threshold;

        public AnimatorCondition(string parameter, AnimatorConditionMode mode, float threshold = 0f)
        {
            Parameter = parameter;
            Mode = mode;
            Threshold = threshold;
        }
    }

    // A graph is held by a RuntimeAnimatorController (shared by every Animator using it; behaviours are copied per Animator as Unity does)
    // or by one Animator (extra states/behaviours/transitions of that animator; copied with it by Instantiate).
    public static class AnimatorStates
    {
        // Nominal clip length in seconds of scaled time, for states the host did not describe; also how long a trigger stays set
        // while nothing non-looping plays.
        public static float DefaultLength = 1f;

        public static RuntimeAnimatorController CreateController(string name)
        {
            RuntimeAnimatorController controller = new RuntimeAnimatorController();
            controller.name = name;
            return controller;
        }

        // target: a RuntimeAnimatorController or an Animator. length <= 0 means DefaultLength.
        public static void AddState(Object target, string stateName, float length = 0f, bool loop = false, string tag = null)
        {
            AnimatorGraph graph = GraphOf(target);
            AnimatorStateDef state = graph.Find(Animator.StringToHash(stateName));
            if (state == null)
            {
                state = new AnimatorStateDef();
                graph.States.Add(state);
            }
            state.Hash = Animator.StringToHash(stateName);
            state.FullPathHash = Animator.StringToHash("Base Layer." + stateName);
            state.Length = length;
            state.Loop = loop;
            state.TagHash = tag != null ? Animator.StringToHash(tag) : 0;
        }

        // The state an animator enters when it starts, when a state ends with nowhere to go, and when its controller is swapped.
        public static void SetDefaultState(Object target, string stateName)
        {
            GraphOf(target).DefaultState = Animator.StringToHash(stateName);
        }

        // stateName null: the behaviour is on every state.
        public static void AddBehaviour(Object target, string stateName, StateMachineBehaviour behaviour)
        {
            AnimatorBehaviourSlot slot = new AnimatorBehaviourSlot();
            slot.State = stateName != null ? Animator.StringToHash(stateName) : 0;
            slot.Behaviour = behaviour;
            slot.Owner = target is Animator ? target.GetInstanceID() : 0;
            GraphOf(target).Behaviours.Add(slot);
        }

        public static void AddBehaviour(Animator animator, StateMachineBehaviour behaviour)
        {
            AddBehaviour(animator, null, behaviour);
        }

        // fromState null: from any state, taken when the conditions hold on an update after one of their parameters was set.
        // exitTime: taken only when fromState completes a cycle (then conditions may be empty). Triggers in the conditions are consumed.
        public static void AddTransition(Object target, string fromState, string toState, bool exitTime, params AnimatorCondition[] conditions)
        {
            AnimatorTransitionDef t = new AnimatorTransitionDef();
            t.From = fromState != null ? Animator.StringToHash(fromState) : 0;
            t.To = Animator.StringToHash(toState);
            t.ExitTime = exitTime;
            t.Conditions = new List<AnimatorConditionDef>();
            foreach (AnimatorCondition c in conditions ?? new AnimatorCondition[0])
            {
                t.Conditions.Add(new AnimatorConditionDef { Parameter = Animator.StringToHash(c.Parameter), Mode = c.Mode, Threshold = c.Threshold });
            }
            GraphOf(target).Transitions.Add(t);
        }

        // The behaviour instances an animator runs for its current state (copies of controller behaviours are made per animator).
        public static StateMachineBehaviour[] CurrentBehaviours(Animator animator)
        {
            return animator.mStateBehaviours != null ? animator.mStateBehaviours.ToArray() : new StateMachineBehaviour[0];
        }

        private static AnimatorGraph GraphOf(Object target)
        {
            if (target is RuntimeAnimatorController controller)
            {
                return controller.mGraph;
            }
            if (target is Animator animator)
            {
                if (animator.mOwnGraph == null)
                {
                    animator.mOwnGraph = new AnimatorGraph();
                }
                return animator.mOwnGraph;
            }
            throw new ArgumentException("AnimatorStates needs a RuntimeAnimatorController or an Animator");
        }
    }

    internal sealed class AnimatorGraph
    {
        public List<AnimatorStateDef> States = new List<AnimatorStateDef>();
        public List<AnimatorTransitionDef> Transitions = new List<AnimatorTransitionDef>();
        public List<AnimatorBehaviourSlot> Behaviours = new List<AnimatorBehaviourSlot>();
        public int DefaultState;

        public AnimatorStateDef Find(int hash)
        {
            foreach (AnimatorStateDef s in States)
            {
                if (s.Hash == hash || s.FullPathHash == hash)
                {
                    return s;
                }
            }
            return null;
        }
    }

    internal sealed class AnimatorStateDef
    {
        public int Hash;
        public int FullPathHash;
        public int TagHash;
        public float Length;
        public bool Loop;
    }

    internal sealed class AnimatorTransitionDef
    {
        public int From;
        public int To;
        public bool ExitTime;
        public List<AnimatorConditionDef> Conditions;
    }

    internal sealed class AnimatorConditionDef
    {
        public int Parameter;
        public AnimatorConditionMode Mode;
        public float Threshold;
    }

    internal sealed class AnimatorBehaviourSlot
    {
        public int State;
        public StateMachineBehaviour Behaviour;
        public int Owner;
    }
}
