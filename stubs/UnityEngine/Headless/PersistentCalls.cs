// Part of the UnityEvent stand-in: what the editor's event inspector does, adding a persistent call to an event of a scene object or prefab.
using UnityEngine.Events;

namespace UnityEngine.Headless
{
    public static class PersistentCalls
    {
        // The target's public method of that name is called with the static argument (or none) when the event is invoked.
        public static void Add(UnityEventBase unityEvent, Object target, string method, object argument = null)
        {
            unityEvent.AddPersistentCall(target, method, argument);
        }
    }
}
