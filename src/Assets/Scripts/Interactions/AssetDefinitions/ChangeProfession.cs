/*
 * Changes a character's profession and can set up an apprentice link with a master. The caller
 * fills DesiredDefinition and MasterId on the interaction before it runs. Run plays a spin, and
 * the change itself happens in the animation's MID_SPIN callback. With a master set, the master
 * must exist and accept the apprentice before anything changes. Then the profession, the master
 * link and the apprenticeship are all set.
 */
using System;
using System.Collections;
using Assets.Scripts.Animation;
using Assets.Scripts.Components;
using Assets.Scripts.Components.Professions;
using Assets.Scripts.Service;
using UnityEngine;

namespace Assets.Scripts.Interactions.AssetDefinitions
{
    public class ChangeProfession : InteractionAssetDefinition
    {
        public class ChangeProfessionInteraction : Interaction
        {
            /// <summary>
            /// Empty means no master; the actor's master is cleared on change.
            /// </summary>
            public Guid MasterId = System.Guid.Empty;
            /// <summary>
            /// Null falls back to the actor's default profession.
            /// </summary>
            public ProfessionAssetDefinition DesiredDefinition;

            public override IEnumerator Run()
            {
                // The callback is registered before the animation starts, so the mid-spin event
                // can reach it.
                AddAnimationCallback(AnimationEventId.MID_SPIN, OnMidSpin);

                yield return PlayAnimation(OneShotAnimState.Spin);
            }

            private void OnMidSpin(AnimationEventId eventId)
            {
                ProfessionAssetDefinition profTag = DesiredDefinition ?? mActorProfessionComponent.DefaultProfession;
                Guid actorGuid = Actor.GetComponent<CharacterInstanceComponent>().Description.GuidId;
                if (MasterId != System.Guid.Empty)
                {
                    CharacterDescriptionComponent masterCharacter = Services.CharacterManager.GetCharacterDescription(MasterId);
                    // When the master is missing or refuses the apprentice, the interaction fails
                    // before any profession or master change.
                    if (masterCharacter == null || !masterCharacter.GetComponent<ProfessionComponent>().CanAddApprentice(actorGuid))
                    {
                        AddExitReason(ExitReason.GENERIC_FAILURE);
                        return;
                    }

                    // The change is requested first, then the master is linked, then the master
                    // records the apprentice.
                    mActorProfessionComponent.RequestChangeToProfession(profTag);
                    mActorProfessionComponent.SetMaster(MasterId);
                    masterCharacter.GetComponent<ProfessionComponent>().AddApprentice(actorGuid);
                }
                else
                {
                    mActorProfessionComponent.RequestChangeToProfession(profTag);
                    mActorProfessionComponent.SetMaster(System.Guid.Empty);
                }
            }
        }

        protected override Interaction CreateInteractionInstance()
        {
            return new ChangeProfessionInteraction();
        }

        public override bool Test(GameObject actor, GameObject target, bool isAutonomous)
        {
            return true;
        }
    }
}
