/*
 * Objective met when the inventory holds at least Count of a catalog item, or of an item type when
 * Catalog is unset. The progress text shows the current count over the target.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using Assets.Scripts.Components.Catalog;
using Assets.Scripts.Components.Tuning;

namespace Assets.Scripts.Service.Objectives.Definitions
{
    [CreateAssetMenu(fileName = "NewObjective", menuName = "Catadel/Objective/InventoryCountObjective", order = 1)]
    public class InventoryCountObjective : ObjectiveAssetDefinition
    {
        public Assets.Scripts.Components.InventoryItemType ItemType;
        public CatalogInfo Catalog;

        public int Count;

        public override bool IsMet(GameObject owner, BaseEventData eventData)
        {
            // A set Catalog takes precedence, and ItemType is then ignored.
            if (Catalog != null)
            {
                return Services.InventoryManager.GetCount(Catalog) >= Count;
            }
            else
            {
                return Services.InventoryManager.GetCount(ItemType) >= Count;
            }
        }

        public override string GetLocalizedName()
        {
            return Localization.LocalizeString(Name, Count);
        }

        public override string GetLocalizedDescription()
        {
            return Localization.LocalizeString(Description, Count);
        }

        public override string GetProgressText(GameObject owner)
        {
            // Uses the same branch as IsMet, so the text and the check agree; holding 3 toward 5
            // shows "3/5".
            return (Catalog != null ? Services.InventoryManager.GetCount(Catalog) : Services.InventoryManager.GetCount(ItemType)).ToString() + "/" + Count.ToString();
        }

    }
}
