using System;
using System.Collections.Generic;
using UnityEngine;
using Assets.Scripts.Components;
using Assets.Scripts.Components.Catalog;
using Assets.Scripts.Service;
using Assets.Scripts.Components.Interactions;
using Assets.Scripts.Components.Abilities;
using UnityEngine.Localization;

namespace Assets.Scripts.UI.Widgets.Dialog
{
  /// <summary>
  /// Interactions menu that shows things to buy or sell.
  /// Self-serve, no human vendor selling items.
  /// </summary>
  public class ShopDialogController : SelectItemDialog.IController
  {
    [Serializable]
    public class Trade : IComparable
    {
      public string SaveKey;
      public CatalogDataIntPair From;
      public CatalogDataIntPair To;
      public LocalizedString Name;
      public LocalizedString Description;
      public Sprite Icon;

      public int CompareTo(object obj)
      {
        Trade objTrade = obj as Trade;
        if (objTrade != null)
        {
          string otherTradeName = objTrade.GetName();
          return GetName().CompareTo(otherTradeName);
        }
        return 0;
      }

      public string GetDescription()
      {
        return Localization.LocalizeString(Description, From.CatalogInfo, 
          To.CatalogInfo, From.Value, To.Value);
      }

      public string GetName()
      {
        return Localization.LocalizeString(Name, From.Value, To.Value);
      }
    }

    protected List<Trade> mTrades;
    protected Trade mSelectedTrade;
    private Vector3 mItemSpawnLocation;
    private float mSpawnRadius;
    private string mAcceptOptionName;
    private string mTitleText;
    private bool mShowInventoryCount;

    /// <summary>
    /// Creates a new inventory shop, which in general
    /// is just a list of trades that is then populated into
    /// a select items dialog.
    /// </summary>
    /// <param name="trades">The list of trades to display.</param>
    /// <param name="itemSpawnLocation">A world position to spawn possible loot from selling items.</param>
    /// <param name="spawnRadius">The distance from spawnLocation that loot can spawn randomly.</param>
    /// <param name="acceptOptionName">The name of the option selection menu, generally "Trade" (for buying/selling other items)
    /// or "Buy" for crafting buildable items.</param>
    /// <param name="titleText">The title of the interactions menu, generally either "Town Trader",
    /// "Town Supply", or "Craftmaster".</param>
    /// <param name="showInventoryCount">Whether or not to show the current inventory count instead of the default required
    /// amount of the item to be traded.</param>
    public ShopDialogController(List<Trade> trades, Vector3 itemSpawnLocation, float spawnRadius, string acceptOptionName,
      string titleText = "Shop", bool showInventoryCount = false)
    {
      mTrades = trades;
      mItemSpawnLocation = itemSpawnLocation;
      mSpawnRadius = spawnRadius;
      mAcceptOptionName = acceptOptionName;
      mTitleText = titleText;
      mShowInventoryCount = showInventoryCount;
    }

    public virtual void SetupLabels(SelectItemDialog dialog)
    {

    }

    public void MarkItemAsChosen(SelectItemDialog dialog, object tag)
    {
      if (tag is Trade)
      {
        mSelectedTrade = tag as Trade;
      }
      else
      {
        Debug.LogError("Could not cast tag " + tag + " to be a trade");
      }
    }

    /// <summary>
    /// Called when the Trade accept button is clicked.
    /// Removes the trade from the list once a one-time trade has been used up.
    /// </summary>
    /// <param name="trade">Information about the trade being made.</param>
    protected virtual void OnTradeAccepted(Trade trade)
    {
      // Remove trade from the list if it was a one-time trade.
      if (!string.IsNullOrEmpty(trade.SaveKey))
      {
        int useCount = Services.Town.MarkTradeAsUsed(trade.SaveKey);
        if (useCount <= 0)
        {
          mTrades.Remove(trade);
        }
      }
    }

