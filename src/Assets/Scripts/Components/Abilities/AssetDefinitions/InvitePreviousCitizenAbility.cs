/*
 * Opens a dialog for bringing back a former citizen of the player's faction for a gold price. It
 * is usable only when three things hold: the user's construction, if it has one, is complete; the
 * town reports that it can take applicants; and at least one candidate exists. Candidates are
 * player-faction characters that were last spawned in a different level and are neither dead nor
 * deserted. When applicants are refused, the tooltip adds the town's refusal reason.
 */
using Assets.Scripts.Components.CharacterDescription;
using Assets.Scripts.Service;
using Assets.Scripts.UI.Widgets.Dialog;
using ModelShark;
using UnityEngine;
using UnityEngine.Localization;

namespace Assets.Scripts.Components.Abilities.AssetDefinitions
{
    [CreateAssetMenu(fileName = "AbilityNameHere", menuName = "Catadel/Ability/Invite Previous Citizen", order = 1)]
    public class InvitePreviousCitizenAbility : AbilityAssetDefinition
    {
        public LocalizedString DialogTitle;

        public LocalizedString AcceptButtonText;

        public int GoldCost = 20;

        public override bool CanBeUsed(GameObject user)
        {
            IConstructableObject component = user.GetComponent<IConstructableObject>();
            if (component != null && !component.IsConstructionComplete())
            {
                return false;
            }
            if (Services.Town.CanTownAcceptApplicants(out var _))
            {
                string levelName = Services.Persistence.LevelName;
                // This is a combined mask, so a character carrying either flag is excluded.
                SimpleCharacterDescription.CharacterFlags characterFlags = SimpleCharacterDescription.CharacterFlags.DEAD | SimpleCharacterDescription.CharacterFlags.DESERTED;
                foreach (CharacterDescriptionComponent allCharacter in GlobalGameData.Instance.CharactersData.GetAllCharacters())
                {
                    // Comparing against the current level name skips characters already spawned in
                    // this level. The loop returns at the first match, so one candidate is enough
                    // to enable the ability.
                    if (!levelName.Equals(allCharacter.LastInstantiatedInLevelName) && allCharacter.Faction == Services.Factions.PlayerFactionType && !allCharacter.SimpleDescription.HasAnyFlag(characterFlags))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        public override void FormatTooltip(GameObject user, TooltipTrigger tooltip)
        {
            base.FormatTooltip(user, tooltip);
            if (!Services.Town.CanTownAcceptApplicants(out var error))
            {
                // Rebuilds the body text from the description plus the wrapped error, replacing
                // the body text the base tooltip set.
                string text = Localization.LocalizeString(Description, user) + "\n" + Localization.WrapErrorString(error);
                tooltip.SetText("BodyText", text);
            }
        }

        public override bool FinalizeUse(GameObject user)
        {
            Services.UI.ShowCharacterDialog(new SelectUninstantiatedCitizenDialog(Localization.LocalizeString(DialogTitle), Localization.LocalizeString(AcceptButtonText), GoldCost));
            return true;
        }
    }
}
