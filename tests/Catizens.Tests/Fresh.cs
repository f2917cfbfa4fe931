// A player's first run: no log on the console, an empty data folder (no saves, no settings).
using System.IO;
using UnityEngine;

namespace Catizens.Tests
{
    public static class Fresh
    {
        public static void Player()
        {
            UnityEngine.Debug.Sink = null;
            // Any folder left by an earlier test is deleted, so saves and settings never carry
            // over.
            string folder = Path.Combine(System.AppContext.BaseDirectory, "player-data");
            if (Directory.Exists(folder))
            {
                Directory.Delete(folder, true);
            }
            Application.persistentDataPath = folder;
            PlayerPrefs.DeleteAll();
        }
    }
}
