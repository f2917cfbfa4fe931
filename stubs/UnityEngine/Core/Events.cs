// Stand-in for UnityEngine.Events: UnityAction delegates and UnityEvent listener lists, with the persistent calls a scene or prefab
// holds (set as the editor's UnityEventTools does; a copy of the object calls the copies of their targets).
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
        [SerializeField]
        private List<PersistentCall> m_PersistentCalls = new List<PersistentCall>();

        public abstract void RemoveAllListeners();

        public int GetPersistentEventCount()
        {
            return m_PersistentCalls.Count;
        }

        internal void AddPersistentCall(Delegate call, int? argument)
        {
            m_PersistentCalls.Add(new PersistentCall { Target = (Object)call.Target, MethodName = call.Method.Name, HasIntArgument = argument.HasValue, IntArgument = argument ?? 0 });
        }

        // The persistent calls run first, each on its target's method by name, as Unity invokes them.
        protected void InvokePersistent(object[] args)
        {
            foreach (PersistentCall call in m_PersistentCalls)
            {
                if (call.Target == null)
                {
                    continue;
                }
                object[] callArgs = call.HasIntArgument ? new object[] { call.IntArgument } : args;
                Type[] types = Array.ConvertAll(callArgs, a => a.GetType());
                MethodInfo method = call.Target.GetType().GetMethod(call.MethodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, types, null);
                try
                {
                    method.Invoke(call.Target, callArgs);
                }
                catch (TargetInvocationException e)
                {
                    System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                }
            }
        }

        [Serializable]
        private class PersistentCall
        {
            public Object Target;
            public string MethodName;
            public bool HasIntArgument;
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
            InvokePersistent(new object[0]);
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
            InvokePersistent(new object[] { arg0 });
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
            InvokePersistent(new object[] { arg0, arg1 });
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
