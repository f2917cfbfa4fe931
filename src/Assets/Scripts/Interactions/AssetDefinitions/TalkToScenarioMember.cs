/*
 * Immediate, actorless talk action that passes a conversation with a scenario member to its
 * ScenarioController. The controller is found on the target itself or through the scheduler on the
 * target's ScenarioMemberComponent. ActorlessTest requires a faction that is not hostile to the
 * player and the controller's approval of this member, and RunImmediate reports the talk to that
 * controller.
 */
using UnityEngine;
using Assets.Scripts.Components;
using Assets.Scripts.Service;
using Assets.Scripts.Components.Scenarios;
using static Assets.Scripts.Service.FactionManager;

namespace Assets.Scripts.Interactions.AssetDefinitions
{
  public class TalkToScenarioMember : ImmediateInteractionDefinition, IActorlessInteraction
  {
    public bool ActorlessTest(UnityEngine.GameObject target, Vector3 clickedPoint = default (Vector3))
    {
      FactionType faction = Services.Factions.GetFaction(target);
      if (Services.Factions.GetFactionReaction(FactionType.PLAYER, faction) == FactionReaction.HOSTILE)
        return false;
      ScenarioController controller = this.GetController(target);
      if ((UnityEngine.Object) controller == (UnityEngine.Object) null)
        return false;
      return controller.CanTalkToMember(target);
    }

    public override void RunImmediate(UnityEngine.GameObject actor, UnityEngine.GameObject target)
    {
      this.GetController(target).OnTalkToMember(target);
    }

    public override bool Test(UnityEngine.GameObject actor, UnityEngine.GameObject target)
    {
      return this.ActorlessTest(target);
    }

    private ScenarioController GetController(UnityEngine.GameObject target)
    {
      // A target that carries the controller itself is used directly, before any membership
      // lookup.
      ScenarioController component1 = target.GetComponent<ScenarioController>();
      if ((UnityEngine.Object) component1 != (UnityEngine.Object) null)
        return component1;
      ScenarioMemberComponent component2 = target.GetComponent<ScenarioMemberComponent>();
      // Null when the target is neither a controller nor a member linked to a scheduler.
      if ((UnityEngine.Object) component2 == (UnityEngine.Object) null || component2.ScenarioScheduler == null)
        return (ScenarioController) null;
      return component2.ScenarioScheduler.gameObject.GetComponent<ScenarioController>();
    }
  }
}
