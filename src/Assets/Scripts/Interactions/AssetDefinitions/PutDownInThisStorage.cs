/*
 * Puts the object an actor is carrying into a target container, as an inventory entry rather than
 * a world object. Test allows this only when the target is a registered container, the carried
 * object's catalog entry is an inventory item, and the container accepts that item type. Run turns
 * the actor to face the target, adds the carried object to the inventory manager, and pops the
 * actor's posture. Only after that does it destroy the carried GameObject.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Collections;
using Assets.Scripts.Components;
using Assets.Scripts.Components.Catalog;
using Assets.Scripts.Components.Postures;
using Assets.Scripts.Interactions;
using Assets.Scripts.Service;

namespace Assets.Scripts.Interactions.AssetDefinitions
{
	/// <summary>
	/// Interaction which puts down an carried object in an allowed container
	/// </summary>
    public class PutDownInThisStorage : InteractionAssetDefinition
    {
        private class PutDownInThisStorageInteraction : Interaction
        {
            public override IEnumerator Run()
            {
                //route turn to
                yield return RouteTurnToFace(Target);
				// Stop if turning to face the container was interrupted or failed, before anything
				// is moved.
				if (HasAnyExitReason)
				{
					yield break;
				}
                //get carried object
                GameObject carriedObject = CarryPosture.GetCarriedObject(Actor);
                // The carried object is fetched again at run time, because the actor may no longer
                // hold it after Test passed.
                if(carriedObject == null)
                {
                    AddExitReason(ExitReason.GENERIC_FAILURE);
                    yield break;
                }
                //move to inventory
                Services.InventoryManager.AddGameObject(carriedObject);
                //change over to idle posture
                Actor.GetComponent<PostureComponent>().PopPosture();
                //destroy carried object
                Utils.DestroyObjectSafe(carriedObject);
                carriedObject = null;
            }
        }

        protected override Interaction CreateInteractionInstance()
        {
            return new PutDownInThisStorageInteraction();
        }

        public override bool Test(GameObject actor, GameObject target, bool isAutonomous)
        {
            GameObject carriedObject = CarryPosture.GetCarriedObject(actor);
            if(carriedObject == null)
            {
                return false;
            }
            ContainerComponent container = target.GetComponent<ContainerComponent>();
            if(container == null || !container.IsRegisteredContainer)
            {
                return false;
            }
            // The catalog entry decides both whether the item can go into inventory at all and
            // which item type the container is asked about.
            CatalogInfo catalogInfo = Services.Catalog.GetCatalog(carriedObject);
            if(!catalogInfo.IsInventoryItem || !container.IsAllowed(catalogInfo.ItemType))
            {
                return false;
            }
            return true;
        }
    }
}
