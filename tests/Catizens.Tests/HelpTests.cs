// Help, settings and tools (J49-J53), played with input lines from the start.
using System.IO;
using System.Linq;
using Assets.Scripts.Components;
using Assets.Scripts.Components.Relationships;
using Assets.Scripts.Service;
using Assets.Scripts.UI.Widgets;
using Catizens.Host;
using Unity.Cloud.UserReporting;
using Unity.Cloud.UserReporting.Plugin;
using UnityEngine;
using Xunit;

namespace Catizens.Tests
{
    /// <summary>
    /// The constructor points Play.Output at mScreen, so everything "screen" prints in any game
    /// started by the test is added to it until it is cleared.
    /// </summary>
    public class HelpTests
    {
        private readonly StringWriter mScreen = new StringWriter();

        public HelpTests()
        {
            Fresh.Player();
            Play.Output = mScreen;
        }

        [Fact]
        public void J49_ATipShowsOnceIsRememberedAndShowsAgainAfterResetTips()
        {
            // Selecting a second citizen with Shift triggers the groups tip.
            string[] selectTwo = { "hours 1.5", "left Leandra(2)", "left Shift+Tommath(3)", "wait 1", "screen" };
            Game.Start(Level.SceneName);
            Play.Lines(selectTwo);
            // The tip has two pages: Next shows page 2, and Close dismisses it and marks the tip
            // as seen.
            Play.Lines("click Next", "screen", "click Close");
            Assert.Contains("MiniTutorialDialog(Clone)/Page  [text] 2 / 2", mScreen.ToString());
            // Seen tips are kept in PlayerPrefs, which outlast a new Game.Start because
            // Fresh.Player runs only in the constructor.
            Assert.Contains("Tip_Groups", PlayerPrefs.GetString(TutorialService.kPlayerPrefSeenTips));

            Game.Start(Level.SceneName);
            // Clearing the buffer keeps the first run's dialog from showing up in the check below.
            mScreen.GetStringBuilder().Clear();
            Play.Lines(selectTwo);
            Assert.DoesNotContain("MiniTutorialDialog", mScreen.ToString());

            // BackQuote opens the console, resetTips is typed into it, and BackQuote closes it
            // again.
            Play.Lines("key BackQuote", "type resetTips", "key BackQuote");
            Assert.Equal("", PlayerPrefs.GetString(TutorialService.kPlayerPrefSeenTips));
            Game.Start(Level.SceneName);
            Play.Lines(selectTwo);
            // Since the clear, the second run showed no dialog, so this title can only come from
            // the third run.
            Assert.Contains("MiniTutorialDialog(Clone)/Title  [text] Groups", mScreen.ToString());
        }

        [Fact]
        public void J50_TheConsoleRunsTypedCommandsAndAnswersUnknownOnesAndBadArguments()
        {
            Game.Start(Level.SceneName);
            // Gold and wood are read after half an hour, so the checks below see only what the
            // console commands added.
            Play.Lines("hours 0.5");
            int gold = Services.InventoryManager.GetCount(Content.Gold);
            int wood = Services.InventoryManager.GetCount(Content.Wood);
            // Each command gets 0.2 seconds to run. The last one passes a word where a number is
            // expected, and only its error is shown.
            Play.Lines("key BackQuote", "type help", "wait 0.2", "type setCustomSpeed 2", "wait 0.2", "type addToInventory Gold 2", "wait 0.2",
                "type yarn 3", "wait 0.2", "type tuna 5", "wait 0.2", "type cheats on", "wait 0.2", "type fetch", "wait 0.2", "type yarn lots", "wait 0.2", "screen", "key BackQuote");

            string shown = mScreen.ToString();
            Assert.Contains("triggerTip - Triggers the specified tip.", shown);
            Assert.Contains("setCustomSpeed 2 - Set game speed to 2", shown);
            Assert.Equal(DateTimeService.GameSpeed.Custom, Services.DateTime.CurrentGameSpeed);
            Assert.Equal(gold + 2, Services.InventoryManager.GetCount(Content.Gold));
            // The failed "yarn lots" adds nothing, so wood is up by only the earlier 3.
            Assert.Equal(wood + 3, Services.InventoryManager.GetCount(Content.Wood));
            Assert.Contains("tuna 5 - Added 5 Berries to town inventory", shown);
            Assert.True(GlobalGameData.Options.CheatsEnabled);
            Assert.Contains("CheatOptions/Hint  [text] Cheats on", shown);
            Assert.Contains("fetch : unknown command", shown);
            Assert.Contains("yarn lots - Exception ocurred while executing command: The input string 'lots' was not in a correct format.", shown);
        }

