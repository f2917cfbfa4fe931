/*
 * Perch on a linked object. Attaching disables the actor's NavMeshAgent, parents the actor under
 * the object while keeping its world position, and force-reserves the containment slot on any
 * LandingSlotComponent. Detaching reparents the actor to its default persistence parent and
 * releases that slot. The containment slot and reservation kind come from the constructor, and
 * StartIdle and StopIdle skip the base nav-agent counter.
 */
using Assets.Scripts.Components.Combat;
using Assets.Scripts.Components.Grouping;
using Assets.Scripts.Components.Tuning;
using Assets.Scripts.Service;
using Assets.Scripts.Service.Persistence;
using UnityEngine;
using UnityEngine.AI;

namespace Assets.Scripts.Components.Postures
{
    [PersistedClass]
    public class PerchedPosture : ObjectLinkedPosture, IPreventAggroPosture
    {
        const float kMaxDistanceFromSlotNavTest = 2f;

        SlotComponent.SlotName mContainmentSlot = SlotComponent.SlotName.UNKNOWN;
        ReferenceListComponent.ReferenceType mRefType = ReferenceListComponent.ReferenceType.RESERVED_SINGLE;

        /// <summary>
        /// Makes ObjectLinkedPosture's OnEnter and OnExit reserve and release with the kind given
        /// to the constructor instead of the fixed default.
        /// </summary>
        protected override ReferenceListComponent.ReferenceType RefType { get { return mRefType; } }

        public PerchedPosture(ObjectLinkedPostureAssetDefinition tuning,
                      GameObject actor,
                      GameObject obj, 
                      SlotComponent.SlotName containmentSlot,
                      ReferenceListComponent.ReferenceType refType = ReferenceListComponent.ReferenceType.RESERVED_SINGLE) : base(tuning, actor, obj)
        {
            mContainmentSlot = containmentSlot;
            mRefType = refType;
        }

        protected override void AttachToObject()
        {
            ObjectLinkedPostureAssetDefinition tuning = Tuning as ObjectLinkedPostureAssetDefinition;
            GameObject linkedObject = mLinkedObjectRef.Get();

            GameObject actor = mActorRef.Get();
            NavMeshAgent navmesh = actor.GetComponent<NavMeshAgent>();
            // The agent is switched off directly rather than through the routing counter that the
            // base idle code uses.
            navmesh.enabled = false;

            actor.transform.SetParent(linkedObject.transform, true);

            //Make sure no is using it
            LandingSlotComponent slotComp = linkedObject.GetComponent<LandingSlotComponent>();
            // Objects without a LandingSlotComponent are still perched on, just with no slot
            // reserved.
            if (slotComp != null)
            {
                slotComp.ForceReserveSlot(actor, mContainmentSlot);
            }
        }

        protected override void DetachFromObject()
        {
            if (mActorRef == null)
            {
                // Must have already been exited
                return;
            }

            GameObject actor = mActorRef.Get();

            // re-parent sim to avoid destroying linked object..
            actor.transform.SetParent(Services.Persistence.GetDefaultPersistenceParent(actor), true);

            // OnRefReset may already have cleared the link, or the object may be destroyed; in
            // either case only the reparenting above happens.
            if (mLinkedObjectRef != null)
            {
                GameObject linkedObject = mLinkedObjectRef.Get();
                if (linkedObject != null)
                {
                    LandingSlotComponent slotComp = linkedObject.GetComponent<LandingSlotComponent>();
                    if (slotComp != null)
                    {
                        slotComp.ReleaseSlot(mContainmentSlot);
                    }
                }
            }
        }

        public override void StartIdle()
        {
            // Intentionally do not disable nav agent, it's how we route!
        }

        public override void StopIdle()
        {
            // Intentionally do not disable nav agent, it's how we route!
        }        
    }
}
