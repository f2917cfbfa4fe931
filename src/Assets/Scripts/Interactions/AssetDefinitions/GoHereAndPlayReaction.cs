/*
 * Variant of GoHere that stops short of the clicked point, can turn to face the camera, triggers
 * any scenario message for the actor and plays a one-shot reaction. Its Run replaces the base Run
 * and uses the configured walk style rather than the posture's. Its overridden destination
 * calculation supplies both the displayed marker position and the route point.
 */
using UnityEngine;
using System.Collections;
using Assets.Scripts.Components;
using Assets.Scripts.Animation;
using Assets.Scripts.Service;

namespace Assets.Scripts.Interactions.AssetDefinitions
{
    public class GoHereAndPlayReaction : GoHere
    {
        public bool TurnToFaceCameraOnReaction = true;
        public OneShotAnimState ReactionToPlay;
        public RoutingComponent.WalkStyle WalkStyleToUse;
        public float StopDistanceFromClickedPos = 15f;

        protected override Interaction CreateInteractionInstance()
        {
            return new GoHereAndPlayReactionInteraction();
        }

        public override bool Test(GameObject actor, GameObject target, bool isAutonomous)
        {
            return true;
        }

        private class GoHereAndPlayReactionInteraction : GoHere.GoHereInteraction
        {
            private Vector3 mRoutePoint;

            public override System.Collections.IEnumerator Run()
            {
                GoHereAndPlayReaction def = Definition as GoHereAndPlayReaction;

                RequestWalkStyle(def.WalkStyleToUse);
                IsRouting = true;
                // Called for its side effect: it runs CalculateDestinationPos at most once until
                // the destination is updated, which fills mRoutePoint before routing starts.
                GetRouteDestination();
                yield return RouteToLocation(mRoutePoint);
                IsRouting = false;


                if (def.TurnToFaceCameraOnReaction)
                {
                    mActorRoutingComponent.TurnToFace((Services.UI.MainCamera).gameObject);
                }

                // if there is some dialog for this action start it now
                ScenarioManager.IScenarioScheduler scheduler = Services.Scenarios.GetScheduler(Actor);
                // The null-conditional call means an actor without a scheduler simply gets no
                // message.
                scheduler?.TryTriggerScenarioMessage(Actor);

                if (def.ReactionToPlay != OneShotAnimState.None)
                {
                    yield return PlayAnimation(def.ReactionToPlay);
                }
            }

            protected override void CalculateDestinationPos()
            {
                mDisplayedPos = GroupOffset + Data.ClickedPoint;
                Vector3 dirFromClickedToActor = Actor.transform.position - mDisplayedPos;
                GoHereAndPlayReaction def = Definition as GoHereAndPlayReaction;
                // Example: actor at (0,0,0), clicked point (30,0,0), no group offset and a stop
                // distance of 15 give (15,0,0); an actor exactly on the point gives a zero
                // direction and no shift.
                mDisplayedPos += dirFromClickedToActor.normalized * def.StopDistanceFromClickedPos;
                // The route point is stored before the raycast, so only the displayed marker is
                // lifted onto a terrain-level surface within 2 units above.
                mRoutePoint = mDisplayedPos;
                RaycastHit hitInfo;
                if (Physics.Raycast(mDisplayedPos, Vector3.up, out hitInfo, 2f, Utils.LayersMasks.TerrainLevelModifier))
                {
                    mDisplayedPos = hitInfo.point;
                }
            }
        }
    }
}
