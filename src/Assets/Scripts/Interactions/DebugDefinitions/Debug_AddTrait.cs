/*
 * Debug interaction that opens a wide item dialog listing every trait for a character.
 * OnTraitsChanged is passed to the dialog controller as its change handler and adds the chosen
 * traits. Test hides the interaction once the character already has MaxTraits traits.
 */
using Assets.Scripts.Components;
using Assets.Scripts.Components.Trait;
using Assets.Scripts.Service;
using Assets.Scripts.UI.Widgets.Dialog;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Scripts.Interactions.DebugDefinitions
{
    public class Debug_AddTrait : ImmediateInteractionDefinition
    {
        public int MaxTraits = 3;

        public override void RunImmediate(GameObject actor, GameObject target)
        {
            TraitComponent traitComp = target.GetComponent<CharacterInstanceComponent>().Traits;
            int numTraits = traitComp.GetTraitCount();
            Services.UI.ShowWideItemDialog(new SelectTraitDialogController(traitComp, numTraits, OnTraitsChanged, TraitDefinition.GetAllTraits()));
        }

        /// <summary>
        /// Unknown entries and traits the character already has are skipped, so only new traits are
        /// added and none are removed.
        /// </summary>
        private void OnTraitsChanged(TraitComponent traitComp, List<TraitType> newList)
        {
            foreach (TraitType trait in newList)
            {
                if( trait == TraitType.Unknown )
                {
                    continue;
                }

                if( !traitComp.HasTrait( trait ))
                {
                    traitComp.AddTrait(trait);
                }
            }
        }

        public override bool Test( GameObject actor, GameObject target)
        {
            CharacterInstanceComponent instance = target.GetComponent<CharacterInstanceComponent>();
            if (instance == null)
            {
                return false;
            }

            TraitComponent traitComp = instance.Traits;
            // With the default MaxTraits of 3, a character that already has 3 traits fails this
            // test.
            if (traitComp == null || traitComp.GetTraitCount() >= MaxTraits)
            {
                return false;
            }

            return true;
        }
    }
}
