/*
 * Immediate, actorless talk action for a peace negotiator. When the target's faction is not
 * hostile to the player faction and its PeaceScenarioController allows talking to it, RunImmediate
 * starts the controller's current quest step. Test ignores the actor and uses the same actorless
 * check.
 */
using UnityEngine;
using Assets.Scripts.Components;
using Assets.Scripts.Service;
using Assets.Scripts.Components.Scenarios;
using static Assets.Scripts.Service.FactionManager;

namespace Assets.Scripts.Interactions.AssetDefinitions
{
  public class TalkToPeaceNegotiator : ImmediateInteractionDefinition, IActorlessInteraction
  {
    public override void RunImmediate(UnityEngine.GameObject actor, UnityEngine.GameObject target)
    {
      // A missing controller makes the action do nothing.
      PeaceScenarioController controller = PeaceScenarioController.GetController(target);
      if ((UnityEngine.Object) controller != (UnityEngine.Object) null)
        controller.StartCurrentQuestStep();

    }
        public override bool Test(GameObject actor, GameObject target)
        {
            return ActorlessTest(target);
        }

        public bool ActorlessTest(UnityEngine.GameObject target, Vector3 clickedPoint = default(Vector3))
        {
            FactionType faction1 = Services.Factions.GetFaction(target);
            if (Services.Factions.GetFactionReaction(FactionType.PLAYER, faction1) == FactionReaction.HOSTILE)
                return false;
            PeaceScenarioController controller = PeaceScenarioController.GetController(target);
            if (controller == null)
                return false;
            // The controller decides whether this particular target may be spoken to.
            if (!controller.CanTalkToPeaceNegotiator(target))
            {
                return false;
            }
            return true;
        }
    }
}
