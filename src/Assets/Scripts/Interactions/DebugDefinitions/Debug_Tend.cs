/*
 * A debug action that tends each dirt plot on the target farm that reports it can be tended, with
 * the actor as the tender. Test requires a FarmComponent whose own CanBeTended check passes.
 */
using Assets.Scripts.Components;
using Assets.Scripts.Components.Farm;
using UnityEngine;

namespace Assets.Scripts.Interactions.DebugDefinitions {
    public class Debug_Tend : ImmediateInteractionDefinition {
        public override void RunImmediate(GameObject actor, GameObject target) {
            var dirtPlots = target.GetComponent<FarmComponent>().DirtPlots;
            foreach (FarmDirtPlotComponent c in dirtPlots) {
                // Plots that can't be tended are skipped, and the rest are still tended.
                if (c.CanBeTended) {
                    c.Tend(actor);
                }
            }
        }

        public override bool Test(GameObject actor, GameObject target) {
            //Specifics: Cannot tend unless it is a farm and has plants that can be tended
            FarmComponent farmComp = target.GetComponent<FarmComponent>();
            if (farmComp == null) {
                return false;
            }
            if (farmComp.CanBeTended()) {
                return true;
            }
            return false;
        }
    }
}
