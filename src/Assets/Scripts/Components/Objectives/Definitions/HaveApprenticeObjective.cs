/*
 * Offered only to a character whose profession reports no apprentice, and met once the profession
 * returns a non-empty apprentice id. Both checks go through the owner's character instance
 * profession, which must be present.
 */
using System;
using Assets.Scripts.Components.Relationships;
using Assets.Scripts.Service.Events;
using Assets.Scripts.Service.Objectives;
using UnityEngine;
using UnityEngine.EventSystems;
using static Assets.Scripts.Service.Objectives.ObjectiveTracker;

namespace Assets.Scripts.Components.Objectives.Definitions
{
   [CreateAssetMenu(fileName = "NewObjective", menuName = "Catadel/Objective/Have Apprentice Objective", order = 1)]
   public class HaveApprenticeObjective : CharacterSpecificObjective
   {
      public override bool CanBeRequested(GameObject owner)
      {
         if (!base.CanBeRequested(owner))
         {
            return false;
         }

         return owner.GetComponent<CharacterInstanceComponent>().Profession.HasNoApprentice();
      }

      public override bool IsMet(GameObject owner, BaseEventData eventData)
      {
         // An empty Guid stands for "no apprentice" here.
         return owner.GetComponent<CharacterInstanceComponent>().Profession.GetApprentice(false) != Guid.Empty;
      }
   }
}
