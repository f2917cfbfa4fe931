// Saving from the escape menu and loading from the title screen (J06, J07), played with input lines.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Assets.Scripts.Service;
using Catizens.Host;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Catizens.Tests
{
    public class SavesTests
    {
        public SavesTests()
        {
            Fresh.Player();
        }

        private static string[] SaveFolders()
        {
            return Directory.GetDirectories(Utils.Constants.GetFullSaveGameDirectoryPath(), "save_*");
        }

        [Fact]
        public void J06_TheEscapeMenuSavesAsANewFile()
        {
            Game.Start(Level.SceneName);
            Play.Lines("key Escape", "click Save", "wait 1");

            string save = Assert.Single(SaveFolders());
            foreach (string file in new[] { "metadata.bin", "characters.bin", Level.SceneName + ".lvl", "screenshot.png" })
            {
                Assert.True(File.Exists(Path.Combine(save, file)), file);
            }
        }

        [Fact]
        public void J07_ALoadedSaveRestoresTheLevel()
        {
            Game.Start(Level.SceneName);
            Play.Lines("hours 1", "key Escape", "click Save", "wait 1");
            List<string> saved = Services.CharacterManager.GetAllCharacters().Select(c => c.name).OrderBy(n => n).ToList();
            float hour = Services.DateTime.GetHourOfDay();

            Game.Start();
            Play.Lines("click LoadGame", "click ItemDialogRow(Clone)", "click ACCEPT");

            Assert.Equal(Level.SceneName, SceneManager.GetActiveScene().name);
            Assert.True(Services.Persistence.IsRestore);
            Assert.Equal(saved, Services.CharacterManager.GetAllCharacters().Select(c => c.name).OrderBy(n => n).ToList());
            Assert.InRange(Services.DateTime.GetHourOfDay(), hour, hour + 1f);
        }
    }
}
