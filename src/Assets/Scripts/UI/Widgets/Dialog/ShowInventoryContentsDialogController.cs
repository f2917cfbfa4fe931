/*
 * Shows a read-only list of everything in the player's inventory, one row per catalog entry with
 * its count. Rows use IgnoreClicks and MarkItemAsChosen does nothing, so no selection is tracked.
 * The only button is labelled Close, is enabled directly, and clicking any option returns true.
 */
using Assets.Scripts.Service;
using TMPro;

namespace Assets.Scripts.UI.Widgets.Dialog
{
  public class ShowInventoryContentsDialogController : SelectItemDialog.IController
  {
    public void SetupLabels(SelectItemDialog dialog)
    {
      dialog.CountColumnTitleLabel.text = "Count";
      dialog.ItemColumnTitleLabel.text = "Item";
      dialog.Title.text = "Inventory Contents";
      dialog.AcceptButtonData.ButtonText.text = "Close";
    }

    public void MarkItemAsChosen(SelectItemDialog dialog, object tag)
    {
    }

    public bool OnOptionButtonClicked(SelectItemDialog dialog, SelectItemDialog.Option option)
    {
      return true;
    }

    public void PopulateDialog(SelectItemDialog dialog)
    {
      // Goes through each InventoryItemType value and then each canonical entry held for that
      // type, so rows come out grouped by type in enum order.
      foreach (Assets.Scripts.Components.InventoryItemType itemType in System.Enum.GetValues(typeof(Assets.Scripts.Components.InventoryItemType)))
      {
        // For each item in the inventory        
        foreach (System.Collections.Generic.KeyValuePair<Assets.Scripts.Components.Catalog.CatalogInfo, int> catalogPair in Services.InventoryManager.GetCanonicalsInInventory(itemType))
        {
          // Add a row showing the item and its count.
          Assets.Scripts.Components.Catalog.CatalogInfo catalog = catalogPair.Key;
          dialog.AddItem(catalog.Icon, UnityEngine.Color.white, Localization.LocalizeString(catalog.Name), Localization.LocalizeString(catalog.Description), catalogPair.Value.ToString(), catalog, ItemDialogRow.InteractionType.IgnoreClicks);
        }
      }

      // The Close button is enabled here directly. It does not wait for a chosen row, since
      // MarkItemAsChosen ignores every selection.
      dialog.AcceptButtonData.LinkedButton.interactable = true;
    }

    public bool IsOptionEnabledForItem(object tag, SelectItemDialog.Option option)
    {
      return true;
    }

    public void OnSortChanged(SelectItemDialog dialog)
    {
    }
  }
}
