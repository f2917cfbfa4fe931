/*
 * A debug action that spawns the fog-of-war unit prefab at the clicked point. It is offered only
 * when the base comprehensive test passes and the point is still in fog. The actor/target overload
 * does nothing.
 */
using Assets.Scripts.Service;
using UnityEngine;

namespace Assets.Scripts.Interactions.DebugDefinitions {
    public class Debug_RevealFog : ImmediateInteractionDefinition {
        public GameObject FogOfWarUnitPrefab;

        public override void RunImmediate(InteractionData data) {
            // Instantiated with identity rotation and no parent.
            Object.Instantiate(FogOfWarUnitPrefab, data.ClickedPoint, Quaternion.identity);
        }

        public override void RunImmediate(GameObject actor, GameObject target) {
        }

        public override bool Test(GameObject actor, GameObject target) {
            return true;
        }

        public override InteractionTestResult ComprehensiveTest(InteractionData data) {
            if (!base.ComprehensiveTest(data)) {
                return InteractionTestResult.sGenericFalse;
            }

            if (!Services.FogOfWar.IsInFog(data.ClickedPoint)) {
                return InteractionTestResult.sGenericFalse;
            }

            return InteractionTestResult.sGenericTrue;
        }
    }
}
