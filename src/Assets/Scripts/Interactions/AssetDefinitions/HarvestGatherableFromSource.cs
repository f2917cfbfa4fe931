/*
 * Wears a gatherable source down to zero durability, destroys it, spawns its loot and then chains
 * to a nearby source of the same profession activity. For autonomous requests Test compares
 * positions rather than object ids. The actor's latest entry for this asset must lie within a
 * small height band and the click radius of the target; only if that entry is for another asset or
 * absent is the master's entry checked against the master radius. The nested interaction writes
 * history when queued at user-directed priority and clears it on user cancel. Run loops animation
 * cycles, one durability point each, optionally rolling loot per cycle. After depletion and no
 * exit, it queues the nearest matching source next, or else pushes a gather continuation on the
 * first loot.
 */
using Assets.Scripts.Animation;
using Assets.Scripts.Components;
using Assets.Scripts.Components.Buff;
using Assets.Scripts.Components.Catalog;
using Assets.Scripts.Components.HistoryTracker;
using Assets.Scripts.Components.Interactions;
using Assets.Scripts.Components.Professions;
using Assets.Scripts.Service;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using static Utils;

namespace Assets.Scripts.Interactions.AssetDefinitions
{
    public class HarvestGatherableFromSource : InteractionAssetDefinition
    {
        public BuffIntPair[] OnGatherBuffs;
        public OneShotAnimState AnimState = OneShotAnimState.ChopTree;
        /// <summary>
        /// Radius of the sphere around the clicked point searched for the next source; zero or less
        /// turns chaining off.
        /// </summary>
        public int HarvestMultipleRadius;
        /// <summary>
        /// Upper distance between the master's recorded target position and a candidate for a
        /// follower to harvest it autonomously.
        /// </summary>
        public int HarvestNearMasterRadius = 20;
        /// <summary>
        /// Upper distance between the actor's own recorded target position and a candidate, letting
        /// one command cover a cluster of sources.
        /// </summary>
        public int HarvestNearUserDirectedClickRadius = 40;
        public RuntimeAnimatorController TargetAnimationController;
        public string TargetAnimStateName;

        [Header("Town Increase Talents")]
        public TalentDefinition TownTalentForMoreLoot;
        public float LootMultiplierPerTownTalentRank = 0.1f;
        public InventoryItemType MultiplierLootType;

        [Header("Steam stats")]
        public AnalyticsService.SteamStat SteamStatIncremented = AnalyticsService.SteamStat.UNKNOWN;

        public override bool Test(GameObject actor, GameObject target, bool isAutonomous)
        {
            // Without a gatherable source there is no activity, durability or loot table to work
            // with.
            GatherableSourceComponent gatherableSource = target.GetComponent<GatherableSourceComponent>();
            if (gatherableSource == null)
            {
                return false;
            }

            // Make sure the actor is doing the correct profession
            if (!Utils.CanPerformActivity(actor, gatherableSource.ProfessionActivity))
            {
                return false;
            }

            // Make sure the user explictly directed this actor to do the activity if this is an autonomous move
            if (isAutonomous)
            {
                // Autonomous runs need a recorded user command for this asset near the candidate;
                // the target id is not compared, so nearby sources qualify.
                bool userDirected = false;

                // Check explicit history
                HistoryEntry history = HistoryTrackerComponent.GetLatestHistoryEntry(actor, HistoryType.User_Directed_Action);
                if (history != null && AssetPath.Equals(history.AssetPath))
                {
                    // Check to make sure we are not in the air and the history location and new location are not to far apart
                    Vector3 historyLocation = history.Location;
                    Vector3 newPosition = target.transform.position;
                    // Example: history at y 10.0 and radius 40; a target at y 10.3 and 35 units
                    // away passes, one at y 10.5 fails the height check.
                    if (Mathf.Abs(newPosition.y - historyLocation.y) < 0.4f && Vector3.Distance(historyLocation, newPosition) <= HarvestNearUserDirectedClickRadius)
                    {
                        userDirected = true;
                    }
                }
                else
                {
                    // Check master nearby history
                    GameObject master = ProfessionComponent.GetMaster(actor);
                    if (master != null)
                    {
                        HistoryEntry masterHistory = HistoryTrackerComponent.GetLatestHistoryEntry(master, HistoryType.User_Directed_Action);
                        if (masterHistory != null && AssetPath.Equals(masterHistory.AssetPath) && Vector3.Distance(masterHistory.Location, target.transform.position) <= HarvestNearMasterRadius)
                        {
                            userDirected = true;
                        }
                    }
                }

                if (!userDirected)
                {
                    return false;
                }
            }
            return true;
        }

        protected override Interaction CreateInteractionInstance()
        {
            return new HarvestGatherableFromSourceInteraction();
        }

        /// <summary>
        /// Without a configured talent the roll is left as rolled; otherwise the change is the
        /// per-rank multiplier times the town talent rank.
        /// </summary>
        public void ModifyLootRoll(Dictionary<CatalogInfo,int> lootDrops)
        {
            if (TownTalentForMoreLoot == null)
            {
                return;
            }

            float percentLootChange = LootMultiplierPerTownTalentRank * Services.Town.GetTownTalentRank(TownTalentForMoreLoot);
            Services.ObjectManager.ModifyLootRoll(lootDrops, percentLootChange, MultiplierLootType);
        }

