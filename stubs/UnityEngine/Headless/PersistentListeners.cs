// Part of the UnityEngine stand-in: what the editor's UnityEventTools.AddPersistentListener does for a host that builds prefabs in
// code: a listener saved with the event, whose object Instantiate remaps into the copy.
using System;
using UnityEngine.Events;

namespace UnityEngine.Headless
{
    public static class PersistentListeners
    {
        public static void Add(UnityEvent unityEvent, UnityAction call)
        {
            unityEvent.AddPersistentCall(Target(call), call.Method.Name);
        }

        public static void Add<T0>(UnityEvent<T0> unityEvent, UnityAction<T0> call)
        {
            unityEvent.AddPersistentCall(Target(call), call.Method.Name);
        }

        private static Object Target(Delegate call)
        {
            if (!(call.Target is Object target))
            {
                throw new ArgumentException("a persistent listener is a method of a UnityEngine.Object");
            }
            return target;
        }
    }
}
