/*
 * Describes a requirement made of a profession type, a minimum level and an optional talent, and
 * checks it against either one actor or the whole town. GetRequirementString builds UI text from
 * the town's profession history. It returns an error-wrapped string while the town falls short and
 * a plain "met" string otherwise. DoesActorMeetRequirement and DoesTownMeetRequirement return the
 * checks as booleans.
 */
using System;
using Assets.Scripts.Service;
using UnityEngine;
using static Assets.Scripts.Service.TownManager;

namespace Assets.Scripts.Components.Professions
{
    [Serializable]
    public class ProfessionRequirement
    {
        public ProfessionType ProfType;
        public int RequiredLevel;
        public TalentDefinition RequiredTalent;

        public string GetRequirementString()
        {
            TownProfHistory history = Services.Town.GetProfHistory(ProfType);
            ProfessionAssetDefinition def = ProfessionAssetDefinition.GetMainProfessionDef(ProfType);

            // When no talent is required, it counts as present. When one is required, it can only
            // be found if the town has history for the profession.
            bool haveTalent = RequiredTalent == null;
            if (!haveTalent && history != null)
            {
                haveTalent = Services.Town.GetTownTalentRank(RequiredTalent) > 0;
            }
            // Example: RequiredLevel 3 with a town CurrentMaxLevel of 2 gives the ProfLevelReq
            // error. A RequiredLevel of 0 or less uses the generic ProfReq wording instead.
            if (haveTalent && (history == null || RequiredLevel > history.CurrentMaxLevel))
            {
                if (RequiredLevel <= 0)
                    return Localization.LocalizeError(GlobalGameData.Tuning.ProfReq,
                        Localization.LocalizeString(def.IndefiniteArticleName));
                return Localization.LocalizeError(GlobalGameData.Tuning.ProfLevelReq,
                    Localization.LocalizeString(def.Name), RequiredLevel);
            }
            if (!haveTalent)
            {
                return Localization.WrapErrorString(Localization.LocalizeString(GlobalGameData.Tuning.TalentReq,
                    Localization.LocalizeString(def.IndefiniteArticleName), RequiredTalent.GetLocalizedName()));
            }
            // Reaching this point means both the talent and the level checks passed.
            if (RequiredLevel <= 0)
                return Localization.LocalizeString(GlobalGameData.Tuning.ProfMet,
                    Localization.LocalizeString(def.IndefiniteArticleName));
            return Localization.LocalizeString(GlobalGameData.Tuning.ProfLevelMet, Localization.LocalizeString(def.Name),
                RequiredLevel);
        }

        public bool DoesActorMeetRequirement(GameObject actor)
        {
            var profComp = actor.GetComponent<CharacterInstanceComponent>().Profession;
            var statisticComp = actor.GetComponent<CharacterInstanceComponent>().Traits;
            // ProfessionType.None matches any current profession.
            if (ProfType != ProfessionType.None && ProfType != profComp.CurrentProfessionType)
                return false;
            if (RequiredLevel > profComp.Level)
                return false;
            // A talent rank of 0 counts as not having the talent.
            if (RequiredTalent != null && profComp.GetTalentRank(RequiredTalent) <= 0)
                return false;
            return true;
        }

        public bool DoesTownMeetRequirement()
        {
            TownProfHistory townProfHistory = Services.Town.GetProfHistory(ProfType);
            // Fails outright when the town has no history for ProfType.
            if (townProfHistory == null)
                return false;
            if (RequiredLevel > townProfHistory.CurrentMaxLevel)
                return false;
            bool haveTalent = RequiredTalent == null;
            if (!haveTalent)
            {
                haveTalent = Services.Town.GetTownTalentRank(RequiredTalent) > 0;
            }
            if (!haveTalent)
                return false;
            return true;
        }
    }
}
