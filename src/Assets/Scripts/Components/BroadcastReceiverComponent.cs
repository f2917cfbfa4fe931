/*
 * Lets a character subscribe one callback per broadcast event type, and lets any code notify every
 * such subscriber near a trigger object. BroadcastEvent finds colliders on the character layer
 * within a sphere around the trigger and keeps those whose object carries a receiver listening for
 * the event. It then calls each receiver's callback with the event type and the trigger. The
 * receiver map is null whenever nothing is registered, so every lookup checks for null first.
 */
using Assets.Scripts.Service.Events;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Scripts.Components
{
    [DisallowMultipleComponent]
    public class BroadcastReceiverComponent : MonoBehaviour
    {
        public delegate void BroadcastCallback(BroadcastEventType eventType, GameObject trigger);

        private Dictionary<BroadcastEventType, BroadcastCallback> mReceiversMap;

        public static int kDefaultBroadcastRadius = 20;

        public void RegisterCallback(BroadcastEventType eventType, BroadcastCallback callback)
        {
            if (mReceiversMap == null)
            {
                mReceiversMap = new Dictionary<BroadcastEventType, BroadcastCallback>();
            }

            // Registering again for the same event type replaces the earlier callback rather than
            // adding to it.
            mReceiversMap[eventType] = callback;
        }

        public void RemoveCallback(BroadcastEventType eventType)
        {
            if (mReceiversMap != null && mReceiversMap.ContainsKey(eventType))
            {
                mReceiversMap.Remove(eventType);
                if (mReceiversMap.Count <= 0)
                {
                    // Dropping the empty map restores the null state that RegisterCallback expects
                    // to rebuild from.
                    mReceiversMap = null;
                }
            }
        }

        public bool ListensToEventType(BroadcastEventType eventType)
        {
            return (mReceiversMap != null && mReceiversMap.ContainsKey(eventType));
        }

        public void OnBroadcastEvent(BroadcastEventType eventType, GameObject trigger)
        {
            if (mReceiversMap != null && mReceiversMap.ContainsKey(eventType))
            {
                mReceiversMap[eventType](eventType, trigger);
            }
        }

        public static void BroadcastEvent(BroadcastEventType eventType, GameObject trigger, float range)
        {
            Collider[] messageReceivers = Physics.OverlapSphere(trigger.transform.position, range, Utils.LayersMasks.Character);
            List<BroadcastReceiverComponent> receivers = new List<BroadcastReceiverComponent>();
            foreach (Collider collider in messageReceivers)
            {
                // The receiver must sit on the same GameObject as the collider that was hit.
                BroadcastReceiverComponent receiver = collider.GetComponent<BroadcastReceiverComponent>();
                if (receiver != null && receiver.ListensToEventType(eventType))
                {
                    receivers.Add(receiver);
                }
            }

            // Receivers are collected before any callback runs, so callbacks do not disturb the
            // selection pass.
            foreach (BroadcastReceiverComponent receiver in receivers)
            {
                // A receiver destroyed by an earlier callback in this loop compares equal to null
                // under Unity's object equality and is skipped.
                if (receiver != null)
                {
                    receiver.OnBroadcastEvent(eventType, trigger);
                }
            }
        }
    }
}
