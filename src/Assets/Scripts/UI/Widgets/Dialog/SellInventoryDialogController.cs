using System;
using System.Collections.Generic;
using Assets.Scripts.Components;
using Assets.Scripts.Components.Catalog;
using Assets.Scripts.Components.Interactions;
using Assets.Scripts.Service;
using UnityEngine.Localization;
using UnityEngine;

namespace Assets.Scripts.UI.Widgets.Dialog
{
  public class SellInventoryDialogController : ShopDialogController
  {
    private LocalizedString mDescriptionLoc;
    private List<Trade> mDailyTrades;

    /// <summary>
    /// Creates a sell inventory dialog, which is just a shop
    /// with daily trades selling one thing and paying in another,
    /// and then a set of possible trades of sellable loot in the
    /// adventurer's inventory for gold. This allows players to
    /// get to zero inventory for the post-quest report after selling,
    /// and gives a bonus sometimes to sell surplus loot.
    /// </summary>
    /// <param name="dailyTrades">A list of trades for the town,
    /// typically an item for an item (e.g. 20 logs in exchange for 100 gold).</param>
    /// <param name="descriptionLoc">Sets the string to show as the inventory item's description
    /// in the dialog to help the user understand how it will look in the vendor.</param>
    public SellInventoryDialogController(List<Trade> dailyTrades, LocalizedString descriptionLoc) : 
      base(null, Vector3.zero, 0, null, null, true)
    {
      mDescriptionLoc = descriptionLoc;
      mDailyTrades = dailyTrades;
    }
    
    /// <summary>
    /// Adds a new selectable item for each sellable inventory item.
    /// </summary>
    private void InitializeAllTrades()
    {
      mTrades = new List<Trade>();

      // Add daily trades.
      foreach (Trade dailyTrade in mDailyTrades)
      {
        mTrades.Add(dailyTrade);
      }

      // Give gold for selling items to town.
      CatalogInfo goldCatalog = CatalogInfo.GetRepresentativeInventoryItem(InventoryItemType.GOLD);

      // For each inventory type (equipment, consumable, loot)
      foreach (InventoryItemType itemType in Enum.GetValues(typeof(InventoryItemType)))
      {
        // For each item in the inventory        
        foreach (KeyValuePair<CatalogInfo, int> catalogPair in Services.InventoryManager.GetCanonicalsInInventory(itemType))
        {
          // Add an item to sell.
          CatalogInfo catalog = catalogPair.Key;
          if (catalog.SellPricePerUnit > 0)
            AddTrade(catalog, goldCatalog);
        }
      }
    }

    /// <summary>
    /// Finds out whether any changes to the inventory have occurred and updates
    /// the list of available trades accordingly.
    /// </summary>
    private void UpdateTrades()
    {
      // Give gold for selling loot.
      CatalogInfo goldCatalog = CatalogInfo.GetRepresentativeInventoryItem(InventoryItemType.GOLD);

      // For each inventory type (equipment, consumable, loot)
      foreach (InventoryItemType itemType in Enum.GetValues(typeof(InventoryItemType)))
      {
        // For each item in the inventory
        foreach (KeyValuePair<CatalogInfo, int> catalogPair in Services.InventoryManager.GetCanonicalsInInventory(itemType))
        {
          // Add item to sell if it doesn't already exist as a selectable item.
          CatalogInfo catalog = catalogPair.Key;
          if (catalog.SellPricePerUnit > 0 && !DoesTradeExist(catalog))
          {
            AddTrade(catalog, goldCatalog);
          }
        }
      }
    }

    /// <summary>
    /// Gets the item inventory description from the selling menu.
    /// Uses the description for the item that matches the string,
    /// inserting how much is sold and how much it costs.
    /// </summary>
    /// <param name="trade">The trade the item is selling as.</param>
    /// <returns>The localized string for the trade, which may change depending on the selling price.</returns>
    protected override string GetDescription(Trade trade)
    {
      // If it's a daily trade, return the description as normal.
      if (mDailyTrades.Contains(trade))
      {
        return base.GetDescription(trade);
      }

      // Otherwise assemble parameters into the description string expected.
      CatalogInfo catalogItem = trade.From.CatalogInfo;
      return Localization.LocalizeString(mDescriptionLoc, catalogItem, catalogItem.SellCountPerUnit, catalogItem.SellPricePerUnit);
    }

    protected override string GetName(Trade trade)
    {
      // If it's a daily trade, return the name as normal.
      if (mDailyTrades.Contains(trade))
      {
        return base.GetName(trade);
      }

      // Use the name of the non-daily trade, which is a selling trade,
      // and the name of the item being sold.
      return Localization.LocalizeString(trade.From.CatalogInfo.Name);
    }

    private void AddTrade(CatalogInfo catalog, CatalogInfo goldCatalog)
    {
      Trade trade = new Trade();
      trade.From = new CatalogDataIntPair(catalog, catalog.SellCountPerUnit);
      trade.To = new CatalogDataIntPair(goldCatalog, catalog.SellPricePerUnit);
      trade.Icon = catalog.Icon;
      mTrades.Add(trade);
    }

    private bool DoesTradeExist(CatalogInfo catalog)
    {
      foreach (Trade trade in mTrades)
      {
        if (trade.From.CatalogInfo.Equals(catalog))
        {
          return true;
        }
      }

      return false;
    }

    public override void PopulateDialog(SelectItemDialog dialog)
    {
      // Initialize list of items that can be sold,
      if (mTrades == null)
      {
        InitializeAllTrades();
      }
      else
      {
        UpdateTrades();
      }

      // Populate the item list.
      base.PopulateDialog(dialog);
    }

    /// <inheritdoc />
    public override void OnSortChanged(SelectItemDialog dialog)
    {
      // The underlying sorting code changes the value of the selections
      // so that a mismatch of where they refer to occurs when we re-populate the list.
      // We should look for them one more time.
      List<object> selectedItems = dialog.GetSelectedItems();
      if (selectedItems.Count > 0)
        mSelectedTrade = selectedItems[0] as Trade;

      // The selected trade can also be changed by changing the maximum value we're buying.
      // It's actually not a reference to the trade in mTrades, it's its own trade instance.
      // So we need to find the equivalent corresponding trade in mTrades that is in the
      // current trades list.
      if (mSelectedTrade != null)
      {
        foreach (Trade tradesTrade in mTrades)
        {
          if (tradesTrade.From.CatalogInfo.Equals(mSelectedTrade.From.CatalogInfo) &&
            tradesTrade.To.Value == mSelectedTrade.To.Value)
          {
            mSelectedTrade = tradesTrade;
            break;
          }
        }
      }

      base.OnSortChanged(dialog);
    }

    public override void SetupLabels(SelectItemDialog dialog) {}
  }
}
