// Stand-in for UnityEngine.Events: UnityAction delegates and UnityEvent listener lists, with the persistent calls the editor sets (without
// parameters, or with an int saved with them).
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public delegate void UnityAction<T0>(T0 arg0);

    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    public abstract class UnityEventBase
    {
        // The listeners set in the editor: an object and the name of its method without parameters. They are kept with the event, so
        // Instantiate's copy calls the copied object, and they run before the listeners added at run time.
        private List<PersistentCall> mPersistentCalls = new List<PersistentCall>();

        /// <summary>
        /// Abstract here, unlike Unity, where UnityEventBase has a concrete RemoveAllListeners.
        /// </summary>
        public abstract void RemoveAllListeners();

        public int GetPersistentEventCount()
        {
            return mPersistentCalls.Count;
        }

        internal void AddPersistentCall(Object target, string method)
        {
            mPersistentCalls.Add(new PersistentCall { Target = target, Method = method });
        }

        // A listener whose method takes an int the editor saved with it (a button's click calling Choose(2)).
        internal void AddPersistentCall(Object target, string method, int argument)
        {
            mPersistentCalls.Add(new PersistentCall { Target = target, Method = method, WithInt = true, IntArgument = argument });
        }

        protected void InvokePersistentCalls()
        {
            foreach (PersistentCall call in mPersistentCalls.ToArray())
            {
                if (call.Target != null && call.WithInt)
                {
                    MethodInfo method = call.Target.GetType().GetMethod(call.Method, BindingFlags.Instance | BindingFlags.Public, null, new[] { typeof(int) }, null);
                    ((UnityAction<int>)Delegate.CreateDelegate(typeof(UnityAction<int>), call.Target, method))(call.IntArgument);
                }
                else if (call.Target != null)
                {
                    MethodInfo method = call.Target.GetType().GetMethod(call.Method, BindingFlags.Instance | BindingFlags.Public, null, Type.EmptyTypes, null);
                    ((UnityAction)Delegate.CreateDelegate(typeof(UnityAction), call.Target, method))();
                }
            }
        }

        [Serializable]
        private class PersistentCall
        {
            public Object Target;
            public string Method;
            public bool WithInt;
            public int IntArgument;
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
            InvokePersistentCalls();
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
            InvokePersistentCalls();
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
