/*
 * Sends an actor to a clicked point (offset by its group) and holds that spot, repeatedly asking
 * autonomy for an interaction that serves a required motive within a line of sight. Any
 * interaction autonomy returns is pushed as a continuation. While routing, the callback
 * ShouldContinueToDestination polls autonomy once the actor is within line of sight of the
 * destination and stops the route when it finds something. mChosenInteraction is shared between
 * that callback and Run. After arrival, Run cycles idle animations and polls again until autonomy
 * answers or an exit reason appears. For resumption, the interaction is rebuilt from the persisted
 * clicked point with the terrain as target.
 */
using System;
using System.Collections;
using Assets.Scripts.Animation;
using Assets.Scripts.Components;
using Assets.Scripts.Components.Autonomy;
using Assets.Scripts.Components.Headlines;
using Assets.Scripts.Components.Motives;
using Assets.Scripts.Components.Routing;
using Assets.Scripts.Service;
using UnityEngine;
using Random = UnityEngine.Random;
using RoutingReserve =  Assets.Scripts.Components.ReferenceListComponent.ReferenceType;

namespace Assets.Scripts.Interactions.AssetDefinitions
{
    public class DefendLocation : GoHere, IResumableCombatAction
    {
        /// <summary>
        /// Added to every autonomy request as a required motive, so only interactions serving this
        /// motive can be chosen.
        /// </summary>
        public Motive DefendMotive = Motive.FIGHT;
        /// <summary>
        /// Used both as the distance to the destination inside which the route callback starts
        /// polling autonomy and as the search radius passed to autonomy.
        /// </summary>
        public int LineOfSight = 40;
        /// <summary>
        /// If the actor is already this close to the destination, Run skips routing entirely.
        /// </summary>
        public float ReachedDestinationDistance = 5f;
        
        /// <summary>
        /// An index is drawn with Random.Range(0, Length), so this array needs at least one entry
        /// whenever the random-animation branch is taken.
        /// </summary>
        public OneShotAnimState[] DefendLoopAnims;

        /// <summary>
        /// Compared with Random.value using &lt;=, so 0.5 takes the buff-idle branch on about half
        /// the idle cycles.
        /// </summary>
        public float ChancePlayBuffIdle01 = 0.5f;

        protected override Interaction CreateInteractionInstance()
        {
            return new DefendLocationInteraction();
        }

        private class DefendLocationInteraction : GoHere.GoHereInteraction
        {
            private Interaction mChosenInteraction;
            private float mLineOfSightToUse = 10f;
            private Motive mMotive;

            private BuffComponent mActorBuffComp;

