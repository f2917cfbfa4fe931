/*
 * Has the user, and optionally other selected characters, carry out an interaction at a clicked
 * point. Using the ability opens target selection, where valid targets are terrain or characters
 * that are not friendly. On confirm, one InteractionData per character is built against the
 * terrain object at the clicked location, and all of them are queued together. Other characters
 * join only if they have this ability and pass the same usability test.
 */
using System.Collections.Generic;
using Assets.Scripts.Interactions;
using Assets.Scripts.Service;
using Assets.Scripts.UI.StateMachine;
using UnityEngine;

namespace Assets.Scripts.Components.Abilities.AssetDefinitions
{
    [CreateAssetMenu(fileName = "AbilityNameHere", menuName = "Catadel/Ability/Queue Interaciton With Target", order = 1)]
    public class QueueInteractionWithTargetSelectionAbility : AbilityAssetDefinition, TargetSelector.ITargetSelectAbility
    {
        public InteractionAssetDefinition InteractionToQueue;

        public Texture2D ValidTargetCursor;

        public bool GroupQueue = true;

        public override bool CanBeUsed(GameObject user)
        {
            // The user is passed as both actor and target, so usability is judged without knowing
            // the target that will be picked.
            return InteractionToQueue.Test(user, user, false);
        }

        public override void TryUse(GameObject user)
        {
            Services.UI.TransitionToState(StateType.IN_TARGET_SELECT);
            (Services.UI.GetCurrentState() as InTargetSelectState).StartTargetSelection(new TargetSelector(this, user, 0));
        }

        public bool CanTarget(GameObject user, GameObject mouseover, Vector3 location)
        {
            // The character layer is checked first: friendly characters are rejected and any other
            // faction reaction passes. Objects on neither layer are rejected.
            if (mouseover.layer == Utils.Layers.Character)
            {
                return Services.Factions.GetFactionReaction(user, mouseover) != FactionManager.FactionReaction.FRIENDLY;
            }
            return mouseover.layer == Utils.Layers.Terrain;
        }

        public override bool FinalizeUse(GameObject user)
        {
            return true;
        }

        private bool ShouldAlsoQueueOnSelected(GameObject selected)
        {
            AbilitiesComponent abilities = selected.GetComponent<CharacterInstanceComponent>().Abilities;
            if (abilities == null)
            {
                return false;
            }
            if (!abilities.HasAbility(AssetPath))
            {
                return false;
            }
            return CanBeUsed(selected);
        }

        public void SelectTargetAndFinalize(GameObject user, GameObject target, Vector3 location)
        {
            if (FinalizeUse(user))
            {
                List<InteractionData> list = new List<InteractionData>();
                // The target argument is not used. The terrain object plus the clicked location
                // are queued, so clicking a character still queues the interaction at that point.
                list.Add(new InteractionData(user, Services.Terrain.TerrainObject, Interaction.InteractionPriority.USER_DIRECTED, location));
                if (GroupQueue)
                {
                    foreach (GameObject interactionQueueCharacter in Services.CharacterManager.GetInteractionQueueCharacters())
                    {
                        // Skipping the user avoids a second entry for them when they are also part
                        // of the selection.
                        if (!(interactionQueueCharacter == user) && ShouldAlsoQueueOnSelected(interactionQueueCharacter))
                        {
                            list.Add(new InteractionData(interactionQueueCharacter, Services.Terrain.TerrainObject, Interaction.InteractionPriority.USER_DIRECTED, location));
                        }
                    }
                }
                InteractionToQueue.Queue(list, true);
            }
        }

        public Texture2D GetValidTargetCursor(GameObject user)
        {
            return ValidTargetCursor;
        }

        public Texture2D GetInvalidTargetCursor(GameObject user)
        {
            return null;
        }
    }
}
