/*
 * Debug interaction that completes the target's current objective, offered only when the target
 * has accepted that objective.
 */
using Assets.Scripts.Components;
using UnityEngine;

namespace Assets.Scripts.Interactions.DebugDefinitions
{
    public class Debug_CompleteObjective : ImmediateInteractionDefinition
    {
        public override void RunImmediate(GameObject actor, GameObject target)
        {
            CharacterObjectivesComponent comp = target.GetComponent<CharacterObjectivesComponent>();
            var objective = comp.CurrentlyAvailableObjective;
            // Repeats the acceptance check and also skips a null objective, because Test does not
            // check that an objective is available.
            if( objective != null && comp.AcceptedCurrentObjective)
            {
                comp.OnObjectiveCompleted(objective);
            }
        }

        public override bool Test(GameObject actor, GameObject target)
        {
            CharacterObjectivesComponent comp = target.GetComponent<CharacterObjectivesComponent>();
            return comp != null && comp.AcceptedCurrentObjective;
        }
    }
}