            public override IEnumerator Run()
            {
                DefendLocation def = Definition as DefendLocation;
                mLineOfSightToUse = def.LineOfSight;
                mMotive = def.DefendMotive;

                // Example: destination (10,0,0) and actor at (3,0,0) give a distance of 7, which
                // is more than the default 5, so the actor routes. An actor at (8,0,0) starts
                // idling immediately.
                if (Vector3.Distance(GroupOffset + Data.ClickedPoint, Actor.transform.position) > def.ReachedDestinationDistance)
                {
                    RouteToSingleDestinationWithCallback movingTargetPlanner = new RouteToSingleDestinationWithCallback();
                    movingTargetPlanner.SetDestination(GroupOffset + Data.ClickedPoint, ShouldContinueToDestination);

                    IsRouting = true;
                    yield return movingTargetPlanner.ExecuteRoute(this, mActorRoutingComponent, def.RoutingReserve);
                    IsRouting = false;

                    // failed route call back
                    if (mChosenInteraction != null && movingTargetPlanner.CancelledFromCallbackFailure)
                    {
                        ClearExitReasons();
                        TryPushAsContinuation(mChosenInteraction);
                        yield break;
                    }
                }
                
                HeadlineManagerComponent headlineMgr = Actor.GetComponent<HeadlineManagerComponent>();
                // Any interaction the callback found while the route was not cancelled that way is
                // discarded here, so the idle loop starts without a choice.
                mChosenInteraction = null;

                while (mChosenInteraction == null && !HasAnyExitReason)
                {
                    OneShotAnimState chosenAnimState = OneShotAnimState.Idle_Breathe;
                    // The buff-idle branch falls back to a random defend animation when the buff
                    // component offers no idle thought balloon.
                    if (Random.value <= def.ChancePlayBuffIdle01)
                    {
                        ThoughtBalloonComponent.ThoughtBalloonDefinition idleBuffed = mActorBuffComponent.GetBuffIdle();
                        if (idleBuffed != null)
                        {
                            if (headlineMgr != null && headlineMgr.ThoughtBalloon != null)
                            {
                                headlineMgr.ThoughtBalloon.ShowBalloon(idleBuffed);
                            }
                            
                            chosenAnimState = idleBuffed.LinkedBuffDef.IdleAnim;
                        }
                        else
                        {
                            int animIdx = Random.Range(0, def.DefendLoopAnims.Length);
                            chosenAnimState = def.DefendLoopAnims[animIdx];
                        }
                    }
                    else
                    {
                        int animIdx = Random.Range(0, def.DefendLoopAnims.Length);
                        chosenAnimState = def.DefendLoopAnims[animIdx];
                    }
                    
                    yield return PlayAnimation(chosenAnimState);

                    // The stress check runs before autonomy on each cycle. A stress exit ends the
                    // loop without polling, leaving mChosenInteraction null so nothing is pushed.
                    if (ShouldStressExit())
                    {
                        AddExitReason(ExitReason.MOTIVE_STRESS_EXIT);
                    }
                    else
                    {
                        mChosenInteraction = RunAutonomy();
                    }
                }

                // SUCCESS is added before the push, so this interaction finishes as successful
                // while the chosen one takes over.
                if (mChosenInteraction != null)
                {
                    AddExitReason(Interaction.ExitReason.SUCCESS);
                    TryPushAsContinuation(mChosenInteraction);
                }
            }

            private Interaction RunAutonomy()
            {
                // The request covers all of the actor's motive types within the line of sight,
                // requires the defend motive, skips logging and ignores the last clicked point.
                // The code here treats a null result as "nothing found".
                AutonomyRequestParameters param = new AutonomyRequestParameters(mActorMotiveComponent.GetMotiveTypes(), mLineOfSightToUse);
                param.ShouldLog = false;
                param.AddRequiredMotive(mMotive);
                param.AlsoCheckLastUserClickedPoint = false;
                
                return mActorAutonomyComponent.RunAutonomyForDesires(param, InteractionPriority.COMBAT_NONCRITICAL);
            }

            public bool ShouldContinueToDestination(GameObject router, Vector3 dest)
            {
                // Example with LineOfSight 40: a router 55 away from the destination continues
                // without polling, while one 30 away polls autonomy and stops the route if an
                // interaction comes back.
                if (Vector3.Distance(router.transform.position, dest) > mLineOfSightToUse)
                {
                    return true;
                }

                mChosenInteraction = RunAutonomy();
                if (mChosenInteraction != null)
                {
                    return false;
                }

                return true;
            }
        }

        public Interaction GetResumeInteraction(GameObject actor, PersistedInteractionData persistedInteractionData)
        {
            AutonomyComponent component = actor.GetComponent<AutonomyComponent>();
            // The resumed interaction relies on the autonomy component for its polling, so a
            // missing one is reported through Debug.Assert.
            Debug.Assert(component != null, "Autonomy component required to resume " + name + " for " + actor);

            // Only the clicked point is restored from persisted data. The target becomes the
            // terrain object and the priority is fixed at COMBAT_NONCRITICAL.
            InteractionData data = new InteractionData(actor, Services.Terrain.TerrainObject, Interaction.InteractionPriority.COMBAT_NONCRITICAL, persistedInteractionData.ClickedPoint);

            return CreateAndSetupInstance(data);
        }

        /// <summary>
        /// Every persisted defend action is resumed, whatever the actor or data.
        /// </summary>
        public bool ShouldResume(GameObject actor, PersistedInteractionData persistedInteractionData)
        {
            return true;
        }
    }
}
