/*
 * Tracks gathered inventory as a per-type total plus per-asset-path counts, persisted through
 * ItemData, and keeps a registry of container components keyed by GameObject instance ID. Stock
 * comes in through AddGameObject or AddItem, which the level tuning also seeds on a fresh start,
 * and leaves through RemoveItemType, RemoveOne or RemoveCanonical. Each successful change raises a
 * delayed kGatherableChangedInInventory event. A food removal that leaves the total at or below a
 * threshold posts a town message, gated by a cooldown alarm so repeats are suppressed until it
 * expires.
 */
using System.Collections.Generic;
using Assets.Scripts.Components;
using Assets.Scripts.Components.Catalog;
using Assets.Scripts.Components.Interactions;
using Assets.Scripts.Service.DateTime;
using Assets.Scripts.Service.Events;
using Assets.Scripts.Service.Persistence;
using UnityEngine;

namespace Assets.Scripts.Service
{
    [DisallowMultipleComponent]
    public class InventoryManager: MonoBehaviour, IPersistable, IService
    {
        /// <summary>
        /// A food total at or below this after a removal triggers the warning; with 3, dropping
        /// from 4 to 3 warns but 5 to 4 does not.
        /// </summary>
        public int FoodCountWarningThreshold = 3;
        /// <summary>
        /// Passed to the alarm service as the length of the warning cooldown.
        /// </summary>
        public int FoodWarningCooldownInHours = 24;

        /// <summary>
        /// Per-type record: each add and remove path changes TotalCount and CanonicalCounts by the
        /// same amount, so TotalCount matches the sum of the per-asset counts. Removals leave
        /// entries at zero rather than deleting them.
        /// </summary>
        [PersistedClass]
        private class ItemData
        {
            public InventoryItemType ItemType;
            public int TotalCount = 0;
            public Dictionary<string, int> CanonicalCounts = new Dictionary<string, int>();
        }

        /// <summary>
        /// Only this dictionary is marked for persistence; containers and the cooldown alarm are
        /// not.
        /// </summary>
        [PersistedField]
        private Dictionary<InventoryItemType, ItemData> mItems = new Dictionary<InventoryItemType, ItemData>();
        
        /// <summary>
        /// Filled by RegisterContainer and emptied by UnRegisterContainer; keyed by the container's
        /// GameObject instance ID.
        /// </summary>
        private Dictionary<int, ContainerComponent> mContainers = new Dictionary<int, ContainerComponent>();
 
        public UnityEngine.Localization.LocalizedString FoodWarning;
        /// <summary>
        /// Zero means no cooldown is running; otherwise it holds the value AddAlarm returned.
        /// </summary>
        private int mFoodWarningCooldownAlarm = 0;

        public void ServiceInit()
        {
        }

        /// <summary>
        /// Seeding is skipped on restore because the persisted mItems already holds the stock;
        /// entries with a value of zero or less are ignored.
        /// </summary>
        public void ServiceStart()
        {
            // Load in initial stock
            if (Services.LevelTuning.InitialInventoryItems != null && !Services.Persistence.IsRestore)
            {
                foreach (CatalogDataIntPair initialItem in Services.LevelTuning.InitialInventoryItems)
                {
                    if (initialItem.Value > 0)
                    {
                        AddItem(initialItem.CatalogInfo, initialItem.Value);
                    }
                }
            }
        }

        /// <summary>
        /// A stacked gatherable adds its CurrentStacks, anything else adds 1; an object with no
        /// catalog data is logged and ignored.
        /// </summary>
        public void AddGameObject(GameObject inventoryObject)
        {
            CatalogInfo catInfo = Services.Catalog.GetCatalog(inventoryObject);
            if (catInfo == null)
            {
                Debug.LogWarning("Unable to convert object " + inventoryObject + " to canonical form for inventory because it has no Catalog data tuned!!");
                return;
            }

            int amount = 1;
            StackedGatherableComponent stackComp = inventoryObject.GetComponent<StackedGatherableComponent>();
            if (stackComp != null)
            {
                amount = stackComp.CurrentStacks;
            }

            AddItem(catInfo, amount);
        }

