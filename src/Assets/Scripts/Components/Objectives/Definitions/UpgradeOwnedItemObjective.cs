/*
 * Objective for upgrading the item the character owns under DesiredOwnership. CanBeRequested
 * offers it only when that item exists, can be upgraded, and lacks the wanted upgrade:
 * SpecificUpgradeKey, or any upgrade when the key is empty. IsMet accepts an upgrade event only
 * for that same item and then checks that the upgrade is present.
 */
using Assets.Scripts.Components.Inventory;
using Assets.Scripts.Service;
using Assets.Scripts.Service.Events;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Assets.Scripts.Components.Objectives.Definitions
{
    [CreateAssetMenu(fileName = "NewObjective", menuName = "Sylador/Objective/Upgrade Owned Item", order = 1)]
    public class UpgradeOwnedItemObjective : CharacterSpecificObjective
    {
        public OwnableObjectComponent.OwnershipType DesiredOwnership;
        public string SpecificUpgradeKey;

        public override bool CanBeRequested(GameObject owner)
        {
            if (!base.CanBeRequested(owner))
                return false;

            // Check the owned item first
            var ownable = owner.GetComponent<CharacterInstanceComponent>().GetOwnedItem(DesiredOwnership);
            if (ownable == null)
                return false;

            var upgradeComp = ownable.GetComponent<UpgradeableComponent>();

            // An item without an UpgradeableComponent cannot be the target.
            if (upgradeComp == null)
                return false;

            // If we have a specific upgrade in mind, we want to be certain that the item doesn't already have it
            if (!string.IsNullOrEmpty(SpecificUpgradeKey))
            {
                // With a key set, other upgrades already on the item do not block the request;
                // without a key, any existing upgrade does.
                if (upgradeComp.HasUpgrade(SpecificUpgradeKey))
                    return false;
            }
            else if (upgradeComp.HasAnyUpgrade())
                return false;

            return true;
        }

        public override bool IsMet(GameObject owner, BaseEventData eventData)
        {
            var objUpgradedEvent = eventData as ObjectIdEventData;

            if (objUpgradedEvent == null)
                return false;

            var upgradedObj = Services.ObjectManager.GetObject(objUpgradedEvent.ObjectId);

            if (upgradedObj == null)
                return false;

            var ownable = owner.GetComponent<CharacterInstanceComponent>().GetOwnedItem(DesiredOwnership);
            // Compares game objects, so an upgrade to any other object, even one of the same kind,
            // does not count.
            if (ownable == null || ownable.gameObject != upgradedObj.gameObject)
                return false;

            var upgradeComp = upgradedObj.GetComponent<UpgradeableComponent>();

            if (upgradeComp == null)
                return false;

            if (!string.IsNullOrEmpty(SpecificUpgradeKey))
            {
                return upgradeComp.HasUpgrade(SpecificUpgradeKey);
            }

            return upgradeComp.HasAnyUpgrade();
        }
    }
}
