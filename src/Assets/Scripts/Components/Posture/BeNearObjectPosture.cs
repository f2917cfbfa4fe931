/*
 * Posture that links an actor to an object with the RESERVE_MULTIPLE reference type but leaves the
 * object's transform and parenting alone, because its attach and detach steps do nothing.
 */
using UnityEngine;
using Assets.Scripts.Service;
using Assets.Scripts.Service.Persistence;

namespace Assets.Scripts.Components.Postures
{
    [PersistedClass]
    public class BeNearObjectPosture : ObjectLinkedPosture, ReferenceListComponent.IRefererWithPosition
    {
        public BeNearObjectPosture(ObjectLinkedPostureAssetDefinition tuning, GameObject actor, GameObject obj)
            : base(tuning, actor, obj)
        {
        }

        protected override ReferenceListComponent.ReferenceType RefType
        {
            get { return ReferenceListComponent.ReferenceType.RESERVE_MULTIPLE; }
        }

        // Return point to go near
        public Vector3 GetDestination()
        {
            // The destination is the actor's own position, not the linked object's. It falls back
            // to the world origin once the actor reference no longer resolves.
            var actor = mActorRef.Get();
            if (actor != null)
                return actor.transform.position;
            return Vector3.zero;
        }

        protected override void AttachToObject()
        {
        }

        protected override void DetachFromObject()
        {
        }
    }
}
