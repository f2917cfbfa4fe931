/*
 * Fills a citizen card with the character's localized name and one icon per trait, each with a
 * tooltip. The base card display runs first, and nothing else happens if it fails. The character
 * description is then looked up by guid. Its TraitComponent traits are matched to the
 * TraitDisplays slots by index, and slots with no matching trait are hidden.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.Components;
using Assets.Scripts.Service;
using ModelShark;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Assets.Scripts.Components.Tuning;
using Assets.Scripts.Components.Trait;

namespace Assets.Scripts.UI.Widgets.Citizens
{
    public class CitizenCard : CardBase
    {
        public TextMeshProUGUI Name;

        [Header("Traits")]
        public Image[] TraitDisplays;

        public override bool TryDisplayCitizen(Guid guid)
        {
            if (!base.TryDisplayCitizen(guid))
            {
                return false;
            }

            // Name
            var character = Services.CharacterManager.GetCharacterDescription(guid);
            Name.text = Localization.GetName(character.gameObject);

            // Traits
            TraitComponent traitComponent = character.GetComponent<TraitComponent>();
            // Without a TraitComponent every slot keeps whatever state the previous citizen left
            // it in.
            if (traitComponent != null)
            {
                List<TraitType> traits = traitComponent.GetAllTraits();

                GameObject instanceObject = character.gameObject;
                for(int i = 0; i < TraitDisplays.Length; i++)
                {
                    var display = TraitDisplays[i];
                    // The parent object holds the slot, so hiding it removes the whole slot. For
                    // example, two traits and four slots leave slots 2 and 3 hidden.
                    if (traits.Count <= i)
                    {
                        display.transform.parent.gameObject.SetActive(false);
                        continue;
                    }

                    TraitDefinition trait = TraitDefinition.GetTraitDefinition(traits[i]);
                    // A trait with no definition leaves this slot as it was, which may be visible
                    // with an earlier citizen's icon.
                    if (trait == null)
                    {
                        continue;
                    }

                    display.transform.parent.gameObject.SetActive(true);
                    display.sprite = trait.Icon;
                    var tooltip = display.GetComponent<TooltipTrigger>();
                    tooltip.SetText("TitleText", Localization.LocalizeString(trait.Name, instanceObject));
                    tooltip.SetText("BodyText", trait.GetDetailedDescription(instanceObject));
                }
            }

            return true;
        }
    }
}
