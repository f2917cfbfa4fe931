/*
 * Defines a social in which the actor offers apprenticeship to a villager it has met. Test and
 * IsTargetStillValid both require the target to still be a Villager and the actor's profession to
 * accept that target's guid as an apprentice. On success, a ChangeProfession interaction is queued
 * next on the target; it moves the target into the profession linked to the actor's and records
 * the actor as master. A user cancel clears the actor's desired apprentice, and ShouldResume
 * requires the persisted target to still be that desired apprentice.
 */
using Assets.Scripts.Components;
using Assets.Scripts.Components.Professions;
using Assets.Scripts.Components.Relationships;
using Assets.Scripts.Service;
using static Assets.Scripts.Interactions.Interaction;
using System;
using UnityEngine;

namespace Assets.Scripts.Interactions.AssetDefinitions {
  public class Social_OfferApprenticeship : SocialA, IResumableAction {
    class Social_OfferApprenticeshipInteraction : SocialAInteraction {
      protected override void OnSocialSuccessful() {
        // The profession change is run by the target on itself, at user-directed priority.
        InteractionAssetDefinition def = GlobalGameData.Tuning.ChangeProfession2;

        ChangeProfession.ChangeProfessionInteraction interaction = def.CreateAndSetupInstance(new InteractionData(Target, Target, InteractionPriority.USER_DIRECTED)) as ChangeProfession.ChangeProfessionInteraction;
        // The apprentice receives the profession linked to the actor's current one, not the
        // actor's own profession.
        interaction.DesiredDefinition = mActorProfessionComponent.CurrentProfessionTuning.LinkedProfession;
        interaction.MasterId = mActorCharacterInstance.Description.GuidId;

        // AddNext queues the change ahead of the target's other queued work.
        Target.GetComponent<InteractionQueueComponent>().AddNext(interaction, false);
      }

      public override bool IsTargetStillValid(GameObject actor, GameObject target) {
        if (target.GetComponent<CharacterInstanceComponent>().Profession.CurrentProfessionType != ProfessionType.Villager) {
          return false;
        }

        Guid actorId = target.GetCharacterGuid();
        if (!mActorProfessionComponent.CanAddApprentice(actorId)) {
          return false;
        }

        return true;
      }

      protected override void OnComplete() {
        // Only a user cancel clears the desired apprentice; other exit reasons leave it set, which
        // the guid check in ShouldResume compares against.
        if (HasOneOfExitReason(ExitReason.USER_CANCELLED)) {
          mActorProfessionComponent.SetDesiredApprentice(Guid.Empty);
        }
      }
    }

    protected override Interaction CreateInteractionInstance() {
      return new Social_OfferApprenticeshipInteraction();
    }

    public override bool Test(GameObject actor, GameObject target, bool isAutonomous) {
      // Characters that have not met fail here; the relationship type that comes out is not used.
      if (!RelationshipComponent.HasMet(actor, target, out RelationshipTuning.RelationshipType relationshipType)) {
        return false;
      }

      CharacterInstanceComponent actorCharacterInstance = actor.GetComponent<CharacterInstanceComponent>();
      Guid actorId = target.GetCharacterGuid();
      if (!actorCharacterInstance.Profession.CanAddApprentice(actorId)) {
        return false;
      }

      if (target.GetComponent<CharacterInstanceComponent>().Profession.CurrentProfessionType != ProfessionType.Villager) {
        return false;
      }

      return base.Test(actor, target, isAutonomous);
    }

    public Interaction GetResumeInteraction(GameObject actor, PersistedInteractionData persistedInteractionData) {
      InteractionData data = new InteractionData(actor, persistedInteractionData.Target, InteractionPriority.USER_DIRECTED, persistedInteractionData.ClickedPoint);
      return CreateAndSetupInstance(data);
    }

    public bool ShouldResume(GameObject actor, PersistedInteractionData persistedInteractionData) {
      GameObject target = persistedInteractionData.Target;
      if (target == null) {
        return false;
      }

      // Tested as non-autonomous, and additionally the target must match the actor's stored
      // desired apprentice, so a resumed offer goes to the same character.
      if (!Test(actor, target, false)) {
        return false;
      }

      Guid id = target.GetCharacterGuid();
      if (actor.GetComponent<CharacterInstanceComponent>().Profession.DesiredApprentice != id) {
        return false;
      }
      return true;
    }
  }
}
