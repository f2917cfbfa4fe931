// The start: what the Unity player does when the program starts. It loads the build's assets, registers the scenes the game
// loads by name, loads the first scene (or the one asked for, as the editor's Play does) and runs frames until it has settled.
using System;
using Assets.Scripts.Service;
using Assets.Scripts.UI.Helpers;
using Assets.Scripts.UI.StateMachine;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Headless;

namespace Catizens.Host
{
    public static class Game
    {
        public const float FrameTime = 1f / 30f;

        // A test scene adds its own objects (the game's AutoTest runner) to the level with addToScene.
        public static void Start(string scene = TitleScene.Name, Action addToScene = null)
        {
            Player.Reset();
            NavMeshWorld.Reset();
            UnityEngine.Random.InitState(1);
            Services.IsRunDirectlyFromScene = false;
            // A scene opened directly is played as the editor plays it; the build starts at the title screen.
            Application.isEditor = scene != TitleScene.Name;
            Player.ScriptExecutionOrder[typeof(ServiceInitScript)] = -100;
            Player.ScriptExecutionOrder[typeof(EventSystem)] = -1000;
            if (Content.GlobalGameDataPrefab == null)
            {
                Content.Register();
            }
            Level.AddToScene = addToScene;
            Player.RegisterScene(TitleScene.Name, TitleScene.Build);
            Player.RegisterScene(Level.SceneName, Level.Build);
            Player.RegisterScene(Level.CustomizerSceneName, Level.BuildCustomizer);
            Player.RegisterScene(Level.TutorialSceneName, Level.BuildTutorial);
            Player.RegisterScene(LevelSelectScene.Name, LevelSelectScene.Build);
            Player.RegisterScene(Level.SecondLevelName, Level.Build);
            Player.LoadScene(scene);
            Settle();
        }

        // Runs frames while a loading screen shows or a level is loading, as the player waits at it, until the loading waits for
        // the player (the starting camp to place in build mode).
        public static void Settle(int maxFrames = 3000)
        {
            Player.Frame(FrameTime);
            for (int i = 0; i < maxFrames && IsLoading() && !WaitsForPlayer() && !Player.QuitRequested; i++)
            {
                Player.Frame(FrameTime);
            }
        }

        private static bool IsLoading()
        {
            if (InLevel && Services.Persistence.IsLoading)
            {
                return true;
            }
            foreach (AsyncSceneLoader loader in UnityEngine.Object.FindObjectsOfType<AsyncSceneLoader>())
            {
                if (loader.IsLoadingScreenVisible())
                {
                    return true;
                }
            }
            return false;
        }

        private static bool WaitsForPlayer()
        {
            return InLevel && Services.UI.GetCurrentState() is InBuildState build && build.GetPlacingCatalog() != null;
        }

        // True in a level scene whose services run.
        public static bool InLevel
        {
            get { return Services.Persistence != null && Services.DateTime != null; }
        }
    }
}
