/*
 * Contract for testing an interaction against a target and a clicked world point, with no actor
 * involved.
 */
namespace Assets.Scripts.Interactions
{
    using UnityEngine;

    public interface IActorlessInteraction
    {
        bool ActorlessTest(GameObject target, Vector3 clickedPoint);
    }
}
