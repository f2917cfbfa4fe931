/*
 * Moves an actor into an object's containment slot while the posture is held and returns it to
 * walkable ground afterwards. The constructor records where the actor stood. AttachToObject turns
 * off the actor's NavMeshAgent and, if a slot was given, snaps the actor to that slot's world
 * position and rotation. DetachFromObject looks for a routable point near the recorded entry
 * position and falls back to the level enter point if none is found. It then reparents the actor
 * to its default persistence parent and turns the agent back on, except during shutdown.
 */
using Assets.Scripts.Service;
using Assets.Scripts.Service.Persistence;
using System;
using UnityEngine;
using UnityEngine.AI;

namespace Assets.Scripts.Components.Postures
{
    [PersistedClass]
    public class ParentedToObjectPosture : ObjectLinkedPosture
    {
        /// <summary>
        /// Search radius used by DetachFromObject when it looks for a routable spot around the
        /// entry position.
        /// </summary>
        const float kMaxDistanceFromSlotNavTest = 2f;

        /// <summary>
        /// Set to the actor's position at construction. If it is still Vector3.zero at detach, the
        /// search starts from the actor's current position instead.
        /// </summary>
        Vector3 mEnterPosition = Vector3.zero;
        SlotComponent.SlotName mContainmentSlot = SlotComponent.SlotName.UNKNOWN;

        /// <summary>
        /// Defaults to RESERVED_SINGLE; SittingInCagePosture passes RESERVE_MULTIPLE so one object
        /// can hold several actors.
        /// </summary>
        ReferenceListComponent.ReferenceType mRefType = ReferenceListComponent.ReferenceType.RESERVED_SINGLE;

        public Vector3 EnterPosition { get { return mEnterPosition; } }
        protected override ReferenceListComponent.ReferenceType RefType { get { return mRefType; } }

        public ParentedToObjectPosture(ObjectLinkedPostureAssetDefinition tuning,
                      GameObject actor,
                      GameObject bed, 
                      SlotComponent.SlotName containmentSlot,
                      ReferenceListComponent.ReferenceType refType = ReferenceListComponent.ReferenceType.RESERVED_SINGLE) : base(tuning, actor, bed)
        {
            mEnterPosition = actor.transform.position;
            mContainmentSlot = containmentSlot;
            mRefType = refType;
        }

        protected override void AttachToObject()
        {
            ObjectLinkedPostureAssetDefinition tuning = Tuning as ObjectLinkedPostureAssetDefinition;
            GameObject linkedObject = mLinkedObjectRef.Get();

            GameObject actor = mActorRef.Get();
            NavMeshAgent navmesh = actor.GetComponent<NavMeshAgent>();
            // The agent is turned off before the transform is written, so it does not hold the
            // actor to the navmesh while it sits in the slot.
            navmesh.enabled = false;

            // With UNKNOWN, or with no SlotComponent or no matching slot, the actor stays where it
            // is, but its agent is still off.
            if (mContainmentSlot != SlotComponent.SlotName.UNKNOWN)
            {
                SlotComponent slots = linkedObject.GetComponent<SlotComponent>();
                if (slots != null)
                {
                    SlotComponent.Slot slot = slots.GetSlot(mContainmentSlot);
                    if (slot != null)
                    {
                        actor.transform.position = slots.GetSlotWorldPosition(mContainmentSlot);
                        actor.transform.rotation = slots.GetSlotWorldRotation(mContainmentSlot);
                    }
                }
            }
        }

        protected override void DetachFromObject()
        {
            if(mActorRef == null)
            {
                // Must have already been exited
                return;
            }

            GameObject actor = mActorRef.Get();

            // Example: if the actor entered at (5,0,3), the search covers points within 2 units of
            // (5,0,3), whatever slot it was moved into.
            bool isSpotValid = TerrainService.GetClosestRoutablePosition(mEnterPosition == Vector3.zero ? actor.transform.position : mEnterPosition, kMaxDistanceFromSlotNavTest, out Vector3 spot, 0);
            if (!isSpotValid)
            {
                // During shutdown a failed search leaves the actor's position unchanged and logs
                // nothing.
                if(!Services.IsShuttingDown)
                {
                    Debug.LogWarning("Unable to find acceptable position to get out of bed. Setting position to town enter point", actor);
                    actor.GetComponent<NavMeshAgent>().Warp(Services.LevelTuning.EnterPoint.position);
                }
            }
            else
            {
                actor.transform.position = spot;
            }

            //Reparent sim to avoid destroying bed.. 
            actor.transform.parent = Services.Persistence.GetDefaultPersistenceParent(actor);

            // DetachFromObject only turns the agent back on outside shutdown, as it does for the
            // warp above.
            if (!Services.IsShuttingDown)
            {
                actor.GetComponent<NavMeshAgent>().enabled = true;
            }
        }
    }
}
