/*
 * A coroutine yield that keeps an interaction looping for a set number of game minutes, or until
 * the owner gains one of the accepted exit reasons. Every mMinutesBetweenCallbacks game minutes it
 * calls the owner's callback and, if stress exit is accepted, checks for it. When a loop with an
 * animation ends, it clears KeepLooping, fires the one-shot trigger and then waits up to kTimeOut
 * ticks for the animator to clear that trigger. CleanUp, which Reset also runs, switches the
 * animator out of the loop.
 */
using Assets.Scripts.Animation;
using Assets.Scripts.Service;
using UnityEngine;

namespace Assets.Scripts.Interactions.CustomYields {
    public class WaitForLoop : CustomYieldInstruction, ICustomAnimationYield {

        //Settings
        const int kTimeOut = 5000; //Attempt quitting for a few seconds 
        /// <summary>
        /// Animator bool that holds the loop state while true.
        /// </summary>
        const string kLoopParameterName = "KeepLooping";
        public const float kMinutesBetweenCallbacks = 10;

        //Internal
        Interaction mOwner;
        /// <summary>
        /// Accepted exit reasons. The constructor always adds EXCEPTION_THROWN.
        /// </summary>
        Interaction.ExitReason mExitReasons;
        Interaction.LoopCallback mCallback;
        long mLastCallbackTime;
        /// <summary>
        /// -1 means no time limit.
        /// </summary>
        long mFinishTime;
        bool mHasAnimation;
        /// <summary>
        /// Set once the exit trigger has fired. From then on, polls only watch the animator.
        /// </summary>
        bool mWaitingForAnimationTrigger;
        bool mCheckForStressExit;
        Animator mTrackedAnimator;

        //Internal properties
        public static int sLoopParameterHash = Animator.StringToHash(kLoopParameterName);

        //Runtime
        public bool IsStillWaiting { get { return mIsStillWaiting; } }
        bool mIsStillWaiting = true;
        float mMinutesBetweenCallbacks = kMinutesBetweenCallbacks;
        /// <summary>
        /// Tick at which the exit trigger fired; kTimeOut is measured from here.
        /// </summary>
        long mAnimTriggerWaitStartTime = -1;


        public WaitForLoop(Interaction owner, int minutes, Interaction.ExitReason validExitReasons,
            Interaction.LoopCallback callback, LoopingAnimState animationStateName, float minutesBetweenCallbacks) {
            mOwner = owner;
            mMinutesBetweenCallbacks = minutesBetweenCallbacks;

            long currentTime = Services.DateTime.GameTicksElapsed;


            if (minutes < 0) {
                mFinishTime = -1;
            } else {
                // Minutes become ticks at 60000 per minute, so minutes = 3 sets the finish 180000
                // ticks ahead.
                mFinishTime = currentTime + (minutes * 60000L);
            }
            // EXCEPTION_THROWN is always accepted, so a thrown exception ends the loop even when
            // the caller didn't list it.
            mExitReasons = validExitReasons | Interaction.ExitReason.EXCEPTION_THROWN;
            mCallback = callback;
            mLastCallbackTime = currentTime;

            // Stress exit is checked only when the caller listed it as a valid reason.
            mCheckForStressExit = ((validExitReasons & Interaction.ExitReason.MOTIVE_STRESS_EXIT) != 0);

            //Animation setup
            mTrackedAnimator = mOwner.Actor.GetComponentInChildren<Animator>();
            if (animationStateName != LoopingAnimState.None) {
                mHasAnimation = true;
                // KeepLooping is set before the state plays so the animator stays in the loop.
                mTrackedAnimator.SetBool(sLoopParameterHash, true);
                mTrackedAnimator.Play(Utils.AnimStates.GetHash(((int)animationStateName)));
            }


            AnimatorHandler handler = mTrackedAnimator.GetComponent<AnimatorHandler>();
            if (handler != null) {
                handler.AddAnimLog("DoLoop{" + animationStateName + "}");
            }
        }

        public override bool keepWaiting {
            get {
                mIsStillWaiting = ShouldKeepWaiting();
                return mIsStillWaiting;
            }
        }

        bool ShouldKeepWaiting() {
            long currentTime = Services.DateTime.GameTicksElapsed;

            //This is tracking animation completion, not tracking our internal looping logic.
            if (mWaitingForAnimationTrigger) {
                // Stops waiting kTimeOut ticks after the trigger fired. A trigger at tick 100000
                // gives up after 105000.
                if (currentTime - mAnimTriggerWaitStartTime > kTimeOut) {
                    return false; //Exit
                }
                return mTrackedAnimator.GetBool(WaitForOneShotAnimation.sOneShotTriggerHash); //false when complete
            }

            // Ticks become minutes here; 30000 elapsed ticks gives 0.5.
            float minutesSinceLastCallback = ((currentTime - mLastCallbackTime) * (1f / 60000f));

            //Do our callback for somebody to check if something is expired.
            if (minutesSinceLastCallback > mMinutesBetweenCallbacks) {
                mLastCallbackTime = currentTime;

                if (mCallback != null) {
                    mCallback(minutesSinceLastCallback);
                }

                if (mCheckForStressExit && mOwner.ShouldStressExit()) {
                    mOwner.AddExitReason(Interaction.ExitReason.MOTIVE_STRESS_EXIT);
                }
            }


            //Look for the exit
            if ((mFinishTime > 0 && currentTime > mFinishTime) || mOwner.HasOneOfExitReason(mExitReasons)) {
                if (mHasAnimation) {
                    //we have a parameter that we use to tell the animator to continue or cock back and shoot.
                    mTrackedAnimator.SetBool(sLoopParameterHash, false);
                    mTrackedAnimator.SetTrigger(WaitForOneShotAnimation.sOneShotTriggerHash);
                    mAnimTriggerWaitStartTime = currentTime;
                    mWaitingForAnimationTrigger = true;
                } else {
                    return false; //Exit out, no animation tracking
                }
            }

            // Also returned on the poll that fires the exit trigger, so watching the trigger
            // starts on the next poll.
            return true; //Not our exit - keep going

        }
        /// <summary>
        /// Always clears KeepLooping. The trigger is fired only for an animated loop whose exit
        /// path hasn't already fired it.
        /// </summary>
        public void CleanUp() {
            mTrackedAnimator.SetBool(sLoopParameterHash, false);
            if (mHasAnimation && !mWaitingForAnimationTrigger) {
                mTrackedAnimator.SetTrigger(WaitForOneShotAnimation.sOneShotTriggerHash);
            }
        }

        /// <summary>
        /// CleanUp runs before the base reset so the animator isn't left looping.
        /// </summary>
        public override void Reset() {
            CleanUp();
            base.Reset();
        }
    }
}
