/*
 * Defines a sleep interaction taken next to a target object, extending Sleep with trait-dependent
 * availability, autonomy scoring and wake-up buffs, and lets a saved sleep be rebuilt on load.
 * Test and GetScoreMultiplier decide whether and how strongly the choice is offered.
 * CreateInteractionInstance supplies the nested interaction, whose OnSleepFinished applies buffs
 * and then stands the actor up if it is still parented to an object.
 */
using Assets.Scripts.Animation;
using Assets.Scripts.Components;
using Assets.Scripts.Components.Buff;
using Assets.Scripts.Components.Interactions;
using Assets.Scripts.Components.Postures;
using Assets.Scripts.Components.Tuning;
using Assets.Scripts.Service;
using UnityEngine;
using Trait = Assets.Scripts.Components.Trait;

namespace Assets.Scripts.Interactions.AssetDefinitions
{
  public class SleepNextToCampFire : Sleep, IResumeOnLoadAction
  {
    [Header("Sleep On Ground")]
    public float FeralScoreMultiplier = 1.5f;
    public float DomesticScoreMultiplier = 0.5f;
    /// <summary>
    /// Animation looped by the nested interaction while sleeping, read from this definition so each
    /// asset can set its own.
    /// </summary>
    public LoopingAnimState LoopingAnimState = LoopingAnimState.SleepOnGround;
    /// <summary>
    /// When false, a Domestic actor gets the slept-not-in-bed buff on waking.
    /// </summary>
    public bool IsConsideredBed;
    /// <summary>
    /// Rolled by chance for every actor without the Feral trait when the sleep ends.
    /// </summary>
    public BuffIntPair NonFeralDebuff;

    public override bool Test(
      GameObject actor,
      GameObject target,
      bool isAutonomous)
    {
      if (!base.Test(actor, target, isAutonomous))
        return false;
      TraitComponent traits = actor.GetComponent<CharacterInstanceComponent>().Traits;
      // Feral actors skip the weather check below, so they can use a target even while it is
      // disabled.
      if ((bool) (Object) traits && traits.HasTrait(Trait.TraitType.Feral))
        return true;
      TimeWeatherEnabledComponent component = target.GetComponent<TimeWeatherEnabledComponent>();
      // A target without a TimeWeatherEnabledComponent passes; one that has it passes only while
      // IsEnabled returns true.
      return !(bool) (Object) component || component.IsEnabled();
    }

    public override float GetScoreMultiplier(InteractionData data)
    {
      FactionManager.FactionType faction1 = Services.Factions.GetFaction(data.Actor);
      FactionManager.FactionType faction2 = Services.Factions.GetFaction(data.Target);
      // A hostile reaction between the actor's and the target's factions rules the choice out
      // entirely.
      if (Services.Factions.GetFactionReaction(faction1, faction2) == FactionManager.FactionReaction.HOSTILE)
        return 0.0f;
      float scoreMultiplier = 1f;
      TraitComponent traits = data.Actor.GetComponent<CharacterInstanceComponent>().Traits;
      if ((bool) (Object) traits)
      {
        // Feral takes precedence over Domestic, and TreeCat stacks on top: with defaults a Feral
        // TreeCat scores 1.5 × BuffMismatchPenaltyMultiplier, further multiplied by
        // NapAutonomyScoreMultiplier when IsNap holds.
        if (traits.HasTrait(Trait.TraitType.Feral))
          scoreMultiplier *= FeralScoreMultiplier;
        else if (traits.HasTrait(Trait.TraitType.Domestic))
          scoreMultiplier *= DomesticScoreMultiplier;
        if (traits.HasTrait(Trait.TraitType.TreeCat))
          scoreMultiplier *= BuffMismatchPenaltyMultiplier;
      }
      if (IsNap(data.Actor))
        scoreMultiplier *= NapAutonomyScoreMultiplier;
      return scoreMultiplier;
    }

    protected override Interaction CreateInteractionInstance()
    {
      return (Interaction) new SleepNextToCampFire.SleepNextToCampFireInteraction();
    }

    public Interaction GetResumeOnLoadInteraction(
      GameObject actor,
      PersistedInteractionData persistedInteractionData)
    {
      GameObject target = persistedInteractionData.Target;
      // A target lost between save and load leaves nothing to resume, so null is returned.
      if ((Object) target == (Object) null)
        return (Interaction) null;
      // Rebuilt at load-restore priority, keeping the saved clicked point.
      return CreateAndSetupInstance(new InteractionData(actor, target, Interaction.InteractionPriority.INTERACTION_LOAD_RESTORE, persistedInteractionData.ClickedPoint));
    }

    private class SleepNextToCampFireInteraction : Sleep.SleepInteraction
    {
      protected override LoopingAnimState LoopingAnimState => (Definition as SleepNextToCampFire).LoopingAnimState;

      protected override void OnSleepFinished()
      {
        SleepNextToCampFire definition = Definition as SleepNextToCampFire;
        TraitComponent actorTraitComponent = mActorTraitComponent;
        if ((bool) (Object) actorTraitComponent)
        {
          // Buffs are applied independently: the bed check, the Feral/non-Feral branch and the
          // TreeCat/BushCat branch can each add one.
          if (!definition.IsConsideredBed && actorTraitComponent.HasTrait(Trait.TraitType.Domestic))
            mActorBuffComponent.AddBuff(Trait.GlobalTraitTuning.sInstance.Buff_Domestic_SleptNotInBed);
          if (actorTraitComponent.HasTrait(Trait.TraitType.Feral))
            mActorBuffComponent.AddBuff(Trait.GlobalTraitTuning.sInstance.Buff_Feral_SleptOutside);
          else
            mActorBuffComponent.AddBuffWithChance(definition.NonFeralDebuff);
          if (actorTraitComponent.HasTrait(Trait.TraitType.TreeCat))
            mActorBuffComponent.AddBuff(Trait.GlobalTraitTuning.sInstance.Buff_TreeCat_SleptLow);
          else if (actorTraitComponent.HasTrait(Trait.TraitType.BushCat))
            mActorBuffComponent.AddBuff(Trait.GlobalTraitTuning.sInstance.Buff_BushTreeCat_SleptWell);
        }
        PostureComponent component = Actor.GetComponent<PostureComponent>();
        // Only a posture parented to an object gets the explicit stand-up transition; in any other
        // posture nothing more happens.
        if (!(bool) (Object) component || !(component.CurrentPosture is ParentedToObjectPosture))
          return;
        // Exit reasons are cleared before the stand-up transition is pushed as this interaction's
        // continuation.
        ClearExitReasons();
        TryPushAsContinuation(component.CurrentPosture.GetTransitionToStanding());
      }
    }
  }
}
