// The level scene a Unity build would load, made in code: what JOBS.md §1.6 says a level must hold.
using System;
using Assets.Scripts.Components;
using Assets.Scripts.Components.Tuning;
using Assets.Scripts.Service;
using Assets.Scripts.Service.Events;
using Assets.Scripts.Service.Persistence;
using Assets.Scripts.UI;
using Assets.Scripts.UI.Helpers;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Headless;

namespace Catizens.Host
{
    public static class Level
    {
        public const string SceneName = "Meadow";
        public const float FrameTime = 1f / 30f;

        public static bool Loaded { get; private set; }

        // Loads the level as the Unity player would: resources first, then the scene, woken in script execution order.
        public static void Boot()
        {
            Player.Reset();
            NavMeshWorld.Reset();
            Resources.Clear();
            Loaded = false;
            UnityEngine.Random.InitState(1);
            Player.ScriptExecutionOrder[typeof(ServiceInitScript)] = -100;
            Content.Register();
            Player.RegisterScene(SceneName, Build);
            Player.LoadScene(SceneName);
        }

        // Runs frames until the game says the level finished loading (kPostLevelLoadComplete).
        public static bool RunUntilLoaded(int maxFrames = 3000)
        {
            for (int i = 0; i < maxFrames && !Loaded && !Player.QuitRequested; i++)
            {
                Player.Frame(FrameTime);
            }
            return Loaded;
        }

        public static void RunGameHours(float hours)
        {
            long end = Services.DateTime.GameTicksElapsed + (long)(hours * 3600000);
            while (Services.DateTime.GameTicksElapsed < end && !Player.QuitRequested)
            {
                Player.Frame(FrameTime);
            }
        }

        private static void Build()
        {
            GameObject services = new GameObject("Services");
            services.AddComponent<ServiceInitScript>().Set("m_GlobalGameDataPrefab", Content.GlobalGameDataPrefab);
            services.AddComponent<WeatherService>();
            services.AddComponent<TutorialService>();
            services.AddComponent<LoadListener>();
            World.Build(services);
            Ui.Build(services);
        }

        // Hears the game's kPostLevelLoadComplete.
        private class LoadListener : MonoBehaviour, IGlobalEventHandler
        {
            private void Start()
            {
                Services.EventsManager.AddListener(GlobalEventType.kPostLevelLoadComplete, gameObject);
            }

            public void OnEvent(GlobalEventType eventType, BaseEventData eventData)
            {
                Loaded = true;
            }
        }
    }
}
