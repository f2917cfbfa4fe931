/*
 * Debug interaction that kills a character by removing all of its LIVES stat and setting its
 * HEALTH motive to zero. Test requires a CharacterInstanceComponent and a MotiveComponent that has
 * a HEALTH motive.
 */
using Assets.Scripts.Components;
using Assets.Scripts.Components.Motives;
using Assets.Scripts.Components.Stats;
using UnityEngine;

namespace Assets.Scripts.Interactions.DebugDefinitions
{
    public class Debug_Kill : ImmediateInteractionDefinition
    {
        public override void RunImmediate(GameObject actor, GameObject target)
        {
            MotiveComponent motive = target.GetComponent<MotiveComponent>();
            var character = target.GetComponent<CharacterInstanceComponent>();
            StatData statData = character.Stats.GetStatData(StatType.LIVES);
            if (statData != null)
            {
                // Adds the negative of the current value, so a character with 3 lives gets a
                // static change of -3. Characters without LIVES data skip this step.
                statData.AddStaticChange(-statData.Value);
            }
            motive.GetMotiveData(Motive.HEALTH).SetValue(0);
        }

        public override bool Test(GameObject actor, GameObject target)
        {
            if( target.GetComponent<CharacterInstanceComponent>() == null )
            {
                return false;
            }

            MotiveComponent motive = target.GetComponent<MotiveComponent>();
            if (motive == null || !motive.HasMotive(Motive.HEALTH))
            {
                return false;
            }

            return true;
        }
    }
}
