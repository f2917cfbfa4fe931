using Assets.Scripts.Service;
using UnityEngine;

namespace Assets.Scripts.Interactions.CustomYields {
    public class WaitForNextTick : CustomYieldInstruction {
        public override bool keepWaiting {
            get {
                if (Services.DateTime.CurrentGameSpeed == DateHandler.GameSpeed.PAUSED) {
                    return true;
                }
                return false;
            }
        }
    }
}