        private class HarvestGatherableFromSourceInteraction : Interaction
        {
            /// <summary>
            /// Holds the target's animator only while it has the override controller; nulled when
            /// the target is destroyed so OnComplete skips it.
            /// </summary>
            private Animator mTargetAnimator;

            /// <summary>
            /// Clearing the latest user-directed entry on cancel also stops Test from accepting
            /// nearby sources autonomously afterwards.
            /// </summary>
            protected override void OnComplete()
            {
                // Clear the history if the user has cancelled the interaction so that the actor doesn't mindlessly go back and harvest the spot
                if (HasOneOfExitReason(ExitReason.USER_CANCELLED) && Actor != null)
                {
                    HistoryTrackerComponent historyTracker = Actor.GetComponent<HistoryTrackerComponent>();
                    if (historyTracker != null && historyTracker.TracksType(HistoryType.User_Directed_Action))
                    {
                        HistoryEntry entry = historyTracker.GetLatestEntry(HistoryType.User_Directed_Action);
                        if (entry != null && Definition.AssetPath.Equals(entry.AssetPath))
                        {
                            // We are the latest entry, clear it
                            historyTracker.ClearHistory(HistoryType.User_Directed_Action);
                        }
                    }
                }
                
                // The base completion runs before the target animator's controller is removed.
                base.OnComplete();
                if (mTargetAnimator != null)
                {
                    mTargetAnimator.runtimeAnimatorController = null;
                    mTargetAnimator = null;
                }
            }

            public override void OnQueued()
            {
                base.OnQueued();
                // Only track this history if was directed by the user
                if (Priority == InteractionPriority.USER_DIRECTED)
                {
                    HistoryTrackerComponent historyTracker = Actor.GetComponent<HistoryTrackerComponent>();
                    if (historyTracker != null && historyTracker.TracksType(HistoryType.User_Directed_Action))
                    {
                        // Stores the target's position; Test measures later autonomous candidates
                        // against it, so the first clicked source anchors the whole cluster.
                        HistoryEntry entry = new HistoryEntry();
                        entry.AssetPath = Definition.AssetPath;
                        entry.TargetId = Utils.GetObjectId(Target);
                        entry.Location = Target.transform.position;
                        entry.TimeStamp = Services.DateTime.GameTicksElapsed;
                        historyTracker.AddEntry(HistoryType.User_Directed_Action, entry);
                    }
                }
            }

