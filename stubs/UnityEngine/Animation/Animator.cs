// Stand-in for UnityEngine.Animator: a parameter store whose states (from Play or host-described transitions) run a nominal length, call their StateMachineBehaviours and end, consuming triggers.
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine.Headless;

namespace UnityEngine
{
    public enum AnimatorCullingMode
    {
        AlwaysAnimate = 0,
        CullUpdateTransforms = 1,
        CullCompletely = 2
    }

    public class Animator : Behaviour
    {
        private enum ParamKind
        {
            Float,
            Int,
            Bool,
            Trigger
        }

        private sealed class Param
        {
            public ParamKind Kind;
            public float Value;
            public int Stamp;
            public float SetTime;
        }

        private static readonly Dictionary<int, string> sNames = new Dictionary<int, string>();
        private static readonly uint[] sCrcTable = BuildCrcTable();
        private static int sSetCounter;

        private RuntimeAnimatorController mController;
        internal AnimatorGraph mOwnGraph;
        private AnimatorCullingMode mCullingMode;
        private float mSpeed = 1f;

        [NonSerialized] private Dictionary<int, Param> mParams;
        [NonSerialized] private AnimatorStateDef mState;
        [NonSerialized] private float mTime;
        [NonSerialized] internal List<StateMachineBehaviour> mStateBehaviours;
        [NonSerialized] private bool mHasPending;
        [NonSerialized] private int mPendingHash;
        [NonSerialized] private float mPendingTime;
        [NonSerialized] private bool mControllerChanged;
        [NonSerialized] private int mEvaluatedStamp;
        [NonSerialized] private Dictionary<StateMachineBehaviour, StateMachineBehaviour> mInstances;

        public RuntimeAnimatorController runtimeAnimatorController
        {
            get { return mController; }
            set
            {
                if ((object)mController == (object)value)
                {
                    return;
                }
                mController = value;
                mControllerChanged = true;
            }
        }

        public AnimatorCullingMode cullingMode
        {
            get { return mCullingMode; }
            // The culling mode is only stored and has no effect on updates in this stub, unlike
            // Unity, where it decides whether an animator keeps animating while its renderers are
            // not visible.
            set { mCullingMode = value; }
        }

        public float speed
        {
            get { return mSpeed; }
            set { mSpeed = value; }
        }

        public static int StringToHash(string name)
        {
            if (name == null)
            {
                name = "";
            }
            uint crc = 0xFFFFFFFFu;
            foreach (byte b in Encoding.UTF8.GetBytes(name))
            {
                crc = sCrcTable[(crc ^ b) & 0xFF] ^ (crc >> 8);
            }
            int hash = (int)(crc ^ 0xFFFFFFFFu);
            sNames[hash] = name;
            return hash;
        }

        // Internal in Unity; the game's AnimatorHandler calls it for its debug log.
        public string ResolveHash(int hash)
        {
            return sNames.TryGetValue(hash, out string name) ? name : hash.ToString();
        }

        public bool GetBool(string name)
        {
            return GetBool(StringToHash(name));
        }

        public bool GetBool(int id)
        {
            return Get(id) != 0f;
        }

        public void SetBool(string name, bool value)
        {
            SetBool(StringToHash(name), value);
        }

        public void SetBool(int id, bool value)
        {
            Set(id, ParamKind.Bool, value ? 1f : 0f);
        }

        public int GetInteger(string name)
        {
            return GetInteger(StringToHash(name));
        }

        public int GetInteger(int id)
        {
            return (int)Get(id);
        }

        public void SetInteger(string name, int value)
        {
            SetInteger(StringToHash(name), value);
        }

        public void SetInteger(int id, int value)
        {
            Set(id, ParamKind.Int, value);
        }

        public float GetFloat(string name)
        {
            return GetFloat(StringToHash(name));
        }

        public float GetFloat(int id)
        {
            return Get(id);
        }

        public void SetFloat(string name, float value)
        {
            SetFloat(StringToHash(name), value);
        }

        public void SetFloat(int id, float value)
        {
            Set(id, ParamKind.Float, value);
        }

        public void SetTrigger(string name)
        {
            SetTrigger(StringToHash(name));
        }

        public void SetTrigger(int id)
        {
            Set(id, ParamKind.Trigger, 1f);
        }

        public void ResetTrigger(string name)
        {
            ResetTrigger(StringToHash(name));
        }

        public void ResetTrigger(int id)
        {
            Set(id, ParamKind.Trigger, 0f);
        }

        // As in Unity, the state starts at the next animator update; with the default normalizedTime a state already playing is not restarted.
        public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity)
        {
            Play(StringToHash(stateName), layer, normalizedTime);
        }

