/*
 * Picks up a gatherable catalog item, keeps collecting nearby items of the same catalog entry into
 * the carried stack while the actor can carry more, then hands off to a storage interaction. The
 * definition class decides availability, score, icon and posture fit, and creates a new
 * GatherItemInteraction for each run. That run routes to and picks up the first target, then loops
 * a nested RouteToBestGatherable planner that searches a sphere around the actor for matching,
 * reservable items. When a user-directed gather is queued and the actor's tracker tracks that
 * history type, an entry is recorded; autonomous gathering in partial fog only accepts targets
 * near that entry and the last clicked point. Cancelling by the user clears that entry.
 */
using System.Collections;
using System.Collections.Generic;
using Assets.Scripts.Animation;
using Assets.Scripts.Components;
using Assets.Scripts.Components.Catalog;
using Assets.Scripts.Components.Postures;
using Assets.Scripts.Components.Routing;
using Assets.Scripts.Components.Tuning;
using Assets.Scripts.Service;
using UnityEngine;
using HistoryTracker = Assets.Scripts.Components.HistoryTracker;

namespace Assets.Scripts.Interactions.AssetDefinitions
{
    public class GatherItem : InteractionAssetDefinition
    {
        /// <summary>
        /// Pushed as a continuation with the carried object when the run finishes with no exit
        /// reason.
        /// </summary>
        public InteractionAssetDefinition PutInStorageInteraction;
        /// <summary>
        /// Used twice: as the planner's search radius around the actor, and as the largest distance
        /// from the last user-directed location and clicked point at which autonomous gathering in
        /// fog is still allowed.
        /// </summary>
        public float ContinueGatheringRadius = 10f;
        /// <summary>
        /// Applied when the target would overburden the actor, e.g. a base multiplier of 1.0
        /// becomes 0.25, so the interaction stays possible but ranks lower.
        /// </summary>
        public float ScoreMultiplierTooHeavy = .25f;

        public override Sprite GetIcon(InteractionData data)
        {
            CatalogInfo catalog = Services.Catalog.GetCatalog(data.Target);
            // Only gatherable entries with their own icon override the base icon.
            if (catalog.IsGatherable && catalog.Icon != null)
            {
                return catalog.Icon;
            }

            return base.GetIcon(data);
        }

        public override float GetScoreMultiplier(InteractionData data)
        {
            float baseMultiplier = base.GetScoreMultiplier(data);
            StackedGatherableComponent gatherable = data.Target.GetComponent<StackedGatherableComponent>();
            // Passes 0 here, whereas CanCarryAnother passes 1 when checking the carried stack
            // during the run.
            if (gatherable != null && gatherable.WillBeOverburdened(data.Actor, 0))
            {
                baseMultiplier *= ScoreMultiplierTooHeavy;
            }
            return baseMultiplier;
        }

