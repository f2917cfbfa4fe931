/*
 * A yield that resumes at the next check unless game speed is Paused, in which case it keeps
 * waiting until play resumes.
 */
using Assets.Scripts.Service;
using UnityEngine;

namespace Assets.Scripts.Interactions.CustomYields {
    public class WaitForNextTick : CustomYieldInstruction {
        public override bool keepWaiting {
            get {
                if (Services.DateTime.CurrentGameSpeed == DateTimeService.GameSpeed.Paused) {
                    return true;
                }
                return false;
            }
        }
    }
}
