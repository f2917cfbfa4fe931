/*
 * Postures tied to a second object, held through a GameObjectRef built from that object's id. On
 * enter, the posture registers itself as an IReferer in the linked object's
 * ReferenceListComponent, adding that component if missing, and only then calls the subclass
 * AttachToObject. On exit, DetachFromObject runs first while both references are still set, then
 * the reservation is removed and both references are cleared, so an exited instance can't be
 * entered again. If the reference list resets, OnRefReset drops the link and pops the actor's
 * posture.
 */
using Assets.Scripts.Components.Grouping;
using Assets.Scripts.Components.Interactions;
using Assets.Scripts.Interactions;
using Assets.Scripts.Service;
using Assets.Scripts.Service.Persistence;
using System;
using UnityEngine;

namespace Assets.Scripts.Components.Postures
{
    [CreateAssetMenu(fileName = "PostureNameHere",
    menuName = "Catadel/Posture/Object Linked Posture",
    order = 1)]
    public class ObjectLinkedPostureAssetDefinition : PostureAssetDefinition
    {
        /// <summary>
        /// Tuned slot name on the linked object; UNKNOWN unless set in the asset.
        /// </summary>
        public SlotComponent.SlotName AttachmentSlotName = SlotComponent.SlotName.UNKNOWN;
    }

    [PersistedClass]
    public abstract class ObjectLinkedPosture : Posture, ReferenceListComponent.IReferer
    {
        protected GameObjectRef mLinkedObjectRef;

        protected abstract void AttachToObject();              //Called after we have entered the actual state..
        protected abstract void DetachFromObject();            //Called pre exit ...


        public ObjectLinkedPosture(ObjectLinkedPostureAssetDefinition postureTuning, 
                                    GameObject actor, 
                                    GameObject linkedObject) : base(postureTuning, actor)
        {
            mLinkedObjectRef = new GameObjectRef(linkedObject.GetObjectId());
        }

        public GameObject GetLinkedObject()
        {
            if (mLinkedObjectRef == null)
            {
                return null;
            }

            return mLinkedObjectRef.Get();
        }

        public GameObject GetRepresentativeObject()
        {
            // OnExit nulls both references, so an exited posture returns null here with a warning.
            if (mActorRef == null)
            {
                Debug.LogWarning("Actor ref is null. are you trying to access a posture ref after it's been exited?");
                return null;
            }

            return mActorRef.Get();
        }


        public override string GetName()
        {
            // Actor and linked object are passed to the localized name as arguments, whereas the
            // base passes none.
            return Localization.LocalizeString(Tuning.Name, mActorRef.Get(), mLinkedObjectRef.Get());
        }


        public override Interaction GetTransitionToStanding()
        {
            InteractionAssetDefinition transitionToStanding = Tuning.TransitionToStandingInteraction;
            InteractionData data = new(mActorRef.Get(), mLinkedObjectRef.Get(), Interaction.InteractionPriority.POSTURE_TRANSITION);

            return transitionToStanding.CreateAndSetupInstance(data);
        }

        public override bool SatisfiesStipulation(PostureStipulation stipulation, InteractionData data)
        {
            if (stipulation == PostureStipulation.IS_TARGET)
            {
                // IS_TARGET holds only when the interaction's target is the linked object; every
                // other stipulation falls back to Posture, which accepts only NONE.
                return mLinkedObjectRef.Get() == data.Target;
            }

            return base.SatisfiesStipulation(stipulation, data);
        }

        /// <summary>
        /// The same reservation kind is used when reserving in OnEnter and removing in OnExit.
        /// PerchedPosture and SocializingPosture override it, the latter with RESERVE_MULTIPLE.
        /// </summary>
        protected virtual ReferenceListComponent.ReferenceType RefType
        { 
            get
            {
                return ReferenceListComponent.ReferenceType.RESERVED_SINGLE;
            }
        }

        protected override void OnEnter()
        {
            ObjectLinkedPostureAssetDefinition tuning = Tuning as ObjectLinkedPostureAssetDefinition;
            GameObject linkedObject = mLinkedObjectRef.Get();

            if (linkedObject == null)
            {
                Debug.LogError("Attempting to link a posture to a null object. Posture name: " + tuning.name);
            }

            ReferenceListComponent refComp = linkedObject.GetOrAddComponent<ReferenceListComponent>();
            refComp.TryReserve(RefType, this, true);

            // Attachment comes after the reservation, so subclasses find the linked object already
            // reserved.
            AttachToObject();
        }

        protected override void OnExit()
        {
            DetachFromObject();

            // sleeping is now the only user of Posture, and I changed that to non persisted ref, 
            // but this is a safe guard to not break if something else starts happening and this hasn't been fixed
            if (mLinkedObjectRef != null)
            {
                GameObject linkedObject = mLinkedObjectRef.Get();
                if(linkedObject != null)
                {
                    ReferenceListComponent refComp = linkedObject.GetComponent<ReferenceListComponent>();
                    refComp.RemoveFromReferenceList(RefType, this);
                }
            }

            mLinkedObjectRef = null;
            mActorRef = null;
        }

        public override bool StillValidAtStart()
        {
            // The link must still resolve, but for the actor only the reference's existence is
            // checked, not that it resolves.
            return mLinkedObjectRef != null && mActorRef != null && mLinkedObjectRef.Get() != null;
        }

        public void OnRefReset(ReferenceListComponent.ReferenceType refType, int instanceId)
        {
            //called if the bed is gone ..
            ////we do NOT need to remove ourselves from this list... The list will die itself
            mLinkedObjectRef = null;  // Purposefully NOT using set.. don't want object to del itself

            // The link is cleared first, so if popping leads to OnExit, the null check there skips
            // the reference-list removal.
            GameObject actorRef = mActorRef.Get();
            if (actorRef != null)
            {
                PostureComponent postureComp = actorRef.GetComponent<PostureComponent>();
                postureComp.PopPosture();
            }

            return;
        }

        public string GetDebugInfo()
        {
            // Reads both references, so it only works before OnExit has cleared them.
            return "Posture " + Tuning.name + " actor " + mActorRef.Get().name + " target: " + mLinkedObjectRef.Get().name;

        }
    }
}
