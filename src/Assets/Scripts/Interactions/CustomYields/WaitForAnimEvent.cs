/*
 * A coroutine yield that holds an interaction while its animation tracking callback is still
 * registered, either for one event id or, with UNKNOWN, for any event. The wait is noted in the
 * actor's animation log. Each keepWaiting poll caches its answer in IsStillWaiting. If game ticks
 * pass the timeout set in the constructor, it logs an error, adds GENERIC_FAILURE to the owner and
 * stops waiting.
 */
using Assets.Scripts.Animation;
using Assets.Scripts.Service;
using UnityEngine;

namespace Assets.Scripts.Interactions.CustomYields {
    public class WaitForAnimEvent : CustomYieldInstruction, ICustomAnimationYield {

        AnimationEventId mEventIdEnum;
        Interaction mOwner;

        public WaitForAnimEvent(Interaction owner, AnimationEventId eventIdEnum = AnimationEventId.UNKNOWN) {
            mOwner = owner;
            mEventIdEnum = eventIdEnum;

            AnimatorHandler handler = owner.ActorAnimatorHandler;
            if (handler != null) {
                handler.AddAnimLog("Wait for Anim Event{" + eventIdEnum + "}");
            }

            //Give this a generous timeout so expiration due to animation events / overriden methods don't cause exceptions.
            mTimeOut = Services.DateTime.GameTicksElapsed + 3600000;
        }

        public bool IsStillWaiting {
            get {
                return mIsStillWaiting;
            }
        }
        bool mIsStillWaiting = true;

        public override bool keepWaiting {
            get {
                mIsStillWaiting = ShouldKeepWaiting();
                return mIsStillWaiting;
            }
        }


        /// <summary>
        /// The constructor replaces this initial value with the current tick count plus 3600000. At
        /// WaitForLoop's rate of 60000 ticks per minute, that is 60 game minutes.
        /// </summary>
        long mTimeOut = 5000;


        bool ShouldKeepWaiting() {
            //timeout
            if (Services.DateTime.GameTicksElapsed > mTimeOut) {
                Debug.LogError("WaitForAnimCallback " + mEventIdEnum + " failed to complete on time for " + mOwner);
                mOwner.AddExitReason(Interaction.ExitReason.GENERIC_FAILURE);
                return false;
            }

            // UNKNOWN keeps waiting while the owner has any tracking callback registered at all.
            if (mEventIdEnum == AnimationEventId.UNKNOWN) {
                return mOwner.IsAnyRegisteredAnimTrackingCallback();
            }
            return mOwner.IsRegisteredAnimTrackingCallback(mEventIdEnum);
        }

        public void CleanUp() {

        }
    }
}
