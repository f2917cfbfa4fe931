/*
 * Makes a crow take off if it is not already flying, keeps it airborne for a random span, then
 * lands it and perches it on whatever object its flock member landed on. Run draws the flight
 * length, switches the posture and starts the flock take-off, then hands control to a loop. The
 * loop's per-tick callback, OnFlyLoop, adds elapsed time to a running total and adds a SUCCESS
 * exit reason once the drawn length is reached. The two duration fields are the only state Run and
 * OnFlyLoop share, and only a successful loop leads to the landing call.
 */
using System;
using System.Collections;
using Assets.Scripts.Animation;
using Assets.Scripts.Components;
using Assets.Scripts.Components.Grouping;
using Assets.Scripts.Components.Postures;
using UnityEngine;
using Random = UnityEngine.Random;

namespace Assets.Scripts.Interactions.AssetDefinitions
{
    public class CrowFlyAway : InteractionAssetDefinition
    {
        public float RadiusForFindingLocation = 80f;
        public float MinRadiusToGoSelf = 2f;
        public float MinRadiusToGoOther = 15f;
        /// <summary>
        /// Bounds for the flight length drawn in Run. Unity's float Random.Range can return either
        /// bound, so with the defaults a flight lasts anywhere from 15 to 60 inclusive.
        /// </summary>
        public float MinMinutesInAir = 15f;
        public float MaxMinutesInAir = 60f;

        protected override Interaction CreateInteractionInstance()
        {
            return new CrowFlyAwayInteraction();           
        }

        public override bool Test(GameObject actor, GameObject target, bool isAutonomous)
        {
            // Any actor and target pass, so availability is decided entirely outside this
            // definition.
            return true;
        }

        public class CrowFlyAwayInteraction : Interaction
        {
            
            private FlyerRoutingComponent mFlyingRouter;
            private FlockMemberComponent mFlockChild;
            /// <summary>
            /// Target flight length, drawn once at the start of Run and compared against
            /// mMinutesSpentFlying on every loop tick.
            /// </summary>
            private float mMinutesToFly;
            /// <summary>
            /// Running total of the elapsed time passed to OnFlyLoop. It starts at zero on a fresh
            /// instance and is never reset inside Run.
            /// </summary>
            private float mMinutesSpentFlying;
            public override IEnumerator Run()
            {
                CrowFlyAway definition = Definition as CrowFlyAway;
                float radius;
                if (Actor == Target)
                {
                    radius = definition.MinRadiusToGoSelf;
                }
                else
                {
                    radius = definition.MinRadiusToGoOther;
                }

                // With the defaults, a draw of 22.5 means OnFlyLoop adds SUCCESS on the first tick
                // where the accumulated time reaches 22.5.
                mMinutesToFly = Random.Range(definition.MinMinutesInAir, definition.MaxMinutesInAir);
                
                bool tookoff = false;
                PostureComponent postureComponent = Actor.GetComponent<PostureComponent>();
                // Only a crow that is not yet flying plays the cower animation and gets a new
                // posture. tookoff records that this path ran, so the flock take-off below happens
                // only for a crow that was just grounded.
                if (postureComponent.CurrentPostureType != PostureType.FLYING)
                {
                    //play anim and wait for them to complete
                    yield return PlayAnimation(OneShotAnimState.CowerInFear);
                    
                    //change our posture
                    PostureAssetDefinition flyingPostureDef = postureComponent.GetDefForPosture(PostureType.FLYING);
                    // A new FlyingPosture is built from the FLYING definition the posture
                    // component holds for this actor, then set as the current posture.
                    FlyingPosture flyingPosture = new FlyingPosture(flyingPostureDef, Actor);
                    postureComponent.SetPosture(flyingPosture);
                    tookoff = true;

                }

                mFlyingRouter = Actor.GetComponent<FlyerRoutingComponent>();

                // enter flying posture and get moving

                mFlockChild = Actor.GetComponent<FlockMemberComponent>();
                // A crow that was already airborne skips TakeOff and keeps whatever flight state
                // its flock member had.
                if (tookoff)
                    mFlockChild.TakeOff();

                // The loop has no looping animation. It ends through an exit reason, and OnFlyLoop
                // is the code here that adds SUCCESS.
                yield return DoLoop(-1, Interaction.ExitReason.DEFAULT, OnFlyLoop, LoopingAnimState.None, 2);

                // Landing in a spot happens only after a successful loop. A loop ended by any
                // other exit reason goes straight to the perch check without this call.
                if (IsSuccess)
                {
                    yield return mFlyingRouter.LandInLandingSpot();
                }

                // if the check is done, land again
                if (mFlockChild != null &&
                    mFlockChild.CurrentState == FlockMemberComponent.FlightState.Landed &&
                    postureComponent.CurrentPostureType == PostureType.FLYING &&
                    mFlockChild.LandingObject != null)
                {
                    
                    // land in a crappy chair
                    PerchedPosture perchedPosture = new PerchedPosture(postureComponent.GetDefForPosture(PostureType.SITTING_IN_CHAIR) as ObjectLinkedPostureAssetDefinition, Actor, mFlockChild.LandingObject, mFlockChild.LandingSlot, ReferenceListComponent.ReferenceType.GENERIC);
                    // The perch is built from the SITTING_IN_CHAIR definition cast to
                    // ObjectLinkedPostureAssetDefinition, using the landing object and slot chosen
                    // by the flock member. It is applied only when the crow has landed, is still
                    // in the flying posture and has an object to land on.
                    postureComponent.SetPosture(perchedPosture);
                }
                
            }
            
            private void OnFlyLoop(float elapsedTime)
            {
                mMinutesSpentFlying += elapsedTime;
                // For example, with mMinutesToFly at 20 and ticks of 2, 2, 2 and so on, the tenth
                // tick brings the total to 20 and SUCCESS is added.
                if (mMinutesSpentFlying >= mMinutesToFly)
                {
                    AddExitReason(Interaction.ExitReason.SUCCESS);
                }
            }
        }
    }
}
