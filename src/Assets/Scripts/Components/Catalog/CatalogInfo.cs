using Assets.Scripts.Components.Equipment;
using Assets.Scripts.Components.Interactions;
using Assets.Scripts.Service;
using Assets.Scripts.Service.Persistence;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Localization;
namespace Assets.Scripts.Components.Catalog
{
    using Assets.Scripts.Components.Tuning;

    /// <summary>
    /// Catalog reference.
    /// </summary>
    public class CatalogInfo : AssetTuningDefinition
    {
        public LocalizedString Name;
        public LocalizedString Description;

        public PersistableParentType DefaultParentType;
        public GameObject CanonicalInstance;
        public Sprite Icon;

        // Sell price of 1 unit of this inventory item.
        public int SellCountPerUnit = 1;
        public int SellPricePerUnit = 1;


        #region Static Catalog methods
        /// <summary>
        /// Maps a gameplay item type to a catalog info.
        /// </summary>
        private static Dictionary<InventoryItemType, CatalogInfo> sInventoryItemToCatalogMap =
            new Dictionary<InventoryItemType, CatalogInfo>();

        public static CatalogInfo sGoldCatalogInfo = null;  // Special-cased for fast lookup!
        #endregion

        public override void OnLoadedByResourceDB()
        {
            if (IsInventoryItem && !sInventoryItemToCatalogMap.ContainsKey(ItemType))
            {
                sInventoryItemToCatalogMap[ItemType] = this;
                if (ItemType == InventoryItemType.GOLD)
                {
                    sGoldCatalogInfo = this;
                }
            }
        }

        public static CatalogInfo GetRepresentativeInventoryItem(InventoryItemType itemType)
        {
            CatalogInfo info = null;
            sInventoryItemToCatalogMap.TryGetValue(itemType, out info);
            return info;
        }

        /// <summary>
        /// Creates an instance of the canonical object for this catalog entry.
        /// </summary>
        /// <param name="addObjectIdComp">Should be true for features that we want to save.</param>
        public GameObject CreateNewObject(
            Transform parent,
            Vector3 position,
            Quaternion rotation,
            bool addObjectIdComp = true,
            bool initializeObjectComp = true)
        {
            if (parent == null)
            {
                parent = Services.Persistence.GetDefaultPersistenceParent(DefaultParentType);
            }
            GameObject newObj = UnityEngine.GameObject.Instantiate(CanonicalInstance, position, rotation, parent);
            CatalogReferenceComponent catComp = newObj.GetComponent<CatalogReferenceComponent>();
            if (catComp == null)
            {
                catComp = newObj.AddComponent<CatalogReferenceComponent>();
            }
            catComp.CatalogInfo = this;
            if (addObjectIdComp)
            {
                ObjectIdComponent oic = Utils.GetOrAddComponent<ObjectIdComponent>(newObj);
                if (initializeObjectComp)
                {
                    oic.OnCreateFromCatalog();
                }
            }
            return newObj;
        }

        public GameObject CreateNewObject(
            bool initializeObjectComp = true)
        {
            return CreateNewObject(null, Vector3.zero, Quaternion.identity, true, initializeObjectComp);
        }

        #region Inventory Items
        [Header("Inventory Item")]
        public bool IsInventoryItem;
        public InventoryItemType ItemType;
        #endregion

        #region Gatherable Items
        /// <summary>
        /// Determines whether this can be picked up into the Inventory.
        /// </summary>
        [Header("Gatherable")]
        public bool CanBePickedUp;

        public bool IsGatherable;                   // If true, appears on the radial menu for gathering.
        public Sprite GatherIcon;                   // The Icon to show in the gather UI.
        #endregion

        #region Gameplay

        [Header("Gameplay")]
        [Tooltip("Pair of buff to chance to get the buff. Chance 0-100.")]
        public BuffIntPair[] OnUseBuffs;            // Applied on use to the character.
        #endregion
    }
}
