/*
 * Debug interaction that damages one dirt plot of a farm. RunImmediate damages the first plot, in
 * DirtPlots order, that reports CanBeDamaged, and Test passes only when such a plot exists.
 */
using Assets.Scripts.Components;
using Assets.Scripts.Components.Farm;
using UnityEngine;

namespace Assets.Scripts.Interactions.DebugDefinitions
{
    public class Debug_DamageFarmPlot : ImmediateInteractionDefinition
    {
        public override void RunImmediate(GameObject actor, GameObject target)
        {
            FarmComponent comp = target.GetComponent<FarmComponent>();
            foreach( FarmDirtPlotComponent dirtPlot in comp.DirtPlots)
            {
                if( dirtPlot.CanBeDamaged() )
                {
                    dirtPlot.SetDamaged(true);
                    // Returning here limits each run to a single plot; running it again damages
                    // the next eligible one.
                    return;
                }
            }
        }

        public override bool Test(GameObject actor, GameObject target)
        {
            FarmComponent comp = target.GetComponent<FarmComponent>();
            if (comp == null)
            {
                return false;
            }

            // A farm without a DirtPlots collection fails here rather than in the loop below.
            if (comp.DirtPlots == null)
            {
                return false;
            }

            foreach( FarmDirtPlotComponent dirtPlot in comp.DirtPlots)
            {
                if( dirtPlot.CanBeDamaged() )
                {
                    return true;
                }
            }

            return false;
        }
    }
}
