/*
 * Opens the apprentice management dialog for a character. The ability counts as learned when the
 * character's profession allows at least one apprentice. It is usable only when it is learned and
 * the profession already has an apprentice; when there is none, the tooltip adds the
 * NoApprenticesYet message.
 */
using Assets.Scripts.Service;
using Assets.Scripts.UI.Widgets.Dialog;
using ModelShark;
using UnityEngine;
using UnityEngine.Localization;

namespace Assets.Scripts.Components.Abilities.AssetDefinitions
{
    public class ManageApprenticesAbility : AbilityAssetDefinition
    {
        public LocalizedString NoApprenticesYet;

        public override bool HasBeenLearned(GameObject user)
        {
            // The user must carry a CharacterInstanceComponent. A null profession or a maximum of
            // zero apprentices means the ability is not learned.
            ProfessionComponent profession = user.GetComponent<CharacterInstanceComponent>().Profession;
            if (profession != null && profession.MaxNumApprentices > 0)
            {
                return true;
            }
            return false;
        }

        public override bool CanBeUsed(GameObject user)
        {
            if (!HasBeenLearned(user))
            {
                return false;
            }
            ProfessionComponent profession = user.GetComponent<CharacterInstanceComponent>().Profession;
            // A null profession passes this check; only a profession that reports no apprentice
            // blocks use.
            if (profession != null && profession.HasNoApprentice())
            {
                return false;
            }
            return true;
        }

        public override bool FinalizeUse(GameObject user)
        {
            Services.UI.ShowCharacterDialog(new ManageApprenticesDialogController(user));
            return true;
        }

        public override void FormatTooltip(GameObject user, TooltipTrigger tooltip)
        {
            base.FormatTooltip(user, tooltip);
            if (user.GetComponent<CharacterInstanceComponent>().Profession.HasNoApprentice())
            {
                string text = Localization.LocalizeString(Description, user) + "\n" + Localization.LocalizeError(NoApprenticesYet);
                tooltip.SetText("BodyText", text);
            }
        }
    }
}
