/*
 * Lets the player choose owners for an ownable object through a character dialog whose title is
 * localized with the object's maximum owner count. Use is blocked while a constructable object is
 * still unfinished; objects with no IConstructableObject can always be used.
 */
using Assets.Scripts.Service;
using Assets.Scripts.UI.Widgets.Dialog;
using UnityEngine;
using UnityEngine.Localization;

namespace Assets.Scripts.Components.Abilities.AssetDefinitions
{
    [CreateAssetMenu(fileName = "AbilityNameHere", menuName = "Sylador/Ability/Set Owner", order = 1)]

    public class SelectOwnersAbility : AbilityAssetDefinition
    {
        public LocalizedString DialogTitle;

        public override bool CanBeUsed(GameObject user)
        {
            IConstructableObject constructableObject = user.GetComponent<IConstructableObject>();
            if (constructableObject != null && !constructableObject.IsConstructionComplete())
                return false;
            return true;
        }

        public override bool FinalizeUse(GameObject user)
        {
            // Precondition: the user must carry an OwnableObjectComponent; the method returns true
            // once the dialog is shown.
            OwnableObjectComponent ownableObject = user.GetComponent<OwnableObjectComponent>();
            string title = Localization.LocalizeString(DialogTitle, ownableObject.MaxOwners);
            Services.UI.ShowCharacterDialog(new SelectOwnersDialogController(ownableObject, title));
            return true;
        }
    }
}
