// The campaign from the title screen: the hero made in the character customizer (J03) and a level started from level select with
// the citizens the player brings (J05).
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Assets.Scripts.Components;
using Assets.Scripts.Components.CharacterDescription;
using Assets.Scripts.Components.Trait;
using Assets.Scripts.Service;
using Catizens.Host;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Catizens.Tests
{
    public class CampaignTests
    {
        public CampaignTests()
        {
            // xUnit makes a new instance for every test, so each starts from a fresh player.
            Fresh.Player();
        }

        // New game, then the hero: a random look and traits, a trait from the dialog, a name, saved to the library (under the hero's
        // name when the file name is left empty), and on to the tutorial after the scratch save.
        private static readonly string[] kNewHero =
        {
            "click NewGame", "click Campaign", "click Easy", "wait 3",
            "click RandomizeParts", "click RandomizeTraits", "click Trait2", "click TraitDialog/Content/ItemDialogRow(Clone)",
            "click EditName", "type Mittens",
            "click Library", "click FileName", "key Backspace", "key Return", "click SAVE",
            "click Done", "wait 3",
        };

        [Fact]
        public void J03_TheHeroIsMadeSavedToTheLibraryAndTheTutorialLoads()
        {
            Game.Start();
            Play.Lines(kNewHero);

            Assert.Equal(Level.TutorialSceneName, SceneManager.GetActiveScene().name);
            CharacterDescriptionComponent hero = GlobalGameData.Instance.CharactersData.GetCharacterDescriptionLinkedToPremadeId((int)Content.Hero);
            Assert.Equal("Mittens", hero.FullName);
            Assert.True(hero.SimpleDescription.HasFlag(SimpleCharacterDescription.CharacterFlags.MODIFIED));
            Assert.NotNull(hero.SimpleDescription.GetPartData(SimpleCharacterDescription.VariablePartType.BODY_BASE_COLOR));
            List<TraitType> traits = hero.GetComponent<TraitComponent>().GetAllTraits().ToList();
            // The random traits plus the one picked in the dialog make three, with the dialog's
            // pick first.
            Assert.Equal(3, traits.Count);
            Assert.Equal(Content.HeroTrait, traits[0]);
            // The file name was cleared, so the hero is exported under its name, Mittens.
            Assert.True(File.Exists(Utils.Constants.GetExportDirectoryPath() + "/Mittens.ccc"));
            // This is the scratch save written before the tutorial loads.
            Assert.True(File.Exists(Utils.Constants.GetFullSaveGameDirectoryPath() + "/scratch/characters.bin"));
        }

        [Fact]
        public void J05_TheMeadowStartsWithTheHeroAndTheChosenCitizens()
        {
            Game.Start();
            // This first run only creates a campaign save, which the second start continues.
            Play.Lines("click NewGame", "click Campaign", "click Easy", "wait 3", "click Done", "wait 3");

            StringWriter screen = new StringWriter();
            Play.Output = screen;
            // The output is set before the second start, so the level select screen is captured.
            Game.Start();
            Play.Lines("click Continue", "wait 1", "click Meadow", "screen", "click CitizenRow(Clone)", "click CitizenRow(Clone)[2]", "click Start", "left 12 14", "hours 2");

            Assert.Contains("LevelSelectCanvas/Map/Riverbank  [button (disabled)] The Riverbank", screen.ToString());
            Assert.Equal(Level.SceneName, SceneManager.GetActiveScene().name);
            // The save records the Meadow as the level to restart.
            Assert.Equal(Level.SceneName, GlobalGameData.Instance.CurrentSaveMetaData.RestartLevelName);
            string[] names = Services.CharacterManager.GetAllCharacters().Where(Services.CharacterManager.IsPlayerControllableCharacter).Select(c => c.GetComponent<CharacterInstanceComponent>().Description.FullName).OrderBy(n => n).ToArray();
            // The names are sorted, so the order in which citizens are made does not matter. The
            // hero and the two chosen rows make three.
            Assert.Equal(new[] { "Leandra", "Pip", "Tommath" }, names);
        }
    }
}
