/*
 * Tracks which posture a game object is in and applies it to the object's child Animator. Awake
 * builds a lookup from posture type to asset definition and records the animator's starting
 * controller. Start creates the standing posture, then keeps the persisted posture if it is still
 * valid and otherwise falls back to standing. SetPosture runs exit on the old posture and enter on
 * the new one, swaps the controller and sets the "Posture" parameter. Before Start has run,
 * SetPosture only stores the posture, and Start applies it later.
 */
using System.Collections.Generic;
using Assets.Scripts.Animation;
using Assets.Scripts.Components.Character;
using Assets.Scripts.Components.Postures;
using Assets.Scripts.HelperClasses;
using Assets.Scripts.Service;
using Assets.Scripts.Service.Persistence;
using UnityEngine;

namespace Assets.Scripts.Components
{
    public class PostureComponent : MonoBehaviour, IPersistable
    {
        public const AnimationEventId kMainStateAnimEvent = AnimationEventId.ENTERED_MAIN_STATE;

        [ReadOnly] public string CurrentPostureName;
        public PostureAssetDefinition[] SupportedPostures;
        private Dictionary<PostureType, PostureAssetDefinition> mPostureToDefinitionMap;

        /// <summary>
        /// Can be filled in by loading before Start runs, which is why Start checks it before
        /// falling back to standing.
        /// </summary>
        [PersistedField]
        private Posture mCurrentPosture;
        private Posture mStandingPosture;

        private Animator mAnimator;
        private RuntimeAnimatorController mDefaultAnimatorController;

        private bool mStartCalled;

        public Posture CurrentPosture
        {
            get { return mCurrentPosture; }
        }

        public PostureType CurrentPostureType
        {
            // Reads through mCurrentPosture, so a posture must already be set.
            get { return mCurrentPosture.Tuning.PostureType; }
        }

        public RuntimeAnimatorController DefaultAnimatorController
        {
            get { return mDefaultAnimatorController; }
        }

        private void Awake()
        {
            //build map
            mPostureToDefinitionMap = new Dictionary<PostureType, PostureAssetDefinition>();
            foreach (PostureAssetDefinition supportedPosture in SupportedPostures)
            {
                // Dictionary.Add throws if two entries in SupportedPostures share a PostureType.
                mPostureToDefinitionMap.Add(supportedPosture.PostureType, supportedPosture);
            }

            // A missing standing entry is only logged here, but the indexer in Start will then
            // throw.
            if (!mPostureToDefinitionMap.ContainsKey(PostureType.STANDING))
            {
                Debug.LogError(name + " doesn't have a posture def for standing! standing is required!");
            }

            mAnimator = GetComponentInChildren<Animator>();
            // Kept so SetPosture can switch back to it when a posture brings no replacement
            // controller.
            mDefaultAnimatorController = mAnimator.runtimeAnimatorController;
        }

        public bool HasTuningForPosture(PostureType postureType)
        {
            return mPostureToDefinitionMap.ContainsKey(postureType);
        }

        public PostureAssetDefinition GetDefForPosture(PostureType postureType)
        {
            PostureAssetDefinition postureTuning;
            if (mPostureToDefinitionMap.TryGetValue(postureType, out postureTuning))
            {
                return postureTuning;
            }

            // Null means this object does not support the type; HasTuningForPosture gives the same
            // answer as a bool.
            return null;
        }

        private void Start()
        {
            mStartCalled = true;

            //create standing posture
            mStandingPosture = new StandingPosture(mPostureToDefinitionMap[PostureType.STANDING], gameObject);

            //check if we can maintain our posture, if not, or if we just don't have one, go to standing
            if ((mCurrentPosture == null) || (!(mCurrentPosture.StillValidAtStart())))
            {
                if (mCurrentPosture != null)
                {
                    Debug.Log(name + "'s posture " + mCurrentPosture + " is no longer valid at start for some reason. Going to standing");

                }

                SetPosture(mStandingPosture);
            }
            else
            {
                // The stored posture was never entered. Clearing the field first stops SetPosture
                // from calling OnExitWrapper on the posture it is about to enter.
                Posture temp = mCurrentPosture;
                mCurrentPosture = null;
                SetPosture(temp);
            }
        }

        public void SetPosture(Posture newPosture)
        {
            PostureAssetDefinition tuning = newPosture.Tuning;

            if (mCurrentPosture != null)
            {
                mCurrentPosture.OnExitWrapper();
            }

            mCurrentPosture = newPosture;
            // Before Start, nothing is entered and the animator is left alone, because Start calls
            // SetPosture again.
            if (!mStartCalled)
            {
                return;
            }
            
            mCurrentPosture.OnEnterWrapper();
            CurrentPostureName = mCurrentPosture.GetName();

            //Animators
            if (tuning.ReplacementAnimatorController != null)
            {
                // The replacement controller is set before the parameters below, so they apply to
                // the controller that ends up in use.
                mAnimator.runtimeAnimatorController = tuning.ReplacementAnimatorController;
            }
            else if (mAnimator.runtimeAnimatorController != mDefaultAnimatorController)
            {
                //Only change if we actually need to
                mAnimator.runtimeAnimatorController = mDefaultAnimatorController;
            }

            //set the standard posture param
            mAnimator.SetInteger("Posture", (int)mCurrentPosture.Tuning.PostureType);

            //do the posture's special animation stuff
            mCurrentPosture.SetAnimatorParams(mAnimator);
        }

        public void PopPosture()
        {
            // While services shut down, no switch back to standing is made.
            if (!Services.IsShuttingDown)
            {
                SetPosture(mStandingPosture);
            }
        }

        public static Posture GetCurrentPosture(GameObject actor)
        {
            PostureComponent postureComp = actor.GetComponent<PostureComponent>();
            // Null when the actor has no PostureComponent.
            if (postureComp != null)
            {
                return postureComp.CurrentPosture;
            }

            return null;
        }

    }
}
