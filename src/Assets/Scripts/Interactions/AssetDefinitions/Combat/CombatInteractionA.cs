/*
 * Abstract base for the attacking side of a two-character combat exchange. GetMeleeStopDistance
 * derives a stop distance from both characters' routing radii. The nested interaction's Run brings
 * the attacker within [GetMinRange, GetMaxRange] of its target, teleporting when closer than 2
 * units and chasing otherwise. It may then push a paired SocialB reaction onto the target's queue
 * and wait until that reaction is ready or times out. Next it plays the attack animation, plus the
 * target's reaction animation when one is ready, and reports attack start and end through
 * OnAnimationEvent. Subclasses supply ranges, animations, triggers, validity and hooks through the
 * abstract members, and may override the response and chase checks.
 */
using System;
using System.Collections;
using Assets.Scripts.Animation;
using Assets.Scripts.Components;
using Assets.Scripts.Components.Equipment;
using Assets.Scripts.Components.Interactions;
using Assets.Scripts.Components.Motives;
using Assets.Scripts.Components.Professions;
using Assets.Scripts.Components.Routing;
using Assets.Scripts.Interactions.CustomYields;
using Assets.Scripts.Service;
using UnityEngine;


namespace Assets.Scripts.Interactions.AssetDefinitions
{
    public abstract class CombatInteractionA : InteractionAssetDefinition
    {
        /// <summary>
        /// 2.0 is the gap added to each routing radius and also the distance below which Run
        /// teleports instead of routing. 1.5 is the fallback for a character that has no
        /// RoutingComponent.
        /// </summary>
        public const float kDistanceBetweenEnemies = 2.0f;
        public const float kDefaultStopDistance = 1.5f;

        /// <summary>
        /// Chase limit, measured from the attacker's start position, for actors with no leash below
        /// user-directed priority. The 0.5 is slack before the reacting target bothers to route.
        /// </summary>
        public const float kMaxChaseDistanceWithoutLeash = 150f;
        public const float kDistanceBStopAddition = 0.5f;

        public SocialB CombatBDefinition;
        /// <summary>
        /// Converted to game ticks at 60000 per minute when the wait begins.
        /// </summary>
        public int WaitForResponseTimeOutMinutes = 5;
        public float AutonomyDistanceLimit = 30.0f;
        public float AutonomyYDifferenceLimit = 0.5f;

        public float AttackCooldownInRLSeconds = 1.0f;

        protected CombatInteractionA()
        {
        }

        /// <summary>
        /// Each side contributes its routing radius + 2, or 1.5 with no RoutingComponent, and the
        /// larger value wins. For example, a target radius of 0.5 and an actor without routing give
        /// max(1.5, 2.5) = 2.5.
        /// </summary>
        public static float GetMeleeStopDistance(GameObject actor, GameObject target)
        {
            float defendStoppingDistance = kDefaultStopDistance;
            float attackStoppingDistance = kDefaultStopDistance;

            var targetRouting = target.GetComponent<RoutingComponent>();
            if (targetRouting != null)
            {
                defendStoppingDistance = targetRouting.Radius + kDistanceBetweenEnemies;
            }

            var actorRouting = actor.GetComponent<RoutingComponent>();
            if (actorRouting != null)
            {
                attackStoppingDistance = actorRouting.Radius + kDistanceBetweenEnemies;
            }

            return Mathf.Max(attackStoppingDistance, defendStoppingDistance);
        }

        public abstract class CombatInteractionAInteraction : Interaction
        {
            protected InteractionQueueComponent mTargetInteractionQueue;
            /// <summary>
            /// Null when no reaction was pushed, the target queue refused it, or the wait timed
            /// out. Later steps check for null before using it.
            /// </summary>
            protected SocialB.SocialBInteraction mPushedInteractionB;

            protected Vector3 mActorStartPos = Vector3.zero;

