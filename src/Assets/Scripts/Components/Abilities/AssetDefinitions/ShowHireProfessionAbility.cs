/*
 * Opens the hire-profession item dialog from the configured hire costs and dialog tuning, through
 * the cost- and profession-gated base class's OnUseBeforeConsumeCost hook.
 */
using Assets.Scripts.Service;
using Assets.Scripts.UI.Widgets.Dialog;
using UnityEngine;

namespace Assets.Scripts.Components.Abilities.AssetDefinitions
{
    public class ShowHireProfessionAbility : CostAndProfessionGatedAbility
    {
        public HireProfessionDialogController.HireCostDef[] HireCosts;
        public SelectItemDialog.Tuning DialogTuning;
        protected override void OnUseBeforeConsumeCost(GameObject user)
        {
            Services.UI.ShowItemDialog(new HireProfessionDialogController(DialogTuning, HireCosts));
        }
    }
}
