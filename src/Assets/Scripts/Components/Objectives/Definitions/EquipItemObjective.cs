/*
 * Checks the owner's equipment renderer. When SpecificEquipment is set, that item must be
 * equipped; otherwise anything in EquipmentSlot meets the objective.
 */
using Assets.Scripts.Components.Catalog;
using Assets.Scripts.Service.Events;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Assets.Scripts.Components.Objectives.Definitions
{
   [CreateAssetMenu(fileName = "NewObjective", menuName = "Catadel/Objective/EquipItemObjective", order = 1)]
   public class EquipItemObjective : CharacterSpecificObjective
   {
      [Header ("Choose one or the other. not both")]
      public EquipmentCatalogInfo SpecificEquipment;
      public EquipmentSlot EquipmentSlot;

      public override bool IsMet(GameObject owner, BaseEventData eventData)
      {
         EquipmentRendererComponent equipRenderer = owner.GetComponent<EquipmentRendererComponent>();
         if (equipRenderer == null)
         {
            return false;
         }

         // An assigned SpecificEquipment always takes precedence, and EquipmentSlot is then
         // ignored. An owner without an equipment renderer is never met.
         if (SpecificEquipment != null)
         {
            return equipRenderer.IsEquipped(SpecificEquipment);
         }

         return equipRenderer.GetEquippedInSlot(EquipmentSlot) != null;
      }
   }
}
