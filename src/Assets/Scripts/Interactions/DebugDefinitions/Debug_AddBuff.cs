/*
 * Debug interaction that adds the BuffToAdd asset to a target's BuffComponent. It can be run with
 * or without an actor, and both tests accept any target that carries a BuffComponent.
 */
using Assets.Scripts.Components;
using Assets.Scripts.Components.Buff;
using UnityEngine;

namespace Assets.Scripts.Interactions.DebugDefinitions
{
    public class Debug_AddBuff : ImmediateInteractionDefinition, IActorlessInteraction
    {
        public BuffAssetDefinition BuffToAdd;

        public bool ActorlessTest(GameObject target, Vector3 clickedPoint)
        {
            BuffComponent buffComponent = target.GetComponent<BuffComponent>();
            if (buffComponent == null)
            {
                return false;
            }

            return true;
        }

        public override void RunImmediate(GameObject actor, GameObject target)
        {
            target.GetComponent<BuffComponent>().AddBuff(BuffToAdd);
        }

        public override bool Test(GameObject actor, GameObject target)
        {
            // ActorlessTest never reads the clicked point, so Vector3.zero only fills the
            // argument.
            return ActorlessTest(target, Vector3.zero);
        }
    }
}