        /// <summary>
        /// Creates the type's record on first use, then adds amount to both the type total and the
        /// entry for the catalog's asset path.
        /// </summary>
        public void AddItem(CatalogInfo catalog, int amount)
        {
            ItemData data = null;
            if( !mItems.TryGetValue(catalog.ItemType, out data) )
            {
                data = new ItemData();
                data.ItemType = catalog.ItemType;
                mItems[catalog.ItemType] = data;
            }
            data.TotalCount += amount;

            int subAmount = 0;
            string assetPath = catalog.AssetPath;
            if (string.IsNullOrEmpty(assetPath))
            {
                // An empty asset path is only logged; execution continues and uses it as the key.
                Debug.LogError($"{catalog.name} has a null asset path");
            }
            data.CanonicalCounts.TryGetValue(assetPath, out subAmount);
            data.CanonicalCounts[assetPath] = subAmount + amount;

            // the events are async so that when we add a bunch of objects to the inventory at once we only 
            // spam the panel refresh once and at the end.  Please don't change this event back to sync!
            Services.EventsManager.TriggerDelayedEvent(GlobalEventType.kGatherableChangedInInventory, 0); 
        }

        /// <summary>
        /// Fails with no change if the type was never added or its total is below amount. Otherwise
        /// it drains asset-path entries in the dictionary's enumeration order. Example: {a:2, b:5}
        /// minus 4 leaves a at 0 and 2 still owed, then b becomes 3, and the total drops from 7 to
        /// 3.
        /// </summary>
        public bool RemoveItemType(InventoryItemType itemType, int amount)
        {
            ItemData data = null;
            mItems.TryGetValue(itemType, out data);

            if (data == null)
            {
                return false;
            }

            if (data.TotalCount - amount < 0)
            {
                return false;
            }

            int amountLeftToDisperse = amount;

            // The keys are copied so entries can be assigned inside the loop without invalidating
            // an enumerator over the dictionary itself.
            var sortedEntries = new List<string>(data.CanonicalCounts.Keys);
            foreach (string key in sortedEntries)
            {
                // Once an entry can cover the remainder, it takes the rest and the loop stops;
                // otherwise the entry is emptied and its count is subtracted from the remainder.
                if (data.CanonicalCounts[key] >= amountLeftToDisperse)
                {
                    data.CanonicalCounts[key] -= amountLeftToDisperse;
                    break;
                }

                amountLeftToDisperse -= data.CanonicalCounts[key];
                data.CanonicalCounts[key] = 0;
            }

            data.TotalCount -= amount;

            if (itemType == InventoryItemType.FOOD && data.TotalCount <= FoodCountWarningThreshold)
            {
                SendFoodWarning();
            }

            Services.EventsManager.TriggerDelayedEvent(GlobalEventType.kGatherableChangedInInventory, 0);

            return true;
        }

        /// <summary>
        /// Posts only when no cooldown is running, then starts an alarm whose callback resets the
        /// field, so later low-food removals stay silent until it fires.
        /// </summary>
        private void SendFoodWarning()
        {
            if (mFoodWarningCooldownAlarm == 0)
            {
                Services.Town.AddMessage(new TownManager.TownMessage(Localization.LocalizeString(FoodWarning), 
                    0L, 
                    TownManager.TownMessage.MessageType.Negative), true);
                mFoodWarningCooldownAlarm = Services.AlarmService.AddAlarm(gameObject, "Food Warning Cooldown Alarm", FoodWarningCooldownInHours, OnFoodWarningCooldownExpire); 
            }
        }

        private void OnFoodWarningCooldownExpire()
        {
            mFoodWarningCooldownAlarm = 0;
        }

        /// <summary>
        /// Returns 0 for a type that has never been added.
        /// </summary>
        public int GetCount(InventoryItemType itemType)
        {
            ItemData data = null;
            if( mItems.TryGetValue(itemType, out data) )
            {
                return data.TotalCount;
            }

            return 0;
        }

        /// <summary>
        /// Returns -1 for a null catalog, which sets that case apart from a real count of 0.
        /// </summary>
        public int GetCount(CatalogInfo catalog)
        {
            if (catalog == null)
            {
                Debug.LogError("Trying to get the cost of a null catalog info");
                return -1;
            }

            ItemData itemData = null;
            if( !mItems.TryGetValue(catalog.ItemType, out itemData) )
            {
                return 0;
            }

            string assetPath = catalog.AssetPath;
            int output = 0;
            if (itemData.CanonicalCounts.TryGetValue(assetPath, out output))
            {
                return output;
            }
            return 0;
        }