        public void Play(int stateNameHash, int layer = -1, float normalizedTime = float.NegativeInfinity)
        {
            if (layer > 0)
            {
                // Play on any layer above 0 does nothing in this stub, unlike Unity, which starts
                // the state on that layer; only the base layer exists here.
                return;
            }
            mHasPending = true;
            mPendingHash = stateNameHash;
            mPendingTime = normalizedTime;
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            // Any layer other than 0 gives an empty AnimatorStateInfo in this stub, unlike Unity,
            // which reports the current state of that layer.
            return layerIndex == 0 ? Info() : new AnimatorStateInfo();
        }

        // Back to the default state with parameters reset, without state callbacks.
        public void Rebind()
        {
            mState = null;
            mStateBehaviours = null;
            mTime = 0f;
            mHasPending = false;
            mParams = null;
        }

        internal override bool HasEngineUpdate
        {
            get { return true; }
        }

        internal override void EngineUpdate()
        {
            if (mControllerChanged)
            {
                mControllerChanged = false;
                if (!mHasPending)
                {
                    ExitState();
                }
            }
            if (mHasPending)
            {
                mHasPending = false;
                if (mState == null || mState.Hash != mPendingHash || !float.IsNegativeInfinity(mPendingTime))
                {
                    EnterState(mPendingHash, float.IsNegativeInfinity(mPendingTime) ? 0f : Mathf.Max(0f, mPendingTime));
                }
            }
            else if (mState == null && DefaultState() != 0)
            {
                EnterState(DefaultState(), 0f);
            }
            int stamp = sSetCounter;
            TryTransition(false);
            mEvaluatedStamp = stamp;

            if (mState != null)
            {
                AnimatorStateDef state = mState;
                float before = mTime;
                float length = state.Length > 0f ? state.Length : AnimatorStates.DefaultLength;
                mTime += length > 0f ? Time.deltaTime * mSpeed / length : 1f;
                CallBehaviours(2);
                bool completed = state.Loop ? Mathf.Floor(mTime) > Mathf.Floor(before) : mTime >= 1f;
                if (completed && mState == state)
                {
                    int setBefore = sSetCounter;
                    bool moved = TryTransition(true);
                    if (!state.Loop)
                    {
                        if (!moved)
                        {
                            ExitState();
                        }
                        ConsumeTriggers(-1f, setBefore);
                        if (mState == null && DefaultState() != 0)
                        {
                            EnterState(DefaultState(), 0f);
                        }
                    }
                }
            }
            if (mState == null || mState.Loop)
            {
                ConsumeTriggers(AnimatorStates.DefaultLength, int.MaxValue);
            }
        }

        private float Get(int id)
        {
            // A parameter that was never set reads as 0 here, unlike Unity, which warns that the
            // parameter does not exist.
            return mParams != null && mParams.TryGetValue(id, out Param p) ? p.Value : 0f;
        }

        private void Set(int id, ParamKind kind, float value)
        {
            if (mParams == null)
            {
                mParams = new Dictionary<int, Param>();
            }
            // Any setter creates the parameter on first use and may change its kind, unlike Unity,
            // where only parameters defined in the controller exist and a call with an unknown
            // name or id warns and changes nothing.
            if (!mParams.TryGetValue(id, out Param p))
            {
                p = new Param();
                mParams[id] = p;
            }
            p.Kind = kind;
            p.Value = value;
            p.Stamp = ++sSetCounter;
            p.SetTime = Time.time;
        }

        // Clears set triggers that were set at least minAge seconds ago (minAge < 0: any age) and not after set number maxStamp.
        private void ConsumeTriggers(float minAge, int maxStamp)
        {
            if (mParams == null)
            {
                return;
            }
            foreach (Param p in mParams.Values)
            {
                if (p.Kind == ParamKind.Trigger && p.Value != 0f && p.Stamp <= maxStamp && (minAge < 0f || Time.time - p.SetTime >= minAge))
                {
                    p.Value = 0f;
                }
            }
        }

        private int DefaultState()
        {
            if (mController != null && mController.mGraph.DefaultState != 0)
            {
                return mController.mGraph.DefaultState;
            }
            return mOwnGraph != null ? mOwnGraph.DefaultState : 0;
        }

        private bool TryTransition(bool exitTime)
        {
            if (mController != null && TryTransition(mController.mGraph, exitTime))
            {
                return true;
            }
            return mOwnGraph != null && TryTransition(mOwnGraph, exitTime);
        }

