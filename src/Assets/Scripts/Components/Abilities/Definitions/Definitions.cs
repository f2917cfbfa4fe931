/*
 * Replaces the user with a new object from the Replacement catalog entry at the same position and
 * rotation. This happens after the gated base's checks pass, and a building still under
 * construction is refused. The new object is told it was placed and the old one is destroyed, both
 * before the base consumes the cost.
 */
using Assets.Scripts.Animation;
using Assets.Scripts.Components.Abilities;
using Assets.Scripts.Components.Catalog;
using Assets.Scripts.Components.Equipment;
using Assets.Scripts.Components.Interactions;
using Assets.Scripts.Components.Tuning;
using Assets.Scripts.Service;
using Assets.Scripts.UI.StateMachine;
using Assets.Scripts.UI.Widgets.Dialog;
using UnityEngine;
using UnityEngine.Localization;

namespace Assets.Scripts.Components.Abilities.Definitions
{
    [CreateAssetMenu(fileName = "AbilityNameHere", menuName = "Sylador/Ability/Replace Building", order = 1)]
    public class ReplaceBuildingAbility : Abilities.AssetDefinitions.CostAndProfessionGatedAbility
    {
        public CatalogInfo Replacement;

        public override bool CanBeUsed(GameObject user)
        {
            if (!base.CanBeUsed(user))
            {
                return false;
            }
            BuildingComponent buildingComponent = user.GetComponent<BuildingComponent>();
            if (buildingComponent != null && !buildingComponent.IsConstructionComplete())
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// The replacement gets OnPlaced only when it carries an IPlacedObjectInstance, and the
        /// user is destroyed in either case.
        /// </summary>
        protected override void OnUseBeforeConsumeCost(GameObject user)
        {
            Components.PlaceableObject.IPlacedObjectInstance placedObject = Replacement.CreateNewObject(null, user.transform.position, user.transform.rotation, true, true).GetComponent<Components.PlaceableObject.IPlacedObjectInstance>();
            if (placedObject != null)
            {
                placedObject.OnPlaced();
            }
            global::Utils.DestroyObjectSafe(user);
        }
    }
}
