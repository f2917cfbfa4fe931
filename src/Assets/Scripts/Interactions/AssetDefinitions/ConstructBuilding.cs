/*
 * Lets a character build an object that has an IConstructableObject component. The target must be
 * constructible and not yet complete. Scoring prefers targets that are not in use and are already
 * partly built. A saved construction can be resumed at AUTONOMOUS_CONTINUATION priority after the
 * target is tested again. The interaction routes to a construction slot, fixes a talent-based
 * speed multiplier, then loops, adding progress until the building is complete or a stress exit
 * occurs.
 */
namespace Assets.Scripts.Interactions.AssetDefinitions
{
    using System;
    using System.Collections;
    using Animation;
    using Assets.Scripts.Components;
    using Assets.Scripts.Components.Abilities.AssetDefinitions;
    using Assets.Scripts.Components.Professions;
    using UnityEngine;

    [Serializable]
    public class ConstructBuilding : InteractionAssetDefinition, PlaceObjectAbility.IPushInteractionAfterPlacement, IResumableAction
    {
        /// <summary>
        /// GetScoreMultiplier returns this when the target is not in use and its completion exceeds
        /// PercentageBuiltThresholdForMultiplier. For example, 0.15 completed against 0.10 gives 2;
        /// otherwise the result is 1.
        /// </summary>
        public float AlreadyBuildingScoreMultiplier = 2f;
        public float PercentageBuiltThresholdForMultiplier = 0.10f;

        public TalentDefinition TalentForFasterBuilding;
        /// <summary>
        /// Each rank adds this to a base multiplier of 1, so rank 3 with 0.1 gives 1.3.
        /// </summary>
        public float TalentSpeedMultiplierPerRank = 0.1f;

        protected override Interaction CreateInteractionInstance()
        {
            return new ConstructBuildingInteraction();
        }

        public override bool Test(GameObject actor, GameObject target, bool isAutonomous)
        {
            IConstructableObject constructable = target.GetComponent<IConstructableObject>();
            if (constructable == null)
            {
                return false;
            }

            if (!constructable.CanBeConstructed)
            {
                return false;
            }

            if (constructable.IsConstructionComplete())
            {
                return false;
            }

            return true;
        }

        public override float GetScoreMultiplier(InteractionData data)
        {
            GameObject target = data.Target;
            // A ReferenceListComponent is added to the target if it has none, so the in-use check
            // always has a component to ask.
            ReferenceListComponent refList = Utils.GetOrAddComponent<ReferenceListComponent>(target);
            bool isInUse = refList.IsInUse();
            if (!isInUse)
            {
                IConstructableObject constructable = target.GetComponent<IConstructableObject>();
                if (constructable.PercentageCompleted > PercentageBuiltThresholdForMultiplier)
                {
                    return AlreadyBuildingScoreMultiplier;
                }
            }

            return 1;
        }

        public Interaction GetResumeInteraction(GameObject actor, PersistedInteractionData persistedInteractionData)
        {
            // Resume the ability
            AutonomyComponent autonomyComponent = actor.GetComponent<AutonomyComponent>();

            // Rebuilds the interaction from the saved target and clicked point, using
            // AUTONOMOUS_CONTINUATION priority.
            var data = new InteractionData(
                actor,
                persistedInteractionData.Target,
                Interaction.InteractionPriority.AUTONOMOUS_CONTINUATION,
                persistedInteractionData.ClickedPoint);

            return CreateAndSetupInstance(data);
        }

        /// <summary>
        /// See if we should try to resume the construction.
        /// </summary>
        public bool ShouldResume(GameObject actor, PersistedInteractionData persistedInteractionData)
        {
            GameObject target = persistedInteractionData.Target;
            if (target == null)
            {
                return false;
            }

            // The saved target is re-tested as a non-autonomous request. A building finished or
            // made unbuildable in the meantime is not resumed.
            if (!Test(actor, target, false))
            {
                return false;
            }

            return true;
        }

        [Serializable]
        private class ConstructBuildingInteraction : Interaction
        {
            private float mStaticBuildMultiplier = 1f;
            private bool mStartedInStressExit;

            public override IEnumerator Run()
            {
                IConstructableObject building = Target.GetComponent<IConstructableObject>();
                SlotComponent.SlotName[] routingSlots = building.GetConstructionRoutingSlots();
                // A missing slot list is only logged, and routing is still attempted.
                if (routingSlots == null || routingSlots.Length == 0)
                {
                    Debug.LogError("Building " + Target + " Has no routing slots tuned.");
                }

                yield return RouteToSlot(Target, routingSlots);
                if (HasAnyExitReason)
                {
                    yield break;
                }

                ConstructBuilding def = Definition as ConstructBuilding;
                int talentRank = mActorProfessionComponent.GetTalentRank(def.TalentForFasterBuilding);
                mStaticBuildMultiplier += talentRank * def.TalentSpeedMultiplierPerRank;

                // A stress exit is raised in the loop only if it was not already due when building
                // began. A character who starts stressed keeps building.
                mStartedInStressExit = ShouldStressExit();

                // Build at 2x speed where 1 progress == 1 game minute
                int totalMinutes = (int)(building.MinutesToConstruct * 2);
                yield return DoLoop(totalMinutes, ExitReason.DEFAULT, OnConstructLoop, LoopingAnimState.ConstructBuilding);
            }

            private void OnConstructLoop(float elapsedTime)
            {
                ApplyMotiveChanges();

                float haste = 1f;
                if (mActorMoodTrackerComponent != null && mActorMoodTrackerComponent.CurrentMoodBand != null)
                {
                    haste += mActorMoodTrackerComponent.CurrentMoodBand.HasteModifier;
                }

                IConstructableObject constructable = Target.GetComponent<IConstructableObject>();
                // For example, with elapsed time 1, a mood haste modifier of 0.2 and a multiplier
                // of 1.3, progress is 1 × 1.2 × 1.3 = 1.56. The same amount is granted as
                // experience.
                float progress = elapsedTime * haste * mStaticBuildMultiplier;
                constructable.IncrementProgress(progress);

                GrantActorExperience(progress);

                // Completion is checked first, so the final increment ends with SUCCESS even if
                // the character has also become stressed.
                if (constructable.IsConstructionComplete())
                {
                    AddExitReason(ExitReason.SUCCESS);
                }
                else if (!mStartedInStressExit && ShouldStressExit())
                {
                    AddExitReason(ExitReason.MOTIVE_STRESS_EXIT);
                }
            }
        }
    }
}
