/*
 * Shows a prop in the owner's equipment slot for part of an animation state: it is created once
 * the loop fraction passes ParentTime, cleared after DestroyTime, and cleared on state exit.
 * mPropInstance records whether this behaviour currently has a prop out and is reset on entry.
 */
using Assets.Scripts.Components;
using UnityEngine;

namespace Assets.Scripts.Animation
{
  public class AnimParentPropTrigger : StateMachineBehaviour
  {
    public GameObject PropToParent;
    public float ParentTime = 0.1f;
    public float DestroyTime = 0.9f;
    private GameObject mPropInstance;
    public EquipmentSlot EquipSlot = EquipmentSlot.MAIN_HAND;

    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) => this.mPropInstance = (GameObject) null;

    public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) => this.RemovePropIfNecessary(animator);

    /// <summary>
    /// The owner comes from AnimatorHandler when one is present; otherwise the animator's own
    /// GameObject is used to find the EquipmentRendererComponent.
    /// </summary>
    private GameObject GetAnimatorOwner(Animator animator)
    {
      AnimatorHandler component = animator.GetComponent<AnimatorHandler>();
      return !((Object) component != (Object) null) ? animator.gameObject : component.Owner;
    }

    private void RemovePropIfNecessary(Animator animator)
    {
      if (!((Object) this.mPropInstance != (Object) null))
        return;
      this.GetAnimatorOwner(animator).GetComponent<EquipmentRendererComponent>().ClearPropInSlot(this.EquipSlot);
      this.mPropInstance = (GameObject) null;
    }

    public override void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
      float num = stateInfo.normalizedTime % 1f;
      // With the defaults 0.1 and 0.9, a fraction of 0.5 creates the prop and 0.95 clears it; a
      // looping state wraps back below 0.1 and then creates it again.
      if ((double) num > (double) this.ParentTime && (double) num <= (double) this.DestroyTime && (Object) this.mPropInstance == (Object) null)
      {
        EquipmentRendererComponent component = this.GetAnimatorOwner(animator).GetComponent<EquipmentRendererComponent>();
        if (!((Object) component != (Object) null))
          return;
        this.mPropInstance = component.CreatePropInSlot(this.EquipSlot, this.PropToParent);
      }
      else
      {
        if ((double) num <= (double) this.DestroyTime || !((Object) this.mPropInstance != (Object) null))
          return;
        this.RemovePropIfNecessary(animator);
      }
    }
  }
}
