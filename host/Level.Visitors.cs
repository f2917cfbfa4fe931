// The Riverbank's own visitors (the meadow's nights stay as they are): the crows' scheduler over the farm plot, the undead's coffin
// and graveyard, and the abductor's scheduler.
using Assets.Scripts.Components;
using Assets.Scripts.Components.Combat;
using Assets.Scripts.Components.Grouping;
using Assets.Scripts.Components.Scenarios;
using Assets.Scripts.Components.Tuning;
using Assets.Scripts.Service.Persistence;
using UnityEngine;
using static Assets.Scripts.Components.SlotComponent;

namespace Catizens.Host
{
    public static partial class Level
    {
        static partial void BuildVisitors(GameObject services, LevelSpecificTuning tuning)
        {
            if (UnityEngine.SceneManagement.SceneManager.GetActiveScene().name != SecondLevelName)
            {
                return;
            }
            Content.SetUpVisitors(services.GetComponent<Assets.Scripts.Service.CharacterManager>());

            // Crows come by day while the town has a farm plot; they gather over the first one.
            GameObject crows = new GameObject("Crows", typeof(FlockTrackerComponent));
            crows.transform.position = new Vector3(-7f, 20f, 0f);
            CrowScheduler crowScheduler = crows.AddComponent<CrowScheduler>();
            crowScheduler.MinBuildingCount = 1;
            crowScheduler.RequiredBuildings = new[] { Content.FarmPlot };
            crowScheduler.DiscourageObject = Content.Scarecrow;
            crowScheduler.BaseSpawnChance = 1f;
            crowScheduler.SpawnReductionPerDiscourageBuilding = 0.5f;
            Visitors(crowScheduler, new Vector3(-30f, 0f, 30f), Content.Crows);
            crowScheduler.SpawnAtDawn = true;
            crowScheduler.SpawnAtNight = false;

            // The coffin, in the far corner (out of the Knight's reach when he looks for enemies): its undead lies in it by day and
            // rises at night.
            GameObject coffin = new GameObject("Coffin", typeof(OwnableObjectComponent), typeof(SlotComponent), typeof(BoxCollider));
            coffin.transform.position = new Vector3(-44f, 0f, 44f);
            coffin.layer = Utils.Layers.GameObject;
            coffin.GetComponent<SlotComponent>().Slots = new[]
            {
                new Slot { Name = SlotName.ROUTING_SLOT_0, Position = new Vector3(0f, 0f, 1.5f), Rotation = new Vector3(0f, 180f, 0f) },
                new Slot { Name = SlotName.CONTAINMENT_SLOT_0, Position = Vector3.zero },
            };
            coffin.GetComponent<BoxCollider>().size = new Vector3(1f, 0.6f, 2f);
            UndeadCoffinScheduler coffinScheduler = coffin.AddComponent<UndeadCoffinScheduler>();
            Visitors(coffinScheduler, new Vector3(-44f, 0f, 41f), Content.RisenUndead);
            coffinScheduler.SpawnAtDawn = true;
            coffinScheduler.SpawnAtNight = false;

            // The graveyard: from the third night, the dead walk toward the town.
            UndeadGraveyardScheduler graveyard = new GameObject("Graveyard").AddComponent<UndeadGraveyardScheduler>();
            graveyard.transform.position = new Vector3(-38f, 0f, 28f);
            graveyard.DaysBeforeFirstScenario = 2;
            graveyard.WeightDoNothing = 0f;
            graveyard.RouteCheckStartPoint = graveyard.transform;
            graveyard.PlayerTownPathPoints = new[] { new GameObject("GraveyardTarget").transform };
            graveyard.PlayerTownPathPoints[0].position = new Vector3(0f, 0f, 5f);
            Visitors(graveyard, graveyard.transform.position, Content.GraveyardUndead);

            // The abductor comes at night out of the fog with its cage.
            Scheduler("Abductors", new Vector3(30f, 0f, 12f), Content.Abduction);
        }

        // A scheduler's scenarios, each as likely, spawned at one point; it returns that point.
        private static Transform Visitors(LevelEventScheduler scheduler, Vector3 from, params ScenarioDefinition[] scenarios)
        {
            Transform spawn = new GameObject(scheduler.name + "Spawn").transform;
            spawn.position = from;
            scheduler.ScenarioWeights = System.Array.ConvertAll(scenarios, s => new LevelEventScheduler.ScenarioWeightPair(s, 1f));
            scheduler.ScenarioSpawnTestType = LevelEventScheduler.TestPositionListType.UseListOfTransforms;
            scheduler.ScenarioSpawnPoints = new[] { spawn };
            scheduler.gameObject.AddComponent<ObjectIdComponent>().Set("m_Id", sNextStaticId--);
            return spawn;
        }
    }
}
