// Part of the UnityEngine stand-in: what the editor's UnityEventTools does for a host that builds scenes and prefabs in code. A
// persistent listener is saved with the event (a button's click calling a method of an object in the same prefab), so each copy of
// the prefab calls its own object.
using UnityEngine.Events;

namespace UnityEngine.Headless
{
    public static class UnityEventTools
    {
        public static void AddPersistentListener(UnityEventBase unityEvent, UnityAction call)
        {
            unityEvent.AddPersistentCall((Object)call.Target, call.Method.Name);
        }

        public static void AddIntPersistentListener(UnityEventBase unityEvent, UnityAction<int> call, int argument)
        {
            unityEvent.AddPersistentCall((Object)call.Target, call.Method.Name, argument);
        }
    }
}
