/*
 * Objective met once at least Count placed buildings across all listed catalog entries carry an
 * upgrade. For each asset path it gets placed object ids from the town service and resolves each
 * one to a game object. It then checks the object's UpgradeableComponent for either a named
 * upgrade or any upgrade. The name and description are localized with Count as the argument.
 */
using Assets.Scripts.Components;
using Assets.Scripts.Components.Catalog;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Assets.Scripts.Service.Objectives.Definitions
{
    [CreateAssetMenu(fileName = "NewObjective", menuName = "Catadel/Objective/Have Upgraded Buildings", order = 1)]
    public class HaveUpgradedBuildingsObjective : ObjectiveAssetDefinition
    {
        public CatalogInfo[] Buildings;
        
        public string SpecificUpgradeKey;
        
        public int Count;

        public override string GetLocalizedName()
        {
            return Localization.LocalizeString(Name, Count);
        }

        public override string GetLocalizedDescription()
        {
            return Localization.LocalizeString(Description, Count);
        }

        public override bool IsMet(GameObject owner, BaseEventData eventData)
        {
            int upgradedCount = 0;

            foreach (var buildingInfo in Buildings)
            {
                // A catalog entry listed twice in Buildings has its buildings counted twice.
                var placedObjects = Services.Town.GetPlacedObjects(buildingInfo.AssetPath);
                
                if (placedObjects != null)
                {
                    foreach (long objId in placedObjects)
                    {
                        if (IsUpgradedBuilding(objId))
                        {
                            upgradedCount++;
                        }
                    }
                }
            }

            // A Count of zero or less is met even when no buildings exist.
            return upgradedCount >= Count;
        }

        private bool IsUpgradedBuilding(long id)
        {
            var go = Services.ObjectManager.GetObject(id);
            // Ids that no longer resolve, and objects without an UpgradeableComponent, count as
            // not upgraded.
            if (go == null) return false;

            var upgradeComp = go.GetComponent<UpgradeableComponent>();
            if (upgradeComp == null) return false;

            // Check specific upgrade if provided
            if (!string.IsNullOrEmpty(SpecificUpgradeKey))
            {
                // When a key is set, only that upgrade counts and other upgrades are ignored.
                return upgradeComp.HasUpgrade(SpecificUpgradeKey);
            }

            // Otherwise check for any upgrade
            return upgradeComp.HasAnyUpgrade();
        }
    }
}
