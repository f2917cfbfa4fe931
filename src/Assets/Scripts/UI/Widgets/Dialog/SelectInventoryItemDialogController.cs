/*
 * Abstract base for SelectItemDialog controllers that list inventory items restricted to one
 * InventoryItemType. PopulateDialog remembers the dialog and adds one row per catalog entry held
 * in inventory that passes IsValid. Each row shows the localized name and description with the
 * owned count and is tagged with its CatalogInfo, and the first interactable row is then selected.
 * ForceClose uses the remembered dialog to detach this controller and close it. Subclasses supply
 * the title and how a chosen item is handled.
 */
using Assets.Scripts.Components;
using Assets.Scripts.Components.Catalog;
using Assets.Scripts.Service;
using System.Collections.Generic;
using UnityEngine;
using static Assets.Scripts.UI.Widgets.Dialog.SelectItemDialog;

namespace Assets.Scripts.UI.Widgets.Dialog
{
    public abstract class SelectInventoryItemDialogController : SelectItemDialog.IController
    {
        public SelectInventoryItemDialogController(InventoryItemType itemTypeRestriction)
        {
            mItemTypeRestriction = itemTypeRestriction;
        }

        public abstract void MarkItemAsChosen(SelectItemDialog dialog, object tag);

        public abstract string GetTitle();
        protected virtual bool IsValid(CatalogInfo item)
        {
            return true;
        }

        public virtual void PopulateDialog(SelectItemDialog dialog)
        {
            // Kept so that ForceClose can reach the dialog later.
            mDialog = dialog;

            foreach (KeyValuePair<CatalogInfo, int> item in Services.InventoryManager.GetCanonicalsInInventory(mItemTypeRestriction))
            {
                CatalogInfo itemCatalog = item.Key;
                if (IsValid(itemCatalog))
                {
                    // The count column shows how many of the item are held, and the CatalogInfo
                    // itself is the row's tag handed to MarkItemAsChosen.
                    mDialog.AddItem(itemCatalog.Icon, Localization.LocalizeString(itemCatalog.Name), Localization.LocalizeString(itemCatalog.Description), item.Value.ToString(), itemCatalog);
                }
            }

            dialog.SelectFirstInteractableItem();
        }

        public void ForceClose()
        {
            if (mDialog != null)
            {
                // The controller is cleared before Close, and the reference is dropped afterwards,
                // so a second ForceClose does nothing.
                mDialog.SetController(null);
                mDialog.Close();
                mDialog = null;
            }
        }
        public virtual bool OnOptionButtonClicked(SelectItemDialog dialog, Option option)
        {
            return true;
        }
        public string GetItemColumnTitle()
        {
            return "Item";
        }

        public string GetCountColumnTitle()
        {
            return "Count";
        }

        public void SetupLabels(SelectItemDialog dialog)
        {
            dialog.CountColumnTitleLabel.text = GetCountColumnTitle();
            dialog.ItemColumnTitleLabel.text = GetItemColumnTitle();
            dialog.Title.text = GetTitle();
        }

        public bool IsOptionEnabledForItem(object tag, Option option)
        {
            return true;
        }

        /// <summary>
        /// Sorting is not supported here; the list keeps the inventory order.
        /// </summary>
        public void OnSortChanged(SelectItemDialog dialog)
        {
        }

        private SelectItemDialog mDialog;
        private InventoryItemType mItemTypeRestriction;
    }
}