        [Fact]
        public void J51_WithCheatsOnCtrlRightClickOffersTheDebugInteractionsAndTheyActAtOnce()
        {
            Game.Start(Level.SceneName);
            Play.Lines("hours 0.2", "key BackQuote", "type cheats on", "key BackQuote");
            GameObject leandra = Seen.Citizen("Leandra(2)");

            // With cheats on, Ctrl with a right click opens the debug menu, and the buff is
            // applied with no time passing.
            Play.Lines("right Ctrl+Leandra(2)");
            Play.Lines("click " + MenuItem("Add Buff"));
            Assert.True(leandra.GetComponent<BuffComponent>().HasBuff(Content.CheeredUp));

            // The spawn is ordered on the ground at (-20, 20) with Tommath selected. The count of
            // 3 is the two citizens plus the new one.
            Play.Lines("left Tommath(3)", "right Ctrl+-20 20");
            Play.Lines("click " + MenuItem("Spawn Character"), "click ItemDialogRow(Clone)", "click ACCEPT");
            Assert.Equal(3, Services.CharacterManager.GetAllCharacters().Count());

            // Tommath naps in place at the nap spot he is sent to, so nothing walks him back (the spot is offered once no one else naps there).
            string nap = Content.NapSpot.CanonicalInstance.GetComponent<InteractionProviderComponent>().TargetInteractions[0].AssetPath;
            InteractionQueueComponent queue = Seen.Citizen("Tommath(3)").GetComponent<InteractionQueueComponent>();
            // The loop takes at most 60 steps of 0.05 game hours. It sends Tommath to the nap spot
            // only when that nap is not already queued, and stops once he is napping there and no
            // longer routing.
            Play.Lines("hours 2");
            for (int i = 0; i < 60 && (queue.RunningInteraction?.Definition.AssetPath != nap || queue.GetComponent<RoutingComponent>().IsRouting); i++)
            {
                if (!queue.HasInteractionOfAssetPath(nap))
                {
                    Play.Lines("right NapSpot");
                }
                Play.Lines("hours 0.05");
            }
            Play.Lines("right Ctrl+20 20");
            Play.Lines("click " + MenuItem("Teleport Here"));
            // A teleport is exact, so x is compared with no decimal places.
            Assert.Equal(20f, Seen.Citizen("Tommath(3)").transform.position.x, 0);
        }