            /// <summary>
            /// Absolute game-tick deadline for the reaction to become ready. It is set only when a
            /// reaction is about to be pushed.
            /// </summary>
            protected long mTimeOutTime;

            protected bool mAllowBump;
            /// <summary>
            /// Makes the turn and weapon reveal happen once per interaction, even though several
            /// Run branches call EnsureFacingAndWeaponsOut.
            /// </summary>
            private bool mTurnedToFaceTarget;

            /// <summary>
            /// Serves as the WaitUntil predicate. When the reaction is past its deadline, it is
            /// delinked and cleared, and the method still returns true so the attack goes ahead
            /// unanswered.
            /// </summary>
            public bool IsTargetInteractionBReady()
            {
                if (mPushedInteractionB.IsReady)
                {
                    return true;
                }

                if (Services.DateTime.GameTicksElapsed > mTimeOutTime)
                {
                    mPushedInteractionB.DeLink();
                    mPushedInteractionB = null;
                    return true;
                }

                return false;
            }

            private void EnsureFacingAndWeaponsOut()
            {
                // HACK - Assume that at least one of our three attacks is a melee attack and that
                //        we would always turn and face the other character.
                if (mTurnedToFaceTarget)
                {
                    return;
                }

                mActorRoutingComponent.TurnToFace(Target);
                mTurnedToFaceTarget = true;

                var eqComp = Actor.GetComponent<EquipmentRendererComponent>();
                if (eqComp != null)
                {
                    eqComp.SetMainHandVisibility(true);
                }
            }

