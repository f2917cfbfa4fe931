/*
 * Lists every held item type across all inventory categories, one row per item, with no category
 * totals. It rebuilds on inventory changes and on changes of the selected focus character. A
 * rebuild also recomputes each row's interaction list for the current selection. Rows are created
 * on demand and reused, and any rows left over after a pass are hidden.
 */
using Assets.Scripts.Components;
using Assets.Scripts.Components.Catalog;
using Assets.Scripts.Service;
using Assets.Scripts.Service.Events;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Assets.Scripts.UI.Widgets.Inventory
{
  [DisallowMultipleComponent]
  public class TownStoragePanel : MonoBehaviour, IGlobalEventHandler
  {
    public InventoryRow RowPrefab;

    public Transform Container;

    private List<InventoryRow> mInventoryRows = new List<InventoryRow>();

    private void OnEnable()
    {
      Services.EventsManager.AddListener(GlobalEventType.kGatherableChangedInInventory, base.gameObject);
      Services.EventsManager.AddListener(GlobalEventType.kSelectedFocusCharacterChanged, base.gameObject);
      UpdateCells();
    }

    private void OnDisable()
    {
      Services.EventsManager.RemoveListener(GlobalEventType.kGatherableChangedInInventory, this.gameObject.GetInstanceID());
      // Both listeners are removed by this object's instance id, matching the two added in
      // OnEnable.
      Services.EventsManager.RemoveListener(GlobalEventType.kSelectedFocusCharacterChanged, this.gameObject.GetInstanceID());
    }

    public void OnEvent(GlobalEventType eventType, BaseEventData eventData)
    {
      UpdateCells();
    }

    private InventoryRow GetInventoryRow(int index)
    {
      if (index < mInventoryRows.Count)
      {
        return mInventoryRows[index];
      }
      InventoryRow inventoryRow = UnityEngine.Object.Instantiate(RowPrefab, Container);
      mInventoryRows.Add(inventoryRow);
      return inventoryRow;
    }

    private void UpdateCells()
    {
      if (RowPrefab != null)
      {
        int rowIndex = 0;
        // The categories are walked in the order Enum.GetValues returns them, so rows follow that
        // order.
        foreach (InventoryItemType itemType in Enum.GetValues(typeof(InventoryItemType)))
        {
          foreach (KeyValuePair<CatalogInfo, int> item in Services.InventoryManager.GetCanonicalsInInventory(itemType))
          {
            InventoryRow inventoryRow = GetInventoryRow(rowIndex);
            // Items that TryUpdate rejects leave this index free for the next item.
            if (inventoryRow.TryUpdate(item.Key, item.Value))
            {
              inventoryRow.gameObject.SetActive(value: true);
              rowIndex++;
            }
          }
        }
        // Extra rows from earlier, longer passes are deactivated, not destroyed.
        for (; rowIndex < mInventoryRows.Count; rowIndex++)
        {
          mInventoryRows[rowIndex].gameObject.SetActive(value: false);
        }
      }
    }
  }
}