        [Fact]
        public void J52_TheOptionsPagesSaveTheirSettingsAndARebindingTakesEffect()
        {
            // Without a scene name the game opens on the title screen.
            Game.Start();
            Play.Lines("click Settings", "click Music", "key LeftArrow", "key LeftArrow", "click Tabs/Gameplay", "click AutoSave", "click Tabs/Graphics",
                "click Windowed", "click Quality", "click Quality/List/Item[3]", "click Tabs/Keys", "click KeybindRow(Clone)/Key", "key K", "click KeybindRow(Clone)[14]/Key", "key P",
                "click KeybindRow(Clone)[15]/Key", "key P", "screen", "click Accept");

            Assert.Contains("Tabs/Gameplay  [button] Gameplay*", mScreen.ToString());
            // Two LeftArrow presses leave the music setting at -9.6, compared to three decimals.
            Assert.Equal(-9.6f, PlayerPrefs.GetFloat("MusicVolume"), 3);
            Assert.Equal(0, PlayerPrefs.GetInt("AutoSaveEnabled"));
            Assert.False(GlobalGameData.Tuning.ShouldAutoSave);
            Assert.False(Screen.fullScreen);
            // List items count from one and quality levels from zero, so Item[3] gives level 2.
            Assert.Equal(2, QualitySettings.GetQualityLevel());
            // The first keybind row is set to K, and rows 14 and 15 are both set to P.
            Assert.Equal((int)KeyCode.K, PlayerPrefs.GetInt("Hotkey_Keyboard_CameraRotateCW"));
            // A key already bound to another hotkey is taken as it is: both hotkeys answer to it.
            Assert.Equal(KeyCode.P, GlobalGameData.Options.GetKeyCode(HotKeyType.GameplaySpeedPause));
            Assert.Equal(KeyCode.P, GlobalGameData.Options.GetKeyCode(HotKeyType.GameplaySpeed1));

            Game.Start(Level.SceneName);
            Transform camera = Services.UI.CameraMovementScript.transform;
            float heading = camera.eulerAngles.y;
            // E no longer turns the camera after the rebinding, while K does.
            Play.Lines("key E");
            Assert.Equal(heading, camera.eulerAngles.y);
            Play.Lines("key K");
            Assert.NotEqual(heading, camera.eulerAngles.y);
        }

        [Fact]
        public void J53_ABugReportTakesItsTextAndTheZippedScratchSaveAndIsKeptUnsent()
        {
            Game.Start(Level.SceneName);
            // Item[2] of the category list is the Suggestion category checked below.
            Play.Lines("hours 12", "click ReportBug", "click Category", "click Category/List/Item[2]", "click Summary", "type A cat is stuck", "click ReportForm/Description",
                "type Leandra will not leave the bowl.", "click Submit", "screen");

            // The report is kept with the unsent reports, the latest one last.
            UserReport report = UnityUserReporting.CurrentClient.UnsentReports.Last();
            Assert.Equal("A cat is stuck", report.Summary);
            Assert.Contains(report.Fields, f => f.Name == "Description" && f.Value == "Leandra will not leave the bowl.");
            Assert.Contains(report.Fields, f => f.Name == "Category" && f.Value == "Suggestion");
            Assert.Contains(report.Attachments, a => a.ContentType == "application/zip");
            // Exactly one zipped save is written to the save folder.
            Assert.Single(Directory.GetFiles(Utils.Constants.GetFullSaveGameDirectoryPath(), "UserReportSave*.zip"));
            Assert.Contains("NotSent/Message  [text] The report could not be sent", mScreen.ToString());
        }

        // The interaction menu's item showing the label.
        [Fact]
        public void J51_TheMoveAnywhereAndMakeBestFriendsCheatsActAtOnce()
        {
            Game.Start(Level.SceneName);
            Play.Lines("hours 0.2", "key BackQuote", "type cheats on", "key BackQuote");
            GameObject bowl = GameObject.Find("FoodBowl");

            Play.Lines("left Leandra(2)", "right Ctrl+FoodBowl");
            // Move Anywhere waits for a ground click and puts the bowl at x -20, z 20.
            Play.Lines("click " + MenuItem("Move Anywhere"), "left -20 20");
            Assert.Equal(-20f, bowl.transform.position.x, 0);
            Assert.Equal(20f, bowl.transform.position.z, 0);

            GameObject leandra = Seen.Citizen("Leandra(2)");
            GameObject tommath = Seen.Citizen("Tommath(3)");
            Play.Lines("right Ctrl+Tommath(3)");
            // Make Best Friends acts at once on the selected Leandra and the clicked Tommath.
            Play.Lines("click " + MenuItem("Make Best Friends"));
            Assert.Equal(RelationshipTuning.RelationshipType.Best_Friend, RelationshipComponent.GetRelationshipType(leandra, tommath));
        }

        private static string MenuItem(string label)
        {
            // This returns the object name that "click" needs for the first menu item showing the
            // label, and First throws if no item has it.
            return Object.FindObjectsOfType<InteractionMenuItem>().First(i => i.Label.text == label).name;
        }
    }
}
