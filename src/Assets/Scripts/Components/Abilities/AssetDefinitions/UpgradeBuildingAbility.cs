/*
 * Drives building renovations for an upgrade identified by SaveKey. Using the ability asks the
 * UpgradeableComponent to request the upgrade and, if the request succeeds, marks the building as
 * under renovation. ApplyUpgrade later completes the renovation and saves the upgrade.
 * RestoreUpgrade sets the building's renovation state from an in-progress flag.
 */
using Assets.Scripts.Service;
using UnityEngine;

namespace Assets.Scripts.Components.Abilities.AssetDefinitions
{

    [CreateAssetMenu(fileName = "AbilityNameHere", menuName = "Sylador/Ability/Building Upgrade", order = 1)]
    public class UpgradeBuildingAbility : UpgradeObjectAbility
    {
        public SlotComponent.SlotName[] ConstructionRoutingSlots;
        protected override void OnUseBeforeConsumeCost(GameObject user)
        {
            UpgradeableComponent upgradeable = user.GetComponent<UpgradeableComponent>();
            if (upgradeable == null)
                return;

            // Renovation starts only when SetRequestedUpgrade returns true; without a
            // BuildingComponent, only the request is left.
            if (upgradeable.SetRequestedUpgrade(SaveKey))
            {
                BuildingComponent buildingComponent = user.GetComponent<BuildingComponent>();
                if (buildingComponent != null)
                {
                    buildingComponent.SetUnderRenovation(SaveKey);
                }
            }
        }
        public override void RestoreUpgrade(GameObject user, bool isInProgress)
        {
            BuildingComponent buildingComponent = user.GetComponent<BuildingComponent>();
            if (buildingComponent == null)
                return;
            if(isInProgress)
            {
                buildingComponent.SetUnderRenovation(SaveKey);
            }
            else
            {
                buildingComponent.CompleteRenovation(SaveKey);
            }
        }
        public override void ApplyUpgrade(GameObject user)
        {
            UpgradeableComponent upgradeable = user.GetComponent<UpgradeableComponent>();
            if (upgradeable == null)
                return;
            BuildingComponent buildingComponent = user.GetComponent<BuildingComponent>();
            if (buildingComponent == null)
                return;
            // An upgrade that is already recorded is skipped, so applying it twice does not
            // complete the renovation again.
            if (upgradeable.HasUpgrade(SaveKey))
                return;
            buildingComponent.CompleteRenovation(SaveKey);
            upgradeable.SaveUpgradeAndClearRequests(SaveKey);
        }
    }
}
