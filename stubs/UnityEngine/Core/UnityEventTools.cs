// Stand-in for UnityEditor.Events.UnityEventTools: what the editor does when a scene or prefab wires an event to a method of one of
// its objects (the call is kept with the event, so Instantiate points it at the copy's object).
using UnityEngine.Events;

namespace UnityEditor.Events
{
    public static class UnityEventTools
    {
        public static void AddPersistentListener(UnityEventBase unityEvent, UnityAction call)
        {
            unityEvent.AddPersistentCall(call, null);
        }

        public static void AddIntPersistentListener(UnityEventBase unityEvent, UnityAction<int> call, int argument)
        {
            unityEvent.AddPersistentCall(call, argument);
        }
    }
}
