/*
 * Defines a fishing interaction that only actors with the Fisher trait can run, and only on a
 * target whose StackedGatherableComponent still has stacks. When a player-directed run is queued,
 * it records a history entry. After that, autonomous tests and resumes pass only while the latest
 * user-directed entry names this definition and lies within HarvestNearUserDirectedClickRadius of
 * the target, so the actor keeps fishing near where the player clicked. Running routes the actor
 * to the target, loops an animation for a random time, then makes a luck-based catch roll. A catch
 * removes one stack and hands the new fish to a follow-up gather interaction, and a cancel by the
 * player clears the history entry.
 */
using System.Collections;
using Assets.Scripts.Animation;
using Assets.Scripts.Components;
using Assets.Scripts.Components.Catalog;
using Assets.Scripts.Components.Interactions;
using Assets.Scripts.Components.Postures;
using Assets.Scripts.Components.Professions;
using Assets.Scripts.Components.Stats;
using Assets.Scripts.Components.Trait;
using Assets.Scripts.Service;
using UnityEngine;
using HistoryTracker = Assets.Scripts.Components.HistoryTracker;

namespace Assets.Scripts.Interactions.AssetDefinitions
{
    public class FishFromPool : InteractionAssetDefinition, IResumableAction
    {
        /// <summary>
        /// Radius of the sphere search around the clicked point in GetNextObjectToHarvest; at 0 or
        /// below, that search returns null.
        /// </summary>
        public int HarvestMultipleRadius = 0;
        /// <summary>
        /// Maximum distance between the recorded click location and a target for an autonomous Test
        /// to pass.
        /// </summary>
        public int HarvestNearUserDirectedClickRadius = 40;
        public LoopingAnimState AnimState = LoopingAnimState.Forage;
        /// <summary>
        /// Bounds for the loop length drawn in Run; the integer Random.Range excludes its maximum,
        /// so 10 and 50 give 10 to 49.
        /// </summary>
        public int LoopTimeMin = 10;
        public int LoopTimeMax = 50;
        public CatalogInfo FishCatalog;
        /// <summary>
        /// Catch chance in percent is BaseChanceToCatch plus luck times
        /// IncreasedChanceToCatchPerLuck; for luck 3 that is 5 + 3 × 5 = 20.
        /// </summary>
        public float BaseChanceToCatch = 5f;
        public float IncreasedChanceToCatchPerLuck = 5f;
        public BuffIntPair[] OnGatherBuffs;


        public override bool Test(GameObject actor, GameObject target, bool isAutonomous)
        {
            if (actor.HasTrait(TraitType.Fisher) == false)
            {
                return false;
            }

            // A target with no stacks left is refused; the target is expected to carry this
            // component.
            StackedGatherableComponent stacks = target.GetComponent<StackedGatherableComponent>();
            if (stacks.CurrentStacks <= 0)
            {
                return false;
            }
            
            // Autonomous use is allowed only as a continuation of a player's order: the latest
            // user-directed entry must be for this definition, and its location must be within
            // HarvestNearUserDirectedClickRadius of this target. With radius 40, a pool 30 units
            // from the clicked pool passes and one 50 units away does not.
            if (isAutonomous)
            {
                bool wasRecentUserClick = false;
                HistoryTracker.HistoryEntry clickEntry = actor.GetLatestHistoryEntry(HistoryTracker.HistoryType.User_Directed_Action);
                if (clickEntry != null && AssetPath.Equals(clickEntry.AssetPath))
                {
                    if (Vector3.Distance(clickEntry.Location, target.transform.position) <= HarvestNearUserDirectedClickRadius)
                    {
                        wasRecentUserClick = true;
                    }
                }

               if (!wasRecentUserClick)
               {
                    return false;
               }
            }
            return true;
        }

        protected override Interaction CreateInteractionInstance()
        {
            return new FishFromPoolInteraction();
        }

        public Interaction GetResumeInteraction(GameObject actor, PersistedInteractionData persistedInteractionData)
        {
            // A resumed run uses autonomous continuation priority and keeps the saved target and
            // clicked point.
            InteractionData data = new InteractionData(actor, persistedInteractionData.Target, Interaction.InteractionPriority.AUTONOMOUS_CONTINUATION, persistedInteractionData.ClickedPoint);
            return CreateAndSetupInstance(data);
        }

