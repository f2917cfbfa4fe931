/*
 * Objective met once the town has ever had the chosen profession, treating any GetMaxLevelEver
 * result of zero or above as hired.
 */
using Assets.Scripts.Components.Professions;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Assets.Scripts.Service.Objectives.Definitions
{
    [CreateAssetMenu(fileName = "NewObjective", menuName = "Catadel/Objective/Hire Profession", order = 1)]
    public class HireProfessionObjective : ObjectiveAssetDefinition
    {
        public ProfessionType ProfessionToHire;

        public override bool IsMet(GameObject owner, BaseEventData eventData)
        {
            return Services.Town.GetMaxLevelEver(ProfessionToHire) >= 0;
        }
    }
}