        public override bool Test(GameObject actor, GameObject target, bool isAutonomous)
        {
            CatalogInfo catalog = Services.Catalog.GetCatalog(target);

            // we don't want to gather everything, the primary thing this interaction is used for is gathering from batches
            if (catalog == null || !catalog.IsGatherable)
            {
                return false;
            }

            // Non-autonomous requests skip every check below; only autonomous picks are limited by
            // containers and fog.
            if (isAutonomous)
            {
                // The run ends by pushing a storage interaction, so autonomous gathering is
                // refused when the inventory manager reports no containers.
                if (!Services.InventoryManager.HasContainers())
                {
                    return false;
                }

                Vector3 targetPosition = target.transform.position;
                // Items in complete fog are never chosen autonomously; items in partial fog are
                // only chosen near recent user direction.
                if (Services.FogOfWar.IsInCompleteFog(target.transform.position))
                {
                    return false;
                }

                if (Services.FogOfWar.IsInFog(targetPosition))
                {
                    HistoryTrackerComponent historyTracker = actor.GetComponent<HistoryTrackerComponent>();
                    // If the tracker is missing or doesn't track this type, the history check is
                    // skipped and only the clicked-point check below applies.
                    if (historyTracker != null && historyTracker.TracksType(HistoryTracker.HistoryType.User_Directed_Action))
                    {
                        HistoryTracker.HistoryEntry entry = historyTracker.GetLatestEntry(HistoryTracker.HistoryType.User_Directed_Action);
                        // If there's no history, we don't want this, else we'd be running around gathering everything in the fog, which would be a cheat
                        if (entry == null || Vector3.Distance(entry.Location, targetPosition) > ContinueGatheringRadius)
                        {
                            return false;
                        }
                    }

                    // Both checks must pass: with a radius of 10, a history entry 5 units away
                    // still fails if the clicked point is 12 away. A clicked point of Vector3.zero
                    // is treated as no click.
                    Vector3 userDirectedPoint = actor.GetComponent<AutonomyComponent>().LastQueuedUserDirectedInteraction.ClickedPoint;
                    if (userDirectedPoint == Vector3.zero || Vector3.Distance(userDirectedPoint, targetPosition) > ContinueGatheringRadius)
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        public override bool CurrentPostureSatisfiesInteraction(InteractionData data)
        {
            // Carrying nothing, or carrying the target itself, goes straight to the base check;
            // carrying anything else needs a non-full stack of the same catalog entry, compared by
            // reference.
            GameObject carriedObject = CarryPosture.GetCarriedObject(data.Actor);
            if (carriedObject != null && carriedObject != data.Target)
            {
                StackedGatherableComponent carriedStack = carriedObject.GetComponent<StackedGatherableComponent>();
                if (carriedStack == null || carriedStack.IsAtMaxStacks)
                {
                    return false;
                }

                CatalogInfo carriedCatalog = Services.Catalog.GetCatalog(carriedObject);
                CatalogInfo targetCatalog = Services.Catalog.GetCatalog(data.Target);
                if (carriedCatalog != targetCatalog)
                {
                    return false;
                }
            }

            return base.CurrentPostureSatisfiesInteraction(data);
        }

        protected override Interaction CreateInteractionInstance()
        {
            return new GatherItemInteraction();
        }

        /// <summary>
        /// Supplies destinations for the continued gathering loop in Run; it is configured per loop
        /// step rather than per interaction.
        /// </summary>
        private class RouteToBestGatherable : RouteToBestDestinationPlanner
        {
            CatalogInfo mCanonicalItem;
            private float SphereRadius = 1f;
            /// <summary>
            /// Run refreshes these from the carried stack before each route, so a candidate whose
            /// stacks would push the total past MaxStacks is skipped: carrying 3 of 5, a pile of 3
            /// gives 6 and is dropped, a pile of 2 gives 5 and is kept.
            /// </summary>
            public int MaxStacks = 1;
            public int CurrentStacks = 0;

            public RouteToBestGatherable(CatalogInfo canonicalItem, float radius)
            {
                mCanonicalItem = canonicalItem;
                SphereRadius = radius;
            }

            public override IEnumerable<GameObject> GetPossibleDestinations(GameObject actor)
            {

                List<GameObject> result = new List<GameObject>();
                // The sphere is centred on the actor's current position, which moves after each
                // pick-up, so the search area follows the actor.
                Collider[] things = Physics.OverlapSphere(actor.transform.position, SphereRadius, Utils.LayersMasks.GameObject);

                GameObject unavailableItem = null;

                for (int i = 0; i < things.Length; i++)
                {
                    GameObject kid = things[i].gameObject;

                    if (kid.layer != Utils.Layers.GameObject)
                    {
                        continue;
                    }
                    
                    var catalog = Services.Catalog.GetCatalog(kid);
                    if (catalog == null || catalog != mCanonicalItem)
                    {
                        continue;
                    }

                    var stacks = kid.GetComponent<StackedGatherableComponent>();
                    if (stacks != null && (stacks.CurrentStacks + CurrentStacks) > MaxStacks)
                    {
                        continue;
                    }
                    
                    // The first matching item that fits is remembered even if it can't be reserved
                    // for routing, as a fallback.
                    if (unavailableItem == null)
                    {
                        unavailableItem = kid;
                    }

                    var referenced = kid.GetComponent<ReferenceListComponent>();
                    if (referenced == null || referenced.CanReserve(ReferenceListComponent.ReferenceType.ROUTING_SINGLE, actor))
                    {
                        result.Add(kid);
                    }
                }

                // Only when no item could be reserved for routing is the fallback tried, with a
                // RESERVED_SINGLE reservation instead; at most that one item is returned.
                if (result.Count <= 0 && unavailableItem != null)
                {
                    var referenced = unavailableItem.GetComponent<ReferenceListComponent>();
                    if (referenced == null || referenced.CanReserve(ReferenceListComponent.ReferenceType.RESERVED_SINGLE, actor))
                    {
                        result.Add(unavailableItem);
                    }
                }

                return result;

            }
        }

        private class GatherItemInteraction : Interaction
        {
            protected override void OnComplete()
            {
                // Clears the user-directed history only when it was written by this same
                // interaction definition, so autonomous fog gathering near that spot stops after
                // the user cancels.
                if (HasOneOfExitReason(ExitReason.USER_CANCELLED) && Actor != null)
                {
                    HistoryTrackerComponent historyTracker = Actor.GetComponent<HistoryTrackerComponent>();
                    if (historyTracker != null && historyTracker.TracksType(HistoryTracker.HistoryType.User_Directed_Action))
                    {
                        HistoryTracker.HistoryEntry entry = historyTracker.GetLatestEntry(HistoryTracker.HistoryType.User_Directed_Action);
                        if (entry != null && Definition.AssetPath.Equals(entry.AssetPath))
                        {
                            historyTracker.ClearHistory(HistoryTracker.HistoryType.User_Directed_Action);
                        }
                    }
                }
                base.OnComplete();
            }

            public override void OnQueued()
            {
                base.OnQueued();

                // Records where the player sent the actor; Test later measures autonomous fog
                // targets against this location.
                if (Priority == InteractionPriority.USER_DIRECTED)
                {
                    HistoryTrackerComponent historyTracker = Actor.GetComponent<HistoryTrackerComponent>();
                    if (historyTracker != null && historyTracker.TracksType(HistoryTracker.HistoryType.User_Directed_Action))
                    {
                        HistoryTracker.HistoryEntry entry = new HistoryTracker.HistoryEntry();
                        entry.AssetPath = Definition.AssetPath;
                        entry.TargetId = Target.GetObjectId();
                        entry.Location = Target.transform.position;
                        entry.TimeStamp = Services.DateTime.GameTicksElapsed;
                        historyTracker.AddEntry(HistoryTracker.HistoryType.User_Directed_Action, entry);
                    }
                }
            }

            /// <summary>
            /// Returns true when nothing is carried or the carried object has no stack component;
            /// only a stack that one more pick-up would overburden stops gathering.
            /// </summary>
            private bool CanCarryAnother()
            {
                GameObject carriedObject = CarryPosture.GetCarriedObject(Actor);
                if (carriedObject != null)
                {
                    StackedGatherableComponent gatherable = carriedObject.GetComponent<StackedGatherableComponent>();
                    if (gatherable != null && gatherable.WillBeOverburdened(Actor, 1))
                    {
                        return false;
                    }
                }

                return true;
            }

            private void GatherTarget()
            {
                // Copies the property so the merge and destroy below all act on the same object.
                GameObject target = Target;
                if (target == null)
                {
                    return;
                }

                GameObject carriedObject = CarryPosture.GetCarriedObject(Actor);
                // Empty-handed, the target itself becomes the carried object and nothing is
                // destroyed.
                if (carriedObject == null)
                {
                    CarryPosture.PickUpCarryTarget(Actor, target);
                    ApplyMotiveChanges();
                    return;
                }

                StackedGatherableComponent stackedGatherable = carriedObject.GetComponent<StackedGatherableComponent>();
                if (stackedGatherable != null)
                {
                    StackedGatherableComponent targetStack = target.GetComponent<StackedGatherableComponent>();
                    // Otherwise the target's stack count is merged into the carried stack and the
                    // target object is removed from the world.
                    stackedGatherable.ChangeStacks(targetStack.CurrentStacks);
                }
                // The target is unlinked from this interaction before it is destroyed.
                UnlinkTarget();
                Utils.DestroyObjectSafe(target);
                target = null;
                ApplyMotiveChanges();
            }

            public override IEnumerator Run()
            {
                GameObject carried = CarryPosture.GetCarriedObject(Actor);
                // Captured before gathering, because GatherTarget may destroy the target; the id
                // lets the planner ignore it afterwards.
                int targetId = Target.GetInstanceID();
                // If the actor already holds the target, the first route and pick-up are skipped
                // and the run goes straight to collecting more.
                if (carried != Target)
                {
                    yield return RouteTurnToFace(Target);

                    if (HasAnyExitReason)
                    {
                        yield break;
                    }

                    yield return PlayAnimation(OneShotAnimState.PickUp);
                    GatherTarget();
                }

                GatherItem definition = Definition as GatherItem;
                carried = CarryPosture.GetCarriedObject(Actor);

                // Reaching here empty-handed means the first gather did not produce a carried
                // object, so the run fails instead of looping.
                if (carried == null)
                {
                    Debug.Log(GetDebugInfo() + "Trying to carry another when we're not carrying anything at all!");
                    AddExitReason(ExitReason.GENERIC_FAILURE);
                    yield break;
                }

                CatalogInfo item = Services.Catalog.GetCatalog(carried);

                if (CanCarryAnother())
                {
                    RouteToBestGatherable customPlanner = new RouteToBestGatherable(item, definition.ContinueGatheringRadius);
                    // Starting values only; the loop overwrites them from the carried stack before
                    // each route when it has a stack component.
                    customPlanner.MaxStacks = 1;
                    customPlanner.CurrentStacks = 0;

                    // Keeps the planner from routing back to the item just gathered or merged.
                    customPlanner.ForceIgnoreObject(targetId);

                    // Since we need the planner to give us a target ahead of time, we need to implement some aspects of Interaction.RouteTo here, since we can't just
                    // route to any objects near what we picked up here: most interactions are not compatible with gathered items
                    RoutingComponent routingComponent = Actor.GetComponent<RoutingComponent>();

                    bool CanContinue = true;
                    while (CanContinue)
                    {
                        carried = CarryPosture.GetCarriedObject(Actor);
                        if (carried != null)
                        {
                            StackedGatherableComponent carrying = carried.GetComponent<StackedGatherableComponent>();
                            if (carrying != null)
                            {
                                customPlanner.MaxStacks = carrying.MaxStacks;
                                customPlanner.CurrentStacks = carrying.CurrentStacks;
                            }
                        }

                        // Routing is driven here rather than through the usual route call because
                        // the planner must pick a compatible gatherable before the actor moves.
                        yield return customPlanner.ExecuteRoute(this, routingComponent, definition.RoutingReserve);

                        // The loop ends when routing did not reach a destination, any exit reason
                        // was set, or no destination was chosen.
                        if (customPlanner.Status != RoutePlanner.RouteStatus.RoutedToDestination || HasAnyExitReason || customPlanner.CurrentRouteDestination == null)
                        {
                            CanContinue = false;

                            // no more gathering things, but our route did fail, meaning we probably failed to get to the last available item
                            // but if we can carry anymore, then we technically still succeeded in gathering things 
                            if (ExitReasons == ExitReason.ROUTE_FAILED)
                            {
                                ClearExitReasons();
                            }
                        }
                        else
                        {
                            GameObject destinationObject = customPlanner.CurrentRouteDestination;
                            // Retargets the interaction to the found item so the pick-up and
                            // GatherTarget act on it.
                            UpdateTarget(destinationObject);
                            targetId = Target.GetInstanceID();

                            yield return PlayAnimation(OneShotAnimState.PickUp);
                            GatherTarget();

                            customPlanner.ForceIgnoreObject(targetId);
                            // Keeps looping only while one more item would not overburden the
                            // actor.
                            CanContinue = CanCarryAnother();
                        }
                    }

                    // Ends any routing the planner still has in progress once gathering stops.
                    customPlanner.StopRouteImmediately();
                }

                if (!HasAnyExitReason)
                {
                    // Passes the carried object as the storage target with this interaction's
                    // priority.
                    TryPushAsContinuation(definition.PutInStorageInteraction, carried, Data.Priority);
                }
            }
        }
    }
}
