/*
 * Opens the inventory-contents item dialog. Use is blocked while a constructable user is still
 * unfinished, and users without IConstructableObject are always allowed. FinalizeUse always
 * returns true.
 */
using Assets.Scripts.Service;
using Assets.Scripts.UI.Widgets.Dialog;
using UnityEngine;
using UnityEngine.Localization;

namespace Assets.Scripts.Components.Abilities.AssetDefinitions
{
    public class ShowInventoryContentsAbility : AbilityAssetDefinition
    {
        public override bool CanBeUsed(GameObject user)
        {
            IConstructableObject constructableObject = user.GetComponent<IConstructableObject>();
            if (constructableObject != null && !constructableObject.IsConstructionComplete())
                return false;
            return true;
        }
        public override bool FinalizeUse(GameObject user)
        {
            Services.UI.ShowItemDialog(new ShowInventoryContentsDialogController());
            return true;
        }
    }
}
