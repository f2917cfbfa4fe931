/*
 * Tuning asset for one talent: its display text, prerequisites, maximum rank and the changes it
 * makes to the owner and the town. IncreaseRank raises the owner's stored rank, keyed by
 * AssetPath, and calls Apply. Apply pushes buffs, town registration, equipment, abilities, a
 * rank-scaled stat modifier, activity flags and a description override onto the owner.
 * ProfTalentTree calls Apply again for every ranked talent when a profession is joined, restored
 * or instantiated.
 */
using Assets.Scripts.Components.Abilities;
using Assets.Scripts.Components.Buff;
using Assets.Scripts.Service;
using UnityEngine;
using Assets.Scripts.HelperClasses;
using Assets.Scripts.Components.Catalog;
using Assets.Scripts.Components.Stats;
using Assets.Scripts.Components.Tuning;
using UnityEngine.Localization;

namespace Assets.Scripts.Components.Professions
{
    public class TalentDefinition : AssetTuningDefinition
    {
        public LocalizedString Name;
        public LocalizedString Description;
        public Sprite Icon;
        [Header("Prerequisites")]
        public TalentDefinition PreReqTalent;
        public int PreReqRank;
        public int RequiredTotalTalentsSpent;
        public int MaxRank = 1;
        [Header("Town Changes")]
        public bool RegisterWithTown;
        [Header("Owner Changes")]
        public BuffAssetDefinition[] AddedBuffs;
        public AbilityAssetDefinition[] AddedAbilities;
        public EquipmentCatalogInfo[] AddedEquipment;
        public StatModTuning StatModification;
        public float BaseStatAddition;
        public float ApprenticeExpMultiplierAddition;
        public LocalizedString ProfDescriptionOverride;
        [FlagsChecklist(typeof(ProfessionActivity))]
        public ProfessionActivity AddedActivities;
        public string GetLocalizedName()
        {
            // When a stat modification is set, the name text is formatted with the stat's display
            // name and its per-rank value.
            if (StatModification.Type != StatType.UNDEFINED)
            {
                StatUIInfo stat = GlobalGameData.Tuning.GetStatUIInfo(StatModification.Type);
                return Localization.LocalizeString(Name, Localization.LocalizeString(stat.Name), StatModification.Value);
            }
            return Localization.LocalizeString(Name);
        }

        public string GetLocalizedDescription()
        {
            if (StatModification.Type != StatType.UNDEFINED)
            {
                StatUIInfo stat = GlobalGameData.Tuning.GetStatUIInfo(StatModification.Type);
                return Localization.LocalizeString(Description, Localization.LocalizeString(stat.Name), StatModification.Value);
            }
            return Localization.LocalizeString(Description);
        }

        public void IncreaseRank(ProfessionComponent profComp)
        {
            // Ranks stop at MaxRank; a call at the cap changes nothing and applies nothing.
            var currRank = profComp.GetTalentRank(AssetPath);
            if (currRank >= MaxRank)
                return;
            profComp.SetTalentRank(AssetPath, currRank + 1);
            Apply(profComp);
        }

        /// <summary>
        /// Reads the owner's current rank and applies the effects for that rank. Buffs and town
        /// registration are skipped while the character has no instance.
        /// </summary>
        public void Apply(ProfessionComponent owner)
        {
            var description = owner.GetComponent<CharacterDescriptionComponent>();
            var currRank = owner.GetTalentRank(AssetPath);

            CharacterInstanceComponent instance = description.Instantiated;
            if (instance != null)
            {
                BuffComponent buffComp = instance.GetComponent<BuffComponent>();
                foreach (var buff in AddedBuffs)
                {
                    buffComp.AddBuff(buff);
                }
                if (RegisterWithTown)
                {
                    Services.Town.RegisterTownTalent(owner, this, currRank);
                }
            }

            if (ApprenticeExpMultiplierAddition > 0)
            {
                // Example: an addition of 0.25 at rank 2 sets the multiplier to 0.25 * 2 + 1 =
                // 1.5.
                owner.ApprenticeExpMultiplier = (ApprenticeExpMultiplierAddition * currRank) + 1;
            }

            EquipmentHolderComponent equipHolder = owner.GetComponent<EquipmentHolderComponent>();
            foreach (EquipmentCatalogInfo equipment in AddedEquipment)
            {
                GameObject item;
                equipHolder.EquipItem(equipment, out item);
            }

            var abilityHolder = owner.GetComponent<AbilitiesComponent>();
            if (abilityHolder != null)
            {
                abilityHolder.AddAbilitiesList(AddedAbilities);
            }

            if (StatModification.Type != StatType.UNDEFINED)
            {
                // The modifier is looked up by AssetPath, so repeated Apply calls update one
                // modifier instead of creating another.
                StatModifier mod = owner.GetStatModifierIfExists(AssetPath);
                if (mod == null)
                {
                    mod = owner.GetComponent<StatisticComponent>().CreateModifierNoApply(StatModification.Type, AssetPath);
                }
                mod.ModType = StatModification.ModificationType;
                // Example: rank 2, a Value of 5 and a BaseStatAddition of 1 give 2 * 5 + 1 = 11.
                // The rank is capped at MaxRank.
                mod.ModifierValue = Mathf.Min(currRank, MaxRank) * StatModification.Value + BaseStatAddition;
                owner.SaveStatModifier(mod);
                mod.CallRecalculateOnOwner();
            }

            owner.AddActivityFlags(AddedActivities);

            // An empty override leaves the owner's current description untouched.
            if (!ProfDescriptionOverride.IsEmpty)
            {
                owner.ProfessionDescriptionOverride = ProfDescriptionOverride;
            }
        }
    }
}
