/*
 * Defines an advice social that a master gives to their own apprentice. Test requires the target
 * to lack the got-advice buff and to have the actor as its profession master. On success the
 * target gains that buff and ExperienceGain profession experience.
 */
using Assets.Scripts.Components;
using Assets.Scripts.Components.Buff;
using Assets.Scripts.Service;
using UnityEngine;

namespace Assets.Scripts.Interactions.AssetDefinitions {
  public class Social_OfferAdvice : SocialA {
    /// <summary>
    /// The buff that will be added to the target receive advice.
    /// </summary>
    public BuffAssetDefinition GotAdviceBuff;
    /// <summary>
    /// The amount of experience the target will receive when given advice.
    /// </summary>
    public int ExperienceGain = 2;

    class Social_OfferAdviceInteraction : SocialAInteraction {
      protected override void OnSocialSuccessful() {
        Social_OfferAdvice def = Definition as Social_OfferAdvice;

        Target.GetComponent<BuffComponent>().AddBuff(def.GotAdviceBuff);
        Target.GetComponent<CharacterInstanceComponent>().Profession.GainExperience(def.ExperienceGain);

        base.OnSocialSuccessful();
      }

      public override bool IsTargetStillValid(GameObject actor, GameObject target) {
        return target.GetRunningInteractionPriority() <= Priority;
      }
    }

    protected override Interaction CreateInteractionInstance() {
      return new Social_OfferAdviceInteraction();
    }

    public override bool Test(GameObject actor, GameObject target, bool isAutonomous) {
      BuffComponent buffComponent = target.GetComponent<BuffComponent>();
      // The buff works as a cooldown: while the target has it, advice cannot be offered again. A
      // target with no BuffComponent is rejected.
      if (buffComponent == null || buffComponent.HasBuff(GotAdviceBuff)) {
        return false;
      }

      System.Guid masterID = actor.GetComponent<CharacterInstanceComponent>().Description.GuidId;
      // Compares the target's profession MasterId with the actor's character guid, so advice is
      // only offered between master and apprentice.
      if (target.GetComponent<CharacterInstanceComponent>().Profession.MasterId != masterID) {
        return false;
      }

      return base.Test(actor, target, isAutonomous);
    }
  }
}
