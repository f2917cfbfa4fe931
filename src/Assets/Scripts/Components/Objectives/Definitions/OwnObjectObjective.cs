using Assets.Scripts.Components.Catalog;
using Assets.Scripts.Components.Inventory;
using Assets.Scripts.Service;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Assets.Scripts.Components.Objectives.Definitions
{
    [CreateAssetMenu(fileName = "NewObjective", menuName = "Sylador/Objective/Own Object Objective", order = 1)]
    public class OwnObjectObjective : CharacterSpecificObjective
    {
        public OwnableObjectComponent.OwnershipType DesiredOwnership;
        // If this is left blank, we accept any item owned by this character matching the ownershiptype
        public CatalogInfo SpecificCatalog;

        public override bool IsMet(GameObject owner, BaseEventData eventData)
        {
            // The owner must have a CharacterInstanceComponent. Only the single item returned for
            // this ownership type is checked.
            var ownable = owner.GetComponent<CharacterInstanceComponent>().GetOwnedItem(DesiredOwnership);
            if (ownable == null)
                return false;

            // With no specific catalog, any owned item of the desired ownership type satisfies the
            // objective.
            if (SpecificCatalog == null)
                return true;

            var ownedCatalog = Services.Catalog.GetCatalog(ownable);

            return SpecificCatalog.Equals(ownedCatalog);
        }

        // Get the localized name for this objective (including any augments)
        public override string GetLocalizedName()
        {
            // SpecificCatalog may be null here, and it is passed to the text unchanged.
            return Localization.LocalizeString(Name, SpecificCatalog);
        }

        // Get the localized description for this objective (including any augments)
        public override string GetLocalizedDescription()
        {
            return Localization.LocalizeString(Description, SpecificCatalog);
        }
    }
}
