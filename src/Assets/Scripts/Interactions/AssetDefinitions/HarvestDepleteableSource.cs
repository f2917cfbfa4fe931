/*
 * Runs a harvest on a source that has durability and keeps yielding loot after it is depleted.
 * Test needs a GatherableSourceComponent on the target and an actor able to perform its profession
 * activity. For autonomous requests it also needs a user-directed history entry for this asset and
 * this exact target, on the actor or its master. The nested interaction writes that entry when
 * queued at user-directed priority and clears it on user cancel, and ShouldResume and
 * GetResumeInteraction rely on the same entry. Run routes to a harvest slot and loops animation
 * cycles, each producing source loot or, once depleted, depleted-table loot, until strength-many
 * loot objects exist. It then pushes a gather continuation on the first loot object.
 */
using Assets.Scripts.Animation;
using Assets.Scripts.Components;
using Assets.Scripts.Components.Buff;
using Assets.Scripts.Components.Catalog;
using Assets.Scripts.Components.HistoryTracker;
using Assets.Scripts.Components.Interactions;
using Assets.Scripts.Components.Professions;
using Assets.Scripts.Components.Stats;
using Assets.Scripts.Service;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using static Utils;

namespace Assets.Scripts.Interactions.AssetDefinitions
{
    public class HarvestDepleteableSource : InteractionAssetDefinition, IResumableAction
    {
        /// <summary>
        /// Rolled once per run, after the harvest loop ends, even when the run is exiting with a
        /// reason.
        /// </summary>
        public BuffIntPair[] OnGatherBuffs;
        public OneShotAnimState AnimState = OneShotAnimState.ChopTree;
        /// <summary>
        /// Passed to RouteToSlot, so the actor walks to one of these slots on the target before
        /// harvesting.
        /// </summary>
        public SlotComponent.SlotName[] HarvestSlots;
        /// <summary>
        /// UNKNOWN keeps loot dropping at the target's own position; any other value drops it at
        /// that slot's world position.
        /// </summary>
        public SlotComponent.SlotName DropLootSlot;
        /// <summary>
        /// Rolled each cycle once the target's durability has reached zero, in place of the
        /// gatherable source's own loot.
        /// </summary>
        public LootDropsTable DepletedLootTable;
        /// <summary>
        /// Swapped onto the target's first child Animator for the run and removed again in
        /// OnComplete.
        /// </summary>
        public RuntimeAnimatorController TargetAnimationController;
        public string TargetAnimStateName;

