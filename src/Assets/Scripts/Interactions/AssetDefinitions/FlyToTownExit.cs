/*
 * Sends an actor flying to the level's exit point and destroys it once it climbs to a set height.
 * Run switches the actor to the flying posture and takes off if needed, then aims the flock member
 * at a point above the exit. Each loop frame, OnFlyLoop checks the actor's height and marks
 * success once the target height is reached.
 */
using System.Collections;
using System.Collections.Generic;
using Assets.Scripts.Animation;
using Assets.Scripts.Components;
using Assets.Scripts.Components.Grouping;
using Assets.Scripts.Components.Postures;
using Assets.Scripts.Service;
using UnityEngine;

namespace Assets.Scripts.Interactions.AssetDefinitions
{
    public class FlyToTownExit : InteractionAssetDefinition
    {
        public float DestroyHeight = 40f;
        public LandingSlotComponent.LandingTuning LandingTuning;

        protected override Interaction CreateInteractionInstance()
        {
            return new FlyToTownExitInteraction();
        }
        /// <summary>
        /// Always passes, so any actor and target are accepted.
        /// </summary>
        public override bool Test(GameObject actor, GameObject target, bool isAutonomous)
        {
            return true;
        }

        public class FlyToTownExitInteraction : Interaction
        {
            private FlyerRoutingComponent mFlyingRouter;
            private FlockMemberComponent mFlockChild;
            /// <summary>
            /// Height at which the run succeeds; Run overwrites it with the definition's
            /// DestroyHeight before OnFlyLoop reads it.
            /// </summary>
            private float mHeightToSuccess = 40f;
            public override void Setup(InteractionAssetDefinition definition, InteractionData data)
            {
                base.Setup(definition, data);
                // The run cannot be cancelled from its start.
                IsCancellable = false;
            }

            public override IEnumerator Run()
            {
                FlyToTownExit def = Definition as FlyToTownExit;
                mHeightToSuccess = def.DestroyHeight;

                bool tookOff = false;
                PostureComponent posture = Actor.GetComponent<PostureComponent>();
                // Only an actor that is not already flying gets a new flying posture and a
                // take-off with a one-second wait; an actor already flying goes straight to
                // routing.
                if (posture.CurrentPostureType != global::Assets.Scripts.Components.Postures.PostureType.FLYING)
                {
                    global::Assets.Scripts.Components.Postures.PostureAssetDefinition flyingDef = posture.GetDefForPosture(global::Assets.Scripts.Components.Postures.PostureType.FLYING);
                    FlyingPosture newPosture = new FlyingPosture(flyingDef, Actor);
                    posture.SetPosture(newPosture);
                    tookOff = true;
                }

                mFlyingRouter = Actor.GetComponent<FlyerRoutingComponent>();
                mFlockChild = Actor.GetComponent<FlockMemberComponent>();
                if (tookOff)
                {
                    // Take off for realsies.
                    mFlockChild.TakeOff();
                    yield return new WaitForSeconds(1f);
                }

                if (HasAnyExitReason)
                {
                    yield break;
                }

                Vector3 flyAwayPosition = Services.LevelTuning.ExitPoint.position;
                flyAwayPosition.y = mHeightToSuccess + 5f; // Fly a bit above the success height, to give us a few seconds in error-space if something goes wrong.
                // With DestroyHeight 40, the goal point is 45 units up above the exit, and success
                // comes at a height of 40.
                mFlockChild.LandAtExactPosition(flyAwayPosition, def.LandingTuning);

                // The loop ends on SUCCESS or HIGHER_PRIORITY_NEXT, and only success destroys the
                // actor.
                yield return DoLoop(-1,
                    ExitReason.SUCCESS | ExitReason.HIGHER_PRIORITY_NEXT,
                    OnFlyLoop,
                    LoopingAnimState.None,
                    2f);

                if (IsSuccess)
                {
                    Utils.DestroyObjectSafe(Actor);
                }
            }

            private void OnFlyLoop(float elapsedTime)
            {
                float height = Actor.transform.position.y;
                // Past half the success height, for example 20 of 40, the run is kept
                // uncancellable.
                if (height >= mHeightToSuccess / 2f)
                {
                    IsCancellable = false;
                }

                if (height >= mHeightToSuccess)
                {
                    AddExitReason(ExitReason.SUCCESS);
                }
            }
        }
    }
}
