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
        // The calls the editor saves with the event in a scene or prefab (target object, method name, optional static argument):
        // Instantiate copies them with their targets remapped onto the clone; Invoke makes them before the runtime listeners.
        private List<PersistentCall> mPersistentCalls = new List<PersistentCall>();

        public abstract void RemoveAllListeners();

        public int GetPersistentEventCount()
        {
            return mPersistentCalls.Count;
        }

        internal void AddPersistentCall(Object target, string method, object argument)
        {
            mPersistentCalls.Add(new PersistentCall { Target = target, Method = method, Argument = argument });
        }

        protected void InvokePersistentCalls()
        {
            foreach (PersistentCall call in mPersistentCalls.ToArray())
            {
                if (call.Target != null)
                {
                    object[] args = call.Argument != null ? new[] { call.Argument } : new object[0];
                    call.Target.GetType().GetMethod(call.Method, Array.ConvertAll(args, a => a.GetType())).Invoke(call.Target, args);
                }
            }
        }

        [Serializable]
        private class PersistentCall
        {
            public Object Target;
            public string Method;
            public object Argument;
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
