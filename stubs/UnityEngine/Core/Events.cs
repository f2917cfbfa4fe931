// Stand-in for UnityEngine.Events: UnityAction delegates and UnityEvent listener lists, with the persistent calls a prefab or scene
// saves (set up with UnityEngine.Headless.PersistentListeners, as the editor's event inspector does).
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public delegate void UnityAction<T0>(T0 arg0);

    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    public abstract class UnityEventBase
    {
        // Serialized with the event, so Instantiate copies them pointing at the copied objects.
        private List<PersistentCall> m_PersistentCalls = new List<PersistentCall>();

        public abstract void RemoveAllListeners();

        public int GetPersistentEventCount()
        {
            return m_PersistentCalls.Count;
        }

        internal void AddPersistentCall(Object target, MethodInfo method, object[] arguments)
        {
            m_PersistentCalls.Add(new PersistentCall { Target = target, Method = method, Arguments = arguments });
        }

        // The persistent calls run before the listeners added at runtime, each with its fixed argument or the event's.
        protected void InvokePersistentCalls(params object[] eventArguments)
        {
            foreach (PersistentCall call in m_PersistentCalls.ToArray())
            {
                if (call.Target == null)
                {
                    continue;
                }
                try
                {
                    call.Method.Invoke(call.Target, call.Arguments ?? eventArguments);
                }
                catch (TargetInvocationException e)
                {
                    ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                }
            }
        }

        [Serializable]
        private class PersistentCall
        {
            public Object Target;
            public MethodInfo Method;
            public object[] Arguments;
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
            InvokePersistentCalls(arg0, arg1);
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

namespace UnityEngine.Headless
{
    using UnityEngine.Events;

    // What the editor's event inspector saves with a prefab or scene (UnityEventTools.AddPersistentListener and friends): a call of a
    // method of an Object, with the fixed arguments given, none for a method that takes none, else the event's arguments.
    public static class PersistentListeners
    {
        public static void Add(UnityEventBase unityEvent, Delegate call, params object[] arguments)
        {
            Object target = call.Target as Object;
            if (target == null)
            {
                throw new ArgumentException("A persistent listener calls a method of a UnityEngine.Object, not " + call.Method.Name);
            }
            bool dynamic = arguments.Length == 0 && call.Method.GetParameters().Length > 0;
            unityEvent.AddPersistentCall(target, call.Method, dynamic ? null : arguments);
        }
    }
}