        public bool ShouldResume(GameObject actor, PersistedInteractionData persistedInteractionData)
        {
            // Resumes only when the saved target still exists, the player's latest order was this
            // fishing definition, and the autonomous Test passes, which rechecks trait, stacks and
            // click distance.
            if (persistedInteractionData != null && persistedInteractionData.Target != null)
            {
                HistoryTracker.HistoryEntry clickEntry = actor.GetLatestHistoryEntry(HistoryTracker.HistoryType.User_Directed_Action);
                if (clickEntry != null && AssetPath.Equals(clickEntry.AssetPath))
                {
                    return Test(actor, persistedInteractionData.Target, true);
                }
            }
            return false;
        }

        private class FishFromPoolInteraction : Interaction
        {
            protected override void OnComplete()
            {
                // When the player cancels, the user-directed history is cleared so that autonomous
                // Test and ShouldResume stop passing for this definition; nothing is cleared when
                // the latest entry belongs to another definition.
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

                // Only player-directed runs record an entry; its location is the target's
                // position, which Test later measures other targets against.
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

            public override IEnumerator Run()
            {
                ShouldStressExit();
                SlotComponent slotting = Target.GetComponent<SlotComponent>();
                // Any exit reason set while routing ends the run before fishing starts.
                yield return RouteToSlot(Target, slotting.GetAllSlotsOfType(SlotComponent.SlotType.ROUTING));

                if (HasAnyExitReason)
                {
                    yield break;
                }

                Vector3 targetPosition = Target.transform.position;
                FishFromPool fishDef = Definition as FishFromPool;
                StackedGatherableComponent stacks = Target.GetComponent<StackedGatherableComponent>();

                int LoopTime = Random.Range(fishDef.LoopTimeMin, fishDef.LoopTimeMax);
                // The animation loop runs for the drawn duration; an exit reason raised during it
                // skips the catch roll and leaves the stacks untouched.
                yield return DoLoop(LoopTime,
                    ExitReason.DEFAULT,
                    null,
                    fishDef.AnimState,
                    10f);

                if (HasAnyExitReason)
                {
                    yield break;
                }

                float chanceToCatch = mActorStatComponent.GetStatValue(StatType.LUCK) * fishDef.IncreasedChanceToCatchPerLuck + fishDef.BaseChanceToCatch;
                // The float Random.Range can return 100, so a roll at or above the chance fails;
                // with a chance of 20, rolls from 20 through 100 fail. A failed roll ends the run
                // with GENERIC_FAILURE and keeps the stack.
                if (Random.Range(0f, 100f) >= chanceToCatch)
                {
                    AddExitReason(ExitReason.GENERIC_FAILURE);
                    yield break;
                }

                // A stack is taken only after a successful catch, so failed attempts leave the
                // pool's count unchanged.
                stacks.ChangeStacks(-1);

                mActorBuffComponent.RollForBuffs(fishDef.OnGatherBuffs);
                GameObject gatheredItem = fishDef.FishCatalog.CreateNewObject(true);

                Services.Analytics.IncrementStat(AnalyticsService.SteamStat.NUM_FISH_CAUGHT);
                // The actor carries the new fish, and the follow-up gather interaction takes the
                // fish as its target at this run's priority.
                CarryPosture.PickUpCarryTarget(Actor, gatheredItem);

                TryPushAsContinuation(GlobalGameData.Tuning.GatherItemInteraction2, gatheredItem, Data.Priority);
            }

            /// <summary>
            /// Searches colliders within harvestMultipleRadius of the clicked point and returns the
            /// gatherable with the given activity that is nearest to the actor, excluding the
            /// current target. The starting best distance is three times the radius, so a candidate
            /// farther than that from the actor is never picked; with radius 10, an object 35 units
            /// from the actor is skipped.
            /// </summary>
            private GameObject GetNextObjectToHarvest(GameObject target, ProfessionActivity activity, int harvestMultipleRadius)
            {
                // sphere overlap, get all objects near clicked position with same profession activity
                GameObject nextObject = null;
                if (harvestMultipleRadius > 0)
                {
                    Collider[] things = Physics.OverlapSphere(Data.ClickedPoint, harvestMultipleRadius, Utils.LayersMasks.GameObject);
                    float shortestDist = harvestMultipleRadius * 3;
                    for (int i = 0; i < things.Length; i++)
                    {
                        GameObject kid = things[i].gameObject;
                        GatherableSourceComponent gatherable = kid.GetComponent<GatherableSourceComponent>();

                        if (kid != target && gatherable != null && gatherable.ProfessionActivity == activity)
                        {
                            float distance = Vector3.Distance(kid.transform.position, Actor.transform.position);
                            if (distance < shortestDist)
                            {
                                nextObject = kid;
                                shortestDist = distance;
                            }
                        }
                    }
                }

                return nextObject;
            }
        }
    }
}
