/*
 * Defines the interaction in which the actor walks an inventory item it is carrying to a storage
 * container for that item's type and stores it. On arrival the item is added to inventory, the
 * carry posture is popped and the carried object is destroyed. Test requires that the actor is
 * carrying the target, that the target's catalog is an inventory item and that at least one
 * container exists. GetIcon shows the catalog icon for gatherable items that have one.
 */
using Assets.Scripts.Components;
using Assets.Scripts.Components.Catalog;
using Assets.Scripts.Components.Container;
using Assets.Scripts.Components.Interactions;
using Assets.Scripts.Components.Postures;
using Assets.Scripts.Components.Routing;
using Assets.Scripts.Service;
using System.Collections;
using UnityEngine;
using static Assets.Scripts.Components.Routing.RoutePlanner;

namespace Assets.Scripts.Interactions.AssetDefinitions
{
    public class PlaceCarriedItemInStorage : InteractionAssetDefinition
    {
        public override Sprite GetIcon(InteractionData data)
        {
            CatalogInfo catalog = Services.Catalog.GetCatalog(data.Target);
            // Items that are not gatherable, and gatherable ones without an icon, fall back to the
            // definition's own icon.
            if (catalog.IsGatherable && (catalog.Icon != null))
            {
                return catalog.Icon;
            }

            return base.GetIcon(data);
        }

        public override bool Test(GameObject actor, GameObject target, bool isAutonomous)
        {
            if (!CarryPosture.IsCarryingTarget(actor, target))
            {
                return false;
            }

            CatalogInfo asset = Services.Catalog.GetCatalog(target);
            if (!asset.IsInventoryItem)
            {
                return false;
            }

            if (!Services.InventoryManager.HasContainers())
            {
                return false;
            }

            return true;
        }

        protected override Interaction CreateInteractionInstance()
        {
            return new PlaceCarriedItemInStorageInteraction();
        }

        class PlaceCarriedItemInStorageInteraction : Interaction
        {
            public override IEnumerator Run()
            {
                // This path logs and stops without adding an exit reason.
                if (Target == null)
                {
                    Debug.LogError("Target is null while running PlaceCarriedItemInStorageInteraction. why?!");
                    yield break;
                }

                GameObject carried = Target;

                CatalogInfo asset = Services.Catalog.GetCatalog(carried);
                if (asset == null)
                {
                    Debug.LogError("null catalog for game object " + carried + " in PlaceCarriedItemInStorageInteraction.", carried);
                    AddExitReason(ExitReason.GENERIC_FAILURE);
                    yield break;
                }

                RouteToStorageContainerPlanner storageRouter = new RouteToStorageContainerPlanner(asset.ItemType);

                yield return storageRouter.ExecuteRoute(this, mActorRoutingComponent, ReferenceListComponent.ReferenceType.ROUTING_MULTIPLE);
                if (HasAnyExitReason)
                {
                    yield break;
                }

                // The carried object can be destroyed during routing. A destroyed Unity object
                // compares equal to null, so this catches that case and ends with an exception
                // exit reason.
                if (carried == null)
                {
                    AddExitReason(ExitReason.EXCEPTION_THROWN);
                    yield break;
                }

                // If the route ended any other way, the item stays carried and inventory is
                // unchanged.
                if (storageRouter.Status == RouteStatus.RoutedToDestination)
                {
                    // The item is added to inventory before the object is destroyed, and the
                    // interaction drops its link to the target before destroying it.
                    Services.InventoryManager.AddGameObject(carried);

                    Actor.GetComponent<PostureComponent>().PopPosture();

                    UnlinkTarget();
                    Utils.DestroyObjectSafe(carried);
                }
            }
        }
    }
}
