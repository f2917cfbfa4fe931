// Threats' part of the Meadow scene: the sun and moon with their day/night controller, the weather (on), the shelter, a rock out in the fog.
using Assets.Scripts.Components;
using Assets.Scripts.Components.Tuning;
using Assets.Scripts.Service;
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
