/*
 * Debug interaction that adds to a character's profession exactly the experience it still needs
 * for the next level. It is offered only when the profession tuning allows level ups.
 */
using Assets.Scripts.Components;
using UnityEngine;

namespace Assets.Scripts.Interactions.DebugDefinitions
{
    public class Debug_LevelUp : ImmediateInteractionDefinition
    {
        public override void RunImmediate(GameObject actor, GameObject target)
        {
            ProfessionComponent profession = target.GetComponent<CharacterInstanceComponent>().Profession;
            // For a profession that is 40 points short of the next level, this adds 40 flat
            // experience.
            profession.AddFlatExperience(profession.GetExperienceTillNextLevel());
        }

        public override bool Test(GameObject actor, GameObject target)
        {
            CharacterInstanceComponent instance = target.GetComponent<CharacterInstanceComponent>();
            if (instance == null)
            {
                return false;
            }

            if( !instance.Profession.CurrentProfessionTuning.AllowLevelUps )
            {
                return false;
            }

            return true;
        }
    }
}
