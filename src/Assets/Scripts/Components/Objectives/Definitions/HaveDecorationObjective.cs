/*
 * Uses the town's total decoration count rather than anything about the owner. The objective is
 * met once that total reaches Count, and the tracking text shows Count and the current total when
 * a tracking string is set.
 */
using Assets.Scripts.Components.Professions;
using Assets.Scripts.Service;
using Assets.Scripts.Service.Events;
using Assets.Scripts.Service.Objectives;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Localization;
using static Assets.Scripts.Service.Objectives.ObjectiveTracker;

namespace Assets.Scripts.Components.Objectives.Definitions
{
   [CreateAssetMenu(fileName = "NewObjective", menuName = "Catadel/Objective/Have Decoration Objective", order = 1)]
   public class HaveDecorationObjective : CharacterSpecificObjective
   {
      public int Count = 0;

      public override string GetLocalizedName()
      {
         return Localization.LocalizeString(Name, Count);
      }

      public override string GetLocalizedDescription()
      {
         return Localization.LocalizeString(Description, Count);
      }

      public override string GetTrackingDescription(GameObject owner)
      {
         if (!TrackingDescription.IsEmpty)
         {
            int currentCount = Services.Town.GetDecorationsCount();
            return Localization.LocalizeString(TrackingDescription, Count, currentCount);
         }

         return GetLocalizedDescription();
      }

      /// <summary>
      /// Example: Count 5 with 3 decorations returns false. With Count 0 this is met immediately,
      /// so the base CanBeRequested never offers it.
      /// </summary>
      public override bool IsMet(GameObject owner, BaseEventData eventData)
      {
         return Services.Town.GetDecorationsCount() >= Count;
      }
   }
}
