// The story scenarios' part of a level scene (J45): the premade the witch becomes when she rises undead; on the riverbank, the
// raiders' peace envoy and Catmas.
using Assets.Scripts.Components.Combat;
using Assets.Scripts.Components.Scenarios;
using Assets.Scripts.Components.Tuning;
using Assets.Scripts.Service;
using UnityEngine;

namespace Catizens.Host
{
    public static partial class Level
    {
        static partial void BuildScenarios(GameObject services, LevelSpecificTuning tuning)
        {
            Content.SetUpScenarios(services.GetComponent<CharacterManager>());
            if (UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == SecondLevelName)
            {
                BuildPeace();
                Content.SetUpSeason(services.GetComponent<SeasonalEventManager>());
            }
        }

        // On the riverbank the raiders may send an envoy instead of a raid (once the town has a house); peace ends their raids.
        private static void BuildPeace()
        {
            GameObject raiders = GameObject.Find("Raiders");
            LevelAttackScheduler scheduler = raiders.GetComponent<LevelAttackScheduler>();
            scheduler.ScenarioWeights = Content.Append(scheduler.ScenarioWeights, new LevelEventScheduler.ScenarioWeightPair(Content.PeaceEnvoy, 1f));
            Content.SetUpPeace(raiders.AddComponent<PeaceScenarioController>());
        }
    }
}
