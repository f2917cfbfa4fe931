/*
 * Defines a get-to-know social gated by a per-actor cooldown. Test fails while the cooldown for
 * this asset path still has ticks left, and a successful social that teaches a new trait starts a
 * CooldownInHours cooldown on the actor.
 */
using Assets.Scripts.Components;
using Assets.Scripts.Components.Trait;
using UnityEngine;

namespace Assets.Scripts.Interactions.AssetDefinitions {
  public class Social_GetToKnow : BasicSocial {

    [Header("Get To Know Specific Tuning")]
    public float CooldownInHours = 24.0f;

    protected override Interaction CreateInteractionInstance() {
      return new Social_GetToKnowInteraction();
    }

    public override bool Test(GameObject actor, GameObject target, bool isAutonomous) {
      if (!base.Test(actor, target, isAutonomous)) {
        return false;
      }

      // The cooldown is keyed by AssetPath, the same key AddCooldown uses when it is started.
      return CooldownTrackerComponent.GetCooldownRemainingTicks(actor, AssetPath) <= 0;
    }

    private class Social_GetToKnowInteraction : BasicSocialInteraction {
      protected override void OnSocialSuccessful() {
        // The cooldown starts only when a trait was actually learned, so a success that teaches
        // nothing lets the actor try again at once.
        if (TryLearnNewTrait()) {
          Social_GetToKnow def = Definition as Social_GetToKnow;
          CooldownTrackerComponent cooldownTrackerComponent = Actor.GetComponent<CooldownTrackerComponent>();
          if (cooldownTrackerComponent != null) {
            cooldownTrackerComponent.AddCooldown(def.AssetPath, def.CooldownInHours);
          }
        }
      }

      public override bool IsTargetStillValid(GameObject actor, GameObject target) {
        return target.GetRunningInteractionPriority() <= Priority;
      }
    }
  }
}