            public override IEnumerator Run()
            {
                // Check for motive stress exit at start of interaction but abort if we started in a stress exit.
                bool startedInStressExit = ShouldStressExit();

                GatherableSourceComponent gatherable = Target.GetComponent<GatherableSourceComponent>();
                ProfessionActivity activity = gatherable.ProfessionActivity;
                float lootDropRadius = gatherable.LootDropRadius;

                // The actor only turns to face the target rather than routing to a slot; any exit
                // reason aborts before harvesting.
                yield return RouteTurnToFace(Target);
                if (HasAnyExitReason)
                {
                    yield break;
                }

                GameObject target = Target;
                // Captured before the loop because the target may be destroyed below and the final
                // loot still spawns here.
                Vector3 position = target.transform.position;
                GameObject firstInstantiated = null;

                HarvestGatherableFromSource harvestDef = (HarvestGatherableFromSource)Definition;

                if (harvestDef.TargetAnimationController != null)
                {
                    mTargetAnimator = Target.GetComponentInChildren<Animator>();
                    if (mTargetAnimator != null)
                    {
                        mTargetAnimator.runtimeAnimatorController = harvestDef.TargetAnimationController;
                    }
                }

                DurabilityComponent durability = Target.GetComponent<DurabilityComponent>();
                do
                {
                    if (mTargetAnimator != null)
                    {
                        mTargetAnimator.Play(harvestDef.TargetAnimStateName);
                    }

                    float mood = 1.0f + mActorMoodTrackerComponent.CurrentMoodBand.HasteModifier;
                    SetAnimFloat(Constants.AnimationSpeed, mood);
                    yield return PlayAnimation(harvestDef.AnimState);

                    // Durability drops before the loot check, so the cycle that reaches zero
                    // spawns no per-cycle loot. Example: durability 3 with per-loop rolls spawns
                    // loot on cycles one and two, then only the final roll after the loop.
                    durability.ChangeDurability(-1.0f);

                    ApplyMotiveChanges();

                    // Per-cycle loot is optional per source; when off, the only loot comes from
                    // the depletion branch.
                    if (gatherable.RollLootPerAnimationLoop && durability.Durability > 0.0f)
                    {
                        Dictionary<CatalogInfo, int> loot = gatherable.LootTable.RollLoot();
                        harvestDef.ModifyLootRoll(loot);
                        GameObject instantiatedLoot = LootComponent.SpawnLoot(loot, position, lootDropRadius);

                        if (firstInstantiated == null)
                        {
                            firstInstantiated = instantiatedLoot;
                        }
                    }

                    // Check to see if a stress exit is needed.
                    if (!startedInStressExit && ShouldStressExit())
                    {
                        AddExitReason(Interaction.ExitReason.MOTIVE_STRESS_EXIT);
                    }
                } while (durability.Durability > 0.0f && HasAnyExitReason == false);

                // Rolled once per run, whether the source was depleted or the loop ended on an
                // exit reason.
                mActorBuffComponent.RollForBuffs(harvestDef.OnGatherBuffs);

                // Depletion is handled even when an exit reason ended the last cycle, so a
                // finished source is always destroyed and pays out.
                if (durability.Durability <= 0.0f)
                {
                    GrantExperience(mActorProfessionComponent, gatherable.ExperienceGains, 1.0f);

                    // The loot is rolled before the target is destroyed, because the roll reads
                    // the target's loot table.
                    Dictionary<CatalogInfo, int> originalObjectLoot = gatherable.LootTable.RollLoot();
                    harvestDef.ModifyLootRoll(originalObjectLoot);

                    // The target is unlinked and the animator reference dropped before
                    // destruction, so completion code does not work on the destroyed object.
                    UnlinkTarget();
                    mTargetAnimator = null;
                    Utils.DestroyObjectSafe(target);

                    if (harvestDef.SteamStatIncremented != AnalyticsService.SteamStat.UNKNOWN)
                    {
                        Services.Analytics.IncrementStat(harvestDef.SteamStatIncremented);
                    }

                    // Spawns at the position captured before the loop.
                    GameObject instantiatedLoot = LootComponent.SpawnLoot(originalObjectLoot, position, lootDropRadius);

                    if (firstInstantiated == null)
                    {
                        firstInstantiated = instantiatedLoot;
                    }
                }

                // Exiting runs neither chain to another source nor push a gather continuation.
                if (HasAnyExitReason)
                {
                    yield break;
                }

                // Try to harvest more nearby
                int radius = harvestDef.HarvestMultipleRadius;
                // Searches around the clicked point rather than the finished target, so chaining
                // stays inside the area the user picked.
                GameObject harvestNext = GetNextObjectToHarvest(target, activity, radius);
                bool scheduledNextHarvest = false;
                if (harvestNext != null)
                {
                    // Keeps this run's priority and clicked point, so the next harvest searches
                    // the same area and passes the same priority on.
                    InteractionData comprehensiveData = new InteractionData(Actor, harvestNext, Data.Priority, Data.ClickedPoint);
                    // The full definition test must pass for the candidate before it is queued.
                    if (Definition.ComprehensiveTest(comprehensiveData))
                    {
                        InteractionQueueComponent actorQueue = Actor.GetComponent<InteractionQueueComponent>();
                        // AddNext reports whether the instance was placed; when it was not, the
                        // gather continuation below is pushed instead.
                        scheduledNextHarvest = actorQueue.AddNext(Definition.CreateAndSetupInstance(comprehensiveData), false);
                    }
                }

                // If we did not schedule this, then push the continuation
                if (!scheduledNextHarvest && firstInstantiated != null)
                {
                    // Gathering the spawned loot happens only when no further source was
                    // scheduled.
                    TryPushAsContinuation(GlobalGameData.Tuning.GatherItemInteraction2, firstInstantiated, Data.Priority);
                }
            }

            /// <summary>
            /// Returns the matching source within the radius of the clicked point that is nearest
            /// the actor, or null when none exists or the radius is zero or less.
            /// </summary>
            private GameObject GetNextObjectToHarvest(GameObject target, ProfessionActivity activity, int harvestMultipleRadius)
            {
                GameObject harvestNext = null;

                // Then look at the ones nearby the ground they clicked
                if (harvestMultipleRadius > 0)
                {
                    // Get all objects around the original spot to pick up in case there's more than we need to do this right away to improve user experience.
                    Collider[] colliders = Physics.OverlapSphere(Data.ClickedPoint, harvestMultipleRadius, LayersMasks.GameObject);
                    // Example: radius 5 seeds 15, so the first matching collider is always
                    // accepted and later ones only if nearer the actor.
                    float closestDistance = harvestMultipleRadius * 3; // Just want a number higher than the overlapsphere, don't care about accuracy because we're catching everything in the range anyway.
                    for (int i = 0; i < colliders.Length; ++i)
                    {
                        // See if it's another thing yielding the same loot, then add it to the list
                        GameObject other = colliders[i].gameObject;
                        GatherableSourceComponent gatherableOther = other.GetComponent<GatherableSourceComponent>();

                        // Skips the just-harvested target and anything that needs a different
                        // profession activity.
                        if(other != target && gatherableOther != null && gatherableOther.ProfessionActivity == activity)
                        {
                            float distanceFromActor = Vector3.Distance(other.transform.position, Actor.transform.position);

                            // Distance is measured from the actor, so the chained harvest picks
                            // the source with the shortest walk.
                            if (distanceFromActor < closestDistance)
                            {
                                harvestNext = other;
                                closestDistance = distanceFromActor;
                            }
                        }
                    }
                }
                return harvestNext;
            }
        }
    }
}
