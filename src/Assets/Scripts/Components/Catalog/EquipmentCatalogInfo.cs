using Assets.Scripts.Components.Equipment;
using Assets.Scripts.Components.Stats;
using UnityEngine;
namespace Assets.Scripts.Components.Catalog
{
    /// <summary>
    /// A piece of equipment from the Catalog.
    /// 
    /// For performance reasons, access this through cached properties like Slot and EquipPriority.
    /// </summary>
    [CreateAssetMenu(fileName = "EquipmentNameHere", menuName = "Catadel/Catalog/Equipment")]
    public class EquipmentCatalogInfo : CatalogInfo
    {
        public override void OnLoadedByResourceDB()
        {
            mCachedSlot = EquipmentSlot.NONE;
            mEquipPriority = -1;
            mVisualSlot = EquipmentVisualSlot.None;
            mStatsCache = null;
            base.OnLoadedByResourceDB();
        }

        /// <summary>
        /// Gets the stats that will be applied to an entity that wears this equipment.
        /// </summary>
        public StatisticComponent.StatValuePair[] AppliedStats
        {
            get
            {
                if (mStatsCache == null)
                {
                    var equipComp = CanonicalInstance.GetComponent<EquipmentComponent>();
                    mStatsCache = equipComp.AppliedStats;
                }
                return mStatsCache;
            }
        }

        StatisticComponent.StatValuePair[] mStatsCache;

        /// <summary>
        /// Gets the slot to apply the equipment to
        /// </summary>
        public EquipmentSlot Slot
        {
            get
            {
                if (mCachedSlot == EquipmentSlot.NONE)
                {
                    var equipComp = CanonicalInstance.GetComponent<EquipmentComponent>();
                    mCachedSlot = equipComp.Slot;
                }
                return mCachedSlot;
            }
        }
        EquipmentSlot mCachedSlot;

        /// <summary>
        /// Gets the priority to apply this equipment in its target slot.
        /// </summary>
        public int EquipPriority
        {
            get
            {
                if (mEquipPriority < 0)
                {
                    var equipComp = CanonicalInstance.GetComponent<EquipmentComponent>();
                    mEquipPriority = equipComp.EquipOverridePriority;
                }
                return mEquipPriority;
            }
        }
        int mEquipPriority = -1;

        /// <summary>
        /// Gets the visual slot for this component.
        /// </summary>
        public EquipmentVisualSlot VisualSlot
        {
            get
            {
                if (mVisualSlot == EquipmentVisualSlot.None)
                {
                    var equipComp = CanonicalInstance.GetComponent<EquipmentComponent>();
                    mVisualSlot = equipComp.VisualSlot;
                }
                return mVisualSlot;
            }
        }
        EquipmentVisualSlot mVisualSlot;


    }
}
