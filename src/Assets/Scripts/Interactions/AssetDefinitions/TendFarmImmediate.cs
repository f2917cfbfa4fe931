/*
 * Turns a click on a whole farm into a tend of one plot. RunImmediate queues TendDef at
 * USER_DIRECTED priority on the first of the farm's dirt plots that TendDef accepts, then stops,
 * so each click queues at most one plot.
 */
using UnityEngine;
using Assets.Scripts.Components;
using Assets.Scripts.Service;
using Assets.Scripts.Components.Farm;

namespace Assets.Scripts.Interactions.AssetDefinitions
{
  public class TendFarmImmediate : ImmediateInteractionDefinition
  {
    public InteractionAssetDefinition TendDef;

    public override void RunImmediate(UnityEngine.GameObject actor, UnityEngine.GameObject target)
    {
      FarmComponent component = target.GetComponent<FarmComponent>();
      if ((UnityEngine.Object) component != (UnityEngine.Object) null)
      {
        foreach (var dirtPlot in component.DirtPlots)
        {
          if (this.TendDef.Test(actor: actor, target: ((UnityEngine.Component) dirtPlot).gameObject, isAutonomous: false))
          {
            InteractionData data = new InteractionData(actor: actor, target: ((UnityEngine.Component) dirtPlot).gameObject, priority: Interaction.InteractionPriority.USER_DIRECTED);
            // Holding either Shift key appends to the queue; without it, interactions of equal or
            // lower priority are cancelled.
            bool queueAtBack = UnityEngine.Input.GetKey(key: KeyCode.LeftShift) || UnityEngine.Input.GetKey(key: KeyCode.RightShift);
            this.TendDef.Queue(data: data, cancelEqualOrLowerPriority: !queueAtBack);
            break;
          }
        }
      }
    }

    public override bool Test(UnityEngine.GameObject actor, UnityEngine.GameObject target)
    {
      FarmComponent component = target.GetComponent<FarmComponent>();
      // Available when the target has a FarmComponent that reports it can be tended.
      return (UnityEngine.Object) component != (UnityEngine.Object) null && component.CanBeTended();
    }
  }
}
