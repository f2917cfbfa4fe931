/*
 * Counts placed town buildings of the listed catalog types that carry an upgrade: the one named by
 * SpecificUpgradeKey, or any upgrade when the key is empty. The objective is met when that count
 * reaches Count. Buildings are resolved by id through the object manager, so an id that no longer
 * resolves counts as not upgraded.
 */
using System.Collections.Generic;
using Assets.Scripts.Components.Catalog;
using Assets.Scripts.Service;
using UnityEngine;
using UnityEngine.EventSystems;
using static Assets.Scripts.Service.Objectives.ObjectiveTracker;

namespace Assets.Scripts.Components.Objectives.Definitions
{
   [CreateAssetMenu(fileName = "NewObjective", menuName = "Catadel/Objective/Char Have Upgrade Building", order = 1)]
   public class HaveUpgradedBuildingsCharObjective : CharacterSpecificObjective
   {
      public CatalogInfo[] Buildings;
      public string SpecificUpgradeKey;
      public int Count = 0;

      public override string GetLocalizedName()
      {
         return Localization.LocalizeString(Name, Count);
      }

      public override string GetLocalizedDescription()
      {
         return Localization.LocalizeString(Description, Count);
      }

      public override string GetTrackingDescription (GameObject owner)
      {
         if (!TrackingDescription.IsEmpty)
         {
              CharacterObjectivesComponent objComp = owner.GetComponent<CharacterObjectivesComponent>();
              // The tracking string receives the target first, then the current count.
              return Localization.LocalizeString(TrackingDescription, Count, GetNumUpgradedBuildings());
         }

         return GetLocalizedDescription();
      }

      public override bool IsMet(GameObject owner, BaseEventData eventData)
      {
         return GetNumUpgradedBuildings() >= Count;      
      }

      /// <summary>
      /// The count is town-wide and does not depend on the owner. A catalog type with no placed
      /// list is skipped. Example: two placed of one type with one upgraded, plus one upgraded of
      /// another type, gives 2.
      /// </summary>
      private int GetNumUpgradedBuildings()
      {
         int totalCount = 0;
         foreach (CatalogInfo info in Buildings)
         {
            List<long> upgradeableBuildings = Services.Town.GetPlacedObjects(info.AssetPath);
            if (upgradeableBuildings == null)
            {
               continue;
            }

            foreach (long buildingId in upgradeableBuildings)
            {
               if (IsUpgradedBuilding(buildingId))
               {
                  ++totalCount;
               }
            }
         }
         
         return totalCount;
      }
      private bool IsUpgradedBuilding(long id)
      {
         GameObject obj = Services.ObjectManager.GetObject(id);
         if (obj == null)
         {
            return false;
         }

         UpgradeableComponent upgradeComp = obj.GetComponent<UpgradeableComponent>();
         if (upgradeComp == null)
         {
            return false;
         }

         // A null or empty key means any upgrade qualifies.
         if (!string.IsNullOrEmpty(SpecificUpgradeKey))
         {
            return upgradeComp.HasUpgrade(SpecificUpgradeKey);
         }
         
         return upgradeComp.HasAnyUpgrade();
      }
   }
}
