/*
 * Objective met once the owner's MoodTrackerComponent reports a mood name at or above DesiredMood,
 * comparing MoodName values by enum order. An owner without a tracker never meets it. The name and
 * description are localized with the desired mood band's localized name as the argument.
 */
using Assets.Scripts.Components.Stats;
using static Assets.Scripts.Components.Stats.MoodTuning;
using Assets.Scripts.Service;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Assets.Scripts.Components.Objectives.Definitions
{
    [CreateAssetMenu(fileName = "NewObjective", menuName = "Sylador/Objective/Obtain Mood Objective", order = 1)]
    public class ObtainMoodObjective : CharacterSpecificObjective
    {
        public MoodName DesiredMood;

        public override bool IsMet(GameObject owner, BaseEventData eventData) 
        {
            var tracker = owner.GetComponent<MoodTrackerComponent>();
            // Any mood ranked above DesiredMood also counts.
            if (tracker != null && tracker.CurrentMoodName >= DesiredMood)
                return true;

            return false;
        }

        // Get the localized name for this objective (including any augments)
        public override string GetLocalizedName()
        {
            // Looks up the band for DesiredMood in the global mood tuning so that its localized
            // name fills the objective text.
            MoodBand band = GlobalGameData.Tuning.MoodData.GetMoodBand(DesiredMood);

            return Localization.LocalizeString(Name, Localization.LocalizeString(band.Name));
        }

        // Get the localized description for this objective (including any augments)
        public override string GetLocalizedDescription()
        {
            MoodBand band = GlobalGameData.Tuning.MoodData.GetMoodBand(DesiredMood);

            return Localization.LocalizeString(Description, Localization.LocalizeString(band.Name));
        }
    }
}
