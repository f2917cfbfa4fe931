/*
 * Interaction that sends a character to the main entrance of the house it owns. Test rejects
 * characters with no owned house and, for autonomous selection only, those already closer than
 * MinDistanceFromHomeAutonomous. Run routes to the world position of the house's main entrance
 * slot and, for adult bears, sets a leash at the spot reached.
 */
using Assets.Scripts.Animation;
using Assets.Scripts.Components;
using UnityEngine;
using CharacterDescription = Assets.Scripts.Components.CharacterDescription;

namespace Assets.Scripts.Interactions.AssetDefinitions
{
    public class GoHome : InteractionAssetDefinition
    {
        public float MinDistanceFromHomeAutonomous = 20.0f;

        protected override Interaction CreateInteractionInstance()
        {
            return new GoHomeInteraction();
        }

        public override bool Test(GameObject actor, GameObject target, bool isAutonomous)
        {
            GameObject homeObj = actor.GetComponent<CharacterInstanceComponent>().GetOwnedItem(OwnableObjectComponent.OwnershipType.House);
            if(homeObj == null)
            {
                return false;
            }

            float dist = Vector3.Distance(homeObj.transform.position, actor.transform.position);
            // Example: a home 12 units away with the default 20 rejects autonomous use but still
            // allows a player-directed one.
            if(isAutonomous && dist < MinDistanceFromHomeAutonomous)
            {
                return false;
            }

            return true;
        }

        private class GoHomeInteraction : Interaction
        {
            public override System.Collections.IEnumerator Run()
            {
                GameObject home = Actor.GetComponent<CharacterInstanceComponent>().GetOwnedItem(OwnableObjectComponent.OwnershipType.House);
                SlotComponent.SlotName mainDoor = home.GetComponent<BuildingComponent>().MainEntranceSlot;
                Vector3 entrancePt = home.GetComponent<SlotComponent>().GetSlotWorldPosition(mainDoor);

                yield return RouteToLocation(entrancePt);

                // Leash the character where it arrived
                if(mActorCharacterInstance.AgeSpecies == CharacterDescription.AgeSpeciesFlags.Adult_Bear)
                {
                    // An adult bear without a LeashComponent is left unleashed without error.
                    LeashComponent leashComp = Actor.GetComponent<LeashComponent>();
                    if(leashComp != null)
                    {
                        leashComp.SetLeash(Actor.transform.position, Actor.transform.forward);
                    }
                }
            }
        }

    }

}
