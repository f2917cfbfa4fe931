// Saving from the escape menu and loading from the title screen (J06, J07), restarting and leaving a level (J08), the level's
// objectives (J09) and the starting camp of a new game (J10), played with input lines.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Assets.Scripts.Service;
using Assets.Scripts.UI.StateMachine;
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

        private static string Scratch(string file)
        {
            return Path.Combine(Utils.Constants.GetFullSaveGameDirectoryPath(), "scratch", file);
        }

        // A new campaign (its hero made), then on another start Continue to level select and the meadow with two citizens; the
        // level waits for the starting camp.
        internal static void StartCampaignMeadow()
        {
            Game.Start();
            Play.Lines("click NewGame", "click Campaign", "click Easy", "click Done");
            Game.Start();
            Play.Lines("click Continue", "click Meadow", "click CitizenRow(Clone)", "click CitizenRow(Clone)[2]", "click Start");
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
            List<string> saved = Services.CharacterManager.GetAllCharacters().Select(c => c.name + c.transform.position).OrderBy(n => n).ToList();
            float hour = Services.DateTime.GetHourOfDay();
            int explored = Explored();

            Game.Start();
            Play.Lines("click LoadGame", "click ItemDialogRow(Clone)", "click ACCEPT");

            Assert.Equal(Level.SceneName, SceneManager.GetActiveScene().name);
            Assert.True(Services.Persistence.IsRestore);
            Assert.Equal(saved, Services.CharacterManager.GetAllCharacters().Select(c => c.name + c.transform.position).OrderBy(n => n).ToList());
            Assert.InRange(Services.DateTime.GetHourOfDay(), hour, hour + 0.1f);
            // The fog of war comes back as it was saved, not filled again.
            Assert.True(Explored() >= explored, Explored() + " points explored after loading, " + explored + " before");

            // The escape menu's Load Game loads it again from inside the level.
            Play.Lines("hours 1", "key Escape", "click EscapeMenu/Load", "click ItemDialogRow(Clone)", "click LoadGameDialog/ACCEPT");
            Assert.InRange(Services.DateTime.GetHourOfDay(), hour, hour + 0.1f);
        }

        // How many points of the meadow, 2 m apart, are out of complete fog.
        private static int Explored()
        {
            int count = 0;
            for (float x = -50f; x < 50f; x += 2f)
            {
                for (float z = -50f; z < 50f; z += 2f)
                {
                    count += Services.FogOfWar.IsInCompleteFog(new Vector3(x, 0f, z)) ? 0 : 1;
                }
            }
            return count;
        }

        [Fact]
        public void J08_RestartingTheLevelRestoresTheCitizensAndReturnsToLevelSelect()
        {
            StartCampaignMeadow();
            Play.Lines("left 12 14", "hours 1");
            Assert.True(File.Exists(Scratch("restartCharacters.bin")));

            Play.Lines("key Escape", "click SaveGame", "wait 1");
            Assert.NotEmpty(GlobalGameData.Instance.CharactersData.GetCharactersSavedInLevel(Level.SceneName));

            Play.Lines("click RestartLevel");

            Assert.Equal(LevelSelectScene.Name, SceneManager.GetActiveScene().name);
            Assert.False(File.Exists(Scratch("restartCharacters.bin")));
            Assert.Empty(GlobalGameData.Instance.CharactersData.GetCharactersSavedInLevel(Level.SceneName));
            Assert.Equal(0f, GlobalGameData.Instance.CurrentSaveMetaData.GetLevelMetaData(Level.SceneName, false).TotalPlayTime);
        }

        [Fact]
        public void J09_MeetingTheObjectivesCompletesTheLevelAndOpensTheNextOne()
        {
            StartCampaignMeadow();
            StringWriter screen = new StringWriter();
            Play.Output = screen;
            Play.Lines("left 12 14");
            string pip = Services.CharacterManager.GetAllCharacters().First(c => c.name.StartsWith("Pip")).name;
            Play.Lines("left " + pip, "right -12 -14", "hours 1.5", "wait 5", "screen", "click ACCEPT");

            Assert.Contains("Objectives/List/ObjectiveListItem(Clone)[2]/Label  [text] <s>Visit the old oak</s>", screen.ToString());
            Assert.Contains("ConfirmDialog(Clone)/Title  [text] Level complete!", screen.ToString());
            Assert.Equal(LevelSelectScene.Name, SceneManager.GetActiveScene().name);
            Assert.True(Content.Level.IsComplete(GlobalGameData.Instance.CurrentSaveMetaData));
            Assert.True(Content.SecondLevel.ArePrereqsMet(GlobalGameData.Instance.CurrentSaveMetaData));
        }

        // The mouse rests at the screen's corner after a click on the build panel, which lands by the old oak: the house's placement
        // preview under it is no visitor.
        [Fact]
        public void J09_APlacementPreviewOverTheOakLeavesItsVisitToDo()
        {
            Game.Start(Level.SceneName);
            string screen = Seen.Screen("hours 0.1", "click BuildButtons/Build", "click BuildingList/Rows/BuildItemRow(Clone)", "click BuildPanel(Clone)/BuildButton",
                "wait 0.5", "screen");

            Assert.Contains("InstructionDialog(Clone)/Title  [text] Place House", screen);
            Assert.Contains("Objectives/List/ObjectiveListItem(Clone)[2]/Label  [text] Visit the old oak", screen);
        }

        [Fact]
        public void J10_TheStartingCampIsPlacedWhereThePlayerClicksAndTheFogFilled()
        {
            StartCampaignMeadow();
            Assert.IsType<InBuildState>(Services.UI.GetCurrentState());
            Play.Lines("left 60 60");
            Assert.False(Services.Town.IsReadyToContinueSceneLoad);

            Play.Lines("left 12 14");

            Assert.False(Services.Persistence.IsLoading);
            Assert.Equal(new Vector3(12f, 0f, 14f), Services.Town.StartingCampLocation);
            Assert.True(Services.FogOfWar.IsInCompleteFog(new Vector3(12f, 0f, 27f)));
            Assert.False(Services.FogOfWar.IsInFog(new Vector3(12f, 0f, 14f)));
        }
    }
}
