/*
 * Runs a heal from one character on another. Combat_Heal accepts only targets that are not hostile
 * and whose health is below full but above zero, with extra limits for autonomous picks. The
 * nested interaction runs to the target and, on each animation event, adds health computed from
 * the actor's INTELLECT plus HEALING_BONUS stats scaled by HealMultiplier. A healer outside combat
 * who heals someone in combat is pulled into that combat situation.
 */
using Assets.Scripts.Animation;
using Assets.Scripts.Components;
using Assets.Scripts.Components.Motives;
using static Assets.Scripts.Components.RoutingComponent;
using Assets.Scripts.Components.Stats;
using Assets.Scripts.Service;
using UnityEngine;

namespace Assets.Scripts.Interactions.AssetDefinitions
{
  public class Combat_Heal : CombatInteractionA
  {
    /// <summary>
    /// Both ranges are offset by the melee stop distance cached in OnStartRun.
    /// </summary>
    public float MinRange;
    public float MaxRange = 1f;
    public float HealMultiplier = 1f;
    public OneShotAnimState AnimState = OneShotAnimState.Spell_Heal_Melee;
    /// <summary>
    /// Returned as the interaction's animation triggers; each one that fires applies a heal.
    /// </summary>
    public AnimationEventId[] AnimTriggers;

    /// <summary>
    /// True only for non-hostile targets whose health percentage is strictly between 0 and 1, so
    /// full-health and dead targets are rejected, as are targets without a MotiveComponent or
    /// health data.
    /// </summary>
    protected static bool IsHealTargetValid(GameObject actor, GameObject target)
    {
      if (Services.Factions.GetFactionReaction(actor, target) == Assets.Scripts.Service.FactionManager.FactionReaction.HOSTILE)
        return false;
      MotiveComponent component = target.GetComponent<MotiveComponent>();
      if ((Object) component == (Object) null)
        return false;
      MotiveIntensityPair motiveData = component.GetMotiveData(Motive.HEALTH);
      if (motiveData == null)
        return false;
      float percentage = motiveData.GetCurrentValuePercentage();
      return (double) percentage > 0.0 && (double) percentage < 1.0;
    }

    public override float GetScoreMultiplier(InteractionData data) => base.GetScoreMultiplier(data);

    protected override Interaction CreateInteractionInstance() => (Interaction) new Combat_Heal.Combat_HealInteraction();

    /// <summary>
    /// Autonomous heals also skip neutral targets, positions in fog, targets beyond
    /// AutonomyDistanceLimit, and, for leashed actors, points outside the leash.
    /// </summary>
    public override bool Test(GameObject actor, GameObject target, bool isAutonomous)
    {
      if (!Combat_Heal.IsHealTargetValid(actor, target))
        return false;
      if (isAutonomous)
      {
        if (Services.Factions.GetFactionReaction(actor, target) == Assets.Scripts.Service.FactionManager.FactionReaction.NEUTRAL)
          return false;
        Vector3 position = target.transform.position;
        return !Services.FogOfWar.IsInFog(position) 
            && (double) Vector3.Distance(position, actor.transform.position) <= (double) this.AutonomyDistanceLimit 
            && (!((Object) actor.GetComponent<LeashComponent>() != (Object) null) 
                || actor.GetComponent<LeashComponent>().IsPointWithinLeash(position));
      }
      return true;
    }

    private class Combat_HealInteraction : CombatInteractionA.CombatInteractionAInteraction
    {
      protected float mMeleeStopDistance;

      /// <summary>
      /// Heals on any event it receives without checking which; e.g. INTELLECT 10 and HEALING_BONUS
      /// 5 with multiplier 1.5 add 22.5 health.
      /// </summary>
      protected override void OnAnimationEvent(AnimationEventId eventId)
      {
        MotiveIntensityPair motiveData = 
            this.Target.GetComponent<MotiveComponent>().GetMotiveData(Motive.HEALTH);
        float statValue1 = 
            this.mActorStatComponent.GetStatValue(StatType.INTELLECT);
        float statValue2 = 
            this.mActorStatComponent.GetStatValue(StatType.HEALING_BONUS);
        float num = (statValue1 + statValue2) * 
            ((Combat_Heal) this.Definition).HealMultiplier;
        motiveData.ChangeValue(num);
      }

      /// <summary>
      /// Only a healer who is out of combat, healing a target who is in combat, starts or joins a
      /// combat situation with it.
      /// </summary>
      protected override void OnArrivedAtTarget()
      {
        if (Services.Combat.IsInCombat(this.Actor) 
            || !Services.Combat.IsInCombat(this.Target))
          return;
        Services.Combat.GetOrStartCombatSituation(this.Actor, this.Target);
      }

      /// <summary>
      /// No response for a self-heal or for a target that is in combat.
      /// </summary>
      protected override bool CanTargetRespond()
      {
        return !((Object) this.Actor == (Object) this.Target) 
            && !Services.Combat.IsInCombat(this.Target) && base.CanTargetRespond();
      }

      protected override void OnCombatActionEnd()
      {
      }

      protected override OneShotAnimState GetAAnimationState()
      {
        return ((Combat_Heal) this.Definition).AnimState;
      }

      protected override OneShotAnimState GetBAnimationState() => OneShotAnimState.Social_Listen;

      /// <summary>
      /// Unlike the attack, the healer always runs, whatever its posture.
      /// </summary>
      protected override void OnStartRun()
      {
        this.RequestWalkStyle(WalkStyle.Run);
        this.mMeleeStopDistance = CombatInteractionA.GetMeleeStopDistance(this.Actor, this.Target);
      }

      protected override float GetMinRange()
      {
        return this.mMeleeStopDistance + ((Combat_Heal) this.Definition).MinRange;
      }

      protected override float GetMaxRange()
      {
        return this.mMeleeStopDistance + ((Combat_Heal) this.Definition).MaxRange;
      }

      protected override float GetBStopDistance() => this.mMeleeStopDistance;

      protected override AnimationEventId[] GetAnimTriggers()
      {
        return ((Combat_Heal) this.Definition).AnimTriggers;
      }

      public override bool IsTargetStillValid(GameObject actor, GameObject target)
      {
        return Combat_Heal.IsHealTargetValid(actor, target);
      }

      /// <summary>
      /// Always true, unlike the attack's check for fighting ability and posture.
      /// </summary>
      protected override bool ShouldEnterCombatPosture(GameObject character, bool countStalkingAsCombat) => true;
    }
  }
}
