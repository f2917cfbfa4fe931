/*
 * Keeps a persisted queue of crafting requests, with one entry per recipe matched by the recipe's
 * asset path. RequestCraft adds an entry or raises its requested repeat count. Worker code
 * brackets its work with IncWorkingOnCraft and DecWorkingOnCraft, and OnCraftingDone counts
 * finished repeats and drops the entry once enough are done. CancelCraft removes an entry by id
 * and refunds the cost of the repeats not yet done. Each of these changes queues a delayed
 * kCraftRequestChanged event, so listeners hear of it on the events manager's next Update.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.Components.Abilities.AssetDefinitions;
using Assets.Scripts.Service;
using Assets.Scripts.Service.Events;
using Assets.Scripts.Service.Persistence;
using UnityEngine;

namespace Assets.Scripts.Service
{
    [DisallowMultipleComponent]
    public class CraftingManager : MonoBehaviour, IService, IPersistable
    {
        /// <summary>
        /// Ids come from incrementing mMaxQueueId before use, so starting from its default of 0 the
        /// first id is 1 and no stored item gets this value.
        /// </summary>
        public const int kInvalidCraftQueueId = 0;

        /// <summary>
        /// Caps the number of distinct recipes in the queue; a further request for a recipe already
        /// queued is not limited by it.
        /// </summary>
        public int MaxQueueItems = 4;

        [PersistedField]
        private List<CraftQueueItem> mCraftQueue;

        /// <summary>
        /// Persisted with the queue so new ids keep growing across saves and don't repeat the ids
        /// of loaded items.
        /// </summary>
        [PersistedField]
        private int mMaxQueueId;

        [Serializable]
        public class CraftQueueItem
        {
            public int Id = -1;
            public int RequestedRepeats = -1;
            public TuningDefinitionRef RecipeRef;
            public int CompletedRepeats;

            /// <summary>
            /// Number of workers crafting this item right now; only the changes from 0 to 1 and
            /// from 1 to 0 raise an event.
            /// </summary>
            public int BeingWorkedOnCount;

            public CraftQueueItem(int id, CraftRecipeAbility recipe)
            {
                Id = id;
                RecipeRef = new TuningDefinitionRef(recipe);
                RequestedRepeats = 1;
                CompletedRepeats = 0;
            }
        }

        public void ServiceInit()
        {
           
        }

        public void ServiceStart()
        {
            // Null means no saved queue was loaded; for loaded items the work counts are reset so
            // each starts with no workers.
            if (mCraftQueue == null)
            {
                mCraftQueue = new List<CraftQueueItem>();
            }
            else
            {
                foreach (CraftQueueItem q in mCraftQueue)
                {
                    q.BeingWorkedOnCount = 0;
                }
            }
            
        }

        public bool IsCraftRequested(CraftRecipeAbility recipe)
        {
            return GetCraftQueueItem(recipe) != null;
        }

        public int GetCraftRequestId(CraftRecipeAbility recipe)
        {
            CraftQueueItem item = GetCraftQueueItem(recipe);
	        return item == null ? kInvalidCraftQueueId : item.Id;
        }

        public CraftQueueItem GetCraftQueueItem(CraftRecipeAbility recipe)
        {
	        // Returns the first item whose recipe path equals this recipe's; RequestCraft never
	        // adds a second item for a path already queued.
	        return mCraftQueue.Find(x => x.RecipeRef.AssetPath == recipe.AssetPath);
        }

        public void IncWorkingOnCraft(CraftRecipeAbility recipe)
        {
            CraftQueueItem item = GetCraftQueueItem(recipe);
            if (item != null)
            {
                item.BeingWorkedOnCount++;
                if (item.BeingWorkedOnCount == 1)
                {
                    Services.EventsManager.TriggerDelayedEvent(GlobalEventType.kCraftRequestChanged);
                }
            }
        }

        public void DecWorkingOnCraft(CraftRecipeAbility recipe)
        {
            CraftQueueItem item = GetCraftQueueItem(recipe);
            if (item != null)
            {
                item.BeingWorkedOnCount--;
                if (item.BeingWorkedOnCount == 0)
                {
                    Services.EventsManager.TriggerDelayedEvent(GlobalEventType.kCraftRequestChanged);
                }
            }
        }

        public void OnCraftingDone(CraftRecipeAbility recipe, GameObject actor, int repeatsDone)
        {
            CraftQueueItem item = GetCraftQueueItem(recipe);
            string assetName = recipe.AssetPath;
            if (item == null)
            {
                return; 
            }

            // For example, with 3 requested, 2 completed and repeatsDone of 1 the total reaches 3,
            // so the item leaves the queue; an item with negative requested repeats stays queued.
            if (item.RequestedRepeats >= 0) // not infinite repeats
            {
                item.CompletedRepeats += repeatsDone;
                if (item.CompletedRepeats >= item.RequestedRepeats)
                {
                    mCraftQueue.Remove(item);
                }
            }
            Services.EventsManager.TriggerDelayedEvent(GlobalEventType.kCraftRequestChanged);
        }

        public bool RequestCraft(CraftRecipeAbility recipe)
        {
            CraftQueueItem item = GetCraftQueueItem(recipe);
            // The limit blocks only recipes not yet queued; a queued recipe just gets one more
            // requested repeat.
            if (item == null && mCraftQueue.Count >= MaxQueueItems)
            {
                return false;
            }
            if (item == null)
            {
                mMaxQueueId++;
                item = new CraftQueueItem(mMaxQueueId, recipe);
                mCraftQueue.Add(item);
            }
            else
            {
                item.RequestedRepeats++;
            }
            Services.EventsManager.TriggerDelayedEvent(GlobalEventType.kCraftRequestChanged);
            return true;
        }

        public void CancelCraft(int queueId)
        {
            CraftQueueItem item = mCraftQueue.Find(x => x.Id == queueId);
            if (item != null)
            {
                // For example, 3 requested with 1 completed refunds the cost of 2 crafts.
                int pendingCrafts = item.RequestedRepeats - item.CompletedRepeats;
                item.RecipeRef.GetTuning<CraftRecipeAbility>().Cost.RefundCost(pendingCrafts);
                mCraftQueue.Remove(item);
            }
            // Raised even when no item has this id.
            Services.EventsManager.TriggerDelayedEvent(GlobalEventType.kCraftRequestChanged);
        }

        public List<CraftQueueItem> GetQueueItems()
        {
            // Returns the live list, so changes the caller makes alter the queue itself.
            return mCraftQueue;
        }


    }
}
