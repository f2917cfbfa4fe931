// People's part of Meadow: the drafting table where Architects work, the notice board that brings new citizens, and when the
// citizens start making requests.
using Assets.Scripts.Components.Professions;
using Assets.Scripts.Components.Tuning;
using Assets.Scripts.Service;
using UnityEngine;

namespace Catizens.Host
{
    public static partial class Level
    {
        static partial void BuildPeople(GameObject services, LevelSpecificTuning tuning)
        {
            Place(Content.DraftingTable, new Vector3(-4f, 0f, 3f));
            Place(Content.NoticeBoard, new Vector3(-4f, 0f, -4f));
            Place(Content.TrainingDummy, new Vector3(-8f, 0f, -4f));

            // Two applicants a day; the Architect can be hired before any citizen has been one.
            tuning.ApplicationsPerPopularityLevel = new[] { 2, 2, 3 };
            tuning.ForcedKnownProfessions = new[] { ProfessionType.Architect };

            ObjectiveManager objectives = services.GetComponent<ObjectiveManager>();
            objectives.HoursBeforeFirstRequest = 3f;
            objectives.QueueCountMultiplierForNumToProcess = 1f;
            objectives.ExpireHoursBasedOnDifficulty = new[] { 12, 18, 24 };
        }
    }
}
