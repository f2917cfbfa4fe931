/*
 * Compares the owner's current profession with ProfType. The objective is met when they match, or
 * when they differ if IsNegation is set.
 */
using Assets.Scripts.Components.Professions;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Assets.Scripts.Components.Objectives.Definitions
{
   [CreateAssetMenu(fileName = "NewObjective", menuName = "Catadel/Objective/HaveProfessionObjective", order = 1)]
   public class HaveProfessionObjective : CharacterSpecificObjective
   {
      public ProfessionType ProfType;
      public bool IsNegation; // When true, the character needs to not have that profession

      public override bool IsMet(GameObject owner, BaseEventData eventData)
      {
         // Requires a character instance component with a profession on the owner. Example: with
         // IsNegation set and ProfType equal to the owner's profession, this returns false.
         CharacterInstanceComponent charInstanceComponent = owner.GetComponent<CharacterInstanceComponent>();
         if (IsNegation)
         {
            if (charInstanceComponent.Profession.CurrentProfessionType != ProfType)
            {
               return true;
            }
         }
         else
         {
            if (charInstanceComponent.Profession.CurrentProfessionType == ProfType)
            {
               return true;
            }
         }

         return false;
      }
   }
}
