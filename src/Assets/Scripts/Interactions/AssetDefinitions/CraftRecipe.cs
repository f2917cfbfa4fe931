/*
 * Defines a crafting interaction: the public definition decides whether an actor may craft a
 * requested recipe on a target, and the nested interaction does the work. Run routes the actor to
 * the target, checks the crafting queue, claims the target's CraftingComponent, then repeats a
 * timed loop whose per-tick callback adds scaled progress until the ability's craft time is
 * reached. Each success spawns the produced item, reports it to the crafting service and either
 * hands off to a gather continuation or starts another round while the craft stays requested. The
 * service's working count is raised once per round and lowered on success or in OnComplete,
 * tracked by one flag.
 */
namespace Assets.Scripts.Interactions.AssetDefinitions
{
    using System;
    using System.Collections;
    using Animation;
    using Assets.Scripts.Components;
    using Assets.Scripts.Components.Abilities.AssetDefinitions;
    using Assets.Scripts.Components.Interactions;
    using Assets.Scripts.Components.Postures;
    using Assets.Scripts.Components.Tuning;
    using Assets.Scripts.Service;
    using UnityEngine;

    /// <summary>
    /// Data-driven definition whose serialized fields tune routing, timing, feedback and the reward
    /// for one craft ability.
    /// </summary>
    [Serializable]
    public class CraftRecipe : InteractionAssetDefinition
    {
        [DataScriber(Optional = false, Tooltip = "The ability that describes the actual crafting to do.")]
        public CraftRecipeAbility CraftAbility;

        [DataScriber(Optional = false, Tooltip = "Where to route the actor to in order to craft.")]
        public SlotComponent.SlotName[] RoutingSlots;

        [DataScriber(Optional = true, Tooltip = "If specified, the animator controller to use on the crafting target. " +
                                                "Used for visual feedback for crafting.")]
        public RuntimeAnimatorController TargetAnimationController;

        [DataScriber(Optional = true, Tooltip = "if TRUE this interaction will push the 'gather' interaction as " +
                                                "a continuation upon success.")]
        public bool GatherCraftedItems;

        /// <summary>
        /// Only the smallest Value among traits the actor has is used, and only if below 1; with
        /// held values 0.8 and 0.6 the multiplier is 0.6, and a value of 1.2 is never chosen.
        /// </summary>
        [DataScriber(Optional = true, Tooltip = "If specified, the list of traits and a multiplier value for " +
                                                "crafting that should be applied and what trait it is based on. Multiple " +
                                                "payouts will be applied if multiple values are provided.")]
        public TraitFloatPair[] MinutesToCraftReductionByTrait;

        [DataScriber(Optional = true)]
        public Assets.Scripts.Components.Professions.TalentDefinition TalentForFasterCrafting;

        [DataScriber(Optional = false)]
        public LoopingAnimState CraftingAnim = LoopingAnimState.Forage;

        /// <summary>
        /// Radius passed to loot spawning around the actor's position when the item is produced.
        /// </summary>
        [DataScriber(Optional = false)]
        public int CraftSpawnRadius = 4;

        /// <summary>
        /// Each talent rank takes this fraction off the craft-minutes multiplier, so rank 3 at 0.10
        /// gives 0.7.
        /// </summary>
        public float TalentSpeedMultiplierPerRank = 0.10f;

        /// <summary>
        /// The ability name is localized first and then passed to the name's localization along
        /// with actor and target.
        /// </summary>
        public override string GetLocalizedName(InteractionData data)
        {
            return Localization.LocalizeString(
                Name,
                data.Actor,
                data.Target,
                Localization.LocalizeString(CraftAbility.Name));
        }

        public override Sprite GetIcon(InteractionData data)
        {
            return CraftAbility.Icon;
        }

        protected override Interaction CreateInteractionInstance()
        {
            return new CraftRecipeInteraction();
        }

