/*
 * Holds a profession's talents and reapplies, in array order, every talent the owner has at rank 1
 * or higher.
 */
using UnityEngine;

namespace Assets.Scripts.Components.Professions.Talents
{
    public class ProfTalentTree : MonoBehaviour
    {
        public ProfessionType ProfType;
        public TalentDefinition[] Talents;

        public void ApplyTalents(ProfessionComponent profComp)
        {
            foreach (TalentDefinition talent in Talents)
            {
                if (profComp.GetTalentRank(talent.AssetPath) > 0)
                {
                    talent.Apply(profComp);
                }
            }
        }
    }
}
