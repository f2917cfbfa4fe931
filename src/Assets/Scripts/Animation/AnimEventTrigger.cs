/*
 * Fires one animation event per state entry, passing EnumEventId as an int to the AnimatorHandler
 * on the same object once the state's playback fraction reaches PlaybackTimeToTriggerEvent, or
 * when the state exits if that point was never reached.
 */
using UnityEngine;

namespace Assets.Scripts.Animation
{
  public class AnimEventTrigger : StateMachineBehaviour
  {
    public AnimationEventId EnumEventId;
    public float PlaybackTimeToTriggerEvent;
    private bool mHasTriggeredEvent;

    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) => this.mHasTriggeredEvent = false;

    public override void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
      // normalizedTime % 1 is the fraction of the current loop, so 2.3 becomes 0.3; the flag is
      // cleared only on entry, so a looping state fires once, not once per loop.
      if ((double) (stateInfo.normalizedTime % 1f) < (double) this.PlaybackTimeToTriggerEvent || this.mHasTriggeredEvent)
        return;
      this.TriggerEvent(animator);
      this.mHasTriggeredEvent = true;
    }

    private void TriggerEvent(Animator animator)
    {
      AnimatorHandler component = animator.GetComponent<AnimatorHandler>();
      if (!((Object) component != (Object) null))
        return;
      component.AnimEvent((int) this.EnumEventId);
    }

    public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
      if (this.mHasTriggeredEvent)
        return;
      this.TriggerEvent(animator);
      this.mHasTriggeredEvent = true;
    }
  }
}
