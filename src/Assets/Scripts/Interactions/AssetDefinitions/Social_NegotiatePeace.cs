/*
 * Defines a peace-negotiation social whose availability and result are handed to the target's
 * PeaceScenarioController. Test asks the controller whether the actor may negotiate, and the
 * outcome reports success or failure back to it. The resume methods rebuild the interaction from
 * persisted data, at load-restore priority after a load and at user-directed priority otherwise.
 * ShouldResume re-runs Test as an autonomous check.
 */
using Assets.Scripts.Components;
using Assets.Scripts.Components.Relationships;
using Assets.Scripts.Components.Scenarios;
using Assets.Scripts.Components.Tuning;
using UnityEngine;

namespace Assets.Scripts.Interactions.AssetDefinitions {
  public class Social_NegotiatePeace : SocialA, IResumableAction, IResumeOnLoadAction {
    protected override Interaction CreateInteractionInstance() {
      return new Social_NegotiatePeaceInteraction();
    }

    /// <summary>
    /// base.Test is not called, so the scenario controller alone decides whether the social is
    /// offered.
    /// </summary>
    public override bool Test(GameObject actor, GameObject target, bool isAutonomous) {
      PeaceScenarioController peaceScenarioController = PeaceScenarioController.GetController(target);
      if (peaceScenarioController == null || !peaceScenarioController.CanNegotiateWith(actor)) {
        return false;
      }

      return true;
    }

    class Social_NegotiatePeaceInteraction : SocialAInteraction {
      /// <summary>
      /// base is not called here, so relChange is never applied and only the controller is told the
      /// result. With no controller, the outcome does nothing.
      /// </summary>
      protected override void ExecuteSocialOutcome(bool socialSuccess, RelationshipTuning.RelChangeType relChange) {
        PeaceScenarioController peaceScenarioController = PeaceScenarioController.GetController(Target);
        if (peaceScenarioController != null) {
          peaceScenarioController.OnDialogComplete(socialSuccess);
        }
      }
    }

    public Interaction GetResumeOnLoadInteraction(GameObject actor, PersistedInteractionData persistedInteractionData) {
      GameObject target = persistedInteractionData.Target;
      // A persisted target that no longer exists yields no interaction, and the action is not
      // resumed.
      if (target == null) {
        return null;
      }

      InteractionData interactionData = new InteractionData(actor, target, Interaction.InteractionPriority.INTERACTION_LOAD_RESTORE, persistedInteractionData.ClickedPoint);
      return CreateAndSetupInstance(interactionData);
    }

    public Interaction GetResumeInteraction(GameObject actor, PersistedInteractionData persistedInteractionData) {
      GameObject target = persistedInteractionData.Target;
      if (target == null) {
        return null;
      }

      // Uses the same construction as the load path, differing only in priority.
      InteractionData interactionData = new InteractionData(actor, target, Interaction.InteractionPriority.USER_DIRECTED, persistedInteractionData.ClickedPoint);
      return CreateAndSetupInstance(interactionData);
    }

    public bool ShouldResume(GameObject actor, PersistedInteractionData persistedInteractionData) {
      GameObject target = persistedInteractionData.Target;
      if (target == null) {
        return false;
      }

      return Test(actor, target, true);
    }
  }
}
