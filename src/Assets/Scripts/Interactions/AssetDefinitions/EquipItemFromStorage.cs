/*
 * A non-autonomous interaction that takes a preset equipment item out of inventory storage, spawns
 * it as a carried object and pushes EquipContinuation on it. Test rejects autonomous requests,
 * unregistered containers and actors without carrying tuning. Run does not choose an item itself:
 * ChosenEquipCatalog must be set before Run, or the interaction fails with GENERIC_FAILURE.
 */
using System.Collections;
using Assets.Scripts.Animation;
using Assets.Scripts.Components;
using Assets.Scripts.Components.Catalog;
using Assets.Scripts.Components.Postures;
using Assets.Scripts.Service;
using UnityEngine;

namespace Assets.Scripts.Interactions.AssetDefinitions
{
    public class EquipItemFromStorage : InteractionAssetDefinition
    {
        /// <summary>
        /// Pushed with the spawned item as its target, at this interaction's priority.
        /// </summary>
        public InteractionAssetDefinition EquipContinuation;

        protected override Interaction CreateInteractionInstance()
        {
            return new EquipItemFromStorageInteraction();
        }

        public override bool Test(GameObject actor, GameObject target, bool isAutonomous)
        {
            var containerComp = target.GetComponent<ContainerComponent>();
            if (containerComp != null && !containerComp.IsRegisteredContainer)
            {
                return false;
            }

            // Autonomous requests are always rejected, so this runs only when directed.
            if (isAutonomous)
            {
                return false;
            }

            var postureComponent = actor.GetComponent<PostureComponent>();
            if (!postureComponent.HasTuningForPosture(PostureType.CARRYING_OBJECT))
            {
                return false;
            }


            return true;
        }
        
        public class EquipItemFromStorageInteraction : Interaction
        {
            /// <summary>
            /// Must be filled in by the creator. Run never picks an item itself.
            /// </summary>
            public EquipmentCatalogInfo ChosenEquipCatalog = null;

            public override IEnumerator Run()
            {
                yield return RouteTurnToFace(Target);
                if (HasAnyExitReason)
                {
                    yield break;
                }

                // The pick-up animation plays before the null check, so a missing choice still
                // shows the animation before failing.
                yield return PlayAnimation(OneShotAnimState.PickUp);

                if (ChosenEquipCatalog == null)
                {
                    AddExitReason(ExitReason.GENERIC_FAILURE);
                    yield break;
                }

                // Inventory is decremented before the object is created, so a failed removal
                // spawns nothing.
                if (!Services.InventoryManager.RemoveOne(ChosenEquipCatalog))
                {
                    AddExitReason(ExitReason.GENERIC_FAILURE);
                    yield break;
                }

                var go = ChosenEquipCatalog.CreateNewObject(true);
                CarryPosture.PickUpCarryTarget(Actor, go);

                var ds = Definition as EquipItemFromStorage;
                TryPushAsContinuation(ds.EquipContinuation, go, Data.Priority);
            }
        }
    }
}
