// Part of the UnityEngine stand-in: what the editor's event inspector (UnityEventTools) does for a host that builds scenes and prefabs
// in code: a persistent call on a UnityEvent to a method of a scene or prefab object, with an optional fixed argument.
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.Headless
{
    public static class PersistentListeners
    {
        public static void Add(UnityEventBase unityEvent, UnityAction call)
        {
            Add(unityEvent, call, null);
        }

        public static void Add<T>(UnityEventBase unityEvent, UnityAction<T> call, T argument)
        {
            Add(unityEvent, call, new object[] { argument });
        }

        private static void Add(UnityEventBase unityEvent, Delegate call, object[] arguments)
        {
            if (!(call.Target is Object target))
            {
                throw new ArgumentException("A persistent call's target is a scene or prefab object: " + call.Method.Name);
            }
            if (unityEvent.mPersistentCalls == null)
            {
                unityEvent.mPersistentCalls = new List<PersistentCall>();
            }
            unityEvent.mPersistentCalls.Add(new PersistentCall { Target = target, Method = call.Method, Arguments = arguments });
        }
    }
}
