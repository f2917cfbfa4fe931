/*
 * Combines a buy SelectItemDialog and a sell SelectItemDialog into one window with a gold readout.
 * SetControllers hands each child its controller, and Show then builds both children from those
 * controllers, shows current gold and pushes the window onto the Esc stack. Close, which Esc also
 * triggers, clears both children, hides the window and removes it from the stack. An
 * inventory-change listener keeps the gold figure and both lists up to date.
 */
using Assets.Scripts.Components;
using Assets.Scripts.Components.Catalog;
using Assets.Scripts.Service;
using Assets.Scripts.Service.Events;
using Assets.Scripts.UI.Widgets;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Assets.Scripts.UI.Widgets.Dialog
{
    public class BuySellDialog : MonoBehaviour, IDialog, IEscStackElement, IGlobalEventHandler
    {
        public SelectItemDialog BuyDialog;
        public SelectItemDialog SellDialog;
        public TextMeshProUGUI BuyGoldText;

        public DialogManager.Layer Layer => DialogManager.Layer.Default;

        private void Start()
        {
            // Registered once, in Start, the first time this object becomes active.
            Services.EventsManager.AddListener(GlobalEventType.kGatherableChangedInInventory, gameObject, 0);
        }

        public void Close()
        {
            // Both child dialogs are cleared before the window hides and leaves the Esc stack.
            BuyDialog.ManuallyClearController();
            SellDialog.ManuallyClearController();
            gameObject.SetActive(false);
            UIService.RemoveFromEscStack(this);
        }

        public void SetControllers(SelectItemDialog.IController buyController,
            SelectItemDialog.IController sellController)
        {
            BuyDialog.SetController(buyController);
            SellDialog.SetController(sellController);
        }

        public void Show()
        {
            // Builds from the controllers given in SetControllers, so that call has to come before
            // Show.
            BuyDialog.ManuallySetupDialogFromController();
            SellDialog.ManuallySetupDialogFromController();
            BuyGoldText.text = Services.InventoryManager.GetCount(InventoryItemType.GOLD).ToString();

            gameObject.SetActive(true);
            UIService.PushEscStack(this);
        }

        public bool OnEsc()
        {
            Close();
            return true;
        }

        public void OnEvent(GlobalEventType eventType, BaseEventData eventData)
        {
            if (eventType == GlobalEventType.kGatherableChangedInInventory)
            {
                // Any gatherable change refreshes the gold figure and re-sorts both lists, so a
                // purchase or sale shows up in the dialog at once.
                BuyGoldText.text = Services.InventoryManager.GetCount(InventoryItemType.GOLD).ToString();
                BuyDialog.CallSortChanged();
                SellDialog.CallSortChanged();
            }
        }
    }
}