            public override IEnumerator Run()
            {
                // Recorded before any routing, so ShouldKeepChasingTarget measures chase distance
                // from where the attack began.
                mActorStartPos = Actor.transform.position;

                // Enter combat posture first to make sure our cat is alert and ready.
                if (ShouldEnterCombatPosture(Actor, false))
                {
                    // Some animations were dependent on attack start
                    // triggers to be setup before we started playing
                    // animataions. This prevents that from being a problem.
                    yield return new WaitForNextTick();
                }

                // Runs before the ranges are read, because a subclass can compute them here.
                // Combat_Abduct stores its melee stop distance in OnStartRun.
                OnStartRun();

                float minRange = GetMinRange();
                float maxRange = GetMaxRange();

                CombatInteractionA def = Definition as CombatInteractionA;

                if (Actor != Target)
                {
                    float distance = Vector3.Distance(Actor.transform.position, Target.transform.position);
                    // Out of range in either direction means repositioning. In range, Run only
                    // waits a tick and faces the target.
                    if (distance < minRange || distance > maxRange)
                    {
                        // Target gets too close for us to use
                        // routing. As a stop gap, just teleport you a
                        // bit away.
                        if (distance < kDistanceBetweenEnemies)
                        {
                            yield return new WaitForNextTick();
                            EnsureFacingAndWeaponsOut();
                            // The point is 2 units from the target, opposite the actor's forward
                            // direction. With the actor facing the target, that puts it back on
                            // its own side of the target.
                            var teleportPos = -Actor.transform.forward * 2.0f + Target.transform.position;
                            mActorRoutingComponent.Teleport(teleportPos);
                        }
                        else
                        {
                            var destiPlanner = new RouteToMovingDestinationPlanner();
                            destiPlanner.SetCheckDestinationInterval(0.5f);
                            // For example, maxRange 3 gives min(8, 15) = 8, and maxRange 12 is
                            // capped at 15.
                            float maxRouteDistance = Mathf.Min(maxRange + 5f, 15f);
                            WeaponComponent weaponComp = EquipmentRendererComponent.GetWeapon(Actor);
                            // Weapons with a ranged attack distance also have the planner check
                            // the Y position.
                            if (weaponComp != null && weaponComp.Tuning.HasRangedAttackDistance())
                            {
                                destiPlanner.SetCheckYPosition(true);
                            }
                            // ShouldKeepChasingTarget is passed as the chase's continue check, so
                            // a leash, a distance limit or subclass validity can end the pursuit.
                            destiPlanner.ChaseDestination(Target, minRange, maxRange, maxRouteDistance, ShouldKeepChasingTarget, null, 0f, 360 * Mathf.Deg2Rad);
                            yield return destiPlanner.ExecuteRoute(this, mActorRoutingComponent, def.RoutingReserve);
                        }
                    }
                    else
                    {
                        yield return new WaitForNextTick();
                        EnsureFacingAndWeaponsOut();
                    }
                }

                if (HasAnyExitReason)
                {
                    yield break;
                }

                // Raised to COMBAT for the strike itself and lowered to COMBAT_NONCRITICAL once
                // the animations finish.
                mRunPriority = InteractionPriority.COMBAT;

                OnArrivedAtTarget();

                // Start an asynchronous interaction on the target to play a reaction movement
                mTargetInteractionQueue = Target.GetComponent<InteractionQueueComponent>();

                if (CanTargetRespond())
                {
                    if (WillTargetRespond())
                    {
                        // For example, 5 minutes gives a deadline 300000 ticks from now.
                        mTimeOutTime = Services.DateTime.GameTicksElapsed + def.WaitForResponseTimeOutMinutes * 60000L;

                        if (mTargetInteractionQueue != null)
                        {
                            SetupInteractionB();
                            mPushedInteractionB.Link(this);
                            // A refused push clears the field, so the rest of Run treats the
                            // target as having no reaction.
                            if (!mTargetInteractionQueue.AddNext(mPushedInteractionB))
                            {
                                mPushedInteractionB = null;
                            }
                        }
                    }
                }

                EnsureFacingAndWeaponsOut();

                if (mPushedInteractionB != null)
                {
                    yield return new WaitUntil(IsTargetInteractionBReady);
                }
                yield return new WaitForNextTick();

                // Attack start is reported directly, before any animation callbacks are
                // registered, so subclasses receive it even with no triggers.
                OnAnimationEvent(AnimationEventId.MainHand_AttackStart);

                // Register Animation event callbacks for both our animation and theirs
                AnimationEventId[] animTriggers = GetAnimTriggers();
                if (animTriggers != null)
                {
                    foreach (AnimationEventId eventId in animTriggers)
                    {
                        AddAnimationCallback(eventId, OnAnimationEvent);
                    }
                }

                if (HasAnyExitReason)
                {
                    yield break;
                }

                // The reaction animation plays only when a reaction is ready, and a subclass can
                // return None to skip it.
                if (mPushedInteractionB != null && mPushedInteractionB.IsReady)
                {
                    OneShotAnimState BanimState = GetBAnimationState();
                    if (BanimState != OneShotAnimState.None)
                    {
                        mPushedInteractionB.PlayAnimationNoYield(BanimState);
                    }
                }


                yield return PlayAnimation(GetAAnimationState());

                // Called after the attacker's animation has finished, and before attack end is
                // reported.
                OnCombatActionEnd();

                OnAnimationEvent(AnimationEventId.MainHand_AttackEnd);

                // Complete the target's reaction to being punched
                if (mPushedInteractionB != null)
                {
                    // Lets the target's reaction finish now that the attack is over.
                    mPushedInteractionB.OnMasterSuccess();
                }
                mRunPriority = InteractionPriority.COMBAT_NONCRITICAL;
                yield return new WaitForNextTick();
            }

            protected virtual void SetupInteractionB()
            {
                CombatInteractionA def = Definition as CombatInteractionA;

                InteractionPriority combatBPriority = GetCombatBPriority();
                InteractionData data = new InteractionData(Target, Actor, combatBPriority);
                mPushedInteractionB = def.CombatBDefinition.CreateAndSetupInstance(data) as SocialB.SocialBInteraction;

                // Only a target that can fight gets a stop distance and may route. It routes only
                // if it is farther than the stop distance + 0.5. For example, with stop 2.5 a
                // target 3.1 away routes and one 2.9 away stays.
                if (Utils.CanPerformActivity(Target, ProfessionActivity.Fight))
                {
                    float targetStoppingDistance = GetBStopDistance();
                    mPushedInteractionB.SetRouteStoppingDistance(targetStoppingDistance);

                    float distanceFromTargetToActor = Vector3.Distance(Actor.transform.position, Target.transform.position);
                    mPushedInteractionB.ShouldRoute = distanceFromTargetToActor > targetStoppingDistance + kDistanceBStopAddition;
                }
            }

