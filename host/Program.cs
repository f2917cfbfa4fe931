// The start: plays the Unity player's part. It loads the build's first scene (the title screen), or with --scene NAME that scene
// directly, plays the player's input lines from stdin, and quits when they end, printing the town
// at the end of a level, or the screen when there was no input.
using System;
using Assets.Scripts.Service;
using UnityEngine.Headless;
using UnityEngine.SceneManagement;

namespace Catizens.Host
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            string scene = TitleScene.Name;
            for (int i = 0; i + 1 < args.Length; i++)
            {
                if (args[i] == "--scene")
                {
                    scene = args[i + 1];
                }
            }
            bool traces = Environment.GetEnvironmentVariable("CATIZENS_TRACES") == "1";
            UnityEngine.Debug.Sink = (type, message, stackTrace) => Console.WriteLine(traces && type == UnityEngine.LogType.Exception ? message + "\n" + stackTrace : message);
            SceneManager.sceneLoaded += (loaded, mode) => Console.WriteLine("[scene " + loaded.name + "]");
            Game.Start(scene);
            bool played = Play.Run(Console.In);
            if (Game.InLevel && !Player.QuitRequested)
            {
                Play.PrintTown();
            }
            else if (!played)
            {
                Play.PrintScreen();
            }
            Player.Quit();
            return 0;
        }
    }
}
