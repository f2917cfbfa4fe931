/*
 * Counts the owner's relationships whose type sits at or above RelType, or at or below it,
 * depending on Comparison. The objective is met once that count reaches Count, and the same count
 * feeds the tracking text.
 */
using System;
using Assets.Scripts.Components.Relationships;
using Assets.Scripts.Service;
using Assets.Scripts.Service.Objectives;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Localization;
using static Assets.Scripts.Service.Objectives.ObjectiveTracker;

namespace Assets.Scripts.Components.Objectives.Definitions
{
   [CreateAssetMenu(fileName = "NewObjective", menuName = "Catadel/Objective/CumulativeRelationshipObjectivew", order = 1)]
   public class CumulativeRelationshipObjective : CharacterSpecificObjective
   {
      public RelationshipTuning.RelationshipType RelType;
      public ComparisonType Comparison = ComparisonType.GreaterThanOrEqual;
      public int Count = 1;

      public override string GetLocalizedName()
      {
         return Localization.LocalizeString(Name, Count);
      }

      public override string GetLocalizedDescription()
      {
         return Localization.LocalizeString(Description, Count);
      }

      /// <summary>
      /// When a tracking string is set it receives the target Count and the current count, for
      /// example 1 of 3; otherwise the plain description is shown.
      /// </summary>
      public override string GetTrackingDescription(GameObject owner)
      {
         if (!TrackingDescription.IsEmpty)
         {
            int currentCount = GetCount(owner);
            return Localization.LocalizeString(TrackingDescription, Count, currentCount);
         }

         return GetLocalizedDescription();
      }

      /// <summary>
      /// Relationship types are compared by their enum integer values, so "above" and "below"
      /// follow the declaration order of the type enum. Any Comparison other than
      /// GreaterThanOrEqual takes the at-or-below branch. Example: with RelType at value 2 and
      /// GreaterThanOrEqual, relationships of values 1, 2 and 3 give a count of 2.
      /// </summary>
      private int GetCount(GameObject owner)
      {
         RelationshipComponent relationshipComp = owner.GetComponent<CharacterInstanceComponent>().Relationships;
         if (relationshipComp == null)
         {
            // Ok if its in headless we totally can have a null character there, we just wont have any entries for him
            return 0;
         }

         int res = 0;
         int toCheck = (int)RelType;
         foreach (Relationship rel in relationshipComp.GetRelationships())
         {
            int currentType = (int)rel.RelType;
            if (Comparison == ComparisonType.GreaterThanOrEqual)
            {
               if (currentType >= toCheck)
               {
                  ++res;
               }
            }
            else
            {
               if (currentType <= toCheck)
               {
                  ++res;
               }
            }
         }

         return res;
      }

      public override bool IsMet(GameObject owner, BaseEventData eventData)
      {
         return GetCount(owner) >= Count;
      }
   }
}
