/*
 * Lets an immediate action on a parent object queue a chosen interaction, ChildDef, on one of that
 * object's children. GetChildWithPassingInteraction does the search for both Test and
 * RunImmediate, so an action only offered when Test passes finds the same child when it runs. The
 * search stops at the first direct child whose InteractionProviderComponent lists an interaction
 * equal to ChildDef and whose comprehensive test passes for the actor.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Assets.Scripts.Components;
using Assets.Scripts.Interactions;
using Assets.Scripts.Service;

namespace Assets.Scripts.Interactions.AssetDefinitions
{
    /// <summary>
    /// Immediate version of Push Action on Child.
    /// </summary>
    public class PushActionOnChildImmediate : ImmediateInteractionDefinition
    {
        /// <summary>
        /// Interaction looked for among each child's target interactions and then queued on the
        /// matching child; it must be set before any call.
        /// </summary>
        public InteractionAssetDefinition ChildDef;

        public override void RunImmediate(GameObject actor, GameObject target)
        {
            InteractionData data = GetChildWithPassingInteraction(actor, target);
            if (data != null)
            {
                // The second argument to Queue is the negation of whether either Shift key is held
                // at the moment this runs.
                bool queueUser = Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift);
                ChildDef.Queue(data, !queueUser);
            }
        }

        public InteractionData GetChildWithPassingInteraction(GameObject actor, GameObject target)
        {
            // Enumerating a Transform visits only direct children, so grandchildren are never
            // searched.
            foreach(Transform child in target.transform) {
                InteractionProviderComponent providerComponent = child.GetComponent<InteractionProviderComponent>();
                if(providerComponent != null) {
                    //if interaction is a match, test it
                    foreach(InteractionAssetDefinition interactionDef in providerComponent.TargetInteractions) {
                        if(ChildDef.Equals(interactionDef)) {
                            // Data is built with the child as target and user-directed priority,
                            // so the same data passes the comprehensive test and is then queued.
                            InteractionData data = new InteractionData(actor, child.gameObject, Interaction.InteractionPriority.USER_DIRECTED);
                            if(interactionDef.ComprehensiveTest(data)) {
                                return data;
                            }
                        }
                    }
                }
            }

            // Null means no child passed; Test then returns false and RunImmediate does nothing.
            return null;
        }

        public override bool Test(GameObject actor, GameObject target)
        {
            return GetChildWithPassingInteraction(actor, target) != null;
        }
    }
}
