/*
 * A debug action that teleports the actor straight to the clicked point through its
 * RoutingComponent, offered only to actors that have one. The actor/target overload does nothing.
 */
using Assets.Scripts.Components;
using UnityEngine;

namespace Assets.Scripts.Interactions.DebugDefinitions {
    public class Debug_TeleportHere : ImmediateInteractionDefinition {
        public override void RunImmediate(InteractionData data) {
            data.Actor.GetComponent<RoutingComponent>().Teleport(data.ClickedPoint);
        }

        public override void RunImmediate(GameObject actor, GameObject target) {
        }

        public override bool Test(GameObject actor, GameObject target) {
            return actor.GetComponent<RoutingComponent>() != null;
        }
    }
}
