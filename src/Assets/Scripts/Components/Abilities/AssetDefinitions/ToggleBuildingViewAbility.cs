/*
 * Flips the UI's walls-up setting on each use; the ability can always be used and FinalizeUse
 * always returns true.
 */
using Assets.Scripts.Service;
using UnityEngine.Localization;

using UnityEngine;

namespace Assets.Scripts.Components.Abilities.AssetDefinitions
{
    [CreateAssetMenu(fileName = "AbilityNameHere", menuName = "Sylador/Ability/ToggleBuilding", order = 1)]
    public class ToggleBuildingViewAbility : AbilityAssetDefinition
    {
        public override bool CanBeUsed(GameObject user)
        {
            return true;
        }

        public override bool FinalizeUse(GameObject user)
        {
            Services.UI.SetWallsUp(!Services.UI.IsWallsUp);
            return true;
        }
    }
}
