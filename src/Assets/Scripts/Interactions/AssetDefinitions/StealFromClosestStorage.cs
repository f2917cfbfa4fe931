/*
 * Routes the actor to a storage container, then picks the first item type in the stealing priority
 * order that has stock. It takes the smallest canonical stack of that type, capped at the item's
 * stack limit, out of the shared inventory before the pickup animation plays. An interrupted
 * animation puts the items back. On success it spawns the item, has the actor carry it, and
 * leashes the actor to the scheduler's target. It then queues the continuation on the carried
 * object.
 */
using System.Collections;
using Assets.Scripts.Animation;
using Assets.Scripts.Components;
using Assets.Scripts.Components.Catalog;
using Assets.Scripts.Components.Combat;
using Assets.Scripts.Components.Container;
using Assets.Scripts.Components.Inventory;
using Assets.Scripts.Components.Postures;
using Assets.Scripts.Service;
using static Assets.Scripts.Interactions.Interaction;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Scripts.Interactions.AssetDefinitions {
  public class StealFromClosestStorage : GoHere, IResumableCombatAction, IResumableAction {
    public InteractionAssetDefinition Continuation;
    public InventoryItemType[] PriorityOfStealing;

    protected override Interaction CreateInteractionInstance() {
      return new StealFromClosestStorageInteraction();
    }

    public override bool Test(GameObject actor, GameObject target, bool isAutonomous) {
      return true;
    }

    public Interaction GetResumeInteraction(GameObject actor, PersistedInteractionData persistedInteractionData) {
      AutonomyComponent autonomyComponent = actor.GetComponent<AutonomyComponent>();
      // The actor is its own target; only the persisted clicked point carries over into the
      // resumed instance.
      InteractionData data = new InteractionData(actor, actor, InteractionPriority.COMBAT_NONCRITICAL, persistedInteractionData.ClickedPoint);
      return CreateAndSetupInstance(data);
    }

    public bool ShouldResume(GameObject actor, PersistedInteractionData persistedInteractionData) {
      return true;
    }

    private class StealFromClosestStorageInteraction : GoHereInteraction {
      public override IEnumerator Run() {
        StealFromClosestStorage def = Definition as StealFromClosestStorage;

        RouteToStorageContainerPlanner planner = new RouteToStorageContainerPlanner(InventoryItemType.UNCATEGORIZED);
        yield return planner.ExecuteRoute(this, mActorRoutingComponent, ReferenceListComponent.ReferenceType.ROUTING_MULTIPLE);
        if (HasAnyExitReason) {
          yield break;
        }

        CatalogInfo toSteal = null;
        int stealCount = 0;
        for (int i = 0; i < def.PriorityOfStealing.Length; i++) {
          InventoryItemType type = def.PriorityOfStealing[i];
          // Requires a count above one, so a type holding exactly one item is skipped.
          if (Services.InventoryManager.GetCount(type) > 1) {
            List<KeyValuePair<CatalogInfo, int>> itemsToSteal = Services.InventoryManager.GetCanonicalsInInventory(type);
            if (itemsToSteal.Count > 0) {
              // Sorts ascending by count, so the smallest stack wins; with counts 5 and 2 the
              // stack of 2 is taken.
              itemsToSteal.Sort((x, y) => x.Value.CompareTo(y.Value));
              toSteal = itemsToSteal[0].Key;
              stealCount = itemsToSteal[0].Value;
              break;
            }
          }
        }

        if (toSteal == null || stealCount == 0) {
          AddExitReason(ExitReason.GENERIC_FAILURE);
          yield break;
        }

        //Check to see if our Actor can even carry more
        StackedGatherableComponent stackComponent = toSteal.CanonicalInstance.GetComponent<StackedGatherableComponent>();
        // Caps the amount at one carryable stack, e.g. 12 available with MaxStacks 10 steals 10.
        if (stackComponent != null && stackComponent.MaxStacks < stealCount) {
          stealCount = stackComponent.MaxStacks;
        }

        // Removal happens before the animation so the items are already gone from inventory while
        // it plays.
        if (!Services.InventoryManager.RemoveCanonical(toSteal, stealCount)) {
          AddExitReason(ExitReason.GENERIC_FAILURE);
          yield break;
        }

        LevelAttackScheduler scheduler = Services.Scenarios.GetScheduler(Actor) as LevelAttackScheduler;
        
        if (scheduler != null) {
          scheduler.TryTriggerScenarioMessage(Actor);
        }
        
        yield return PlayAnimation(OneShotAnimState.PickUp);
        if (HasAnyExitReason) {
          // Any exit reason during the animation returns exactly what was removed, leaving the
          // inventory unchanged.
          Services.InventoryManager.AddItem(toSteal, stealCount);
          yield break;
        }

        GameObject pickupObject = toSteal.CreateNewObject();
        StackedGatherableComponent newStackComponent = pickupObject.GetComponent<StackedGatherableComponent>();
        if (newStackComponent != null) {
          // Passes the difference from the spawned object's starting stacks, e.g. starting at 1
          // with stealCount 10 passes 9.
          newStackComponent.ChangeStacks(stealCount - newStackComponent.CurrentStacks);
        }

        // The leash and continuation only apply when the carry pickup succeeds.
        if (CarryPosture.PickUpCarryTarget(Actor, pickupObject)) {

          if (scheduler != null) {
            GameObject interactionTarget = scheduler.GetInteractionTarget();
            LeashComponent leashComponent = Actor.GetComponent<LeashComponent>();
            if (leashComponent != null) {
              leashComponent.SetLeash(interactionTarget.transform.position, interactionTarget.transform.eulerAngles);
            }
          }

          TryPushAsContinuation(def.Continuation, pickupObject, InteractionPriority.AUTONOMOUS_CONTINUATION);
        }
      }
    }
  }
}
