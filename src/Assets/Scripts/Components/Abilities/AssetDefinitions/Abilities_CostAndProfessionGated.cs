/*
 * Base for abilities gated by town profession levels, upgrades required on the user, and an
 * inventory cost. Subclasses supply only the effect in OnUseBeforeConsumeCost. FinalizeUse runs
 * that effect and then consumes the cost, and FormatTooltip builds a body that lists each unmet
 * requirement below the description.
 */
using Assets.Scripts.Components.Catalog;
using Assets.Scripts.Components.Interactions;
using Assets.Scripts.Components.Professions;
using Assets.Scripts.Components.Tuning;
using Assets.Scripts.Service;
using ModelShark;
using System.Text;
using UnityEngine;
using static Utils;

namespace Assets.Scripts.Components.Abilities.AssetDefinitions
{
    public abstract class CostAndProfessionGatedAbility : AbilityAssetDefinition
    {
        public AbilityCostTuning Cost;
        public ProfessionIntPair[] TownProfessionRequirements;
        public string[] RequiredUpgrades;

        protected abstract void OnUseBeforeConsumeCost(GameObject user);

        /// <summary>
        /// A requirement is met once the town's highest level in that profession reaches its value;
        /// for example, a requirement of 3 is unmet at level 2. With no requirements, the ability
        /// counts as learned.
        /// </summary>
        public override bool HasBeenLearned(GameObject user)
        {
            if (TownProfessionRequirements != null && TownProfessionRequirements.Length > 0)
            {
                for (int i = 0; i < TownProfessionRequirements.Length; i++)
                {
                    if (Services.Town.GetMaxProfessionLevel(TownProfessionRequirements[i].Profession) < TownProfessionRequirements[i].Value)
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Checks in order: learned, costs met, construction complete when the user is
        /// constructable, then every listed upgrade present. The first failing check returns false.
        /// </summary>
        public override bool CanBeUsed(GameObject user)
        {
            if (!this.HasBeenLearned(user))
            {
                return false;
            }

            if (this.Cost != null && !this.Cost.AreCostsMet())
            {
                return false;
            }

            IConstructableObject constructedObject = user.GetComponent<IConstructableObject>();
            if (constructedObject != null && !constructedObject.IsConstructionComplete())
            {
                return false;
            }

            if (RequiredUpgrades != null && RequiredUpgrades.Length != 0)
            {
                UpgradeableComponent upgradeComp = user.GetComponent<UpgradeableComponent>();
                foreach (string upgrade in RequiredUpgrades)
                {
                    if (!upgradeComp.HasUpgrade(upgrade))
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Starts from the localized description and appends one error line per unmet profession
        /// requirement and per missing upgrade. A positive value gives the level message with the
        /// profession name and level. Zero or below gives the plain requirement message with the
        /// indefinite-article name. An unmet requirement whose main profession definition is
        /// missing adds no line.
        /// </summary>
        protected virtual StringBuilder BuildDescription(GameObject user)
        {
            StringBuilder sb = new StringBuilder(Localization.LocalizeString(Description, user));

            // add profession requirements
            if (TownProfessionRequirements != null && TownProfessionRequirements.Length > 0)
            {
                for (int i=0; i<TownProfessionRequirements.Length; i++)
                {
                    int itemReq = TownProfessionRequirements[i].Value;
                    if (Services.Town.GetMaxProfessionLevel(TownProfessionRequirements[i].Profession) < TownProfessionRequirements[i].Value)
                    {
                        ProfessionAssetDefinition prof = ProfessionAssetDefinition.GetMainProfessionDef(TownProfessionRequirements[i].Profession);

                        if (prof != null)
                        {
                            string profError = (itemReq > 0) 
                                ? Localization.LocalizeError(GlobalGameData.Tuning.ProfLevelReq, Localization.LocalizeString(prof.Name), itemReq)
                                : Localization.LocalizeError(GlobalGameData.Tuning.ProfReq, Localization.LocalizeString(prof.IndefiniteArticleName));

                            sb.AppendLine(profError);
                        }
                    }
                }
            }

            // Upgrade Requirements
            if (RequiredUpgrades != null && RequiredUpgrades.Length != 0)
            {
                UpgradeableComponent upgradeComp = user.GetComponent<UpgradeableComponent>();
                foreach (string upgrade in RequiredUpgrades)
                {
                    if (!upgradeComp.HasUpgrade(upgrade))
                    {
                        UpgradeObjectAbility upgradeAbility = upgradeComp.GetUpgrade(upgrade);
                        // A missing upgrade reuses the ProfReq message, filled with the upgrade
                        // ability's localized name.
                        string upgradeError = Localization.LocalizeError(GlobalGameData.Tuning.ProfReq, upgradeAbility.GetLocalizedName());
                        sb.AppendLine(upgradeError);
                    }
                }
            }

            return sb;
        }

        /// <summary>
        /// The base tooltip is set first, then cost stats are checked against the inventory, then
        /// BodyText is replaced with the built description.
        /// </summary>
        public override void FormatTooltip(GameObject user, TooltipTrigger tooltip)
        {
            base.FormatTooltip(user, tooltip);

            if (Cost != null)
            {
                this.Cost.SetTooltipStats(tooltip, true);
            }

            StringBuilder fullBody = this.BuildDescription(user);
            tooltip.SetText("BodyText", fullBody.ToString());
        }

        /// <summary>
        /// The effect runs before the cost is taken. With no cost this returns true; otherwise it
        /// returns ConsumeCost's result.
        /// </summary>
        public override bool FinalizeUse(GameObject user)
        {
            this.OnUseBeforeConsumeCost(user);

            return this.Cost == null || this.Cost.ConsumeCost();
        }
    }
}
