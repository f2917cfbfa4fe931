/*
 * Defines a hunter-only stalking interaction. The actor walks after a living, non-friendly target
 * while the actor itself is out of combat, and on reaching melee range plays a one-shot animation
 * whose event adds a buff to the target. Test adds the self and hunter checks on top of the shared
 * validity check. The chase planner receives that same check as its destination-validity callback,
 * with a half-second check interval.
 */
using System.Collections;
using Assets.Scripts.Animation;
using Assets.Scripts.Components;
using Assets.Scripts.Components.Buff;
using Assets.Scripts.Components.Equipment;
using Assets.Scripts.Components.Motives;
using Assets.Scripts.Components.Routing;
using Assets.Scripts.Components.Trait;
using Assets.Scripts.Components.Tuning;
using Assets.Scripts.Components.Combat;
using Assets.Scripts.Service;
using UnityEngine;

namespace Assets.Scripts.Interactions.AssetDefinitions {
  public class StalkTarget : InteractionAssetDefinition{
    public AnimationEventId AnimEvent;
    public OneShotAnimState AnimState;
    public BuffAssetDefinition BuffToAddToTarget;

    public override bool Test(GameObject actor, GameObject target, bool isAutonomous) {
      //Cannot stalk yourself
      if (actor == target) {
        return false;
      }

      //Cannot StalkTarget if you're not a hunter
      if (!actor.HasTrait(TraitType.Hunter)) {
        return false;
      }

      //Cannot stalk friendlies
      if (Services.Factions.GetFactionReaction(actor, target) == FactionManager.FactionReaction.FRIENDLY) {
        return false;
      }

      return IsStalkTargetStillValid(actor, target);
    }

    /// <summary>
    /// Static, so Test and the running interaction share one definition of a valid target. A target
    /// with no MotiveComponent fails, as does one whose health is at or below zero.
    /// </summary>
    protected static bool IsStalkTargetStillValid(GameObject actor, GameObject target) {
      //We cannot stalk friendlies
      if (Services.Factions.GetFactionReaction(actor, target) == FactionManager.FactionReaction.FRIENDLY) {
        return false;
      }

      //Cannot stalk dead players
      MotiveComponent motiveComponent = target.GetComponent<MotiveComponent>();
      if (motiveComponent == null || motiveComponent.GetMotiveValue(Motive.HEALTH, 0.0f) <= 0.0f) {
        return false;
      }

      if (Services.Combat.IsInCombat(actor)) {
        return false;
      }

      return true;
    }

    protected override Interaction CreateInteractionInstance() {
      return new StalkTargetInteraction();
    }

    public class StalkTargetInteraction : Interaction, IPreventAggroInteraction {
      public bool IsTargetStillValid(GameObject actor, GameObject target) {
        return StalkTarget.IsStalkTargetStillValid(actor, target);
      }

      private bool WillTargetRespond() {
        return true;
      }

      public override IEnumerator Run() {
        EquipmentRendererComponent equipmentRendererComponent = Actor.GetComponent<EquipmentRendererComponent>();
        if (equipmentRendererComponent != null) {
          equipmentRendererComponent.SetMainHandVisibility(true);
        }

        RequestWalkStyle(RoutingComponent.WalkStyle.Walk);

        //Go To the target
        float meleeStopDistance = CombatInteractionA.GetMeleeStopDistance(Actor, Target);
        StalkTarget def = Definition as StalkTarget;
        RouteToMovingDestinationPlanner chasePlanner = new RouteToMovingDestinationPlanner();
        chasePlanner.SetCheckDestinationInterval(0.5f);
        // The planner is given melee distance and two values one and two units beyond it; for a
        // melee distance of 1.5 these are 1.5, 2.5 and 3.5.
        chasePlanner.ChaseDestination(Target, meleeStopDistance, meleeStopDistance + 1f, meleeStopDistance + 2f, new RouteToMovingDestinationPlanner.IsDestinationStillValid(IsTargetStillValid), null, 2.35619450f, 3.926991f);
        yield return chasePlanner.ExecuteRoute(this, mActorRoutingComponent, def.RoutingReserve);

        // Any exit reason set while routing ends the interaction before the animation.
        if (HasAnyExitReason || !WillTargetRespond()) {
          yield break;
        }

        // The callback is registered before the animation plays. The buff is added only when that
        // event fires, so an animation that stops before the event adds nothing.
        AddAnimationCallback(def.AnimEvent, new AnimationEventCallback(OnAnimationEvent));
        if (!HasAnyExitReason) {
          yield return PlayAnimation(def.AnimState);
        }
      }

      protected void OnAnimationEvent(AnimationEventId eventId) {      
        StalkTarget def = Definition as StalkTarget;
        Target.GetComponent<BuffComponent>().AddBuff(def.BuffToAddToTarget);
      }
    }
  }
}
