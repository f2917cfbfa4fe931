// The start: what the Unity player does when the program starts. It loads the build's assets, registers the scenes the game
// loads by name, loads the first scene (or the one asked for, as the editor's Play does) and runs frames until it has settled.
using System;
using Assets.Scripts.Service;
using Assets.Scripts.UI.Helpers;
using UnityEngine;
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
            Player.ScriptExecutionOrder[typeof(ServiceInitScript)] = -100;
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

        // Runs frames while a loading screen shows (a scene or a level is loading), as the player waits at it.
        public static void Settle(int maxFrames = 3000)
        {
            Player.Frame(FrameTime);
            for (int i = 0; i < maxFrames && IsLoading() && !Player.QuitRequested; i++)
            {
                Player.Frame(FrameTime);
            }
        }

        private static bool IsLoading()
        {
            foreach (AsyncSceneLoader loader in UnityEngine.Object.FindObjectsOfType<AsyncSceneLoader>())
            {
                if (loader.IsLoadingScreenVisible())
                {
                    return true;
                }
            }
            return false;
        }

        // True in a level scene whose services run.
        public static bool InLevel
        {
            get { return Services.Persistence != null && Services.DateTime != null; }
        }
    }
}
