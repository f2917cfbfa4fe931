/*
 * Lists inventory contents by category from the Catagories array, in array order. A collapsed
 * category gets one total row, and an expanded category gets one row per held item type. Enabling
 * the panel subscribes to inventory-change events and rebuilds it, disabling unsubscribes, and
 * every event triggers a full rebuild. Rows are created on demand and reused across rebuilds. Rows
 * not filled in a pass are deactivated, not destroyed.
 */
using System.Collections.Generic;
using Assets.Scripts.Components;
using Assets.Scripts.Components.Catalog;
using Assets.Scripts.Service;
using Assets.Scripts.Service.Events;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Localization;

namespace Assets.Scripts.UI.Widgets.Inventory
{
  [DisallowMultipleComponent]
  public class InventoryPanel : MonoBehaviour, IGlobalEventHandler
  {
    [System.Serializable]
    public class CategoryData
    {
      public InventoryItemType ItemType;

      public LocalizedString Name;

      public LocalizedString Description;

      public Sprite Icon;

      /// <summary>
      /// When true, the category lists its individual items instead of a single total row.
      /// </summary>
      public bool IsExpanded;

      /// <summary>
      /// When false, a category whose total is zero gets no row.
      /// </summary>
      public bool ShowAlways = true;
    }

    public CategoryData[] Catagories;

    public InventoryRow RowPrefab;

    public Transform Container;

    private List<InventoryRow> mInventoryRows = new List<InventoryRow>();

    private void OnEnable()
    {
      Services.EventsManager.AddListener(GlobalEventType.kGatherableChangedInInventory, base.gameObject);
      UpdateCells();
    }

    private void OnDisable()
    {
      Services.EventsManager.RemoveListener(GlobalEventType.kGatherableChangedInInventory, this.gameObject.GetInstanceID());
    }

    public void OnEvent(GlobalEventType eventType, BaseEventData eventData)
    {
      UpdateCells();
    }

    private InventoryRow GetInventoryRow(int index)
    {
      // Callers ask for at most one index past the end, because rowIndex grows by one at a time,
      // so new rows are appended in order.
      if (index < mInventoryRows.Count)
      {
        return mInventoryRows[index];
      }
      InventoryRow inventoryRow = Object.Instantiate(RowPrefab, Container);
      mInventoryRows.Add(inventoryRow);
      return inventoryRow;
    }

    private void UpdateCells()
    {
      if (RowPrefab != null)
      {
        int rowIndex = 0;
        foreach (CategoryData category in Catagories)
        {
          InventoryItemType itemType = category.ItemType;
          if (category.IsExpanded)
          {
            foreach (KeyValuePair<CatalogInfo, int> item in Services.InventoryManager.GetCanonicalsInInventory(itemType))
            {
              InventoryRow inventoryRow = GetInventoryRow(rowIndex);
              // The row counts only if TryUpdate accepts the item. A rejected row stays at this
              // index and is refilled by the next entry.
              if (inventoryRow.TryUpdate(item.Key, item.Value))
              {
                inventoryRow.gameObject.SetActive(value: true);
                rowIndex++;
              }
            }
            // Expanded categories skip the total row.
            continue;
          }
          InventoryRow categoryRow = GetInventoryRow(rowIndex);
          int count = Services.InventoryManager.GetCount(itemType);
          if (categoryRow.TryUpdate(category, count))
          {
            categoryRow.gameObject.SetActive(value: true);
            rowIndex++;
          }
        }
        // Rows beyond those filled in this pass are hidden. For example, 5 rows before and 3 now
        // hides rows 3 and 4.
        for (; rowIndex < mInventoryRows.Count; rowIndex++)
        {
          mInventoryRows[rowIndex].gameObject.SetActive(value: false);
        }
      }
    }
  }
}
