/*
 * A debug action, usable without an actor, that opens a dialog of every scenario name reported by
 * the scenario service and starts the one picked. The names are fetched once, when the controller
 * is built. Each name serves as both label and tag. Accept starts the last marked name, and does
 * nothing if no name was marked.
 */
using System.Collections.Generic;
using Assets.Scripts.Service;
using Assets.Scripts.UI.Widgets.Dialog;
using TMPro;
using UnityEngine;

namespace Assets.Scripts.Interactions.DebugDefinitions {
    public class Debug_StartScenario : ImmediateInteractionDefinition, IActorlessInteraction {

        /// <summary>
        /// Available for any target and point.
        /// </summary>
        public bool ActorlessTest(GameObject target, Vector3 clickedPoint) {
            return true;
        }

        public override void RunImmediate(GameObject actor, GameObject target) {
            Services.UI.ShowItemDialog(new PickScenarioController());
        }

        public override bool Test(GameObject actor, GameObject target) {
            return true;
        }

        class PickScenarioController : SelectItemDialog.IController {
            List<string> mScenarioNames;
            string mChosenScenarioName;

            public PickScenarioController() {
                // Taken once here, but RunImmediate builds a new controller each time, so
                // reopening the dialog fetches the list again.
                mScenarioNames = Services.Scenarios.DebugGetAllScenarioNames();
            }
            public bool IsOptionEnabledForItem(object tag, SelectItemDialog.Option option) { return true; }
            /// <summary>
            /// The last marked name replaces any earlier choice.
            /// </summary>
            public void MarkItemAsChosen(SelectItemDialog dialog, object tag) { mChosenScenarioName = (string)tag; }

            public bool OnOptionButtonClicked(SelectItemDialog dialog, SelectItemDialog.Option option) {
                if (option == SelectItemDialog.Option.ACCEPT) {
                    if (mChosenScenarioName != null) {
                        Services.Scenarios.DebugStartScenario(mChosenScenarioName);
                    }
                }
                return true;
            }
            public void OnSortChanged(SelectItemDialog dialog) {
            }
            public void PopulateDialog(SelectItemDialog dialog) {
                foreach (string s in mScenarioNames) {
                    dialog.AddIconlessItem(s, "", s, true);
                }
            }

            public void SetupLabels(SelectItemDialog dialog) {
                dialog.CountColumnTitleLabel.text = "";
                dialog.ItemColumnTitleLabel.text = "Type";
                dialog.Title.text = "Select Scenario";
            }
        }
    }
}
