/*
 * Unequips one equipment slot midway through a spin animation and has the actor carry the removed
 * object. Run registers the MID_SPIN callback before playing the spin so that it is in place when
 * the event fires. OnMidSpin takes the item from SlotToUnequip and picks it up into carry posture,
 * and does nothing more if the slot yields no object.
 */
using UnityEngine;
using Assets.Scripts.Components;
using Assets.Scripts.Components.Postures;
using System.Collections;
using Assets.Scripts.Animation;

namespace Assets.Scripts.Interactions.AssetDefinitions
{
  public class UnequipItem : InteractionAssetDefinition
  {
    protected override Interaction CreateInteractionInstance()
    {
      return (Interaction) new UnequipItem.UnequipItemInteraction();
    }

    public override bool Test(UnityEngine.GameObject actor, UnityEngine.GameObject target, bool isAutonomous = false)
    {
      return true;
    }

    public class UnequipItemInteraction : Interaction
    {
      /// <summary>
      /// Read at the spin's midpoint. CreateInteractionInstance leaves it at its default, so the
      /// slot has to be assigned on the instance before then.
      /// </summary>
      public EquipmentSlot SlotToUnequip;

      public override IEnumerator Run()
      {
        this.AddAnimationCallback(AnimationEventId.MID_SPIN, new AnimationEventCallback(this.OnMidSpin));
        yield return (object) this.PlayAnimation(OneShotAnimState.Spin);
      }

      private void OnMidSpin(AnimationEventId eventId)
      {
        UnityEngine.GameObject objectSafe = this.mActorCharacterInstance.Equipment.Unequip(this.SlotToUnequip);
        if ((UnityEngine.Object) objectSafe != (UnityEngine.Object) null)
          CarryPosture.PickUpCarryTarget(this.Actor, objectSafe);
      }
    }
  }
}
