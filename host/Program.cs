// The start: plays the Unity player's part for the game. For now it runs the engine loop on an empty level and exits.
using System;
using UnityEngine.Headless;

namespace Catizens.Host
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            UnityEngine.Debug.Sink = (type, message) => Console.WriteLine(message);
            Player.RegisterScene("Empty", () => { });
            Player.LoadScene("Empty");
            for (int i = 0; i < 10; i++)
            {
                Player.Frame(1f / 30f);
            }
            Player.Quit();
            Console.WriteLine("Ran 10 frames of an empty level.");
            return 0;
        }
    }
}
