/*
 * Teleports the actor to the point stored as the interaction's clicked point, then waits one
 * second. QueueTeleport builds that data with the actor as its own target at FORCED priority. It
 * queues the data through the definition held in Tuning.TeleportHereInteraction2, cancelling
 * interactions of equal or lower priority.
 */
using UnityEngine;
using Assets.Scripts.Service;
using static Assets.Scripts.Service.GlobalGameData;
using System.Collections;

namespace Assets.Scripts.Interactions.AssetDefinitions
{
  public class TeleportHere : InteractionAssetDefinition
  {
    protected override Interaction CreateInteractionInstance()
    {
      return (Interaction) new TeleportHere.TeleportHereInteraction();
    }

    public override bool Test(UnityEngine.GameObject actor, UnityEngine.GameObject target, bool isAutonomous = false)
    {
      return true;
    }

    public static void QueueTeleport(UnityEngine.GameObject actor, Vector3 destination)
    {
      InteractionData data = new InteractionData(actor, actor, Interaction.InteractionPriority.FORCED, destination);
      Tuning.TeleportHereInteraction2.Queue(data, true);
    }

    private class TeleportHereInteraction : Interaction
    {
      public override IEnumerator Run()
      {
        this.mActorRoutingComponent.Teleport(this.Data.ClickedPoint);
        yield return (object) new WaitForSeconds(1f);
      }
    }
  }
}