        private bool TryTransition(AnimatorGraph graph, bool exitTime)
        {
            int current = mState != null ? mState.Hash : 0;
            foreach (AnimatorTransitionDef t in graph.Transitions.ToArray())
            {
                if (t.ExitTime != exitTime || (t.From != 0 && t.From != current) || (t.From == 0 && exitTime))
                {
                    continue;
                }
                bool fresh = t.From != 0;
                bool pass = true;
                foreach (AnimatorConditionDef c in t.Conditions)
                {
                    Param p = null;
                    if (mParams != null)
                    {
                        mParams.TryGetValue(c.Parameter, out p);
                    }
                    float v = p != null ? p.Value : 0f;
                    fresh |= p != null && p.Stamp > mEvaluatedStamp;
                    switch (c.Mode)
                    {
                        case AnimatorConditionMode.If: pass &= v != 0f; break;
                        case AnimatorConditionMode.IfNot: pass &= v == 0f; break;
                        case AnimatorConditionMode.Greater: pass &= v > c.Threshold; break;
                        case AnimatorConditionMode.Less: pass &= v < c.Threshold; break;
                        case AnimatorConditionMode.Equals: pass &= v == c.Threshold; break;
                        case AnimatorConditionMode.NotEqual: pass &= v != c.Threshold; break;
                    }
                }
                if (!pass || !fresh)
                {
                    continue;
                }
                foreach (AnimatorConditionDef c in t.Conditions)
                {
                    if (mParams != null && mParams.TryGetValue(c.Parameter, out Param p) && p.Kind == ParamKind.Trigger)
                    {
                        p.Value = 0f;
                    }
                }
                // The new state is entered at once in this stub, with no transition duration or
                // blending between states as in Unity.
                EnterState(t.To, 0f);
                return true;
            }
            return false;
        }

        private AnimatorStateDef FindState(int hash)
        {
            AnimatorStateDef state = mController != null ? mController.mGraph.Find(hash) : null;
            if (state == null && mOwnGraph != null)
            {
                state = mOwnGraph.Find(hash);
            }
            if (state == null)
            {
                state = new AnimatorStateDef();
                state.Hash = hash;
                state.FullPathHash = sNames.TryGetValue(hash, out string name) ? StringToHash("Base Layer." + name) : hash;
            }
            return state;
        }

        private void EnterState(int hash, float normalizedTime)
        {
            ExitState();
            mState = FindState(hash);
            mTime = normalizedTime;
            mStateBehaviours = new List<StateMachineBehaviour>();
            if (mController != null)
            {
                CollectBehaviours(mController.mGraph);
            }
            if (mOwnGraph != null)
            {
                CollectBehaviours(mOwnGraph);
            }
            CallBehaviours(1);
        }

        private void ExitState()
        {
            if (mState == null)
            {
                return;
            }
            CallBehaviours(3);
            mState = null;
            mStateBehaviours = null;
            mTime = 0f;
        }

        private void CollectBehaviours(AnimatorGraph graph)
        {
            foreach (AnimatorBehaviourSlot slot in graph.Behaviours)
            {
                if (slot.Behaviour == null || (slot.State != 0 && slot.State != mState.Hash && slot.State != mState.FullPathHash))
                {
                    continue;
                }
                if (slot.Owner == GetInstanceID())
                {
                    mStateBehaviours.Add(slot.Behaviour);
                    continue;
                }
                if (mInstances == null)
                {
                    mInstances = new Dictionary<StateMachineBehaviour, StateMachineBehaviour>(ReferenceEqualityComparer.Instance);
                }
                if (!mInstances.TryGetValue(slot.Behaviour, out StateMachineBehaviour copy))
                {
                    copy = Instantiate(slot.Behaviour);
                    mInstances[slot.Behaviour] = copy;
                }
                mStateBehaviours.Add(copy);
            }
        }

        // 1 enter, 2 update, 3 exit; an exception in one behaviour is logged and the others still run, as in Unity.
        private void CallBehaviours(int call)
        {
            if (mStateBehaviours == null)
            {
                return;
            }
            AnimatorStateInfo info = Info();
            foreach (StateMachineBehaviour b in mStateBehaviours.ToArray())
            {
                if (b == null)
                {
                    continue;
                }
                try
                {
                    if (call == 1)
                    {
                        b.OnStateEnter(this, info, 0);
                    }
                    else if (call == 2)
                    {
                        b.OnStateUpdate(this, info, 0);
                    }
                    else
                    {
                        b.OnStateExit(this, info, 0);
                    }
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
                if (mDestroyed)
                {
                    return;
                }
            }
        }

        private AnimatorStateInfo Info()
        {
            AnimatorStateInfo info = new AnimatorStateInfo();
            info.mSpeed = mSpeed;
            if (mState != null)
            {
                info.mShortNameHash = mState.Hash;
                info.mFullPathHash = mState.FullPathHash;
                info.mTagHash = mState.TagHash;
                info.mNormalizedTime = mTime;
                info.mLength = mState.Length > 0f ? mState.Length : AnimatorStates.DefaultLength;
                info.mLoop = mState.Loop;
            }
            return info;
        }

        private static uint[] BuildCrcTable()
        {
            uint[] table = new uint[256];
            for (uint i = 0; i < 256; i++)
            {
                uint c = i;
                for (int k = 0; k < 8; k++)
                {
                    c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
                }
                table[i] = c;
            }
            return table;
        }
    }
}
