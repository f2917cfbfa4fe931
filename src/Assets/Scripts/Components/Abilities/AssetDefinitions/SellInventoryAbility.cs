/*
 * Opens a merchant's buy-and-sell dialog whose trade list stays fixed for each in-game day.
 * FinalizeUse looks up the day's TradeSaveData in the town service. On the first use that day it
 * builds that data with GenerateTradeSaveData, which randomly picks save keys from the special
 * lists and the daily list, and then stores it. The buy side gets every always-available trade
 * plus the picked special trades; the second special list is shown only to users carrying the
 * required upgrade. The picked daily trades go to the sell side.
 */
using Assets.Scripts.Components.Scenarios;
using Assets.Scripts.Components.Tuning;
using Assets.Scripts.Service;
using Assets.Scripts.Service.DateTime;
using Assets.Scripts.Service.Persistence;
using static Assets.Scripts.Service.TownManager;
using Assets.Scripts.UI.Widgets.Dialog;
using ModelShark;
using System.Text;
using UnityEngine;
using UnityEngine.Localization;

namespace Assets.Scripts.Components.Abilities.AssetDefinitions
{
    [CreateAssetMenu(fileName = "AbilityNameHere", menuName = "Sylador/Ability/SellInventory", order = 1)]
    public class SellInventoryAbility : AbilityAssetDefinition
    {
        public float SpawnRadius = 1.0f;
        public LocalizedString NoMerchantTooltip;
        public LocalizedString GenericSellName;
        public LocalizedString GenericSellDescription;

        // Copied from ShopStallTuning
        public LocalizedString AcceptOptionName;
        public LocalizedString DialogTitle;

