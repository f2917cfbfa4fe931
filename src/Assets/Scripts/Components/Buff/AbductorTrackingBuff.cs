/*
 * Makes a character react when another character is knocked out. It subscribes to GotKnockedOut
 * broadcasts while the buff is on and queues the definition's interaction toward the knocked-out
 * character. Subscription happens in both OnAdd and OnRestore so a buff loaded from a save listens
 * too, and OnRemove drops it.
 */
using UnityEngine;
using System;
using Assets.Scripts.Service;
using Assets.Scripts.Components.Postures;
using Assets.Scripts.Service.Persistence;
using Assets.Scripts.Service.Events;

namespace Assets.Scripts.Components.Buff
{

    [PersistedClass]
    public class AbductorTrackingBuffInstance : BuffInstance
    {
        public override void OnAdd()
        {
            base.OnAdd();
            // Creates the receiver component when the actor lacks one.
            Utils.GetOrAddComponent<BroadcastReceiverComponent>(Actor).RegisterCallback(BroadcastEventType.GotKnockedOut, OnKnockedOut);
        }

        public override void OnRestore()
        {
            base.OnRestore();
            Utils.GetOrAddComponent<BroadcastReceiverComponent>(Actor).RegisterCallback(BroadcastEventType.GotKnockedOut, OnKnockedOut);
        }

        public override void OnRemove()
        {
            // The receiver may be absent, so it is checked before the callback is dropped.
            BroadcastReceiverComponent receiver = Actor.GetComponent<BroadcastReceiverComponent>();
            if (receiver != null)
            {
                receiver.RemoveCallback(BroadcastEventType.GotKnockedOut);
            }
            base.OnRemove();
        }

        private void OnKnockedOut(BroadcastEventType eventType, GameObject trigger)
        {
            GameObject self = Actor;
            // Broadcasts about the actor's own knockout are ignored.
            if (trigger != self)
            {
                // There is no reaction without an owned Object-type item, or while that item's
                // reference list is in use.
                GameObject item = self.GetComponent<CharacterInstanceComponent>().GetOwnedItem(OwnableObjectComponent.OwnershipType.Object);
                if (item == null)
                {
                    return;
                }

                ReferenceListComponent refs = item.GetComponent<ReferenceListComponent>();
                if (refs != null && refs.IsInUse() == true)
                {
                    return;
                }

                BuffAssetDefinition def = Definition;
                // Queues the interaction from the actor onto the trigger, with the definition's
                // push priority.
                def.InteractionPushed.Queue(new Assets.Scripts.Interactions.InteractionData(self, trigger, def.InteractionPushPriority), true);
            }
        }
    }
}
