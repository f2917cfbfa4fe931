/*
 * Swaps one trait for another after a spin animation. TraitToRemove and TraitToAdd are set by the
 * caller. If the removal fails, the interaction fails and nothing is added. When the add succeeds,
 * the character description is flagged as modified and a positive town message announces the new
 * trait.
 */
using System.Collections;
using Assets.Scripts.Animation;
using Assets.Scripts.Components;
using Assets.Scripts.Components.CharacterDescription;
using Assets.Scripts.Components.Trait;
using Assets.Scripts.Service;
using static Assets.Scripts.Service.TownManager;
using UnityEngine;

namespace Assets.Scripts.Interactions.AssetDefinitions
{
    public class ChangeTraits : InteractionAssetDefinition
    {
        public class ChangeTraitsInteraction : Interaction
        {
            public TraitType TraitToRemove;
            public TraitType TraitToAdd;

            public override IEnumerator Run()
            {
                yield return PlayAnimation(OneShotAnimState.Spin);
                // Removal comes first, so a failure here leaves the actor's traits as they were.
                if (!mActorTraitComponent.RemoveTrait(TraitToRemove))
                {
                    AddExitReason(ExitReason.GENERIC_FAILURE);
                    yield break;
                }
                // If adding fails, the old trait has still been removed, and no flag or message is
                // produced.
                if (mActorTraitComponent.AddTrait(TraitToAdd))
                {
                    mActorCharacterInstance.Description.SimpleDescription.Flags |= SimpleCharacterDescription.CharacterFlags.MODIFIED;
                    // The trait's acquire message is localized with the actor as context, then
                    // posted as a positive town message tied to the actor's id.
                    string localizedMessage = Assets.Scripts.Service.Localization.LocalizeString(TraitDefinition.GetTraitDefinition(TraitToAdd).MessageOnAcquire, Actor);
                    Services.Town.AddMessage(new TownMessage(localizedMessage, Utils.GetObjectId(Actor), TownMessage.MessageType.Positive), true);
                }
            }
        }

        protected override Interaction CreateInteractionInstance()
        {
            return new ChangeTraitsInteraction();
        }

        public override bool Test(GameObject actor, GameObject target, bool isAutonomous)
        {
            return true;
        }
    }
}
