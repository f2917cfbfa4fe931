/*
 * Spawns a lost item owned by the character at one of the trip locations recorded on the
 * character's clumsy buff. The objective is met when an event's triggering object is that owned
 * quest object. The buff must be present and hold at least two locations before the objective can
 * be offered or set up. Declining after acceptance destroys the owned quest object, so accepting
 * again cannot leave extra items in the world.
 */
using Assets.Scripts.Components.Buff;
using Assets.Scripts.Components.Catalog;
using Assets.Scripts.Service;
using Assets.Scripts.Service.Events;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Assets.Scripts.Components.Objectives.Definitions
{
   [CreateAssetMenu(fileName = "NewObjective", menuName = "Catadel/Objective/FindLostItemObjective", order = 1)]
   public class FindLostItemObjective : CharacterSpecificObjective
   {
      public BuffAssetDefinition BuffDefinition;
      public CatalogInfo LostItemCatalog;
      public float MinDistanceForSpawn = 40.0f;

      public override bool CanBeRequested(GameObject owner)
      {
         if (!base.CanBeRequested(owner))
         {
            return false;
         }

         var locations = GetSuitableLostItemLocations(owner);
         if (locations == null ||
             locations.Count <= 1)
         {
            return false;
         }

         return true;
      }

      public override bool SetupOnAccepted(GameObject owner)
      {
         var list = GetSuitableLostItemLocations(owner);
         if (list == null ||
             list.Count <= 1)
         {
            return false;
         }

         // This first pick comes from all trip locations. It is replaced below whenever some
         // location is both at least MinDistanceForSpawn from the character and in fog. Example:
         // with the default of 40, a location 35 units away can only be chosen through this
         // fallback.
         Vector3 randomLoc = list[Random.Range(0, list.Count)];

         // Modify the random position so that we arent too close to the character
         // And are in the fog, if we dont have a position that handles, its no sweat
         var validLocations = new System.Collections.Generic.List<Vector3>();
         foreach (Vector3 pos in list)
         {
            if (Vector3.Distance(pos, owner.transform.position) >= MinDistanceForSpawn &&
                Services.FogOfWar.IsInFog(pos))
            {
               validLocations.Add(pos);
            }
         }

         if (validLocations.Count > 0)
         {
            randomLoc = validLocations[Random.Range(0, validLocations.Count)];
         }


         // Making the character an owner lets IsMet and OnDeclinedAfterAccept find the item
         // through GetOwnedItem with the quest object ownership type.
         GameObject newLostItem = LootComponent.SpawnSingleLoot(LostItemCatalog,
                                      randomLoc,
                                      2.0f);
         newLostItem.GetComponent<OwnableObjectComponent>().AddOwner(owner);

         return true;
      }

      public override void OnDeclinedAfterAccept(GameObject owner)
      {
         GameObject questObject = owner.GetComponent<CharacterInstanceComponent>().GetOwnedItem(OwnableObjectComponent.OwnershipType.Quest_Object);
         if (questObject != null)
         {
            // we dont want people declining us to be able to redo, that will spawn too many.
            // potentially instead we want this to just get unaccepted, but eh
            Utils.DestroyObjectSafe(questObject);
         }
      }

      /// <summary>
      /// Returns null when the owner has no buff component, or when the buff at BuffDefinition's
      /// asset path is not a clumsy buff instance. Otherwise it returns that buff's TripLocations
      /// list directly.
      /// </summary>
      private System.Collections.Generic.List<Vector3> GetSuitableLostItemLocations(GameObject owner)
      {
         BuffComponent buffComp = owner.GetComponent<BuffComponent>();
         if (buffComp == null)
         {
            return null;
         }

         ClumsyBuffInstance buffInst = buffComp.GetBuffInstance(BuffDefinition.AssetPath) as ClumsyBuffInstance;
         if (buffInst == null)
         {
            return null;
         }

         return buffInst.TripLocations;
      }
      public override bool IsMet(GameObject owner, BaseEventData eventData)
      {
         // Any event that is not game-object event data, including null, returns false. This is
         // why the base CanBeRequested check never finds this objective met.
         GameObjectEventData goEvent = eventData as GameObjectEventData;
         if (goEvent == null)
         {
            return false;
         }

         GameObject obj = goEvent.TriggeringGameObject;
         if (owner.GetComponent<CharacterInstanceComponent>().GetOwnedItem(OwnableObjectComponent.OwnershipType.Quest_Object) != obj)
         {
            return false;
         }

         return true;
      }
   }
}
