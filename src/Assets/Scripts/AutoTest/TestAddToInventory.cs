/*
 * Serializable inventory entry for test setup: adds Count of the Catalog item to the inventory, or
 * does nothing when no Catalog is assigned.
 */
using Assets.Scripts.Components.Catalog;
using Assets.Scripts.Components.Tuning;
using Assets.Scripts.Service;
using UnityEngine;

namespace Assets.Scripts.AutoTest
{
  [System.Serializable]
  public class TestAddToInventory
  {
    public CatalogInfo Catalog;
    public int Count = 1;

    public void AddToInventory()
    {
      if (!((AssetTuningDefinition) this.Catalog != (AssetTuningDefinition) null))
        return;
      Services.InventoryManager.AddItem(this.Catalog, this.Count);
    }
  }
}