            protected virtual InteractionPriority GetCombatBPriority()
            {
                return InteractionPriority.COMBAT_NONCRITICAL;
            }

            /// <summary>
            /// A fight-capable target can always respond. Any other target responds only if its
            /// queue exists and shows no current interaction. A non-fighter with no queue returns
            /// false.
            /// </summary>
            protected virtual bool CanTargetRespond()
            {
                if (Utils.CanPerformActivity(Target, ProfessionActivity.Fight))
                {
                    return true;
                }

                if (mTargetInteractionQueue != null && mTargetInteractionQueue.CurrentVisibleInteraction == null)
                {
                    return true;
                }

                return false;
            }

            protected virtual bool WillTargetRespond()
            {
                InteractionPriority combatCPriority = InteractionPriority.COMBAT_NONCRITICAL;

                if (mTargetInteractionQueue != null)
                {
                    // If the target is not available and the interaction attacking them has a lower priority, they will not respond
                    if (mTargetInteractionQueue.CurrentVisibleInteraction != null && mTargetInteractionQueue.CurrentVisibleInteraction.Priority >= combatCPriority)
                    {
                        return false;
                    }

                    // All other cases, the target will respond to our attack
                    return true;
                }

                // With no queue this returns true, but Run still pushes nothing, because it checks
                // the queue for null first.
                return true;
            }

            // Aggregated interface methods
            protected abstract void OnStartRun();
            protected abstract float GetMinRange();
            protected abstract float GetMaxRange();
            protected abstract float GetBStopDistance();

            protected abstract void OnArrivedAtTarget();
            protected abstract void OnCombatActionEnd();
            protected abstract OneShotAnimState GetBAnimationState();
            protected abstract OneShotAnimState GetAAnimationState();
            protected abstract bool ShouldEnterCombatPosture(GameObject character, bool countStalkingAsCombat);
            protected abstract AnimationEventId[] GetAnimTriggers();

            /// <summary>
            /// When the attacker has a leash, the leash check replaces the start-position distance
            /// check. For example, at priority below USER_DIRECTED with no leash, a target 160
            /// units from the start ends the chase. Otherwise IsTargetStillValid decides.
            /// </summary>
            protected virtual bool ShouldKeepChasingTarget(GameObject actor, GameObject target)
            {
                Vector3 targetPosition = target.transform.position;

                LeashComponent leash = actor.GetComponent<LeashComponent>();
                if (leash != null)
                {
                    // If the target is too far away from my leash, consider it invalid
                    if (leash.IsTooFarFromLeash(target.transform.position))
                    {
                        return false;
                    }
                }
                else
                {
                    // otherwise, only keep chasing if their working in player autonomy.
                    if (Priority < InteractionPriority.USER_DIRECTED && Vector3.Distance(targetPosition, mActorStartPos) > kMaxChaseDistanceWithoutLeash)
                    {
                        return false;
                    }
                }

                return IsTargetStillValid(actor, target);
            }

            /// <summary>
            /// Subclass rule for whether the target is still a legal victim. The base calls it from
            /// ShouldKeepChasingTarget.
            /// </summary>
            public abstract bool IsTargetStillValid(GameObject actor, GameObject target);

            /// <summary>
            /// Receives the directly reported attack start and end, plus every event registered
            /// from GetAnimTriggers.
            /// </summary>
            protected abstract void OnAnimationEvent(AnimationEventId eventId);
        }
    }
}
