/*
 * Makes a GameObject an inventory container that registers with the inventory manager while the
 * component is enabled and limits which item types it accepts. Standalone containers stay enabled
 * after Start, while the rest are disabled until OnBuildingCompleted enables them again.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.Components.Abilities.AssetDefinitions;
using Assets.Scripts.Service;
using Assets.Scripts.Service.Events;
using UnityEngine;

namespace Assets.Scripts.Components
{
    [DisallowMultipleComponent]
    public class ContainerComponent : MonoBehaviour
    {
        [Tooltip("Check this if this container isn't part of a building. Ex: a standalone chest")]
        public bool IsEnabledOnLevelLoad;
        public InventoryItemType[] AllowedItemTypes;
        public SlotComponent.SlotName[] StoreRoutingSlots;

        private HashSet<InventoryItemType> mAllowedItemTypeHash;
        private string mDebugText;

        /// <summary>
        /// Guards against registering twice across repeated enable calls.
        /// </summary>
        public bool IsRegisteredContainer{ get; private set; }

        private void Awake ()
        {
            mDebugText = name + gameObject.GetInstanceID().ToString();
            IsRegisteredContainer = false;
        }

        /// <summary>
        /// With no allowed types configured, including an empty array or a call made before Start
        /// builds the set, every item type is accepted.
        /// </summary>
        public bool IsAllowed(InventoryItemType itemType)
        {
            if (mAllowedItemTypeHash == null)
            {
                return true;
            }
            return mAllowedItemTypeHash.Contains(itemType);
        }

        private void Start()
        {
            if (AllowedItemTypes != null && AllowedItemTypes.Length > 0)
            {
                mAllowedItemTypeHash = new HashSet<InventoryItemType>(AllowedItemTypes);
            }

            // OnEnable has already registered the container by the time Start runs, so setting
            // this to false unregisters it through OnDisable until the building completes.
            enabled = IsEnabledOnLevelLoad;
        }
        
        void OnBuildingCompleted()
        {
            enabled = true;
        }

        private void OnEnable()
        {
            if (!IsRegisteredContainer)
            {
                Services.InventoryManager.RegisterContainer(this);
                IsRegisteredContainer = true;
            }
        }

        private void OnDisable()
        {
            if (!Services.IsShuttingDown)
            {
                // Unregistering uses the GameObject's instance id rather than the component.
                Services.InventoryManager.UnRegisterContainer(gameObject.GetInstanceID());
                IsRegisteredContainer = false;
            }
        }
    }
}
