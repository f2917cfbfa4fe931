/*
 * A compact citizen card whose background switches to a hover sprite while the pointer is over it.
 * On exit it shows the selected or unselected overlay, based on the character manager's selection.
 * Displaying a citizen also fills the profession icon and a tooltip with the citizen's name and
 * profession description.
 */
using System;
using Assets.Scripts.Components;
using Assets.Scripts.Service;
using ModelShark;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Assets.Scripts.UI.Widgets.Citizens
{
    public class CitizenCardMini : CardBase, IPointerEnterHandler, IPointerExitHandler
    {
        public TooltipTrigger Tooltip;
        public Sprite HoverOverlay;

        public void OnPointerEnter(PointerEventData eventData)
        {
            Background.enabled = true;
            Background.sprite = HoverOverlay;
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            // An id of 0 means no citizen is shown, so the sprite stays whatever it was.
            if (mDisplayedObjectId != 0)
            {
                bool isSelected = Services.CharacterManager.IsSelected(mDisplayedObjectId);
                Background.sprite = isSelected ? SelectedOverlay : UnselectedOverlay;
            }

            // The background is hidden when the chosen overlay has no sprite.
            Background.enabled = (Background.sprite != null);
        }

        public override bool TryDisplayCitizen(Guid guid)
        {
            bool returnVal = base.TryDisplayCitizen(guid);
            if (returnVal)
            {
                // Tooltip
                var character = Services.CharacterManager.GetCharacterDescription(guid);
                var profession = character.GetComponent<ProfessionComponent>();
                if (profession != null)
                {
                    ProfessionIcon.sprite = profession.CurrentProfessionTuning.Icon;
                    ProfessionIcon.enabled = ProfessionIcon.sprite != null;
                    Tooltip.SetText("BodyText", profession.GetLocalizedCharacterDescription());
                }
                else
                {
                    // The tooltip is reused across citizens, so its body is overwritten here to
                    // drop the previous citizen's profession text.
                    Tooltip.SetText("BodyText", " ");
                }

                Tooltip.SetText("TitleText", Localization.GetName(character.gameObject));
            }
            return returnVal;
        }
    }
}
