/*
 * Gives a configurable social interaction two jobs: deciding whether it is offered, and applying
 * its result. Test filters in order: whether the pair has met, the actor's traits, the rules for
 * autonomous use, and finally relationship and mood ranges. The always-available traits can skip
 * only the relationship and mood ranges. While the social runs, IsTargetStillValid decides whether
 * the target may still take part. ExecuteSocialOutcome then rolls separate buff sets for actor and
 * target, chosen by whether the social succeeded.
 */
using Assets.Scripts.Animation;
using Assets.Scripts.Components;
using Assets.Scripts.Components.Buff;
using Assets.Scripts.Components.Interactions;
using Assets.Scripts.Components.Postures;
using Assets.Scripts.Components.Relationships;
using Assets.Scripts.Components.Stats;
using Assets.Scripts.Components.Trait;
using UnityEngine;
using static Assets.Scripts.Components.Relationships.RelationshipTuning;
using static Assets.Scripts.Components.Stats.MoodTuning;
using static Assets.Scripts.Service.FactionManager;

namespace Assets.Scripts.Interactions.AssetDefinitions
{
    public class BasicSocial : SocialA
    {
        public class BasicSocialInteraction : SocialA.SocialAInteraction
        {
            public override bool IsTargetStillValid(GameObject actor, GameObject target)
            {
                // The interaction the target is currently showing decides validity. Its priority
                // stays NONE when the target shows nothing.
                Interaction topTargetInt = target.GetComponent<InteractionQueueComponent>().CurrentVisibleInteraction;
                InteractionPriority interactionPriority = InteractionPriority.NONE;
                if (topTargetInt != null)
                {
                    interactionPriority = topTargetInt.Priority;
                    // If the target is already running the responder side this social pushed, the
                    // target counts as engaged and stays valid.
                    if (topTargetInt == mPushedInteractionB)
                    {
                        return true;
                    }
                }

                if (IsUserDirected)
                {
                    // A player-directed social only needs the target's current work to be no
                    // higher in priority than this one. Posture and trait checks are skipped.
                    return interactionPriority <= Priority;
                }

                Posture curPosture = PostureComponent.GetCurrentPosture(target);
                // An autonomous social needs a current posture that allows socials. No posture at
                // all fails.
                if (curPosture == null || !curPosture.AllowSocials)
                {
                    return false;
                }

                // A Socialite actor ignores whether the target can be interrupted and what
                // priority it is running. Other actors need both conditions.
                return mActorTraitComponent.HasTrait(TraitType.Socialite) || (Utils.CanBeInterruptedForSocials(target) && interactionPriority <= InteractionPriority.AUTONOMOUS_CONTINUATION);
            }


            protected override void ExecuteSocialOutcome(bool socialSuccess, RelChangeType relChange)
            {
                // Base outcome handling runs first. The buff rolls below are added on top of it.
                base.ExecuteSocialOutcome(socialSuccess, relChange);

                BasicSocial def = Definition as BasicSocial;
                BuffComponent targetBuffComp = Target.GetComponent<BuffComponent>();
                if (socialSuccess)
                {
                    // Success and rejection use different tables for each side, so both
                    // participants get buffs for the same outcome.
                    mActorBuffComponent.RollForBuffs(def.ActorSuccessBuffs);
                    targetBuffComp.RollForBuffs(def.TargetSuccessBuffs);
                }
                else
                {
                    mActorBuffComponent.RollForBuffs(def.ActorRejectBuffs);
                    targetBuffComp.RollForBuffs(def.TargetRejectBuffs);
                }

            }

            protected override AnimationEventId GetAnimationTriggerId()
            {
                return AnimationEventId.GENERIC_SOCIAL_TRIGGER;
            }
        }