        /// <summary>
        /// Skips entries at zero and resolves each asset path back to its CatalogInfo.
        /// </summary>
        public List<KeyValuePair<CatalogInfo, int>> GetCanonicalsInInventory(InventoryItemType itemType)
        {
            ItemData data = null;
            List<KeyValuePair<CatalogInfo, int>> output = new List<KeyValuePair<CatalogInfo, int>>();
            if( mItems.TryGetValue(itemType, out data) )
            {
                foreach( KeyValuePair<string, int> pair in data.CanonicalCounts)
                {
                    if (pair.Value > 0)
                    {
                        CatalogInfo catalogInfo = CatalogService.GetCatalogFromPath(pair.Key);
                        output.Add(new KeyValuePair<CatalogInfo, int>(catalogInfo, pair.Value));
                    }
                }
            }

            return output;
        }

        /// <summary>
        /// Takes one unit from this exact asset path. Returns false with no change if the type or
        /// path is absent or its count is already 0.
        /// </summary>
        public bool RemoveOne(CatalogInfo catalog)
        {
            ItemData data = null;
            if( mItems.TryGetValue(catalog.ItemType, out data) )
            {
                int count = 0;
                string assetPath = catalog.AssetPath;
                if( data.CanonicalCounts.TryGetValue(assetPath, out count) && count > 0 )
                {
                    data.CanonicalCounts[assetPath] = count - 1;
                    --data.TotalCount;
                    if (catalog.ItemType == InventoryItemType.FOOD && data.TotalCount <= FoodCountWarningThreshold)
                    {
                        SendFoodWarning();
                    }
                    Services.EventsManager.TriggerDelayedEvent(GlobalEventType.kGatherableChangedInInventory, 0);
                    return true;
                }
            }

            // otherwise, we failed to remove
            return false;
        }

        /// <summary>
        /// True once any unit of this asset was ever added, even if its count is now 0, because
        /// removals keep the entry; RemoveAllItems clears this history.
        /// </summary>
        public bool HasSeenCanonical(CatalogInfo catalog)
        {
            if (!catalog.IsInventoryItem)
            {
                return false;
            }

            ItemData data = null;
            if( !mItems.TryGetValue(catalog.ItemType, out data) )
            {
                return false;
            }

            return data.CanonicalCounts.ContainsKey(catalog.AssetPath);
        }

        /// <summary>
        /// All-or-nothing: a missing entry or a count below numToRemove fails with no change.
        /// </summary>
        public bool RemoveCanonical(CatalogInfo catalog, int numToRemove)
        {
            if (!catalog.IsInventoryItem)
            {
                return false;
            }

            ItemData data;
            if( !mItems.TryGetValue(catalog.ItemType, out data) )
            {
                return false;
            }

            string assetPath = catalog.AssetPath;
            int count = 0;
            if (!data.CanonicalCounts.TryGetValue(assetPath, out count))
            {
                return false;
            }

            if( count < numToRemove)
            {
                return false;
            }

            data.CanonicalCounts[assetPath] = count - numToRemove;
            data.TotalCount -= numToRemove;
            if (catalog.ItemType == InventoryItemType.FOOD && data.TotalCount <= FoodCountWarningThreshold)
            {
                SendFoodWarning();
            }
            Services.EventsManager.TriggerDelayedEvent(GlobalEventType.kGatherableChangedInInventory, 0);
            return true;
        }

        public void RegisterContainer(ContainerComponent container)
        {
            // Registering the same object again replaces its entry, so each GameObject appears
            // once.
            mContainers[container.gameObject.GetInstanceID()] = container;
        }

        public void UnRegisterContainer(int containerInstanceId)
        {
            mContainers.Remove(containerInstanceId);
        }

        public IEnumerable<ContainerComponent> GetContainers()
        {
            return mContainers.Values;
        }

        public bool HasContainers()
        {
            return mContainers.Count > 0;
        }

        /// <summary>
        /// Linear scan by straight-line distance; returns null when none are registered, and on a
        /// tie keeps the one found first.
        /// </summary>
        public ContainerComponent GetClosestContainer(Vector3 testPoint)
        {
            float minDist = float.MaxValue;
            ContainerComponent minContainer = null;
            foreach( ContainerComponent container in mContainers.Values )
            {
                float dist = Vector3.Distance(container.transform.position, testPoint);
                if( dist < minDist )
                {
                    minDist = dist;
                    minContainer = container;
                }
            }

            return minContainer;
        }

        /// <summary>
        /// Clears all counts and the seen history; registered containers and any running
        /// food-warning cooldown are left as they are.
        /// </summary>
        public void RemoveAllItems()
        {
            mItems.Clear();

            // make sure and eventually update the Catalog Item if we're listening for all/any item count events
            Services.EventsManager.TriggerDelayedEvent(GlobalEventType.kGatherableChangedInInventory, 0);
        }
    }
}
