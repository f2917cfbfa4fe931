/*
 * Lets the player rename the town through an input dialog, with this asset acting as the dialog's
 * controller. The dialog is prefilled with the current town name, shows the asset's title and
 * description with the default accept text, and can be cancelled. Only an accepted dialog writes
 * the typed text to the town; FinalizeUse does nothing further.
 */
using Assets.Scripts.Service;
using Assets.Scripts.UI.Widgets.Dialog;
using UnityEngine;

namespace Assets.Scripts.Components.Abilities.AssetDefinitions
{
    [CreateAssetMenu(fileName = "AbilityNameHere", menuName = "Catadel/Ability/NameTownAbility", order = 1)]
    public class NameTownAbility : AbilityAssetDefinition, InputDialog.InputController
    {
        public string InputDialogTitle;

        public string InputDialogDescription;

        public override void TryUse(GameObject user)
        {
            Services.UI.ShowInputDialog(this, false);
        }

        public override bool CanBeUsed(GameObject user)
        {
            return true;
        }

        public override bool FinalizeUse(GameObject user)
        {
            return true;
        }

        public string GetTitle()
        {
            return InputDialogTitle;
        }

        public string GetDescription()
        {
            return InputDialogDescription;
        }

        public void OnButtonClicked(InputDialog dialog, bool accepted)
        {
            // Cancelling leaves the name unchanged; an accepted dialog stores the field's text
            // exactly as typed.
            if (accepted)
            {
                Services.Town.PlayerAssignedName = dialog.InputTextField.text;
            }
        }

        public string GetAcceptButtonText(string defaultText)
        {
            return defaultText;
        }

        public string GetInitialText()
        {
            return Services.Town.PlayerAssignedName;
        }

        public bool AllowCancel()
        {
            return true;
        }
    }
}
