// Economy's widgets on the level's UI canvas: the town's inventory and storage panels and its crafting panel.
using Assets.Scripts.Components;
using Assets.Scripts.HelperClasses;
using Assets.Scripts.UI.Widgets;
using Assets.Scripts.UI.Widgets.Dialog;
using Assets.Scripts.UI.Widgets.Inventory;
using ModelShark;
using UnityEngine;
using UnityEngine.Headless;
using UnityEngine.UI;
using static Catizens.Host.Content;

namespace Catizens.Host
{
    public static partial class Ui
    {
        static partial void UiEconomy(GameObject root, DialogManager manager)
        {
            // The inventory panel counts the town's items by kind; the storage panel lists each item, with its action for the selected
            // citizen.
            InventoryRow row = InventoryRow();
            InventoryPanel inventory = Node(root, "InventoryPanel", typeof(InventoryPanel)).GetComponent<InventoryPanel>();
            inventory.Container = Node(inventory.gameObject, "Rows").transform;
            inventory.RowPrefab = row;
            inventory.Catagories = new[]
            {
                Category(InventoryItemType.GOLD, "Gold", true),
                Category(InventoryItemType.FOOD, "Food", true),
                Category(InventoryItemType.WOOD, "Wood", true),
                Category(InventoryItemType.STONE, "Stone", true),
                Category(InventoryItemType.CRAFTING_MATERIAL, "Materials", false),
                Category(InventoryItemType.CONSUMABLE, "Consumables", false),
            };
            TownStoragePanel storage = Node(root, "StoragePanel", typeof(TownStoragePanel)).GetComponent<TownStoragePanel>();
            storage.Container = Node(storage.gameObject, "Rows").transform;
            storage.RowPrefab = row;
            TownCrafting(root);

            // The market's buy/sell dialog closes as a whole.
            Button close = Button(manager.BuySellPrefab.gameObject, "Close");
            Caption(close, "Close");
            UnityEventTools.AddPersistentListener(close.onClick, manager.BuySellPrefab.Close);
        }

        // The town's crafting panel: the recipes the town knows (click one to request it, its cost is paid) and the queue of
        // requests (each with a cancel button). Its tab, the Crafting button (shown once the town knows a recipe), opens and closes it.
        private static void TownCrafting(GameObject root)
        {
            Button tab = Button(root, "CraftingButton");
            Caption(tab, "Crafting");
            GameObject go = Node(root, "CraftingPanel", typeof(ToggleableObject), typeof(TownCraftingPanel));
            go.SetActive(false);
            ExpandToggleButton toggle = tab.gameObject.AddComponent<ExpandToggleButton>();
            toggle.Expandables = new[] { go };
            UnityEventTools.AddPersistentListener(tab.onClick, toggle.Toggle);
            TownCraftingPanel panel = go.GetComponent<TownCraftingPanel>();
            panel.CraftingTabButton = tab;
            panel.Container = Node(go, "Recipes").transform;
            panel.CraftQueueContainer = Node(go, "Queue").transform;
            panel.RowPrefab = RecipeRow();
            panel.QueueRowPrefab = QueueRow();
        }

        private static UserlessAbilityItemRow RecipeRow()
        {
            GameObject go = Unity.Prefab("RecipeRow", typeof(RectTransform), typeof(Image), typeof(Button), typeof(TooltipTrigger), typeof(UserlessAbilityItemRow));
            UserlessAbilityItemRow row = go.GetComponent<UserlessAbilityItemRow>();
            row.Button = go.GetComponent<Button>();
            row.BackgroundImage = go.GetComponent<Image>();
            row.Tooltip = go.GetComponent<TooltipTrigger>();
            row.Icon = Image(go, "Icon");
            row.NameText = Text(go, "Name");
            row.CountText = Text(go, "Count");
            row.CostImages = new[] { Image(go, "CostIcon") };
            row.CostTexts = new[] { Text(go, "Cost") };
            row.LinkedProfessionImage = Image(go, "Profession");
            row.TimeToBuild = Text(go, "Time");
            row.LockedIcon = Node(go, "Locked");
            row.NewItemIcon = Node(go, "New");
            row.SelectedColor = Color.yellow;
            row.UnSelectedColor = Color.white;
            return row;
        }

        private static CraftQueueRow QueueRow()
        {
            GameObject go = Unity.Prefab("QueueRow", typeof(RectTransform), typeof(TooltipTrigger), typeof(CraftQueueRow));
            CraftQueueRow row = go.GetComponent<CraftQueueRow>();
            row.Icon = Image(go, "Icon");
            row.CountText = Text(go, "Count");
            row.CancelButton = Button(go, "Cancel");
            row.BackgroundImage = Image(go, "Background");
            row.BeingWorkedOnOverlay = Node(go, "BeingWorkedOn");
            row.Tooltip = go.GetComponent<TooltipTrigger>();
            return row;
        }

        private static InventoryPanel.CategoryData Category(InventoryItemType type, string name, bool always)
        {
            return new InventoryPanel.CategoryData { ItemType = type, Name = L(name), Description = L(name), Icon = Art(name), ShowAlways = always };
        }

        // A row: the item (or category), its count, and a button that opens the item's actions for the selected citizen.
        private static InventoryRow InventoryRow()
        {
            GameObject go = Unity.Prefab("InventoryRow", typeof(RectTransform), typeof(TooltipTrigger), typeof(InventoryRow));
            InventoryRow row = go.GetComponent<InventoryRow>();
            row.Icon = Image(go, "Icon");
            row.Name = Text(go, "Name");
            row.Count = Text(go, "Count");
            row.Tooltip = go.GetComponent<TooltipTrigger>();
            row.TooltipHasInventoryActions = L("Click to use it");
            row.InventoryButton = Button(go, "Use");
            UnityEventTools.AddPersistentListener(row.InventoryButton.onClick, row.OnButtonClick);
            row.InteractionMenuOffset = new Vector3(40f, 0f, 0f);
            row.NormalColor = Color.white;
            row.WarningColor = Color.red;
            return row;
        }
    }
}
