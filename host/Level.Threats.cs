// Threats' part of the Meadow scene: the sun and moon with their day/night controller, the weather (on), the shelter, a rock out in
// the fog; combat's services, the Knight (Tommath, played directly), the hostile characters, the schedulers of the night's visitors
// (raiders, a wild boar) and the witch's hut.
using Assets.Scripts.Components;
using Assets.Scripts.Components.Combat;
using Assets.Scripts.Components.Scenarios;
using Assets.Scripts.Components.Tuning;
using Assets.Scripts.LevelInitialization;
using Assets.Scripts.Service;
using Assets.Scripts.Service.Persistence;
using UnityEngine;
using VolumetricFogAndMist2;

namespace Catizens.Host
{
    public static partial class Level
    {
        static partial void BuildThreats(GameObject services, LevelSpecificTuning tuning)
        {
            WeatherService weather = services.GetComponent<WeatherService>();
            weather.EnableWeather = true;
            weather.WeatherData = Content.Weathers;
            weather.SnowTerrainOpacityCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);
            weather.SunScript = BuildSun();
            Place(Content.Shelter, new Vector3(-4f, 0f, 8f));
            Place(Content.SunnyRock, new Vector3(28f, 0f, 28f));

            Content.SetUpCombat(services.GetComponent<CombatManager>());
            foreach (CharacterSpawnPoint point in Parent(PersistableParentType.PLAYER_CHARACTERS).GetComponentsInChildren<CharacterSpawnPoint>())
            {
                if (point.PremadeId == CharacterSpawnPoint.KnownCharacterPremadeId.Tommath)
                {
                    point.ProfOverride = Content.Knight;
                    point.Buffs = new[] { Content.CombatUnit };
                }
            }
            Content.SetUpHostiles(services.GetComponent<CharacterManager>());
            Scheduler("Raiders", new Vector3(24f, 0f, -16f), Content.Raid);
            // The boar's spot lies far enough out that what it guards (30 around it) stays clear of the town's farm, pen and shops.
            Scheduler("WildAnimals", new Vector3(-34f, 0f, -32f), Content.BoarHunt);
            Place(Content.WitchHut, new Vector3(-12f, 0f, 12f));
        }

        // Night visitors out of a corner of the meadow (in the fog), toward the town around the origin.
        private static void Scheduler(string name, Vector3 from, params ScenarioDefinition[] scenarios)
        {
            Transform town = new GameObject(name + "Target").transform;
            town.position = new Vector3(0f, 0f, 5f);
            GameObject go = new GameObject(name);
            go.transform.position = town.position;
            LevelAttackScheduler scheduler = go.AddComponent<LevelAttackScheduler>();
            scheduler.FirstSpawnLocations = new[] { Visitors(scheduler, from, scenarios) };
            scheduler.ChooseOption = LevelAttackScheduler.ScenarioChooseOption.IncrementalThenRandom;
            scheduler.TownRoutableTestType = LevelEventScheduler.TestPositionListType.UseListOfTransforms;
            scheduler.TestPathPoints = new[] { town };
        }

        // The directional sun and moon lights, the stars and the sky the day/night controller turns through the day.
        private static DayNightController BuildSun()
        {
            RenderSettings.skybox = new Material(Shader.Find("Skybox/Procedural"));
            GameObject go = new GameObject("Sun", typeof(Light), typeof(DayNightController));
            go.transform.rotation = Quaternion.Euler(50f, -30f, 0f);
            DayNightController sun = go.GetComponent<DayNightController>();
            sun.Sun = go.GetComponent<Light>();
            sun.Moon = new GameObject("Moon", typeof(Light)).GetComponent<Light>();
            sun.Stars = new GameObject("Stars", typeof(ParticleSystem)).GetComponent<ParticleSystem>();
            sun.FogManager = Object.FindObjectOfType<VolumetricFogManager>();
            sun.SunLightColorCurve = new Gradient();
            sun.AmbientLightColorCurve = new Gradient();
            sun.DayNightFogColor = new Gradient();
            sun.SunIntensityCurve = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(0.25f, 0f), new Keyframe(0.5f, 1f), new Keyframe(0.85f, 0f));
            sun.MoonIntensityCurve = new AnimationCurve(new Keyframe(0f, 0.5f), new Keyframe(0.25f, 0f), new Keyframe(0.85f, 0f), new Keyframe(1f, 0.5f));
            sun.FogDensityCurve = AnimationCurve.Constant(0f, 1f, 0.01f);
            sun.AtmosphereThicknessCurve = AnimationCurve.Constant(0f, 1f, 1f);
            sun.ExposureCurve = AnimationCurve.Constant(0f, 1f, 1.3f);
            return sun;
        }
    }
}
