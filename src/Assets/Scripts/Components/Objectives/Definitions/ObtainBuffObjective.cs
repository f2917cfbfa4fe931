/*
 * Met when the owner carries at least RequiredMinStacks stacks of RequiredBuff. The name and
 * description text are filled with the buff's localized name and that stack count.
 */
using Assets.Scripts.Components.Buff;
using Assets.Scripts.Service;
using UnityEngine;
using UnityEngine.EventSystems;
using static Assets.Scripts.Service.Objectives.ObjectiveTracker;

namespace Assets.Scripts.Components.Objectives.Definitions
{
   [CreateAssetMenu(fileName = "NewObjective", menuName = "Catadel/Objective/ObtainBuffObjective", order = 1)]
   public class ObtainBuffObjective : CharacterSpecificObjective
   {      
      public BuffAssetDefinition RequiredBuff;
      public int RequiredMinStacks = 1;

      public override bool IsMet(GameObject owner, BaseEventData eventData)
      {
         BuffComponent buffComp = owner.GetComponent<BuffComponent>();
         // An owner without a buff component is never met. Example: RequiredMinStacks 2 with one
         // stack returns false.
         if (buffComp != null &&
               buffComp.GetBuffStacks(RequiredBuff) >= RequiredMinStacks)
         {
            // met!
            return true;
         }

         return false;
      }

      public override string GetLocalizedName()
      {
         return Localization.LocalizeString(Name, Localization.LocalizeString(RequiredBuff.Name), RequiredMinStacks);
      }
      public override string GetLocalizedDescription()
      {
         return Localization.LocalizeString(Description, Localization.LocalizeString(RequiredBuff.Name), RequiredMinStacks);
      }
   }
}
