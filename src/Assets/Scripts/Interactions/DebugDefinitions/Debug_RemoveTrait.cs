/*
 * A debug action that opens a dialog listing a character's traits and removes the ones picked. It
 * needs no actor: Test and ActorlessTest both require the target to have a
 * CharacterInstanceComponent with at least one trait. RunImmediate gives the target to the dialog
 * controller, which holds it only through a GameObjectRef and collects the tag of each marked
 * item. On Accept the controller resolves the reference and passes the list to OnTraitSelected. If
 * the character no longer resolves by then, nothing is removed.
 */
using System.Collections.Generic;
using Assets.Scripts.Components;
using Assets.Scripts.Components.Trait;
using Assets.Scripts.Service;
using Assets.Scripts.Service.Persistence;
using Assets.Scripts.UI.Widgets.Dialog;
using TMPro;
using UnityEngine;

namespace Assets.Scripts.Interactions.DebugDefinitions {
    public class Debug_RemoveTrait : ImmediateInteractionDefinition, IActorlessInteraction {
        public override void RunImmediate(GameObject actor, GameObject target) {
            Services.UI.ShowWideItemDialog(new SelectTraitToDeleteDialogController(target, OnTraitSelected));
        }

        /// <summary>
        /// Here the actor is the target that RunImmediate handed to the controller. RemoveTrait
        /// runs once per list entry, in order.
        /// </summary>
        void OnTraitSelected(GameObject actor, List<TraitType> traitsToRemove) {
            TraitComponent traitsComponent = actor.GetComponent<CharacterInstanceComponent>().Traits;
            foreach (TraitType chosenTrait in traitsToRemove) {
                traitsComponent.RemoveTrait(chosenTrait);
            }
        }

        /// <summary>
        /// Ignores the actor and reuses the actorless check with a zero clicked point.
        /// </summary>
        public override bool Test(GameObject actor, GameObject target) { return ActorlessTest(target, Vector3.zero); }

        public bool ActorlessTest(GameObject target, Vector3 clickedPoint) {
            CharacterInstanceComponent characterInstanceComponent = target.GetComponent<CharacterInstanceComponent>();
            if (characterInstanceComponent == null) {
                return false;
            }
            TraitComponent traitsComponent = characterInstanceComponent.Traits;
            // Zero traits fails the test, so the dialog isn't offered with nothing to pick.
            if (traitsComponent == null || traitsComponent.GetTraitCount() <= 0) {
                return false;
            }

            return true;
        }

        public class SelectTraitToDeleteDialogController : SelectItemDialog.IController {
            public delegate void OnSelectedTrait(GameObject actor, List<TraitType> traits);

            /// <summary>
            /// Each use resolves this with Get and checks for null before touching the character.
            /// </summary>
            GameObjectRef mActorRef;
            OnSelectedTrait mCallback;

            /// <summary>
            /// Each MarkItemAsChosen call appends an entry. On Accept the list is handed to the
            /// callback as it stands.
            /// </summary>
            List<TraitType> mChosenTraits = new List<TraitType>();

            public SelectTraitToDeleteDialogController(GameObject actor, OnSelectedTrait callback) {
                mActorRef = new GameObjectRef(actor);
                mCallback = callback;
            }
            public bool IsOptionEnabledForItem(object tag, SelectItemDialog.Option option) { return true; }
            public void MarkItemAsChosen(SelectItemDialog dialog, object tag) { mChosenTraits.Add((TraitType)tag); }

            /// <summary>
            /// Only Accept applies the removal; every option returns true.
            /// </summary>
            public bool OnOptionButtonClicked(SelectItemDialog dialog, SelectItemDialog.Option option) {
                if (option == SelectItemDialog.Option.ACCEPT) {
                    GameObject actor = mActorRef.Get();
                    if (actor != null) {
                        mCallback(actor, mChosenTraits);
                    }
                }
                return true;
            }
            public void OnSortChanged(SelectItemDialog dialog) {
            }
            public void PopulateDialog(SelectItemDialog dialog) {
                GameObject actor = mActorRef.Get();
                if (actor == null) {
                    return;
                }

                // Each item's tag is the TraitType, which MarkItemAsChosen casts back.
                foreach (TraitType trait in actor.GetComponent<CharacterInstanceComponent>().Traits.GetAllTraits()) {
                    TraitDefinition traitDef = TraitDefinition.GetTraitDefinition(trait);
                    dialog.AddItem(null, Localization.LocalizeString(traitDef.Name), Localization.LocalizeString(traitDef.Description), null, traitDef.Trait);
                }
            }

            public void SetupLabels(SelectItemDialog dialog) {
                dialog.CountColumnTitleLabel.text = "";
                dialog.ItemColumnTitleLabel.text = "Trait";
                dialog.Title.text = "Select Trait(s) to Remove";
                // Up to three traits can be picked at once, and none has to stay selected.
                dialog.SetMaxSelectableAtOnce(3);
                dialog.ForceOneSelectedAlways = false;
            }
        }
    }
}
