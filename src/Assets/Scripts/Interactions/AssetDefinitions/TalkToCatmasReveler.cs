/*
 * Immediate, actorless talk action that advances dialog on a CatmasScenarioController reached
 * through the target's Role_Scheduler owned item. ActorlessTest gates it: the target's faction
 * must not be hostile to the player faction, and the controller must have a next dialog. Test
 * ignores the actor and defers to ActorlessTest, and RunImmediate shows the next dialog.
 */
using UnityEngine;
using Assets.Scripts.Components;
using Assets.Scripts.Service;
using Assets.Scripts.Components.Scenarios;
using static Assets.Scripts.Service.FactionManager;

namespace Assets.Scripts.Interactions.AssetDefinitions
{
  public class TalkToCatmasReveler : ImmediateInteractionDefinition, IActorlessInteraction
  {
    public override void RunImmediate(UnityEngine.GameObject actor, UnityEngine.GameObject target)
    {
      CatmasScenarioController controller = this.GetController(target);
      if ((UnityEngine.Object) controller != (UnityEngine.Object) null)
        controller.ShowNextDialog();
    }

    /// <summary>
    /// Both callers pass the target here. Returns null when the target has no
    /// CharacterInstanceComponent, has no Role_Scheduler owned item, or that item lacks the
    /// controller.
    /// </summary>
    private CatmasScenarioController GetController(UnityEngine.GameObject actor)
    {
      CharacterInstanceComponent component1 = actor.GetComponent<CharacterInstanceComponent>();
      if ((UnityEngine.Object) component1 == (UnityEngine.Object) null)
        return (CatmasScenarioController) null;
      UnityEngine.GameObject ownedItem = component1.GetOwnedItem(OwnableObjectComponent.OwnershipType.Role_Scheduler);
      if ((UnityEngine.Object) ownedItem == (UnityEngine.Object) null)
        return (CatmasScenarioController) null;
      return ownedItem.GetComponent<CatmasScenarioController>();
    }

    public override bool Test(UnityEngine.GameObject actor, UnityEngine.GameObject target)
    {
      return this.ActorlessTest(target);
    }

    public bool ActorlessTest(UnityEngine.GameObject target, Vector3 clickedPoint = default (Vector3))
    {
      FactionType faction = Services.Factions.GetFaction(target);
      if (Services.Factions.GetFactionReaction(FactionType.PLAYER, faction) == FactionReaction.HOSTILE)
        return false;
      CatmasScenarioController controller = this.GetController(target);
      if ((UnityEngine.Object) controller == (UnityEngine.Object) null)
        return false;
      // A controller with no further dialog hides the action.
      return controller.GetNextDialog() != null;
    }
  }
}
