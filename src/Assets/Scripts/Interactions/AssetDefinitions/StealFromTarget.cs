/*
 * Lets an actor who is not in combat take a stack of one item type out of the shared inventory and
 * carry it off. Test requires an active container on the target. The nested interaction first
 * routes to the target and faces it. It then removes the smallest canonical stack of the first
 * listed type that has more than one item, capped at that stack's MaxStacks. After a pick-up
 * animation it spawns that stack for the actor to carry. On a successful pickup it may re-leash
 * the actor and pushes Continuation on the carried object.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Assets.Scripts.Components.Tuning;
using Assets.Scripts.Components.Postures;
using Assets.Scripts.Service;
using Assets.Scripts.Components.Catalog;
using Assets.Scripts.Components;
using Assets.Scripts.Components.Combat;
using Assets.Scripts.Animation;

namespace Assets.Scripts.Interactions.AssetDefinitions
{
  public class StealFromTarget : InteractionAssetDefinition, IResumableCombatAction, IResumableAction
  {
    public InteractionAssetDefinition Continuation;
    public InventoryItemType[] PriorityOfStealing;

    protected override Interaction CreateInteractionInstance()
    {
      return (Interaction) new StealFromTarget.StealFromTargetInteraction();
    }

    public override bool Test(UnityEngine.GameObject actor, UnityEngine.GameObject target, bool isAutonomous = false)
    {
      ContainerComponent component = target.GetComponent<ContainerComponent>();
      if ((UnityEngine.Object) component == (UnityEngine.Object) null || !((UnityEngine.Behaviour) component).isActiveAndEnabled)
        return false;
      if (Services.Combat.IsInCombat(actor))
        return false;
      // Only autonomous requests are rejected when the actor already carries something; directed
      // requests skip this check.
      return !isAutonomous || !CarryPosture.IsCarryingAnything(actor);
    }

    public Interaction GetResumeInteraction(UnityEngine.GameObject actor, PersistedInteractionData persistedInteractionData)
    {
      AutonomyComponent component = actor.GetComponent<AutonomyComponent>();
      // Resumed runs reuse the persisted target and clicked point, always at COMBAT_NONCRITICAL
      // priority.
      return this.CreateAndSetupInstance(new InteractionData(actor, persistedInteractionData.Target, Interaction.InteractionPriority.COMBAT_NONCRITICAL, persistedInteractionData.ClickedPoint));
    }

    public bool ShouldResume(UnityEngine.GameObject actor, PersistedInteractionData persistedInteractionData)
    {
      return true;
    }

    private class StealFromTargetInteraction : Interaction
    {
      public override IEnumerator Run()
      {
        yield return (object) this.RouteTurnToFace(this.Target);
        if (this.HasAnyExitReason)
          yield break;
        StealFromTarget def = this.Definition as StealFromTarget;
        CatalogInfo toSteal = (CatalogInfo) null;
        int stealCount = 0;
        // Types are tried in array order, so earlier entries in PriorityOfStealing win whenever
        // they qualify.
        for (int stealableIndex = 0; stealableIndex < def.PriorityOfStealing.Length; ++stealableIndex)
        {
          InventoryItemType inventoryItemType = def.PriorityOfStealing[stealableIndex];
          // The count must exceed one, so a type with exactly one item is skipped and the next
          // type is tried.
          if (Services.InventoryManager.GetCount(inventoryItemType) > 1)
          {
            List<KeyValuePair<CatalogInfo, int>> inInventory = Services.InventoryManager.GetCanonicalsInInventory(inventoryItemType);
            if (inInventory.Count > 0)
            {
              // An ascending sort by count puts the smallest stack first; counts 7, 3 and 12
              // select the entry with 3.
              inInventory.Sort((Comparison<KeyValuePair<CatalogInfo, int>>) ((x, y) => x.Value.CompareTo(y.Value)));
              toSteal = inInventory[0].Key;
              stealCount = inInventory[0].Value;
              break;
            }
          }
        }
        if (toSteal == null || stealCount == 0)
        {
          this.AddExitReason(Interaction.ExitReason.GENERIC_FAILURE);
        }
        else
        {
          StackedGatherableComponent component1 = toSteal.CanonicalInstance.GetComponent<StackedGatherableComponent>();
          // Limits the amount to one full stack: 30 in inventory with MaxStacks 20 removes 20.
          if ((UnityEngine.Object) component1 != (UnityEngine.Object) null && component1.MaxStacks < stealCount)
            stealCount = component1.MaxStacks;
          if (!Services.InventoryManager.RemoveCanonical(toSteal, stealCount))
          {
            this.AddExitReason(Interaction.ExitReason.GENERIC_FAILURE);
          }
          else
          {
            // The scheduler is looked up here so the same reference can later set the leash.
            LevelAttackScheduler levelAttackScheduler = Services.Scenarios.GetScheduler(this.Actor) as LevelAttackScheduler;
            if ((UnityEngine.Object) levelAttackScheduler != (UnityEngine.Object) null)
              levelAttackScheduler.TryTriggerScenarioMessage(this.Actor);
            yield return (object) this.PlayAnimation(OneShotAnimState.PickUp);
            if (!this.HasAnyExitReason)
            {
              UnityEngine.GameObject gameObject = toSteal.CreateNewObject(true);
              StackedGatherableComponent component2 = gameObject.GetComponent<StackedGatherableComponent>();
              if ((UnityEngine.Object) component2 != (UnityEngine.Object) null)
                component2.ChangeStacks(stealCount - component2.CurrentStacks);
              if (CarryPosture.PickUpCarryTarget(this.Actor, gameObject))
              {
                if ((UnityEngine.Object) levelAttackScheduler != (UnityEngine.Object) null)
                {
                  UnityEngine.GameObject interactionTarget = levelAttackScheduler.GetInteractionTarget();
                  LeashComponent component3 = this.Actor.GetComponent<LeashComponent>();
                  if ((UnityEngine.Object) component3 != (UnityEngine.Object) null)
                    component3.SetLeash(interactionTarget.transform.position, interactionTarget.transform.eulerAngles);
                }
                // The carried object becomes the continuation's target.
                this.TryPushAsContinuation(def.Continuation, gameObject, Interaction.InteractionPriority.AUTONOMOUS_CONTINUATION);
              }
            }
            else
              Services.InventoryManager.AddItem(toSteal, stealCount);
          }
        }
      }
    }
  }
}
