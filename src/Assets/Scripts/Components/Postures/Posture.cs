using Assets.Scripts.Components.Character;
using Assets.Scripts.Components.Interactions;
using Assets.Scripts.Components.Motives;
using Assets.Scripts.Components.Tuning;
using Assets.Scripts.Interactions;
using Assets.Scripts.Service;
using Assets.Scripts.Service.Persistence;
using UnityEngine;
using UnityEngine.Localization;

namespace Assets.Scripts.Components.Postures
{
    // This class will hold the tuning for specific postures (state machines)
    // Some will be simple "posture does X" states.. others will be more complicated  
    //  Ie : sleeping.. where we have to pick a bed ...
    [CreateAssetMenu(fileName = "PostureNameHere",
    menuName = "Catadel/Posture/Basic Posture",
    order = 1)]
    public class PostureAssetDefinition : AssetTuningDefinition
    {
        public PostureType PostureType;
        public LocalizedString Name;
        public InteractionAssetDefinition TransitionToStandingInteraction;
        public bool AllowRouting;

        public RuntimeAnimatorController ReplacementAnimatorController;

        public MotiveFloatPair[] MotiveChangePerHour = null;

        [Header("Modify Collider")]
        public bool ModifyCollider = false;
        public Vector3 NewColliderCenter;
        public Vector3 NewColliderSize;

        public bool AddsToMotive(Motive motive)
        {
            if(MotiveChangePerHour != null && MotiveChangePerHour.Length > 0)
            {
                foreach(MotiveFloatPair pair in MotiveChangePerHour)
                {
                    if(pair.Motive == motive)
                    {
                        return pair.Value > 0;
                    }
                }
            }

            return false;
        }
    }

    // Posture  should be a state .. we will do likethe autonomy StateMachine.... 
    // The posture should be something we can interupt in the case of combat/social/low needs, and get out of our current state..
    public abstract class Posture
    {
        protected TuningDefinitionRef mTuning;              //Standing, sitting, sleeping
        protected GameObjectRef       mActorRef;

        [NotPersisted] private Vector3 mOriginalBoundsCenter;
        [NotPersisted] private Vector3 mOriginalBoundsSize;
        [NotPersisted] private bool mModifiedCollider;

        private bool mIncrementedNavAgent;

        public PostureAssetDefinition Tuning => mTuning.GetTuning<PostureAssetDefinition>();

        public Posture(PostureAssetDefinition tuning, GameObject actor)
        {
            mTuning = new TuningDefinitionRef(tuning);
            mActorRef = new GameObjectRef(actor);
        }

        //NOTE: In order to make private.. we must put subclass OnEnter/OnExit in wrapber
        //      if we put a new wrapper for new base postures used push states.
        public void OnEnterWrapper()
        {
            OnEnter();

            PostureAssetDefinition postureTuning = Tuning;
            GameObject actor = mActorRef.Get();

            if (postureTuning.ModifyCollider)
            {
                BoxCollider collider = actor.GetComponent<BoxCollider>();
                if (collider != null)
                {
                    mOriginalBoundsCenter = collider.center;
                    mOriginalBoundsSize = collider.size;

                    collider.center = postureTuning.NewColliderCenter;
                    collider.size = postureTuning.NewColliderSize;
                    mModifiedCollider = true;
                }
            }

            if(!AllowRouting())
            {
                RoutingComponent routingComp = actor.GetComponent<RoutingComponent>();
                if (routingComp != null)
                {
                    routingComp.IsInRoutingAnimationState = false;
                }
            }

        }

        public void OnExitWrapper()
        {
            //NOTE: There are some simulation states in here that are unsafe during a shut down...
            // we could RequestShutdown hook to do this cleanup.. but no need 
            // Worse case this collider is user removed from the sim.. and we do not
            // use this object again
            if (!Services.IsShuttingDown)
            {
                if (mModifiedCollider)
                {
                    GameObject actor = mActorRef.Get();

                    BoxCollider collider = actor.GetComponent<BoxCollider>();  
                    collider.center = mOriginalBoundsCenter;
                    collider.size = mOriginalBoundsSize;
                    mModifiedCollider = false;
                }

                StopIdle();
            }

            OnExit();           
            
        }

        public virtual string GetName()
        {
            return Localization.LocalizeString(Tuning.Name);
        }

        public virtual bool SatisfiesStipulation(PostureStipulation stipulation, InteractionData data)
        {
            return stipulation == PostureStipulation.NONE;  // Safe default except we really should change this places where you can just call the base class instead of overriding this
                                                            // Ie Sleeping posture should look at the sleeping stipulation 
        }

        /// <summary>
        ///     Called by TimeService.PeriodicUpdate() when time is advanced by more than hour
        /// </summary>
        /// <param name="updateData"></param>
        public virtual void PeriodicUpdate(PeriodicUpdateData updateData)
        {
            ApplyMotiveChanges(updateData.HoursElapsed);
        }

        protected void ApplyMotiveChanges(float hours)
        {
            PostureAssetDefinition tuning = Tuning;
            
            if (tuning.MotiveChangePerHour == null || tuning.MotiveChangePerHour.Length == 0)
                return;

            MotiveComponent motiveComp = mActorRef.Get().GetComponent<MotiveComponent>();

            foreach(MotiveFloatPair pair in tuning.MotiveChangePerHour)
            {
                motiveComp.ModifyMotive(pair.Motive, pair.Value * hours);
            }            
        }

        public virtual bool AllowRouting()
        {
            return Tuning.AllowRouting;
        }

        public virtual RoutingComponent.WalkStyle GetGoHereWalkStyle()
        {
            return RoutingComponent.WalkStyle.ChooseBest;
        }
        public virtual bool ForceWalkStyleAlways
        {
            get { return false; }
        }

        public virtual bool ShowMainHandOffHand() 
        {
            return false;
        }

        public virtual bool AllowSocials 
        {
            get { return true; }
        }  

        public virtual void SetAnimatorParams(Animator mAnimator) {}

        public virtual bool CanBeInterruptedForSocials { get { return true; } }

        public virtual bool AllowAutonomy { get { return true; } }

        public virtual void StartIdle()
        {
            if (AllowRouting() && !mIncrementedNavAgent)
            {
                mActorRef.Get().GetComponent<RoutingComponent>().IncDisableNavAgent();
                mIncrementedNavAgent = true;
            }
        }

        public virtual void StopIdle()
        {
            if (mIncrementedNavAgent)
            {
                mActorRef.Get().GetComponent<RoutingComponent>().DecDisableNavAgent();
                mIncrementedNavAgent = false;
            }
        }

        protected abstract void OnEnter();
        protected abstract void OnExit();

        public abstract bool StillValidAtStart();

        public abstract Interaction GetTransitionToStanding();  // Used in kill interaction and in AutonomyComponent.SetToIdle()
    }
}
