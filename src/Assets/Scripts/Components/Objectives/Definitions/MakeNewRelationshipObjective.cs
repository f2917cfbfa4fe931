/*
 * Checks each event against the owner: the triggering character's relationship type with the owner
 * must be at or above RelType, or at or below it. When CountRequired is above one, each qualifying
 * event after acceptance increments a saved counter on the owner's objectives component. The
 * objective is met only once that counter reaches CountRequired, and the same counter appears in
 * the tracking text.
 */
using System;
using Assets.Scripts.Components.Relationships;
using Assets.Scripts.Service;
using Assets.Scripts.Service.Events;
using Assets.Scripts.Service.Objectives;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Localization;
using static Assets.Scripts.Service.Objectives.ObjectiveTracker;

namespace Assets.Scripts.Components.Objectives.Definitions
{
   [CreateAssetMenu(fileName = "NewObjective", menuName = "Catadel/Objective/MakeNewRelationshipObjective", order = 1)]
   public class MakeNewRelationshipObjective : CharacterSpecificObjective
   {
      public RelationshipTuning.RelationshipType RelType;
      public ComparisonType Comparison = ComparisonType.GreaterThanOrEqual;
      public int CountRequired = 1;

      public override string GetLocalizedName()
      {
         return Localization.LocalizeString(Name, CountRequired);
      }

      public override string GetLocalizedDescription()
      {
         return Localization.LocalizeString(Description, CountRequired);
      }

      public override string GetTrackingDescription(GameObject owner)
      {
         if (!TrackingDescription.IsEmpty)
         {
            CharacterObjectivesComponent charComp = owner.GetComponent<CharacterObjectivesComponent>();
            // ObjectiveSaveNum is the progress counter that IsMet advances.
            return Localization.LocalizeString(TrackingDescription, CountRequired, charComp.ObjectiveSaveNum);
         }

         return GetLocalizedDescription();
      }

      /// <summary>
      /// Returns true if we've met the count
      /// </summary>
      public override bool IsMet(GameObject owner, BaseEventData eventData)
      {
         GameObjectEventData goEvent = eventData as GameObjectEventData;
         if (goEvent == null)
         {
            return false;
         }

         GameObject triggerer = goEvent.TriggeringGameObject;

         int toCheck = (int)RelType;       
         // Types are compared as enum integer values, so the declaration order of the relationship
         // types decides what counts as higher.
         int currentType = (int)RelationshipComponent.GetRelationshipType(owner, triggerer);

         bool metBasicCriteria = false;
         if (Comparison == ComparisonType.GreaterThanOrEqual)
         {
            if (currentType >= toCheck)
            {
               metBasicCriteria = true;
            }
         }
         else
         {
            if (currentType <= toCheck)
            {
               metBasicCriteria = true;
            }
         }

         // With a CountRequired of one, the first qualifying event meets the objective without
         // using the counter.
         if (CountRequired > 1 &&
            metBasicCriteria)
         {
            CharacterObjectivesComponent charComp = owner.GetComponent<CharacterObjectivesComponent>();
            // Qualifying events before acceptance neither count toward progress nor meet the
            // objective.
            if (!charComp.AcceptedCurrentObjective)
            {
               // Not accepted, just keep track of how many people they've known
               return false;
            }

            // The counter is incremented before the comparison. Example: with CountRequired 3 and
            // the counter at 2, it becomes 3 and the call returns true. Each qualifying call
            // increments it, including repeated events from the same character.
            charComp.IncrementSaveNum();
            if (charComp.ObjectiveSaveNum < CountRequired)
            {
               // we havent met all the criteria, only told them
               return false;
            }
         }

         return metBasicCriteria;
      }
   }
}
