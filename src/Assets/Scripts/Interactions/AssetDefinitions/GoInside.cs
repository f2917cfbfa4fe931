using Assets.Scripts.Components;
using Assets.Scripts.Components.Professions;
using Assets.Scripts.Service;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using static Utils;

namespace Assets.Scripts.Interactions.AssetDefinitions
{
    public class GoInside : InteractionAssetDefinition
    {
        // The interaction only runs if the town is in this directive
        public TownManager.WorkDirective RequiredWorkDirective = TownManager.WorkDirective.TakeShelter;

        protected override Interaction CreateInteractionInstance()
        {
            return new GoInsideInteraction();
        }

        public override bool Test(GameObject actor, GameObject target, bool isAutonomous)
        {
            // Check to see if we are in the right work mode to run it
            if (Services.Town.CurrentWorkDirective != RequiredWorkDirective)
            {
                return false;
            }

            // Ensure that the actor and the target belong to the same faction
            if (Services.Factions.GetFaction(actor) != Services.Factions.GetFaction(target))
            {
                return false;
            }

            if(TerrainService.GetNavMeshAreaTypeAtPos(actor.transform.position) == NavMeshAreas.Indoor)
            {
                return false;
            }

            return true;
        }

        private class GoInsideInteraction : Interaction
        {
            public override IEnumerator Run()
            {
                // Get the main entrance for the building and walk to it
                SlotComponent.SlotName mainEntrance = Target.GetComponent<BuildingComponent>().MainEntranceSlot;
                Vector3 slotPosition = Target.GetComponent<SlotComponent>().GetSlotWorldPosition(mainEntrance);

                // Force a run so that actors take cover in a timely manner
                RequestWalkStyle(RoutingComponent.WalkStyle.Run);

                yield return RouteToLocation(slotPosition);
            }
        }
    }
}
