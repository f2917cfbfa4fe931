// Stand-in for UnityEngine.Events: UnityAction delegates and UnityEvent listener lists.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public delegate void UnityAction<T0>(T0 arg0);

    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    public abstract class UnityEventBase
    {
        // The listeners saved with the event (set in the editor): a method of an object, kept by Instantiate with the object
        // remapped into the copy, as Unity's persistent calls are. RemoveAllListeners leaves them, as in Unity.
        private List<PersistentCall> mPersistentCalls = new List<PersistentCall>();

        public abstract void RemoveAllListeners();

        public int GetPersistentEventCount()
        {
            return mPersistentCalls.Count;
        }

        internal void AddPersistentCall(Object target, string method)
        {
            mPersistentCalls.Add(new PersistentCall { Target = target, MethodName = method });
        }

        // Each saved listener whose object still exists: its method with the event's arguments, or with none.
        protected void InvokePersistentCalls(params object[] args)
        {
            foreach (PersistentCall call in mPersistentCalls.ToArray())
            {
                if (call.Target == null)
                {
                    continue;
                }
                System.Reflection.MethodInfo method = null;
                foreach (System.Reflection.MethodInfo m in call.Target.GetType().GetMethods(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic))
                {
                    if (m.Name == call.MethodName && (m.GetParameters().Length == args.Length || (method == null && m.GetParameters().Length == 0)))
                    {
                        method = m;
                    }
                }
                method?.Invoke(call.Target, method.GetParameters().Length == 0 ? null : args);
            }
        }

        [Serializable]
        private class PersistentCall
        {
            public Object Target;
            public string MethodName;
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        [NonSerialized]
        private List<UnityAction> mListeners = new List<UnityAction>();

        public void AddListener(UnityAction call)
        {
            Listeners.Add(call);
        }

        public void RemoveListener(UnityAction call)
        {
            Listeners.Remove(call);
        }

        public override void RemoveAllListeners()
        {
            Listeners.Clear();
        }

        public void Invoke()
        {
            InvokePersistentCalls();
            foreach (UnityAction a in Listeners.ToArray())
            {
                a();
            }
        }

        private List<UnityAction> Listeners
        {
            get { return mListeners ?? (mListeners = new List<UnityAction>()); }
        }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        [NonSerialized]
        private List<UnityAction<T0>> mListeners = new List<UnityAction<T0>>();

        public void AddListener(UnityAction<T0> call)
        {
            Listeners.Add(call);
        }

        public void RemoveListener(UnityAction<T0> call)
        {
            Listeners.Remove(call);
        }

        public override void RemoveAllListeners()
        {
            Listeners.Clear();
        }

        public void Invoke(T0 arg0)
        {
            InvokePersistentCalls(arg0);
            foreach (UnityAction<T0> a in Listeners.ToArray())
            {
                a(arg0);
            }
        }

        private List<UnityAction<T0>> Listeners
        {
            get { return mListeners ?? (mListeners = new List<UnityAction<T0>>()); }
        }
    }

    [Serializable]
    public class UnityEvent<T0, T1> : UnityEventBase
    {
        [NonSerialized]
        private List<UnityAction<T0, T1>> mListeners = new List<UnityAction<T0, T1>>();

        public void AddListener(UnityAction<T0, T1> call)
        {
            Listeners.Add(call);
        }

        public void RemoveListener(UnityAction<T0, T1> call)
        {
            Listeners.Remove(call);
        }

        public override void RemoveAllListeners()
        {
            Listeners.Clear();
        }

        public void Invoke(T0 arg0, T1 arg1)
        {
            foreach (UnityAction<T0, T1> a in Listeners.ToArray())
            {
                a(arg0, arg1);
            }
        }

        private List<UnityAction<T0, T1>> Listeners
        {
            get { return mListeners ?? (mListeners = new List<UnityAction<T0, T1>>()); }
        }
    }
}
