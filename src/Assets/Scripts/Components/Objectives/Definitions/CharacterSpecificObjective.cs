/*
 * Base for objectives tied to one character. It holds the tuning that decides whether an objective
 * can be offered: disallowed traits, the owner's profession and level, and the best level anyone
 * in town has in given professions. It also holds default hooks for acceptance, decline and
 * tracking text, which subclasses override. CanBeRequested checks these gates in order, then calls
 * the subclass IsMet with no event data, so an objective that is already satisfied is not offered.
 */
using Assets.Scripts.Components.Interactions;
using Assets.Scripts.Components.Professions;
using Assets.Scripts.Components.Trait;
using Assets.Scripts.Service;
using Assets.Scripts.Service.Events;
using Assets.Scripts.Service.Objectives;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Localization;
using static Assets.Scripts.Service.Objectives.ObjectiveTracker;

namespace Assets.Scripts.Components.Objectives.Definitions
{
   public abstract class CharacterSpecificObjective : ObjectiveAssetDefinition
   {
      [Header("Character Specific Tuning")]
      public bool ListenToEventOnCharacterOnly = true;
      public TraitType[] DisallowedTraits = null;
      public ProfessionIntPair OwnerProfRequirement = null;
      public ProfessionIntPair[] TownProfessionRequirements = null;

      public LocalizedString TrackingDescription;

      /// <summary>
      /// Returning false means the objective could not be prepared for this owner; the base has
      /// nothing to set up.
      /// </summary>
      public virtual bool SetupOnAccepted(GameObject owner)
      {
         return true;
      }

      public virtual void OnDeclinedAfterAccept(GameObject owner)
      {
      }

      public virtual bool CanBeRequested(GameObject owner)
      {
         if (TraitComponent.HasAnyTrait(owner, DisallowedTraits))
         {
            return false;
         }

         // A requirement whose profession is None counts as no requirement. Otherwise the owner
         // must hold exactly that profession at a level of at least Value, and a missing
         // profession component fails.
         if (OwnerProfRequirement != null && OwnerProfRequirement.Profession != ProfessionType.None)
         {
            ProfessionComponent professionComponent = owner.GetComponent<CharacterInstanceComponent>().Profession;
            if (professionComponent == null ||
               professionComponent.CurrentProfessionType != OwnerProfRequirement.Profession ||
               professionComponent.Level < OwnerProfRequirement.Value)
            {
               {
                  return false;
               }
            }
         }

         if (TownProfessionRequirements != null && TownProfessionRequirements.Length != 0)
         {
            for (int i = 0; i < TownProfessionRequirements.Length; i++)
            {
               if (Services.Town.GetMaxProfessionLevel(TownProfessionRequirements[i].Profession) < TownProfessionRequirements[i].Value)
               {
                  return false;
               }
            }
         }

         // IsMet gets null event data here, so subclasses whose IsMet needs an event return false
         // and stay requestable.
         return !IsMet(owner, null);
      }

      public virtual string GetTrackingDescription (GameObject owner)
      {
         return GetLocalizedDescription();
      }
   }
}
