/*
 * Immediate interaction that opens a confirm dialog built from DialogTuning, offered only when the
 * target is not hostile. ActorlessTest judges hostility from the player's faction, while Test
 * judges it from the acting object.
 */
using Assets.Scripts.Service;
using Assets.Scripts.UI.Widgets.Dialog;
using UnityEngine;

namespace Assets.Scripts.Interactions.AssetDefinitions
{
    /// <summary>
    /// Shows a confirm dialog.
    /// </summary>
    public class ShowConfirmDialogInteraction : ImmediateInteractionDefinition, IActorlessInteraction
    {
        public ConfirmDialog.Tuning DialogTuning;

        public bool ActorlessTest(GameObject target, Vector3 clickedPoint)
        {
            FactionManager.FactionType targetFaction = Services.Factions.GetFaction(target);
            // Only HOSTILE blocks the dialog; friendly and neutral targets pass. The clicked point
            // is not used.
            if (Services.Factions.GetFactionReaction(Services.Factions.PlayerFactionType, targetFaction) == FactionManager.FactionReaction.HOSTILE)
            {
                return false;
            }
            return true;
        }

        public override void RunImmediate(GameObject actor, GameObject target)
        {
            // Neither actor nor target is used; the dialog depends only on DialogTuning.
            Services.UI.ShowConfirmDialog(DialogTuning, false);
        }

        public override bool Test(GameObject actor, GameObject target)
        {
            if (Services.Factions.GetFactionReaction(actor, target) == FactionManager.FactionReaction.HOSTILE)
            {
                return false;
            }
            return true;
        }
    }
}
