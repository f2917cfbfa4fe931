/*
 * Debug interaction for an IConstructableObject on the target whose construction is not yet
 * complete.
 */
using Assets.Scripts.Components;
using UnityEngine;

namespace Assets.Scripts.Interactions.DebugDefinitions
{
    public class Debug_FinishConstruction : ImmediateInteractionDefinition
    {
        public override void RunImmediate(GameObject actor, GameObject target)
        {
            IConstructableObject comp = target.GetComponent<IConstructableObject>();
            // Adds the full MinutesToConstruct as progress in one step; for an object that needs
            // 90 minutes, this adds 90 whatever progress it already had.
            comp.IncrementProgress( comp.MinutesToConstruct );
        }

        public override bool Test(GameObject actor, GameObject target)
        {
            IConstructableObject comp = target.GetComponent<IConstructableObject>();
            if (comp == null || comp.IsConstructionComplete())
            {
                return false;
            }

            return true;
        }
    }
}
