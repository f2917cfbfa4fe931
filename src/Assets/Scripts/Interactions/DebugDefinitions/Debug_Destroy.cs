/*
 * Debug interaction that destroys its target through Utils.DestroyObjectSafe. Both the actor-based
 * test and the actorless test accept every target, so it can be used on anything.
 */
using UnityEngine;

namespace Assets.Scripts.Interactions.DebugDefinitions
{
    public class Debug_Destroy : ImmediateInteractionDefinition, IActorlessInteraction
    {
        public bool ActorlessTest( GameObject target, Vector3 clickedPoint)
        {
            return true;
        }

        public override void RunImmediate(GameObject actor, GameObject target)
        {
            Utils.DestroyObjectSafe( target );
        }

        public override bool Test(GameObject actor, GameObject target)
        {
            return true;
        }
    }
}
