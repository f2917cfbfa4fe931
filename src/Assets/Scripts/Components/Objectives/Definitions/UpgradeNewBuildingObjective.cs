/*
 * Objective met by an upgrade event for a building. The event's object id is resolved, optionally
 * checked against BuildingCatalog, and tested for SpecificUpgradeKey, or for any upgrade when the
 * key is empty. With Count above 1, each matching event raises the character's saved objective
 * counter while the objective is accepted, and the objective completes only once the counter
 * reaches Count. Localized text receives Count, and tracking text also receives the current
 * counter.
 */
using Assets.Scripts.Components.Catalog;
using Assets.Scripts.Components.Tuning;
using Assets.Scripts.Service;
using Assets.Scripts.Service.Events;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Assets.Scripts.Components.Objectives.Definitions
{
    [CreateAssetMenu(fileName = "NewObjective", menuName = "Sylador/Objective/Upgrade New Building", order = 1)]
    public class UpgradeNewBuildingObjective : CharacterSpecificObjective
    {
        // If it's null, we don't require a building catalog
        public CatalogInfo BuildingCatalog;
        // if left blank, we accept any upgrade
        public string SpecificUpgradeKey;

        /// <summary>
        /// Only used when above 1; at 0 or 1 a single matching upgrade completes the objective.
        /// </summary>
        public int Count;

        // Get the localized name for this objective (including any augments)
        public override string GetLocalizedName()
        {
            return Localization.LocalizeString(Name, Count);
        }

        // Get the localized description for this objective (including any augments)
        public override string GetLocalizedDescription()
        {
            return Localization.LocalizeString(Description, Count);
        }

        public override string GetTrackingDescription(GameObject owner)
        {
            if (!TrackingDescription.IsEmpty)
            {
                // additional details
                var comp = owner.GetComponent<CharacterObjectivesComponent>();
                return Localization.LocalizeString(TrackingDescription, Count, comp.ObjectiveSaveNum);
            }
            return GetLocalizedDescription();
        }

        public override bool IsMet(GameObject owner, BaseEventData eventData)
        {
            // Any event that is not ObjectIdEventData fails.
            var objUpgradedEvent = eventData as ObjectIdEventData;

            if (objUpgradedEvent == null)
                return false;

            var upgradedObj = Services.ObjectManager.GetObject(objUpgradedEvent.ObjectId);

            if (upgradedObj == null)
                return false;

            // The building type check is skipped when BuildingCatalog is unset.
            if (BuildingCatalog != null && Services.Catalog.GetCatalog(upgradedObj) != BuildingCatalog)
                return false;

            var hasDesiredUpgrade = HasDesiredUpgrade(upgradedObj);

            // With Count 3 and a counter starting at 0, the first two matching events raise it to
            // 1 and 2 and return false, and the third reaches 3 and returns true. Events without
            // the desired upgrade are not counted.
            if(Count > 1 && hasDesiredUpgrade)
            {
                var objComp = owner.GetComponent<CharacterObjectivesComponent>();
                // Matching upgrades made while the objective is not accepted are not counted.
                if (!objComp.AcceptedCurrentObjective)
                    return false;
                objComp.IncrementSaveNum();

                if (objComp.ObjectiveSaveNum < Count)
                    return false;
            }
            return hasDesiredUpgrade;
        }

        private bool HasDesiredUpgrade(GameObject obj)
        {
            var upgradeComp = obj.GetComponent<UpgradeableComponent>();

            if (upgradeComp == null)
                return false;

            var hasUpgrade = upgradeComp.HasAnyUpgrade();

            // A non-empty key replaces the any-upgrade result, so only that upgrade counts.
            if (!string.IsNullOrEmpty(SpecificUpgradeKey))
            {
                hasUpgrade = upgradeComp.HasUpgrade(SpecificUpgradeKey);
            }

            return hasUpgrade;
        }
    }
}