        [Header("Town Increase Talents")]
        public TalentDefinition TownTalentForMoreLoot;
        /// <summary>
        /// Scaled by the town talent rank; for example rank 3 with 0.1 gives a 0.3 change passed to
        /// ModifyLootRoll.
        /// </summary>
        public float LootMultiplierPerTownTalentRank = 0.1f;
        public InventoryItemType MultiplierLootType;
        public override bool Test(GameObject actor, GameObject target, bool isAutonomous)
        {
            // Without a gatherable source there is no profession activity or loot to harvest, so
            // the target is rejected.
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
                // Autonomous runs are only allowed while a user command for this same asset and
                // target is still recorded.
                bool userDirected = false;
                long targetId = Utils.GetObjectId(target);
                // Check explicit history
                HistoryEntry history = HistoryTrackerComponent.GetLatestHistoryEntry(actor, HistoryType.User_Directed_Action);
                // Both the asset path and the object id must match, so a command to harvest a
                // different source of the same kind does not count.
                if (history != null && AssetPath.Equals(history.AssetPath) && history.TargetId == targetId)
                {
                    userDirected = true;
                }
                else
                {
                    // Check master nearby history
                    GameObject master = ProfessionComponent.GetMaster(actor);
                    if (master != null)
                    {
                        HistoryEntry masterHistory = HistoryTrackerComponent.GetLatestHistoryEntry(master, HistoryType.User_Directed_Action);
                        if (masterHistory != null && AssetPath.Equals(masterHistory.AssetPath) && masterHistory.TargetId == targetId)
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
            return new HarvestDepleteableSourceInteraction();
        }

        public Interaction GetResumeInteraction(GameObject actor, PersistedInteractionData persistedInteractionData)
        {
            AutonomyComponent autonomy = actor.GetComponent<AutonomyComponent>();
            // The resumed run is rebuilt at AUTONOMOUS_CONTINUATION priority from the persisted
            // target and clicked point, so OnQueued will not write a fresh history entry.
            InteractionData data = new InteractionData(actor, persistedInteractionData.Target, Interaction.InteractionPriority.AUTONOMOUS_CONTINUATION, persistedInteractionData.ClickedPoint);
            return CreateAndSetupInstance(data);
        }

        public bool ShouldResume(GameObject actor, PersistedInteractionData persistedInteractionData)
        {
            // Only resume the interaction if we still have the user directed intend
            if (persistedInteractionData != null && persistedInteractionData.Target != null)
            {
                HistoryEntry latestEntry = HistoryTrackerComponent.GetLatestHistoryEntry(actor, HistoryType.User_Directed_Action);
                // Only the asset path is checked here; Test, run as autonomous, then also checks
                // that the entry points at the persisted target.
                if (latestEntry != null && AssetPath.Equals(latestEntry.AssetPath))
                {
                    return Test(actor, persistedInteractionData.Target, true);
                }
            }

            return false;
        }

        public void ModifyLootRoll(Dictionary<CatalogInfo, int> lootDrops)
        {
            // Without a configured talent the roll is left as rolled.
            if (TownTalentForMoreLoot == null)
            {
                return;
            }

            float percentLootChange = LootMultiplierPerTownTalentRank * Services.Town.GetTownTalentRank(TownTalentForMoreLoot);
            Services.ObjectManager.ModifyLootRoll(lootDrops, percentLootChange, MultiplierLootType);
        }

        private class HarvestDepleteableSourceInteraction : Interaction
        {
            /// <summary>
            /// Set only when the definition supplies a controller; OnComplete uses it to strip that
            /// controller again.
            /// </summary>
            private Animator mTargetAnimator;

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

                // The base completion runs before the target animator is reset, so the override
                // controller stays in place through it.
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
                        // Records the target id and position, which Test and ShouldResume later
                        // compare against for autonomous and resumed runs.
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
                HarvestDepleteableSource harvestDef = (HarvestDepleteableSource)Definition;

                // Stops at once if routing ended with any exit reason, so no animation or loot
                // happens on a failed approach.
                yield return RouteToSlot(Target, harvestDef.HarvestSlots);
                if (HasAnyExitReason)
                {
                    yield break;
                }

                GameObject target = Target;
                Vector3 lootDropPosition = target.transform.position;
                // The drop position is fixed here and reused for every cycle unless the depleted
                // branch moves it.
                if (harvestDef.DropLootSlot != SlotComponent.SlotName.UNKNOWN)
                {
                    SlotComponent slots = Target.GetComponent<SlotComponent>();
                    lootDropPosition = slots.GetSlotWorldPosition(harvestDef.DropLootSlot);
                }

                GameObject firstInstantiated = null;
                if (harvestDef.TargetAnimationController != null)
                {
                    mTargetAnimator = Target.GetComponentInChildren<Animator>();
                    if (mTargetAnimator != null)
                    {
                        mTargetAnimator.runtimeAnimatorController = harvestDef.TargetAnimationController;
                    }
                }

                // The stat value is truncated to an int and caps how many loot objects this run
                // spawns; the do-while still runs at least one cycle when strength is zero or
                // less.
                int strength = (int)mActorStatComponent.GetStatValue(StatType.STRENGTH);
                int numSpawned = 0;
                DurabilityComponent durability = Target.GetComponent<DurabilityComponent>();
                do
                {
                    if (mTargetAnimator != null)
                    {
                        mTargetAnimator.Play(harvestDef.TargetAnimStateName);
                    }

                    // Example: a mood band with haste modifier 0.2 plays the harvest animation at
                    // speed 1.2.
                    float mood = 1.0f + mActorMoodTrackerComponent.CurrentMoodBand.HasteModifier;
                    SetAnimFloat(Constants.AnimationSpeed, mood);
                    yield return PlayAnimation(harvestDef.AnimState);
                    ApplyMotiveChanges();

                    GameObject instantiatedLoot = null;
                    // While durability remains, each cycle spends one point and rolls the source's
                    // own loot around the drop position.
                    if (durability.Durability > 0.0f)
                    {
                        durability.ChangeDurability(-1.0f);
                        instantiatedLoot = gatherable.RollAndInstantiateLoot(lootDropPosition, lootDropRadius);
                    }
                    else
                    {
                        Vector3 validLootPosition;
                        // The depleted loot needs a routable spot within 50 units; the found spot
                        // replaces the drop position for later cycles too, and if none is found
                        // this cycle spawns nothing.
                        if (TerrainService.GetClosestRoutablePosition(lootDropPosition, 50f, out validLootPosition))
                        {
                            lootDropPosition = validLootPosition;
                            // spawn more loot
                            Dictionary<CatalogInfo,int> loot = harvestDef.DepletedLootTable.RollLoot();
                            harvestDef.ModifyLootRoll(loot);
                            instantiatedLoot = LootComponent.SpawnLoot(loot, lootDropPosition, lootDropRadius);
                        }
                    }

                    // The passed item is considered the actual item if we are spawning multiple items
                    if (firstInstantiated == null)
                    {
                        // Captures the first loot object, which becomes the target of the gather
                        // continuation.
                        firstInstantiated = instantiatedLoot;
                    }

                    if (instantiatedLoot != null)
                    {
                        // Only cycles that produced a loot object count; example: strength 3 with
                        // one failed spawn needs four cycles.
                        ++numSpawned;
                    }

                    // Check to see if a stress exit is needed.
                    if (!startedInStressExit && ShouldStressExit())
                    {
                        // A run that began under motive stress never adds this exit reason, so it
                        // carries on until strength or another exit reason ends it.
                        AddExitReason(Interaction.ExitReason.MOTIVE_STRESS_EXIT);
                    }
                } while (numSpawned < strength && HasAnyExitReason == false);

                mActorBuffComponent.RollForBuffs(harvestDef.OnGatherBuffs);

                // Exiting runs skip the continuation, leaving any spawned loot on the ground.
                if (HasAnyExitReason)
                {
                    yield break;
                }

                if (firstInstantiated != null)
                {
                    // Runs at this run's priority, so a user-directed harvest chains into a
                    // user-directed gather.
                    TryPushAsContinuation(GlobalGameData.Tuning.GatherItemInteraction2, firstInstantiated, Data.Priority);
                }
            }
        }

    }
}
