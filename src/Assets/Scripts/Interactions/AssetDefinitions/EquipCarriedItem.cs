/*
 * Equips the carried target item onto the actor. Test needs an equipment holder, an
 * EquipmentCatalogInfo for the target, and CanEquip to agree. Run plays a spin animation, and the
 * equip itself happens at the MID_SPIN event. On success the target is unlinked, the carry posture
 * popped and the target destroyed; any carry object EquipItem returns is then picked up.
 */
using System.Collections;
using Assets.Scripts.Animation;
using Assets.Scripts.Components;
using Assets.Scripts.Components.Catalog;
using Assets.Scripts.Components.Postures;
using Assets.Scripts.Service;
using UnityEngine;

namespace Assets.Scripts.Interactions.AssetDefinitions
{
    public class EquipCarriedItem : InteractionAssetDefinition
    {
        protected override Interaction CreateInteractionInstance()
        {
            return new EquipCarriedItemInteraction();
        }

        public override bool Test(GameObject actor, GameObject target, bool isAutonomous)
        {
            var equipComp = actor.GetComponent<CharacterInstanceComponent>().Equipment;
            if (equipComp == null)
            {
                return false;
            }

            var equipCatalog = Services.Catalog.GetCatalog(target) as EquipmentCatalogInfo;
            if (equipCatalog == null)
            {
                return false;
            }

            if (!equipComp.CanEquip(equipCatalog))
            {
                return false;
            }

            return true;
        }

        private class EquipCarriedItemInteraction : Interaction
        {
            public override IEnumerator Run()
            {
                // The callback is registered before the animation starts, so the mid-spin event
                // reaches OnMidSpin.
                AddAnimationCallback(AnimationEventId.MID_SPIN, OnMidSpin);
                yield return PlayAnimation(OneShotAnimState.Spin);
            }

            private void OnMidSpin(AnimationEventId eventId)
            {
                var target = Target;
                var equipHolder = mActorCharacterInstance.Equipment;
                var equipCatalog = Services.Catalog.GetCatalog(target) as EquipmentCatalogInfo;

                GameObject carryObject;
                // If EquipItem returns false, nothing else changes and the target stays carried.
                if (equipHolder.EquipItem(equipCatalog, out carryObject))
                {
                    UnlinkTarget();
                    // The target is unlinked and the posture popped before the carried object is
                    // destroyed.
                    Actor.GetComponent<PostureComponent>().PopPosture();
                    Utils.DestroyObjectSafe(target);

                    // EquipItem may return no carry object. Only a returned one is put into the
                    // carry posture.
                    if (carryObject != null)
                    {
                        CarryPosture.PickUpCarryTarget(Actor, carryObject);
                    }
                }
            }
        }
    }
}
