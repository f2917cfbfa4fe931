/*
 * Brings a flying flock member down to the ground. An actor that isn't flying is first put into
 * FlyingPosture and takes off. Run then searches for a routable landing point at or below a test
 * position, wandering between failed tries. The test position is near the target of the actor's
 * current visible interaction when that is another interaction, and the actor's own position
 * otherwise. An actor with health at or below zero gets the dying-on-ground posture and is moved
 * straight to the point. A living actor lands through the flock member, is polled once a second,
 * and has its posture popped at the end.
 */
using System.Collections;
using Assets.Scripts.Components;
using Assets.Scripts.Components.Grouping;
using Assets.Scripts.Components.Motives;
using Assets.Scripts.Components.Postures;
using Assets.Scripts.Service;
using UnityEngine;

namespace Assets.Scripts.Interactions.AssetDefinitions
{
    public class ExitFlyingPosture : InteractionAssetDefinition
    {
        public LandingSlotComponent.LandingTuning LandOnGroundTuning;

        /// <summary>
        /// Used both as the pause after a forced take-off and as the pause between failed landing
        /// searches.
        /// </summary>
        public float WaitSecondsIfFailToLand = 1f;
        public float DeathPostureWaitSeconds = 0.1f;
        /// <summary>
        /// Units per second in the dying fall: at 50 and a 0.02 s frame, the actor moves 1 unit per
        /// frame.
        /// </summary>
        public float FallToGroundSpeed = 50f;

        protected override Interaction CreateInteractionInstance()
        {
            return new ExitFlyingPostureInteraction();
        }

        public override bool Test(GameObject actor, GameObject target, bool isAutonomous)
        {
            return true;
        }


        private class ExitFlyingPostureInteraction : Interaction
        {
            private InteractionQueueComponent mActorInteractionQueue = null;
            
            public float WaitSecondsIfFailToLand { get; private set; }

            /// <summary>
            /// Aims the landing near where the next visible interaction happens. It falls back to
            /// the actor's own position when that interaction is this one, has no target, or no
            /// routable point lies within 10 units of its target.
            /// </summary>
            private Vector3 GetLandingTestPos()
            {
                if (mActorInteractionQueue.CurrentVisibleInteraction != this && mActorInteractionQueue.CurrentVisibleInteraction.Target != null)
                {
                    Vector3 pos = mActorInteractionQueue.CurrentVisibleInteraction.Target.transform.position;
                    if (TerrainService.GetClosestRoutablePosition(pos, 10f, out pos))
                    {
                        return pos;
                    }
                }

                return Actor.transform.position;
            }
            
            public override IEnumerator Run()
            {
                // Cached here because GetLandingTestPos and CheckIfShouldKeepLanding both read it.
                mActorInteractionQueue = Actor.GetComponent<InteractionQueueComponent>();

                var def = Definition as ExitFlyingPosture;
                var flockMember = Actor.GetComponent<FlockMemberComponent>();
                var postureComponent = Actor.GetComponent<PostureComponent>();

                // A grounded actor is first made to fly, so the landing below always starts from
                // flight.
                if (postureComponent.CurrentPostureType != PostureType.FLYING)
                {
                    var postureDef = postureComponent.GetDefForPosture(PostureType.FLYING);
                    postureComponent.SetPosture(new FlyingPosture(postureDef, Actor));
                    flockMember.TakeOff();
                    
                    yield return new WaitForSeconds(def.WaitSecondsIfFailToLand);
                }

                Vector3 landPos;
                // The test position is worked out again on each pass, so a change of visible
                // interaction moves the search. The loop ends on a found point or an exit reason.
                while (!TerrainService.GetClosestRoutablePositionAtOrBelow(GetLandingTestPos(), out landPos) && !HasAnyExitReason)
                {
                    flockMember.Wander(0f);
                    yield return new WaitForSeconds(def.WaitSecondsIfFailToLand);
                }

                if (HasAnyExitReason)
                {
                    yield break;
                }

                bool isDying = false;
                // A health value at or below zero takes the dying path instead of a normal
                // landing.
                if (mActorMotiveComponent.GetMotiveValue(Motive.HEALTH, 0f) <= 0f)
                {
                    isDying = true;

                    flockMember.Land();
                    var dyingOnGroundDef = postureComponent.GetDefForPosture(PostureType.DYING_ON_GROUND);
                    // The dying posture is set only if the actor has a definition for it and isn't
                    // already in it.
                    if (dyingOnGroundDef != null && postureComponent.CurrentPostureType != PostureType.DYING_ON_GROUND)
                    {
                        var idlePosture = new SimpleIdlePosture(dyingOnGroundDef, Actor, false);
                        postureComponent.SetPosture(idlePosture);
                        yield return new WaitForSeconds(def.DeathPostureWaitSeconds);
                    }
                }


                if (isDying)
                {
                    // The actor moves at most Time.deltaTime * FallToGroundSpeed per frame until
                    // it is within 0.5 units, then snaps exactly to the landing point.
                    while (Vector3.Distance(Actor.transform.position, landPos) > 0.5f)
                    {
                        Actor.transform.position = Vector3.MoveTowards(Actor.transform.position, landPos, Time.deltaTime * def.FallToGroundSpeed);

                        yield return null;
                    }

                    Actor.transform.position = landPos;
                }
                else
                {
                    flockMember.LandAtExactPosition(landPos, def.LandOnGroundTuning);
                    // Polled once a second until the flock member reports Landed. Each poll may
                    // abort the landing through CheckIfShouldKeepLanding.
                    while (flockMember.CurrentState != FlockMemberComponent.FlightState.Landed && !HasAnyExitReason)
                    {
                        yield return new WaitForSeconds(1f);
                        CheckIfShouldKeepLanding();
                    }
                }

                if (HasAnyExitReason)
                {
                    yield break;
                }

                // A dying actor keeps its dying posture, so only a living one pops back out of
                // flying.
                if (!isDying)
                {
                    postureComponent.PopPosture();
                }
            }

            /// <summary>
            /// If another interaction is now visible and no longer passes its Test, the landing is
            /// abandoned with TRANSITION_FAILED.
            /// </summary>
            private void CheckIfShouldKeepLanding()
            {
                if (mActorInteractionQueue.CurrentVisibleInteraction != this && !mActorInteractionQueue.CurrentVisibleInteraction.Test())
                {
                    AddExitReason(ExitReason.TRANSITION_FAILED);
                }
            }
        }
    }
}
