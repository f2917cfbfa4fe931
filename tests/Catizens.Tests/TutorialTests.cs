// The scripted tutorial (J04): its steps played through by the player, and the skip to the end once it was finished.
using System.Linq;
using Assets.Scripts.Components;
using Assets.Scripts.Components.Motives;
using Assets.Scripts.Components.Postures;
using Assets.Scripts.Service;
using Assets.Scripts.UI.Tutorial;
using Catizens.Host;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Catizens.Tests
{
    public class TutorialTests
    {
        public TutorialTests()
        {
            Fresh.Player();
        }

        /// <summary>
        /// Keys("Q", 3) gives three "key Q" lines.
        /// </summary>
        private static string[] Keys(string key, int count)
        {
            return Enumerable.Repeat("key " + key, count).ToArray();
        }

        // Plays the lines again and again until the tutorial shows the given step.
        private static void Until(string step, params string[] lines)
        {
            // The screen is read before each round, so nothing is played when the step already
            // shows. After 12 rounds the loop gives up and leaves the asserts that follow to fail.
            for (int i = 0; i < 12 && !Seen.Screen("screen").Contains("TutorialDialog/Title  [text] " + step); i++)
            {
                Play.Lines(lines);
            }
        }

        private static void TurnZoomAndPan()
        {
            Game.Start(Level.TutorialSceneName);
            Play.Lines("wait 2");
            // The camera is turned, zoomed and panned in that order, with a pause after each, one
            // tutorial step apiece.
            Play.Lines(Keys("Q", 15).Append("wait 2").Concat(Keys("F", 10)).Append("wait 2").Concat(Keys("W", 15)).ToArray());
        }

        // Camera: turn, zoom, pan; game speed: play; citizens: take in an applicant, select a citizen; the boar (the knight fights it),
        // its loot to storage. The player may take his time before the hero goes to the marked spot.
        private static void FirstSteps(params string[] takingTime)
        {
            TurnZoomAndPan();
            Play.Lines("wait 3", "click TimeWidget/Play", "wait 3", "click Applicants", "wait 2", "click AddCitizenDialog(Clone)/Accept",
                "wait 3", "left Tommath(1)", "wait 20");
            // A step starts once the one before is done, which now and then takes longer (a cat naps or collapses from exhaustion
            // first): the player does it again until the next step shows.
            Play.Lines("left Tommath(1)", "right Berries", "wait 30");
            Play.Lines(takingTime);
            // The hero sent to the marked spot.
            Until("Harvesting Resources", "left Leandra(2)", "wait 2", "right 8 6", "wait 2");
        }

        [Fact]
        public void J04_ThePlayerGoesThroughEveryStepAndTheGameReturnsToLevelSelect()
        {
            FirstSteps();
            // The villager chops trees.
            Until("Building a House", "left Pip(3)", "wait 3", "right -8 -8", "wait 3", "left Pip(3)", "right -11 -6", "hours 1");
            // The house; then the last tips: look around and lead a cat out of the valley.
            Play.Lines("click BuildButtons/Build", "wait 2", "click BuildingList/Rows/BuildItemRow(Clone)", "click BuildPanel(Clone)/BuildButton",
                "wait 1", "left 8 8", "wait 3", "hours 2", "wait 10");
            // The finished flag is still unset here; it is only set once a cat has left the
            // valley.
            Assert.Equal(0, PlayerPrefs.GetInt(TutorialManager.kPlayerPrefFinishedTutorialKey, 0));
            // The road out is shown a few seconds after the house is up (later when the cats built slowly); then the player looks around.
            for (int i = 0; i < 12 && !Seen.Screen("screen").Contains("Lead a cat out of the valley to finish the tutorial."); i++)
            {
                Play.Lines(Keys("Q", 12).Append("wait 2").ToArray());
            }
            Play.Lines("click CitizensList/Cards/CitizenCard(Clone)", "right 16 12", "wait 5", "hours 1", "wait 5",
                "click ConfirmDialog(Clone)/ACCEPT", "wait 3");

            Assert.Equal(1, PlayerPrefs.GetInt(TutorialManager.kPlayerPrefFinishedTutorialKey, 0));
            Assert.Equal(LevelSelectScene.Name, SceneManager.GetActiveScene().name);
        }

        // Before the house each of the valley's cats has a spot to nap at: when the player took his time, the villager chops and the
        // three others, tired, are sent to the spots; all three sleep at once.
        [Fact]
        public void J04_EachOfTheValleysCatsHasASpotToNapAt()
        {
            FirstSteps("hours 10");
            Play.Lines("left Pip(3)", "wait 3", "right -8 -8", "wait 3");
            // Pip chops trees, so only the other cats are sent to the nap spots.
            GameObject[] cats = Services.CharacterManager.GetAllCharacters().Where(c => Services.CharacterManager.IsPlayerControllableCharacter(c) && !c.name.StartsWith("Pip")).ToArray();
            for (int i = 0; i < cats.Length; i++)
            {
                // Low energy makes these cats tired, so they nap at the spot they are sent to.
                cats[i].GetComponent<MotiveComponent>().GetMotiveData(Motive.ENERGY).SetValue(20f);
                // The spots lie at x = -2, 0 and 2 for the three cats, all at 6.
                Play.Lines("left " + cats[i].name, "right " + (-2 + 2 * i) + " 6");
            }
            Play.Lines("hours 0.5");

            // The count is checked because Assert.All passes on an empty array, so with no cats
            // found the nap check would prove nothing.
            Assert.Equal(3, cats.Length);
            // With no running interaction, "?." gives null and the equality fails instead of
            // throwing.
            Assert.All(cats, c => Assert.Equal("Tuning/Interactions/Nap", c.GetComponent<InteractionQueueComponent>().RunningInteraction?.Definition.AssetPath));
        }

        // The boar step at Normal speed, the player having looked the applicants over and taken in the second: he sends the knight
        // alone at the boar, and the knight beats it and is still on his feet when its food drops.
        [Fact]
        public void J04_TheKnightBeatsTheBoarAlone()
        {
            TurnZoomAndPan();
            Play.Lines("wait 3", "key F1", "wait 3", "click Applicants", "wait 2", "screen", "click ApplicantCard(Clone)[2]/Choose",
                "click AddCitizenDialog(Clone)/Accept", "wait 10", "click CitizensList/Cards/CitizenCard(Clone)[4]", "wait 10");
            GameObject knight = Seen.Citizen("Tommath");
            Play.Lines("left " + knight.name, "right " + Seen.Citizen("Wild Boar").name);
            // The condition plays "wait 3" before each read, so the body stays empty. The loop
            // runs at most 30 rounds.
            for (int i = 0; i < 30 && !Seen.Screen("wait 3", "screen").Contains("The boar dropped food."); i++)
            {
            }

            Assert.Contains("The boar dropped food.", Seen.Screen("screen"));
            // Standing means the knight was not knocked down by the boar.
            Assert.Equal(PostureType.STANDING, knight.GetComponent<PostureComponent>().CurrentPostureType);
        }

        [Fact]
        public void AFinishedTutorialSkipsToTheEndAndReturnsToLevelSelect()
        {
            // The flag is set before the level starts, so the tutorial skips straight to its end.
            PlayerPrefs.SetInt(TutorialManager.kPlayerPrefFinishedTutorialKey, 1);
            Game.Start(Level.TutorialSceneName);
            Play.Lines("wait 3");

            Assert.Equal(LevelSelectScene.Name, SceneManager.GetActiveScene().name);
        }
    }
}
