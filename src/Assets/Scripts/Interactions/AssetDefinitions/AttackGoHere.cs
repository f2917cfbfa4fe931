/*
 * Moves an actor toward a clicked point and, on the way or on arrival, asks autonomy for a
 * combat-noncritical interaction that serves the configured motive, then continues into it. The
 * route gets ShouldContinueToDestination as its callback. Each call may run autonomy and store the
 * result in mChosenInteraction, and a non-null result tells the route to stop. Run then pushes
 * that stored choice. If the actor instead stopped within 2 units of the destination, Run clears a
 * matching last user-queued record and runs autonomy once more. The resume methods rebuild the
 * move from the persisted clicked point while the actor is still far from it.
 */
using System.Collections;
using Assets.Scripts.Components;
using Assets.Scripts.Components.Autonomy;
using Assets.Scripts.Components.Combat;
using Assets.Scripts.Components.Motives;
using Assets.Scripts.Components.Routing;
using Assets.Scripts.Service;
using UnityEngine;

namespace Assets.Scripts.Interactions.AssetDefinitions {
    public class AttackGoHere : GoHere, IResumableCombatAction {
        /// <summary>
        /// Required motive for every autonomy request this move makes.
        /// </summary>
        public Motive GoHereMotive = Motive.FIGHT;

        /// <summary>
        /// Line-of-sight radius passed to each autonomy request.
        /// </summary>
        public float LineOfSightWhileAttackHere = 10f;
        /// <summary>
        /// Squared distance, so the default 25 means 5 units. ShouldResume compares it against
        /// sqrMagnitude.
        /// </summary>
        public float SqrDistanceFromDestinationForResume = 25f;
        /// <summary>
        /// Zero or below turns the gate off, so autonomy runs on every routing callback. A positive
        /// value skips autonomy while the router is farther than this from the destination.
        /// </summary>
        public float MaxDistanceFromDestToRunAutonomy = -1;

        class AttackGoHereInteraction : GoHereInteraction {
            float mLineOfSightToUse = 10f;

            Interaction mChosenInteraction = null;

            Motive mMotive;

            public override IEnumerator Run() {
                AttackGoHere def = Definition as AttackGoHere;

                mLineOfSightToUse = def.LineOfSightWhileAttackHere;

                mMotive = def.GoHereMotive;
                RouteToSingleDestinationWithCallback movingTargetPlanner = new RouteToSingleDestinationWithCallback();
                // GroupOffset is added to the clicked point. The same sum is kept in destination
                // for the 2-unit arrival check below.
                Vector3 destination = GroupOffset + Data.ClickedPoint;
                movingTargetPlanner.SetDestination(GroupOffset + Data.ClickedPoint, ShouldContinueToDestination);

                IsRouting = true;
                yield return movingTargetPlanner.ExecuteRoute(this, mActorRoutingComponent, def.RoutingReserve);
                IsRouting = false;

                //If we cancelled this, return a valid interaction from routing callback failure
                if (mChosenInteraction != null && movingTargetPlanner.CancelledFromCallbackFailure) {
                    ClearExitReasons();
                    TryPushAsContinuation(mChosenInteraction);
                } else if (Vector3.Distance(destination, Actor.transform.position) <= 2.0f) {
                    PersistedInteractionData lastUserInteraction = mActorAutonomyComponent.LastQueuedUserDirectedInteraction;
                    // The remembered user command is reset by passing null only when it is this
                    // same definition at this same point.
                    if (lastUserInteraction.Definition == def && lastUserInteraction.ClickedPoint == Data.ClickedPoint) {
                        mActorAutonomyComponent.OnUserQueuedInteraction(null);
                    }
                    TrySetChosenInteraction();
                    if (mChosenInteraction != null) {
                        ClearExitReasons();
                        TryPushAsContinuation(mChosenInteraction);
                    }
                }
            }

            /// <summary>
            /// Limits the request to the actor's motive types and the line-of-sight radius,
            /// requires mMotive, and turns off logging. The result, possibly null, overwrites any
            /// earlier choice in mChosenInteraction.
            /// </summary>
            void TrySetChosenInteraction() {
                AutonomyRequestParameters autoParams = new AutonomyRequestParameters(mActorMotiveComponent.GetMotiveTypes(), mLineOfSightToUse);
                autoParams.ShouldLog = false;
                autoParams.AddRequiredMotive(mMotive);
                autoParams.AlsoCheckLastUserClickedPoint = false; //Make sure we don't immediately re-run our last interaction. We need something new.
                mChosenInteraction = mActorAutonomyComponent.RunAutonomyForDesires(autoParams, Interaction.InteractionPriority.COMBAT_NONCRITICAL);
            }

            /// <summary>
            /// Routing callback. It returns true to keep moving. It returns false once autonomy has
            /// produced an interaction, which Run later picks up through
            /// CancelledFromCallbackFailure.
            /// </summary>
            public bool ShouldContinueToDestination(GameObject router, Vector3 dest) {

                AttackGoHere attackDef = Definition as AttackGoHere;

                if (attackDef.MaxDistanceFromDestToRunAutonomy > 0) {
                    if (Vector3.Distance(router.transform.position, dest) > attackDef.MaxDistanceFromDestToRunAutonomy) {
                        return true;
                    }
                }


                TrySetChosenInteraction();

                if (mChosenInteraction != null) {
                    return false;
                }
                return true;
            }
        }

        protected override Interaction CreateInteractionInstance() {
            return new AttackGoHereInteraction();
        }

        public override bool Test(GameObject actor, GameObject target, bool isAutonomous) {
            return true;
        }


        /// <summary>
        /// Rebuilds the move toward the persisted clicked point, with the terrain object as target
        /// and combat-noncritical priority.
        /// </summary>
        public Interaction GetResumeInteraction(GameObject actor, PersistedInteractionData persistedInteractionData) {
            InteractionData newData = new InteractionData(actor, Services.Terrain.TerrainObject, Interaction.InteractionPriority.COMBAT_NONCRITICAL, persistedInteractionData.ClickedPoint);
            return CreateAndSetupInstance(newData);
        }

        /// <summary>
        /// Compares against the last user-directed clicked point read from AutonomyComponent. With
        /// the default 25, an actor 6 units away resumes (36 &gt; 25) and one 4 units away does not
        /// (16 ≤ 25).
        /// </summary>
        public bool ShouldResume(GameObject actor, PersistedInteractionData persistedInteractionData) {
            AutonomyComponent autoComp = actor.GetComponent<AutonomyComponent>();
            if ((actor.transform.position - autoComp.LastQueuedUserDirectedInteraction.ClickedPoint).sqrMagnitude > SqrDistanceFromDestinationForResume) {
                return true;
            }

            return false;
        }
    }
}
