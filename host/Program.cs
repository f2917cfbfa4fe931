// The start: plays the Unity player's part. It loads the level, runs it for the game hours asked, quits, and prints the town.
using System;
using System.Collections.Generic;
using System.Globalization;
using Assets.Scripts.Components;
using Assets.Scripts.Components.Motives;
using Assets.Scripts.Interactions;
using Assets.Scripts.Service;
using UnityEngine;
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
            PrintTown();
            Player.Quit();
            return 0;
        }

        // The town at the end: game day and hour, each citizen with its current interaction and its needs.
        private static void PrintTown()
        {
            DateTimeService time = Services.DateTime;
            Console.WriteLine($"--- Day {time.Days + 1}, {time.GetHourOfDay():0.00} h ---");
            foreach (GameObject citizen in Services.CharacterManager.GetAllCharacters())
            {
                Interaction current = citizen.GetComponent<InteractionQueueComponent>().CurrentVisibleInteraction;
                MotiveComponent motives = citizen.GetComponent<MotiveComponent>();
                List<string> needs = new List<string>();
                foreach (Motive motive in Enum.GetValues(typeof(Motive)))
                {
                    MotiveIntensityPair need = motives.GetMotiveData(motive);
                    if (need != null)
                    {
                        needs.Add($"{motive} {need.Value:0.0}");
                    }
                }
                string doing = current != null ? current.GetLocalizedName() : "nothing";
                Console.WriteLine($"{citizen.name}: {doing}; {string.Join(", ", needs)}");
            }
        }
    }
}
