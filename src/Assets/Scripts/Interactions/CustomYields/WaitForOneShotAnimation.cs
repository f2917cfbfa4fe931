/*
 * A yield that sets the one-shot trigger, plays a one-shot animation state and waits while the
 * animator's IsPlayingOneShot parameter reads true. Each instance takes an id from a static
 * counter, used only in its timeout error. If game ticks pass the timeout set in the constructor,
 * it logs the id, state and actor name and stops waiting, without adding any exit reason.
 */
using Assets.Scripts.Animation;
using Assets.Scripts.Service;
using UnityEngine;

namespace Assets.Scripts.Interactions.CustomYields {
    public class WaitForOneShotAnimation : CustomYieldInstruction, ICustomAnimationYield {
        /// <summary>
        /// Shared with WaitForLoop, which fires and polls this same parameter to end its loop.
        /// </summary>
        public static int sOneShotTriggerHash = Animator.StringToHash("IsPlayingOneShot");
        const string kTriggerName = "IsPlayingOneShot";
        /// <summary>
        /// Static counter shared by all instances, starting at 1.
        /// </summary>
        static int kNextOneShotId = 1;

        OneShotAnimState mStateName;
        Animator mAnimator;

        int mId;

        public bool IsStillWaiting { get { return mIsStillWaiting; } }
        bool mIsStillWaiting = true;

        public WaitForOneShotAnimation(Animator animator, OneShotAnimState stateName) {
            mStateName = stateName;
            mAnimator = animator;
            // The trigger is set before Play, so the first poll reads it as true and keeps
            // waiting.
            mAnimator.SetTrigger(sOneShotTriggerHash);
            AnimatorHandler handler = animator.GetComponent<AnimatorHandler>();
            if (handler != null) {
                handler.AddAnimLog("Oneshot{" + stateName + "}");
            }
            mAnimator.Play(Utils.AnimStates.GetHash((int)mStateName));

            mTimeOut = Services.DateTime.GameTicksElapsed + 3600000; //timeout after animation starts. 

            mId = kNextOneShotId++;
        }

        public override bool keepWaiting {
            get {
                mIsStillWaiting = ShouldKeepWaiting();
                return mIsStillWaiting;
            }
        }

        /// <summary>
        /// The constructor replaces this initial value with the current tick count plus 3600000.
        /// </summary>
        long mTimeOut = 5000;

        bool ShouldKeepWaiting() {
            if (Services.DateTime.GameTicksElapsed > mTimeOut) {
                AnimatorHandler handler = mAnimator.GetComponent<AnimatorHandler>();
                // Uses the handler's owner name when a handler exists, otherwise the animator's
                // object name.
                string actorName = handler != null ? handler.Owner.name : mAnimator.name;
                Debug.LogError("OneShot " + mId + " failed to complete on time: " + mStateName + " for " + actorName);
                return false;
            }

            return mAnimator.GetBool(sOneShotTriggerHash);
        }
        public void CleanUp() {

        }
    }
}
