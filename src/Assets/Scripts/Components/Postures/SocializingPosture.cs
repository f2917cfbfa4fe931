using Assets.Scripts.Components.Motives;
using Assets.Scripts.Components.Relationships;
using Assets.Scripts.Components.Trait;
using Assets.Scripts.Interactions;
using Assets.Scripts.Service.Persistence;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Scripts.Components.Postures
{
    [PersistedClass]
    public class SocializingPosture : ObjectLinkedPosture
    {
        public enum ConversationStatus
        {
            Boring = -10,
            Awful = -2,
            Unpleasant = -1,
            Neutral = 0,
            Good = 1,
            Amazing = 2
        }

        ConversationStatus mStatus;
        int mPositivity;
        List<TuningDefinitionRef> mSocialsDoneByActor; // Used to see if the conversation will continue
        List<TuningDefinitionRef> mSocialsDoneByTarget; // We don't want to keep having less than pleasant conversations if they're not saying anything new

        protected bool mActorIsLoner;

        public ConversationStatus Status { get { return mStatus; } }
        protected override ReferenceListComponent.ReferenceType RefType { get { return ReferenceListComponent.ReferenceType.RESERVE_MULTIPLE; } }

        public SocializingPosture(ObjectLinkedPostureAssetDefinition postureTuning, GameObject actor, GameObject linkedObject) : 
                   base(postureTuning, actor, linkedObject)
        {
            mSocialsDoneByActor = new List<TuningDefinitionRef>();
            mSocialsDoneByTarget = new List<TuningDefinitionRef>();
            mStatus = ConversationStatus.Neutral;
            mActorIsLoner = TraitComponent.HasTrait(actor, TraitType.Loner);
        }

        protected override void AttachToObject() {}

        protected override void DetachFromObject() {}

        public bool WantsToContinueSocializing()
        {
            // Loners don't want to continue
            if (mActorIsLoner)
            {
                return false;
            }

            GameObject actorObj = mActorRef.Get();
            if (actorObj == null)
            {
                return false;
            }

            // Check to see if the actor's socialize motive is getting full
            if (actorObj.GetComponent<MotiveComponent>().GetMotiveData(Motive.SOCIALIZE).GetCurrentValuePercentage() >= 0.99f)
            {
                return false;
            }

            // Check to see the continue status of the conversation
            if (mStatus < ConversationStatus.Unpleasant)
            {
                return false;
            }

            return true;
        }

        public void AddSocial(InteractionAssetDefinition social, RelationshipTuning.RelChangeType relChange, bool doneByActor)
        {
            int socialCount = 0;
            if (doneByActor)
            {
                mSocialsDoneByActor.Add(new TuningDefinitionRef(social));
            }
            else
            {
                // Determine how many times this particular social has been done by the target
                mSocialsDoneByTarget.Add(new TuningDefinitionRef(social));
                string name = social.AssetPath;
                for (int i = mSocialsDoneByTarget.Count - 1; i >= 0; i--)
                {
                    TuningDefinitionRef socialTemp = mSocialsDoneByTarget[i];
                    if (socialTemp.AssetPath.Equals(name))
                    {
                        socialCount++;
                    }
                }
            }

            // Determine the positivity/negativity of the social and update the relationship, and determine
            // the overall feedback to the actor based on the overall status of the conversation
            if (relChange < RelationshipTuning.RelChangeType.NoChange)
            {
                --mPositivity;
            }
            else
            {
                ++mPositivity;
            }

            if (mPositivity < -3)
            {
                mStatus = ConversationStatus.Awful;
            }
            else if (mPositivity < -1)
            {
                mStatus = ConversationStatus.Unpleasant;
            }
            else if (mPositivity > 3)
            {
                mStatus = ConversationStatus.Amazing;
            }
            else if (mPositivity > 1)
            {
                mStatus = ConversationStatus.Good;
            }
            else
            {
                mStatus = ConversationStatus.Neutral;
            }

            if (mStatus >= ConversationStatus.Neutral && socialCount > 2)
            {
                mStatus = ConversationStatus.Boring;
            }
        }
    }
}
