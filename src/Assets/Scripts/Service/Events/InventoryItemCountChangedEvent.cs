/*
 * Event payload naming which inventory item type changed count; it holds only the type, not the
 * old or new count.
 */
using Assets.Scripts.Components;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Assets.Scripts.Service.Events
{
    public class InventoryItemCountChangedEvent : BaseEventData
    {
        private InventoryItemType mItemType;
        public InventoryItemType ItemType
        {
            get { return mItemType; }
        }

        public InventoryItemCountChangedEvent(InventoryItemType itemType) : base(null)
        {
            mItemType = itemType;
        }
    }
}
