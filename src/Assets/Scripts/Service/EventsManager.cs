/*
 * Routes global events to GameObjects that register for an event type, either globally or for one
 * object instance id. Listeners are stored by that instance id, then by event type, in a set keyed
 * by each listener's own GameObject instance id. TriggerEvent dispatches at once through Unity's
 * ExecuteEvents to components implementing IGlobalEventHandler. TriggerDelayedEvent only queues
 * the event, and Update dispatches the queue once per frame. An event raised for a specific
 * instance also reaches that event type's global listeners.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.Components;
using Assets.Scripts.Service.Events;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Assets.Scripts.Service
{
    [DisallowMultipleComponent]
    public class EventsManager : MonoBehaviour, IService
    {
        /// <summary>
        /// Identifies a queued event by type and instance id; value equality lets the hash set
        /// merge repeats of the same pair within a frame.
        /// </summary>
        private class DelayedEvent
        {
            private const int kHashPrime = 9787;

            public readonly GlobalEventType EventType;
            public readonly int InstanceId;

            public DelayedEvent(GlobalEventType eventType, int instanceId)
            {
                EventType = eventType;
                InstanceId = instanceId;
            }

            public override bool Equals(object obj)
            {
                var timer = obj as DelayedEvent;
                if (timer == null)
                {
                    return false;
                }

                return (EventType == timer.EventType) && (InstanceId == timer.InstanceId);
            }

            public override int GetHashCode()
            {
                // Combines type and instance id so pairs that differ in either usually hash
                // differently.
                return (EventType.GetHashCode() * kHashPrime) + InstanceId;
            }
        }

        // Hard-coded instance ID for use with global events.
        private const int kInstanceIdGlobal = 0;

        private class EventListenerSet
        {
            private GlobalEventType mEventType;
            /// <summary>
            /// Keyed by the listener's instance id, so adding the same GameObject twice keeps one
            /// entry, and removal needs only that id.
            /// </summary>
            private Dictionary<int, GameObject> mListeners;

            public EventListenerSet(GlobalEventType eventType)
            {
                mEventType = eventType;
            }

            public void AddListener(GameObject eventListener)
            {
                int instanceId = eventListener.GetInstanceID();
                if (mListeners == null)
                {
                    mListeners = new Dictionary<int, GameObject>();
                }
                mListeners[instanceId] = eventListener;
            }

            public void RemoveListener(int id)
            {
                if (mListeners != null)
                {
                    mListeners.Remove(id);
                }
            }

            public void TriggerEvent(BaseEventData eventData)
            {
                // Copies the listeners first so a handler may add or remove listeners without
                // breaking the loop; mListeners is set here because a set is only created in the
                // manager's AddListener, which adds a listener to it at once.
                var listeners = new List<GameObject>(mListeners.Values);
                foreach (var d in listeners)
                {
                    if (d != null)
                    { // don't send if the object has been removed
                        ExecuteEvents.Execute<IGlobalEventHandler>(d, eventData, TriggerEventOn);
                    }
                }
            }

            private void TriggerEventOn(IGlobalEventHandler handler, BaseEventData eventData)
            {
                // Catching per handler keeps one failing listener from stopping delivery to the
                // rest.
                try
                {
                    handler.OnEvent(mEventType, eventData);
                }
                catch (System.Exception e)
                {
                    Debug.LogError("Error while triggering event " + mEventType.ToString() + ":\n " + e);
                }
            }
        }

        /// <summary>
        /// The outer key is the object instance id being listened to, with kInstanceIdGlobal for
        /// global listeners.
        /// </summary>
        private Dictionary<int, Dictionary<GlobalEventType, EventListenerSet>> mEventListeners = new Dictionary<int, Dictionary<GlobalEventType, EventListenerSet>>();

        private HashSet<DelayedEvent> mDelayedEvents = new HashSet<DelayedEvent>();

        private Dictionary<int, BroadcastReceiverComponent> mBroadcastReceivers = new Dictionary<int, BroadcastReceiverComponent>();

        public void ServiceInit()
        {

        }

        public void ServiceStart()
        {

        }

        public void Update()
        {
            if (!Services.IsShuttingDown)
            {
                // we may add more delayed listeners in response but dont want to do the iterate while they are added, so we store in a temp list
                var events = new List<DelayedEvent>(mDelayedEvents);
                // Clearing before dispatch means events queued by handlers run on the next frame,
                // and repeated triggers of one pair in a frame run once.
                mDelayedEvents.Clear();
                foreach (DelayedEvent e in events)
                {
                    // Delayed events carry no event data, so their handlers receive null.
                    TriggerEvent(e.EventType, null, e.InstanceId);
                }
            }
        }

        public void AddListener(GlobalEventType eventType, GameObject eventListener, int objectInstanceId = kInstanceIdGlobal)
        {

            Dictionary<GlobalEventType, EventListenerSet> listenersForObjectInstance;
            // The per-instance and per-type maps are created on first use and kept even after all
            // their listeners are removed.
            if (!mEventListeners.TryGetValue(objectInstanceId, out listenersForObjectInstance))
            {
                listenersForObjectInstance = new Dictionary<GlobalEventType, EventListenerSet>();
                mEventListeners[objectInstanceId] = listenersForObjectInstance;
            }
            EventListenerSet listenerSet;
            if (!listenersForObjectInstance.TryGetValue(eventType, out listenerSet))
            {
                listenerSet = new EventListenerSet(eventType);
                listenersForObjectInstance[eventType] = listenerSet;
            }
            listenerSet.AddListener(eventListener);
        }

        /// <summary>
        /// instanceId is the listener GameObject's instance id; unknown instances, types or
        /// listeners are ignored.
        /// </summary>
        public void RemoveListener(GlobalEventType eventType, int instanceId, int objectInstanceId = kInstanceIdGlobal)
        {
            Dictionary<GlobalEventType, EventListenerSet> listenersForObjectInstance;
            if (!mEventListeners.TryGetValue(objectInstanceId, out listenersForObjectInstance))
            {
                return;
            }
            EventListenerSet listenerSet;
            if (!listenersForObjectInstance.TryGetValue(eventType, out listenerSet))
            {
                return;
            }
            listenerSet.RemoveListener(instanceId);
        }

        public void TriggerDelayedEvent(GlobalEventType eventType, int objectInstanceId = kInstanceIdGlobal)
        {
            mDelayedEvents.Add(new DelayedEvent(eventType, objectInstanceId));
        }

        public void TriggerEvent(GlobalEventType eventType, BaseEventData eventData, int objectInstanceId = kInstanceIdGlobal)
        {
            if (objectInstanceId != kInstanceIdGlobal)
            {
                // For example, triggering for instance 42 first runs this type's global listeners
                // and then those for 42; the inner call passes the global id, so it does not
                // recurse again.
                TriggerEvent(eventType, eventData, kInstanceIdGlobal);
            }
            Dictionary<GlobalEventType, EventListenerSet> listenersForObjectInstance;
            if (!mEventListeners.TryGetValue(objectInstanceId, out listenersForObjectInstance))
            {
                return;
            }
            EventListenerSet listenerSet;
            if (!listenersForObjectInstance.TryGetValue(eventType, out listenerSet))
            {
                return;
            }
            listenerSet.TriggerEvent(eventData);
        }


    }
}