        /// <summary>
        /// Checks run cheapest-first and stop at the first failure; user-directed requests skip the
        /// busy-target check, since Run replaces the target's current craft for them.
        /// </summary>
        public override bool Test(GameObject actor, GameObject target, bool isAutonomous)
        {
            // Crafting must be requested first.
            if (!Services.Crafting.IsCraftRequested(CraftAbility))
            {
                return false;
            }

            // Must meet the profession requirements.
            if (!CraftAbility.DoesActorMeetProfessionRequirement(actor))
            {
                return false;
            }

            // If it is an autonomous interaction, must not have target already crafting something else.
            if (isAutonomous)
            {
                CraftingComponent craftingComponent = target.GetComponent<CraftingComponent>();
                // A component with no current craft, or one already crafting this same ability,
                // still passes.
                if (craftingComponent != null
                    && craftingComponent.CurrentlyCrafting != null
                    && craftingComponent.CurrentlyCrafting != (AssetTuningDefinition)CraftAbility)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Runtime instance created per interaction; its fields hold state shared between Run, the
        /// loop callback and OnComplete.
        /// </summary>
        [Serializable]
        private class CraftRecipeInteraction : Interaction
        {
            /// <summary>
            /// Set only when the definition supplies a controller and the target has an Animator,
            /// so OnComplete knows to reset it.
            /// </summary>
            private Animator mTargetAnimator;
            /// <summary>
            /// True while this interaction holds one count in the crafting service's working total;
            /// every increment sets it and every decrement clears it so the count stays balanced.
            /// </summary>
            private bool mIncrementedCrafting;

            private CraftingComponent mCraftComp;
            private float mDefaultMinutesToCraft;
            private CraftRecipeAbility mCraftAbility;
            /// <summary>
            /// Inverse of the trait and talent multipliers, recomputed each round and applied to
            /// progress in OnCraftLoop.
            /// </summary>
            private float mMultipliers = 1;

            /// <summary>
            /// The working count is raised before routing so the service sees this worker even
            /// while it walks; if routing fails, OnComplete lowers it again.
            /// </summary>
            public override IEnumerator Run()
            {
                var def = (CraftRecipe)Definition;
                mCraftComp = Target.GetComponent<CraftingComponent>();
                mCraftAbility = def.CraftAbility;
                // Target progress in minutes; success is declared when the component's progress
                // reaches this value.
                mDefaultMinutesToCraft = mCraftAbility.HoursToCraft * 60;

                // Note that we're crafting this recipe.
                Services.Crafting.IncWorkingOnCraft(mCraftAbility);
                mIncrementedCrafting = true;

                // Go craft this.
                if (def.RoutingSlots != null && def.RoutingSlots.Length > 0)
                {
                    yield return RouteToSlot(Target, def.RoutingSlots);
                }
                else
                {
                    yield return RouteTurnToFace(Target);
                }

                // Routing can end with an exit reason, such as failing to reach the slot, in which
                // case nothing is started on the target.
                if (HasAnyExitReason)
                {
                    yield break;
                }

                // See if this is the appropriate crafting instance.
                CraftingManager.CraftQueueItem craftQueueItem = Services.Crafting.GetCraftQueueItem(mCraftAbility);
                // Fails when more workers are reported than repeats requested; with
                // RequestedRepeats 1 and a count of 2 this interaction gives up.
                if (craftQueueItem == null || craftQueueItem.BeingWorkedOnCount > craftQueueItem.RequestedRepeats)
                {
                    AddExitReason(ExitReason.GENERIC_FAILURE);
                    yield break;
                }

                // If a different ability is crafting on this object, it must be vaporized.
                if (mCraftComp.CurrentlyCrafting != (AssetTuningDefinition)mCraftAbility)
                {
                    // User-directed craft replaces whatever the target is doing; autonomous craft
                    // may only take an idle target.
                    if (Priority == InteractionPriority.USER_DIRECTED)
                    {
                        // The user picked this craft interaction, so we will stop the other and start this one.
                        mCraftComp.StartCrafting(mCraftAbility);
                    }
                    else
                    {
                        if (mCraftComp.CurrentlyCrafting == null)
                        {
                            // Previously complete, so we can start crafting this again.
                            mCraftComp.StartCrafting(mCraftAbility);
                        }
                        else
                        {
                            // in progress of some other ability, fail out
                            AddExitReason(ExitReason.GENERIC_FAILURE);
                            yield break;
                        }
                    }
                }

                // The loop is given twice the base minutes, leaving room for progress scaled down
                // by a slow mood or by multipliers.
                int minutesToCraft = Mathf.RoundToInt(mDefaultMinutesToCraft * 2);

                // Stops before animating or looping if the request was withdrawn during routing.
                bool shouldKeepCrafting = ShouldKeepCrafting(mCraftAbility);
                if (shouldKeepCrafting == false)
                {
                    yield break;
                }

                if (def.TargetAnimationController)
                {
                    mTargetAnimator = Target.GetComponent<Animator>();
                    if (mTargetAnimator != null)
                    {
                        mTargetAnimator.runtimeAnimatorController = def.TargetAnimationController;
                        mTargetAnimator.enabled = true;
                    }
                }

                do
                {
                    // With a trait multiplier of 0.5 and talent rank 2 at 0.10 (0.8), the product
                    // is 0.4 and progress is scaled by 2.5, so crafting finishes sooner.
                    mMultipliers = 1f / (GetTraitCraftMinutesMultiplier() *
                                         GetTalentCraftMinutesMultiplier());
                    yield return DoLoop(minutesToCraft, ExitReason.DEFAULT, OnCraftLoop, def.CraftingAnim);

                    GameObject craftedObject = null;
                    // The request may have been withdrawn during the loop; adding this reason
                    // makes the success branch below skip.
                    if (!Services.Crafting.IsCraftRequested(mCraftAbility))
                    {
                        AddExitReason(ExitReason.USER_CANCELLED);
                    }
                    if (IsSuccess)
                    {
                        // The item spawns around the actor, not the target, within the configured
                        // radius.
                        craftedObject = LootComponent.SpawnSingleLoot(
                            mCraftAbility.ProducedItem,
                            Actor.transform.position,
                            def.CraftSpawnRadius);

                        if (mCraftAbility.ProducedCount > 1 && craftedObject != null)
                        {
                            StackedGatherableComponent stackedGatherableComponent =
                                craftedObject.GetComponent<StackedGatherableComponent>();
                            if (stackedGatherableComponent != null)
                            {
                                // The warning only reports the shortfall; the stack change below
                                // is still requested with the full count.
                                if (stackedGatherableComponent.MaxStacks < mCraftAbility.ProducedCount)
                                {
                                    Debug.LogWarning("Unable to produce " + mCraftAbility.ProducedCount + " of " +
                                                     mCraftAbility.ProducedItem +
                                                     " at once because the max stacks is " +
                                                     stackedGatherableComponent.MaxStacks);
                                }
                                // Changes by the difference from the current stack size so the
                                // stack ends at ProducedCount; a spawn of 1 with ProducedCount 5
                                // adds 4.
                                stackedGatherableComponent.ChangeStacks(
                                    mCraftAbility.ProducedCount - stackedGatherableComponent.CurrentStacks);
                            }
                        }

                        // Flat experience bonus for finishing, on top of the per-tick experience
                        // granted in OnCraftLoop.
                        GrantActorExperience(1f);
                        Services.Crafting.OnCraftingDone(mCraftAbility, Actor, 1);
                        // Releases this round's working count and frees the component so the next
                        // round or another worker can claim it.
                        if (mIncrementedCrafting)
                        {
                            Services.Crafting.DecWorkingOnCraft(mCraftAbility);
                            if (mCraftComp != null)
                            {
                                mCraftComp.ClearCrafting();
                            }
                            mIncrementedCrafting = false;
                        }

                        // Clear exit reasons so we can continue retrying until there is enough
                        // ingredients.
                        ClearExitReasons();
                    }

                    // If the crafting is complete we need to stop crafting more.
                    if (def.GatherCraftedItems && craftedObject != null)
                    {
                        // Pick it up once done crafting.
                        shouldKeepCrafting = false;
                        // Gathering ends the loop here; the continuation keeps the priority of
                        // this interaction.
                        CarryPosture.PickUpCarryTarget(Actor, craftedObject);

                        // Since we are now going to gather the crafted items, push that in here.
                        TryPushAsContinuation(
                            GlobalGameData.Tuning.GatherItemInteraction2,
                            craftedObject,
                            Data.Priority);
                    }
                    else
                    {
                        // The request is rechecked so repeats stop once it is withdrawn; a new
                        // round re-raises the count and restarts the component only if the
                        // previous one was released.
                        shouldKeepCrafting = ShouldKeepCrafting(mCraftAbility);
                        if (shouldKeepCrafting && !mIncrementedCrafting)
                        {
                            Services.Crafting.IncWorkingOnCraft(mCraftAbility);
                            mIncrementedCrafting = true;
                            mCraftComp.StartCrafting(mCraftAbility);
                        }
                    }
                }
                while (shouldKeepCrafting && !HasAnyExitReason);
            }

            /// <summary>
            /// Returns 1 minus the per-rank reduction times the actor's talent rank, so rank 0
            /// gives 1 and leaves speed unchanged.
            /// </summary>
            private float GetTalentCraftMinutesMultiplier()
            {
                var def = (CraftRecipe)Definition;
                int talentRank = mActorProfessionComponent.GetTalentRank(def.TalentForFasterCrafting);
                return 1f - (def.TalentSpeedMultiplierPerRank * talentRank);
            }

            /// <summary>
            /// Called by DoLoop with elapsed minutes; adds progress and sets the exit reason that
            /// ends the loop.
            /// </summary>
            private void OnCraftLoop(float elapsedTime)
            {
                ApplyMotiveChanges();

                float haste = 1f;
                if (mActorMoodTrackerComponent != null && mActorMoodTrackerComponent.CurrentMoodBand != null)
                {
                    // The current mood band's HasteModifier is added to a base of 1, so a modifier
                    // of 0.2 gives 1.2 times progress.
                    haste += mActorMoodTrackerComponent.CurrentMoodBand.HasteModifier;
                }

                float progress = elapsedTime * haste;
                // Experience uses mood-scaled time before the trait and talent multipliers are
                // applied, so those multipliers speed crafting without changing the experience
                // earned.
                GrantActorExperience(progress);
                progress *= mMultipliers;
                mCraftComp.IncrementProgress(progress);

                // Stop crafting for whatever reason.
                var def = (CraftRecipe)Definition;
                if (!Services.Crafting.IsCraftRequested(def.CraftAbility))
                {
                    AddExitReason(ExitReason.USER_CANCELLED);
                    return;
                }

                // Cancellation is checked first, so a withdrawn request never reports success even
                // if progress is complete.
                if (mCraftComp.CurrentProgress >= mDefaultMinutesToCraft)
                {
                    AddExitReason(ExitReason.SUCCESS);
                }
            }

            /// <summary>
            /// Runs however the interaction ends; restores the target's Animator and releases any
            /// working count still held so the service's count does not leak.
            /// </summary>
            protected override void OnComplete()
            {
                if (mTargetAnimator != null)
                {
                    mTargetAnimator.runtimeAnimatorController = null;
                    mTargetAnimator.enabled = false;
                    mTargetAnimator = null;
                }

                if (mIncrementedCrafting)
                {
                    var craftRecipeDef = (CraftRecipe)Definition;
                    CraftRecipeAbility craftAbility = craftRecipeDef.CraftAbility;
                    Services.Crafting.DecWorkingOnCraft(craftAbility);
                    mIncrementedCrafting = false;
                }
            }

            /// <summary>
            /// Continuation depends only on whether the craft is still requested in the crafting
            /// service.
            /// </summary>
            private static bool ShouldKeepCrafting(CraftRecipeAbility craftAbility)
            {
                if (!Services.Crafting.IsCraftRequested(craftAbility))
                {
                    // Stop crafting for whatever reason.
                    return false;
                }

                return true;
            }

            /// <summary>
            /// Starts at 1 and keeps the lowest qualifying value, so several matching traits do not
            /// stack; no trait component or no list gives 1.
            /// </summary>
            private float GetTraitCraftMinutesMultiplier()
            {
                var def = (CraftRecipe)Definition;

                TraitComponent traitComponent = mActorTraitComponent;
                float multiplier = 1f;
                if (traitComponent != null && def.MinutesToCraftReductionByTrait != null)
                {
                    foreach (TraitFloatPair traitPayout in def.MinutesToCraftReductionByTrait)
                    {
                        if (traitComponent.HasTrait(traitPayout.Trait) && traitPayout.Value < multiplier)
                        {
                            multiplier = traitPayout.Value;
                        }
                    }
                }

                return multiplier;
            }
        }
    }
}