        public string RequiredUpgradeKey = "Upgrade_Shops";
        public SlotComponent.SlotName SpawnSlot;
        // No randomization - guaranteed trades
        public ShopDialogController.Trade[] AlwaysAvailableToBuy;
        public int NumSpecialItemsAvailable = 1;
        public ShopDialogController.Trade[] SpecialBuyItems1;
        public ShopDialogController.Trade[] SpecialBuyItems2;
        public int NumDailyTradesAvailable = 3;
        public ShopDialogController.Trade[] AllTrades;
        /// <summary>
        /// A user without a MerchantScheduler can always use it; otherwise use needs at least one
        /// active participant.
        /// </summary>
        public override bool CanBeUsed(GameObject user)
        {
            MerchantScheduler merchantScheduler = user.GetComponent<MerchantScheduler>();
            if(merchantScheduler == null)
            {
                return true;
            }
            return merchantScheduler.HasActiveParticipants();
        }
        /// <summary>
        /// Checks the user's own UpgradeableComponent first; only when it has none does it fall
        /// back to the item a character owns in the Role_Scheduler role. A missing component at any
        /// step yields false.
        /// </summary>
        private bool IsUpgradedUser(GameObject user)
        {
            UpgradeableComponent upgradeable = user.GetComponent<UpgradeableComponent>();
            if (upgradeable == null)
            {
                CharacterInstanceComponent characterInstance = user.GetComponent<CharacterInstanceComponent>();
                if(characterInstance != null)
                {
                    var boat = characterInstance.GetOwnedItem(OwnableObjectComponent.OwnershipType.Role_Scheduler);
                    if(boat != null)
                    {
                        upgradeable = boat.GetComponent<UpgradeableComponent>();
                    }
                }
            }
            if (upgradeable == null)
            {
                return false;
            }
            return upgradeable.HasUpgrade(RequiredUpgradeKey);
        }
        public override void FormatTooltip(GameObject user, TooltipTrigger tooltip)
        {
            base.FormatTooltip(user, tooltip);
            // The body is rebuilt from the description on every call, so the no-merchant error is
            // appended to fresh text, never to earlier output.
            StringBuilder body = new StringBuilder(Localization.LocalizeString(Description));
            MerchantScheduler merchantScheduler = user.GetComponent<MerchantScheduler>();
            if (merchantScheduler != null && !merchantScheduler.HasActiveParticipants())
            {
                body.AppendLine("\n" + Localization.LocalizeError(NoMerchantTooltip));
            }
            tooltip.SetText("BodyText", body.ToString());
        }
        /// <summary>
        /// Each chosen trade is stored by save key with a count of 1; keys already chosen are
        /// skipped, so a trade appearing in several lists is recorded once.
        /// </summary>
        private TradeSaveData GenerateTradeSaveData()
        {
            TradeSaveData tsd = new TradeSaveData();
            int itemCounter = 0;
            // Sampling happens only when the list is longer than the number to pick: with
            // NumSpecialItemsAvailable 1, a list of 1 item records nothing and a list of 3 records
            // one random key. An empty save key logs an error and stops this list's sampling.
            if (SpecialBuyItems1.Length > NumSpecialItemsAvailable)
            {
                while(itemCounter < NumSpecialItemsAvailable)
                {
                    int index = UnityEngine.Random.Range(0, SpecialBuyItems1.Length);
                    ShopDialogController.Trade trade = SpecialBuyItems1[index];
                    if (string.IsNullOrEmpty(trade.SaveKey))
                    {
                        UnityEngine.Debug.LogError("Attempting to add SpecialBuyItems1, but one of the trades has no save key. Index: " + index);
                        break;
                    }
                    if (!tsd.SavedTrades.ContainsKey(trade.SaveKey))
                    {
                        tsd.SavedTrades[trade.SaveKey] = 1;
                        ++itemCounter;
                    }
                }
            }
            // The second special list is picked the same way into the same data, even though
            // FinalizeUse shows it only to upgraded users.
            if(SpecialBuyItems2.Length > NumSpecialItemsAvailable)
            {
                itemCounter = 0;
                while (itemCounter < NumSpecialItemsAvailable)
                {
                    int index = UnityEngine.Random.Range(0, SpecialBuyItems2.Length);
                    ShopDialogController.Trade trade = SpecialBuyItems2[index];
                    if (string.IsNullOrEmpty(trade.SaveKey))
                    {
                        UnityEngine.Debug.LogError("Attempting to add SpecialBuyItems2, but one of the trades has no save key. Index: " + index);
                        break;
                    }
                    if (!tsd.SavedTrades.ContainsKey(trade.SaveKey))
                    {
                        tsd.SavedTrades[trade.SaveKey] = 1;
                        ++itemCounter;
                    }
                }
            }
            itemCounter = 0;
            int attempts;
            // Daily picks are capped at 10 draws, counting repeats and rejected items, so fewer
            // than NumDailyTradesAvailable can result. For example, with 3 wanted, each draw of a
            // key already chosen, or of a trade whose From item the inventory manager has not
            // seen, uses up an attempt without adding anything.
            for (attempts = 0; itemCounter < NumDailyTradesAvailable && attempts < 10; ++attempts)
            {
                int index = UnityEngine.Random.Range(0, AllTrades.Length);
                ShopDialogController.Trade trade = AllTrades[index];
                if (string.IsNullOrEmpty(trade.SaveKey))
                {
                    UnityEngine.Debug.LogError("Attempting to add a random daily trade, but one of the trades has no save key. Index: " + index);
                    break;
                }
                if (!tsd.SavedTrades.ContainsKey(trade.SaveKey) && Services.InventoryManager.HasSeenCanonical(trade.From.CatalogInfo))
                {
                    tsd.SavedTrades[trade.SaveKey] = 1;
                    ++itemCounter;
                }
            }
            return tsd;
        }
        public override bool FinalizeUse(GameObject user)
        {
            System.Collections.Generic.List<ShopDialogController.Trade> trades = new System.Collections.Generic.List<ShopDialogController.Trade>();
            // Always available
            trades.AddRange(AlwaysAvailableToBuy);
            // Shop DateTime index
            int today = Services.DateTime.GetFormattedDate().Days;
            var todaysTradeSaveData = Services.Town.GetTradeSaveData(today);
            if (Services.Town.GetTradeSaveData(today) == null)
            {
                todaysTradeSaveData = GenerateTradeSaveData();
                Services.Town.SetTradeSaveData(todaysTradeSaveData, today);
            }
            // A trade is listed only when its save key is in today's data with a count above zero;
            // a key missing from the data leaves the trade out.
            foreach(var trade in SpecialBuyItems1)
            {
                int count = 0;
                if(todaysTradeSaveData.SavedTrades.TryGetValue(trade.SaveKey, out count) && count > 0)
                {
                    trades.Add(trade);
                }
            }
            if (IsUpgradedUser(user))
            {
                foreach (var trade in SpecialBuyItems2)
                {
                    int count = 0;
                    if (todaysTradeSaveData.SavedTrades.TryGetValue(trade.SaveKey, out count) && count > 0)
                    {
                        trades.Add(trade);
                    }
                }
            }
            System.Collections.Generic.List<ShopDialogController.Trade> tradesForSellWindow = new System.Collections.Generic.List<ShopDialogController.Trade>();
            // Daily picks from AllTrades fill the sell window rather than the buy list.
            foreach (var trade in AllTrades)
            {
                int count = 0;
                if (todaysTradeSaveData.SavedTrades.TryGetValue(trade.SaveKey, out count) && count > 0)
                {
                    tradesForSellWindow.Add(trade);
                }
            }
            Services.UI.ShowBuySellDialog(new ShopDialogController(trades, Vector3.zero, 0.0f, Localization.LocalizeString(AcceptOptionName), Localization.LocalizeString(DialogTitle), false),
                new SellInventoryDialogController(tradesForSellWindow, GenericSellDescription));
            return true;
        }
    }
}
