// The start: plays the Unity player's part. It loads the level, runs it for the game hours asked, quits, and prints the town.
using System;
using System.Globalization;
using UnityEngine.Headless;

namespace Catizens.Host
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            float hours = 4f;
            for (int i = 0; i + 1 < args.Length; i++)
            {
                if (args[i] == "--hours")
                {
                    hours = float.Parse(args[i + 1], CultureInfo.InvariantCulture);
                }
            }
            bool traces = Environment.GetEnvironmentVariable("CATIZENS_TRACES") == "1";
            UnityEngine.Debug.Sink = (type, message, stackTrace) => Console.WriteLine(traces && type == UnityEngine.LogType.Exception ? message + "\n" + stackTrace : message);
            Level.Boot();
            if (!Level.RunUntilLoaded())
            {
                Console.WriteLine("The level did not finish loading.");
                Player.Quit();
                return 1;
            }
            Level.RunGameHours(hours);
            Player.Quit();
            return 0;
        }
    }
}
