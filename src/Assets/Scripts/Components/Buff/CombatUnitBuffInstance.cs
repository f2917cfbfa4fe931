/*
 * Pushes the definition's interaction against other characters in two ways. One is a GotInCombat
 * broadcast that names another character. The other is a periodic update that finds the actor out
 * of combat but with hostiles near. The broadcast callback is registered in both OnAdd and
 * OnRestore and removed in OnRemove.
 */
using UnityEngine;
using UnityEngine.UI;
using Assets.Scripts.Components.Character;
using Assets.Scripts.Components.CharacterDescription;
using Assets.Scripts.Components.Motives;
using Assets.Scripts.Interactions;
using Assets.Scripts.Service;
using Assets.Scripts.Service.Persistence;
using Assets.Scripts.Service.Events;

namespace Assets.Scripts.Components.Buff
{
    [PersistedClass]
    public class CombatUnitBuffInstance : BuffInstance, IPeriodicallyUpdatedBuff
    {
        public override void OnAdd()
        {
            base.OnAdd();
            Utils.GetOrAddComponent<BroadcastReceiverComponent>(Actor).RegisterCallback(BroadcastEventType.GotInCombat, OnCombat);
        }

        public override void OnRestore()
        {
            base.OnRestore();
            Utils.GetOrAddComponent<BroadcastReceiverComponent>(Actor).RegisterCallback(BroadcastEventType.GotInCombat, OnCombat);
        }

        public override void OnRemove()
        {
            BroadcastReceiverComponent receiver = Actor.GetComponent<BroadcastReceiverComponent>();
            if (receiver != null)
            {
                receiver.RemoveCallback(BroadcastEventType.GotInCombat);
            }
            base.OnRemove();
        }

        private void OnCombat(BroadcastEventType eventType, GameObject trigger)
        {
            GameObject self = Actor;
            // Broadcasts triggered by the actor itself are ignored.
            if (trigger != self)
            {
                BuffAssetDefinition def = Definition;
                def.InteractionPushed.Queue(new InteractionData(self, trigger, def.InteractionPushPriority), true);
            }
        }

        public void PeriodicUpdate(PeriodicUpdateData updateData)
        {
            // Reads the actor from the update data rather than from the stored reference.
            GameObject actor = updateData.ActorInst.gameObject;
            if (Services.Combat.IsInCombat(actor) == false)
            {
                var hostiles = updateData.GetHostilesNearby();
                // Targets the first hostile in the list.
                if (hostiles.Count > 0)
                {
                    var queue = actor.GetComponent<InteractionQueueComponent>();
                    var currentInteraction = queue.CurrentVisibleInteraction;
                    // Pushes only when nothing visible is running, or when the current interaction
                    // is below COMBAT_NONCRITICAL and doesn't already satisfy FIGHT. Combat work
                    // or higher-priority work already running is therefore not replaced.
                    if (currentInteraction == null || (currentInteraction.Priority < Interaction.InteractionPriority.COMBAT_NONCRITICAL && currentInteraction.Definition.SatisfiesMotive(Motive.FIGHT) == false))
                    {
                        BuffAssetDefinition def = Definition;
                        def.InteractionPushed.Queue(new InteractionData(actor, hostiles[0].gameObject, def.InteractionPushPriority), true);
                    }
                }
            }
        }
    }
}
