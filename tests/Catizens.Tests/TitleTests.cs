// The title screen (J02), played with input lines from the start.
using System.IO;
using Assets.Scripts.Components.Tuning;
using Assets.Scripts.Service;
using Catizens.Host;
using UnityEngine.Headless;
using UnityEngine.SceneManagement;
using Xunit;

namespace Catizens.Tests
{
    public class TitleTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so every test starts from Fresh.Player().
        /// </summary>
        public TitleTests()
        {
            Fresh.Player();
        }

        [Fact]
        public void J02_NewGameWithAModeAndDifficultyGoesToTheCustomizerAndQuitEnds()
        {
            StringWriter screen = new StringWriter();
            // Captures what the played lines print, so the "screen" line's listing of the menu can
            // be checked below.
            Play.Output = screen;
            Game.Start();
            // The error text from this run is kept and joined with the second run's text, so the
            // empty check at the end covers both.
            string errors = Seen.Errors(() => Play.Lines("screen", "click NewGame", "click Campaign", "click Normal", "wait 3"));

            Assert.Contains("TitleCanvas/Menu/NewGame  [button] New Game", screen.ToString());
            // At this point the menu lists no Continue entry.
            Assert.DoesNotContain("Continue", screen.ToString());
            Assert.Equal(GameMode.Campaign, GlobalGameData.Instance.CurrentSaveMetaData.Mode);
            Assert.Equal(GameDifficulty.Normal, GlobalGameData.Instance.CurrentSaveMetaData.Difficulty);
            Assert.Equal(Assets.Scripts.UI.Widgets.TitleScreen.kCustomizeCharacterLevelName, SceneManager.GetActiveScene().name);

            errors += Seen.Errors(() => Play.Lines("click Done", "wait 3", "click SkipTutorial", "wait 3"));
            Assert.Equal(LevelSelectScene.Name, SceneManager.GetActiveScene().name);
            Assert.Equal("", errors);

            // Starts the game again, so Quit is clicked on a fresh title screen.
            Game.Start();
            Play.Lines("click Quit");
            Assert.True(Player.QuitRequested);
        }
    }
}