    public bool OnOptionButtonClicked(SelectItemDialog dialog, SelectItemDialog.Option option)
    {
      if (option == SelectItemDialog.Option.ACCEPT)
      {
        if (mSelectedTrade != null)
        {
          bool valid = Services.InventoryManager.RemoveCanonical(mSelectedTrade.From.CatalogInfo, mSelectedTrade.From.Value);

          if (valid)
          {
            // Handle inventory items as the player gaining gold.
            CatalogInfo itemBought = mSelectedTrade.To.CatalogInfo;
            if (itemBought.IsInventoryItem)
            {
              // Give the item directly to the player.
              Services.InventoryManager.AddItem(itemBought, mSelectedTrade.To.Value);
            }
            else
            {
              // Other item types are assumed to be resources
              // exchanged at the trade and need to be spawned
              // by the town.
              LootComponent.SpawnLoot(new Dictionary<CatalogInfo, int>() { { itemBought, mSelectedTrade.To.Value } },
                mItemSpawnLocation, mSpawnRadius);
            }
            GlobalGameData.Instance.PlayUISound(GlobalGameData.Tuning.ShopSuccessSound);
            OnTradeAccepted(mSelectedTrade);
          }
          mSelectedTrade = null;
        }

        return false;
      }
      return true;
    }

    protected virtual int NumTradesPossible(Trade trade)
    {
      CatalogInfo fromCatalogInfo = trade.From.CatalogInfo;
      int inventoryAmount = Services.InventoryManager.GetCount(fromCatalogInfo);

      // rule: must have at least enough of 'from' to get ONE unit. Not using fractional amounts.
      return inventoryAmount >= trade.From.Value ? inventoryAmount : 0;
    }

    // rule: for loot show a number. For gold, show the number with the gold sprite.
    protected virtual string GetCountString(Trade trade, int inInventory)
    {
      if (mShowInventoryCount)
      {
        return inInventory.ToString();
      }
      else
      {
        if (trade.From.CatalogInfo.ItemType == InventoryItemType.GOLD)
          return $"{trade.From.Value}  <sprite name=\"resource_gold\">";

        return trade.From.Value.ToString();
      }
    }

    /// <summary>
    /// Gets the description of the item being sold.
    /// Note this can be overridden in certain cases to provide
    /// specialized information.
    /// </summary>
    /// <param name="trade">The trade that the player is making.</param>
    /// <returns>The localized description of the trade.</returns>
    protected virtual string GetDescription(Trade trade)
    {
      return trade.GetDescription();
    }

    /// <summary>
    /// Gets the localized name of the trade.
    /// Note this can be overridden for trade type to
    /// add special parameters as needed.
    /// </summary>
    /// <param name="trade">The trade that the player is making.</param>
    /// <returns>The localized name of the trade, generally
    /// either a consumable item, loot for gold, or some crafting material
    /// (resource) for a building item.</returns>
    protected virtual string GetName(Trade trade)
    {
      return trade.GetName();
    }

    /// <summary>
    /// Fills the dialog with all the trade objects.
    /// </summary>
    /// <param name="dialog">The dialog to populate.</param>
    public virtual void PopulateDialog(SelectItemDialog dialog)
    {
      for (int i = 0; i < mTrades.Count; ++i)
      {
        Trade trade = mTrades[i];
        CatalogInfo fromCatalogItem = trade.From.CatalogInfo;

        int numInInventory = Services.InventoryManager.GetCount(fromCatalogItem);
        dialog.AddItem(trade.Icon, Color.white, GetName(trade), GetDescription(trade),
          GetCountString(trade, numInInventory),
          trade, 
          numInInventory >= trade.From.Value ? ItemDialogRow.InteractionType.Interactable : ItemDialogRow.InteractionType.Disabled);
      }

      if (mSelectedTrade == null)
        dialog.SelectFirstInteractableItem();
    }

    public bool IsOptionEnabledForItem(object tag, SelectItemDialog.Option option)
    {
      if (option == SelectItemDialog.Option.ACCEPT)
      {
        // rule: must have at least enough of 'from' to get ONE unit. Not using fractional amounts.
        int count = NumTradesPossible(tag as Trade);
        return count > 0;
      }
      return true;
    }

    public virtual void OnSortChanged(SelectItemDialog dialog)
    {
      // The underlying sorting code changes the value of the selections
      // so that a mismatch of where they refer to occurs when we re-populate the list.
      // We should look for them one more time.
      if (mSelectedTrade == null)
      {
        List<object> selectedItems = dialog.GetSelectedItems();
        if (selectedItems.Count > 0)
          mSelectedTrade = selectedItems[0] as Trade;
      }

      dialog.ClearItems();
      SetupLabels(dialog);
      PopulateDialog(dialog);

      if (mSelectedTrade != null)
      {
        if (!dialog.TrySelectItemWithTag(mSelectedTrade))
          dialog.SelectFirstInteractableItem();
      }

      mSelectedTrade = null;
    }
  }
}
