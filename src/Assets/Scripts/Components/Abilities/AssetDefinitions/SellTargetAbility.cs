/*
 * Sells a sellable decoration that the player picks in the UI's target-select state, paying its
 * catalog sell price in gold and destroying it. TryUse switches the UI state and hands that state
 * a TargetSelector built around this ability. SelectTargetAndFinalize starts the cooldown through
 * FinalizeUse and then sells the target. SellOrDestroyItem is static and shared, and
 * ReplaceObjectAbility calls it to clear blockers.
 */
using Assets.Scripts.Components.Catalog;
using Assets.Scripts.Service;
using Assets.Scripts.UI.StateMachine;
using ModelShark;
using System.Text;
using UnityEngine;
using Assets.Scripts.Components.Building;

namespace Assets.Scripts.Components.Abilities.AssetDefinitions
{
    [CreateAssetMenu(fileName = "AbilityNameHere", menuName = "Sylador/Ability/SellTargetAbility", order = 1)]
    public class SellTargetAbility : AbilityAssetDefinition, TargetSelector.ITargetSelectAbility
    {
        public Texture2D ValidTargetCursor;
        public ParticleSystem Particles;
        public float CooldownInHours;
        public override bool CanBeUsed(GameObject user)
        {
            return CooldownTrackerComponent.GetCooldownRemainingTicks(user, AssetPath) <= 0;
        }
        public override void TryUse(GameObject user)
        {
            Services.UI.TransitionToState(StateType.IN_TARGET_SELECT);
            // The transition must run first so that the current state is the target-select state
            // cast here.
            var inTargetSelectState = Services.UI.GetCurrentState() as InTargetSelectState;
            inTargetSelectState.StartTargetSelection(new TargetSelector(this, user, Utils.LayersMasks.GameObject));
        }
        public bool CanTarget(GameObject user, GameObject mouseover, Vector3 location)
        {
            DecorationComponent decorationComponent = mouseover.GetComponent<DecorationComponent>();
            return decorationComponent != null && decorationComponent.IsSellable;
        }
        public override bool FinalizeUse(GameObject user)
        {
            if (CooldownTrackerComponent.GetCooldownRemainingTicks(user, AssetPath) > 0)
            {
                return false;
            }
            // Precondition: a positive cooldown requires the user to carry a
            // CooldownTrackerComponent; zero or a negative value adds no cooldown.
            if(CooldownInHours > 0)
            {
                user.GetComponent<CooldownTrackerComponent>().AddCooldown(AssetPath, CooldownInHours);
            }
            return true;
        }

        public void SelectTargetAndFinalize(GameObject user, GameObject target, Vector3 location)
        {
            // The cooldown starts before the price check, so a target priced at zero or less stays
            // in place while the cooldown still applies.
            if(FinalizeUse(user))
            {
                CatalogInfo catalog = Services.Catalog.GetCatalog(target);
                // A target with no catalog entry is treated as priced 1.
                if((catalog != null ? catalog.SellPricePerUnit : 1) <= 0)
                {
                    return;
                }
                // The position is read before SellOrDestroyItem destroys the target, so the
                // particles spawn where it stood.
                Vector3 targetSpawnPoint = target.transform.position;
                SellOrDestroyItem(target);
                if (Particles != null)
                {
                    Object.Instantiate(Particles, targetSpawnPoint, Quaternion.identity);
                }

                GlobalGameData.Instance.PlayUISound(GlobalGameData.Tuning.ShopSuccessSound);
            }
        }
        public static void SellOrDestroyItem(GameObject toSell)
        {
            CatalogInfo catalog = Services.Catalog.GetCatalog(toSell);
            // One unit is sold: a price of 5 adds 5 gold, and a price of zero or less adds
            // nothing, yet the object is destroyed either way.
            int sellPricePerUnit = catalog != null ? catalog.SellPricePerUnit : 1;
            if (sellPricePerUnit > 0)
            {
                CatalogInfo gold = CatalogInfo.GetRepresentativeInventoryItem(InventoryItemType.GOLD);
                Services.InventoryManager.AddItem(gold, sellPricePerUnit);
            }
            Utils.DestroyObjectSafe(toSell);
        }

        public Texture2D GetValidTargetCursor(GameObject user)
        {
            return ValidTargetCursor;
        }

        public Texture2D GetInvalidTargetCursor(GameObject user)
        {
            return null;
        }
        public override void FormatTooltip(GameObject user, TooltipTrigger tooltip)
        {
            base.FormatTooltip(user, tooltip);
            long cooldown = CooldownTrackerComponent.GetCooldownRemainingTicks(user, AssetPath);
            // The body text is replaced only while a cooldown remains; the remaining ticks are
            // formatted as a time string inside the localized cooldown message.
            if (cooldown > 0)
            {
                StringBuilder body = new StringBuilder(Localization.LocalizeString(Description));
                var timeString = Assets.Scripts.Service.DateTime.FormattedDate.GetTimeStringNoAlloc(cooldown);
                var cooldownString = Localization.LocalizeError(GlobalGameData.Tuning.CooldownRemaining, timeString);
                body.AppendLine(cooldownString);
                tooltip.SetText("BodyText", body.ToString());
            }
        }
    }
}
