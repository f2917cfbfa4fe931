/*
 * Totals how many of Building the town has placed, plus each listed alternative placeable, and
 * treats the objective as met once that total reaches Count. The name and description text are
 * filled with the building's localized name or description and with Count.
 */
using Assets.Scripts.Components.Catalog;
using Assets.Scripts.Service;
using UnityEngine;
using UnityEngine.EventSystems;
using static Assets.Scripts.Service.Objectives.ObjectiveTracker;

namespace Assets.Scripts.Components.Objectives.Definitions
{
   [CreateAssetMenu(fileName = "NewObjective", menuName = "Catadel/Objective/CharacterBuildingObjective", order = 1)]
   public class CharacterBuildingObjective : CharacterSpecificObjective
   {
      public CatalogInfo Building;
      public CatalogInfo[] OtherPlaceablesThatCount;
      public int Count = 0;

      public override string GetLocalizedName()
      {
         return Localization.LocalizeString(Name, Localization.LocalizeString(Building.Name), Count);
      }

      public override string GetLocalizedDescription()
      {
         return Localization.LocalizeString(Description, Localization.LocalizeString(Building.Description), Count);
      }

      /// <summary>
      /// The sum is town-wide, so the owning character does not affect the result. Example: with
      /// Count 3, two of Building plus one alternative gives 3, which is met.
      /// </summary>
      public override bool IsMet(GameObject owner, BaseEventData eventData)
      {
         int placedCount = Services.Town.GetPlacedObjectCount(Building.AssetPath);
         if ((OtherPlaceablesThatCount != null) && (OtherPlaceablesThatCount.Length != 0))
         {
            foreach (CatalogInfo info in OtherPlaceablesThatCount)
            {
               placedCount += Services.Town.GetPlacedObjectCount(info.AssetPath);
            }
         }

         return placedCount >= Count;
      }
   }
}