        [Header("Availability")]
        public bool RequiresHasMet = true;
        /// <summary>
        /// Inclusive range on the relationship enum's integer value. It is skipped when the actor
        /// has an AlwaysAvailableForTraits trait.
        /// </summary>
        public RelationshipType MinRelationship = RelationshipType.Mortal_Enemy;
        public RelationshipType MaxRelationship = RelationshipType.Best_Friend;
        /// <summary>
        /// Inclusive mood range, checked only for autonomous use and only when the actor has a mood
        /// tracker.
        /// </summary>
        public MoodName AutonomousMinMood = MoodName.ReallyBad;
        public MoodName AutonomousMaxMood = MoodName.ReallyGood;

        [Tooltip("This social is specially made for these traits. if the user doesn't have a trait in this list, this social won't show up")]
        public TraitType[] OnlyAvailableForTraits;
        [Tooltip("These traits will always have this social available regardless of relationship level")]
        public TraitType[] AlwaysAvailableForTraits;
        public TraitType[] NeverAvailableForTraits;

        /// <summary>
        /// Traits that block this social only when it is chosen autonomously. Player-directed use
        /// ignores them.
        /// </summary>
        public TraitType[] NeverAvailableForAutonomous;

        [Header("Buffs")]
        public BuffIntPair[] ActorSuccessBuffs;

        public BuffIntPair[] ActorRejectBuffs;

        public BuffIntPair[] TargetSuccessBuffs;

        public BuffIntPair[] TargetRejectBuffs;

        protected override Interaction CreateInteractionInstance()
        {
            return new BasicSocialInteraction();
        }

        public override bool Test(GameObject actor, GameObject target, bool isAutonomous)
        {
            RelationshipType relType;
            bool hasMet = RelationshipComponent.HasMet(actor, target, out relType);

            if (RequiresHasMet != hasMet)
            {
                return false;
            }

            TraitComponent actorTraitComp = actor.GetComponent<CharacterInstanceComponent>().Traits;
            if (actorTraitComp == null)
            {
                return false;
            }

            // An empty or null list means no restriction. Otherwise the actor must have at least
            // one listed trait.
            if (OnlyAvailableForTraits != null && OnlyAvailableForTraits.Length > 0
                && !actorTraitComp.HasAnyTrait(OnlyAvailableForTraits))
            {
                return false;
            }

            if (actorTraitComp.HasAnyTrait(NeverAvailableForTraits))
            {
                return false;
            }

            if (isAutonomous)
            {
                // Socialites may start autonomous socials even on busy targets. Other actors need
                // a target that can be interrupted and is running at AUTONOMOUS_CONTINUATION
                // priority or lower.
                if (!actorTraitComp.HasTrait(TraitType.Socialite))
                {
                    if (!Utils.CanBeInterruptedForSocials(target) || Utils.GetRunningInteractionPriority(target) > Interaction.InteractionPriority.AUTONOMOUS_CONTINUATION)
                    {
                        return false;
                    }
                }

                if (actorTraitComp.HasAnyTrait(NeverAvailableForAutonomous))
                {
                    return false;
                }
            }


            bool matchSpecialOverride = false;
            if (AlwaysAvailableForTraits != null && AlwaysAvailableForTraits.Length > 0)
            {
                // A matching trait here skips both the relationship range and the mood range. It
                // does not skip the has-met, trait-ban or autonomy checks above.
                matchSpecialOverride = actorTraitComp.HasAnyTrait(AlwaysAvailableForTraits);
            }

            if (!matchSpecialOverride)
            {
                int relValue = (int)relType;
                // Both bounds are inclusive. With Min at 2 and Max at 5, relationships 2 through 5
                // pass and 6 fails.
                if (relValue < (int)MinRelationship || relValue > (int)MaxRelationship)
                {
                    return false;
                }

                if (isAutonomous)
                {
                    MoodTrackerComponent moodTracker = actor.GetComponent<MoodTrackerComponent>();
                    if (moodTracker != null)
                    {
                        MoodName curMoodName = moodTracker.CurrentMoodName;
                        if (curMoodName < AutonomousMinMood || curMoodName > AutonomousMaxMood)
                        {
                            return false;
                        }
                    }
                }
            }

            return true;
        }

    }
}
