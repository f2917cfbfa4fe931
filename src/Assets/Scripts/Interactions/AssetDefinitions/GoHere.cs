using System.Collections.Generic;
using Assets.Scripts.Components;
using Assets.Scripts.Service;
using UnityEngine;

namespace Assets.Scripts.Interactions.AssetDefinitions
{
    public class GoHere : InteractionAssetDefinition
    {
        public GameObject RouteDestinationVisualizer;
        private const float kDistanceBetweenGroupRouteActors = 1f;

        protected override Interaction CreateInteractionInstance()
        {
            return new GoHereInteraction();
        }

        public override bool Test(GameObject actor, GameObject target, bool isAutonomous)
        {
            return true;
        }

        public override void Queue(InteractionData data, bool cancelEqualOrLowerPriority = true)
        {
            InteractionQueueComponent queue = data.Actor.GetComponent<InteractionQueueComponent>();

            // It's possible that two of the same GoHere get queued up if player double clicks quick after a previous GoHere has finished.
            // So check if the actor is currently running this interaction, if so, just update the destination.
            GoHereInteraction runningGoHere = queue.RunningInteraction as GoHereInteraction;
            if (runningGoHere != null && runningGoHere.IsRouting && runningGoHere.Definition.Equals(this))
            {
                runningGoHere.UpdateDestination(data);
                queue.TriggerInteractionQueueChangedEvent();
                return;
            }

            // Otherwise, the actor wasn't already running this interaction, so add it to the queue.
            queue.Add(CreateAndSetupInstance(data), cancelEqualOrLowerPriority);
        }

        public override void Queue(List<InteractionData> datas, bool cancelEqualOrLowerPriority = true)
        {
            int numDatas = datas.Count;
            if(numDatas <= 0)
            {
                return;
            }

            // If there's more than one character in the route, they should be offset from each other slightly.
            Vector3 offsetDist = numDatas > 1 ? new Vector3(kDistanceBetweenGroupRouteActors, 0f, kDistanceBetweenGroupRouteActors) : Vector3.zero;
            int charIdx = 0;
            float offsetYAng = 360f / numDatas;

            foreach (var data in datas)
            {
                InteractionQueueComponent queue = data.Actor.GetComponent<InteractionQueueComponent>();
                GoHereInteraction runningGoHere = queue.RunningInteraction as GoHereInteraction;
                Quaternion targetYAngOffset = Quaternion.Euler(0f, charIdx * offsetYAng, 0f);

                // It's possible that two of the same GoHere get queued up if player double clicks quick after a previous GoHere has finished.
                // So check if the actor is currently running this interaction, if so, just update the destination.
                if (runningGoHere != null && runningGoHere.IsRouting && runningGoHere.Definition.Equals(this))
                {
                    runningGoHere.GroupOffset = targetYAngOffset * offsetDist;
                    runningGoHere.UpdateDestination(data);
                    queue.TriggerInteractionQueueChangedEvent();
                }
                // Otherwise, the actor wasn't already running this interaction, so add it to the queue.
                else
                {
                    GoHereInteraction goHereInstance = CreateAndSetupInstance(data) as GoHereInteraction;
                    goHereInstance.GroupOffset = targetYAngOffset * offsetDist;
                    queue.Add(goHereInstance, cancelEqualOrLowerPriority);
                }
                ++charIdx;
            }
        }

        public class GoHereInteraction : Interaction, IDisplayRouteDestination
        {
            public bool IsRouting;
            public Vector3 GroupOffset = Vector3.zero;
            private bool mCalculatedDestinationPos;
            protected Vector3 mDisplayedPos = Vector3.zero;

            public override System.Collections.IEnumerator Run()
            {
                PostureComponent postureComp = Actor.GetComponent<PostureComponent>();
                if (postureComp != null)
                {
                    RoutingComponent.WalkStyle postureWalkStyle = postureComp.CurrentPosture.GetGoHereWalkStyle();
                    if (postureWalkStyle != RoutingComponent.WalkStyle.ChooseBest)
                    {
                        RequestWalkStyle(postureWalkStyle);
                    }
                }

                IsRouting = true;
                yield return RouteToLocation(GroupOffset + Data.ClickedPoint);
                IsRouting = false;
            }

            protected override void OnComplete()
            {
                base.OnComplete();
                IsRouting = false;
            }

            public Vector3 GetRouteDestination()
            {
                if(!mCalculatedDestinationPos)
                {
                    mCalculatedDestinationPos = true;
                    CalculateDestinationPos();
                }
                return mDisplayedPos;
            }

            protected virtual void CalculateDestinationPos()
            {
                mDisplayedPos = GroupOffset + Data.ClickedPoint;
                RaycastHit hitInfo;
                if(Physics.Raycast(mDisplayedPos, Vector3.up, out hitInfo, 2f, Utils.LayersMasks.TerrainLevelModifier))
                {
                    mDisplayedPos = hitInfo.point;
                }
            }

            public GameObject GetDestinationDisplayPrefab()
            {
                return (Definition as GoHere).RouteDestinationVisualizer;
            }

            public bool ShouldDisplayRouteDestination()
            {
                return true;
            }

            public void UpdateDestination(InteractionData newData)
            {
                Data.UpdateClickedPoint(newData.ClickedPoint);
                mCalculatedDestinationPos = false;
                Vector3 newTargetPos = GroupOffset + newData.ClickedPoint;
                mActorRoutingComponent.UpdateDestinationWithoutCancellingRoute(newTargetPos);
            }

        }
    }
}
