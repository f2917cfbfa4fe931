// People and progression (J39-J42) through the host's input lines: professions, level-ups and talents, apprentices, new citizens
// and the citizens' requests.
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Components;
using Assets.Scripts.Components.Abilities;
using Assets.Scripts.Components.Relationships;
using Assets.Scripts.Components.Stats;
using Assets.Scripts.Service;
using Assets.Scripts.UI.StateMachine;
using Catizens.Host;
using UnityEngine;
using Xunit;

namespace Catizens.Tests
{
    /// <summary>
    /// Each test drives the host's level with input lines, finds paths and buttons by searching
    /// `screen` dumps, and checks professions, citizens and the town through its services.
    /// </summary>
    public class PeopleTests
    {
        public PeopleTests()
        {
            Fresh.Player();
        }

        [Fact]
        public void J39_AHiredArchitectsWorkEarnsALevelUpThatThePlayerAppliesAndSpendsOnATalent()
        {
            Game.Start(Level.SceneName);
            CharacterInstanceComponent bram = HireAnArchitect();
            BuffComponent buffs = bram.GetComponent<BuffComponent>();

            // Four hours at the drafting table raise AspiredLevel to at least 2, while Level stays
            // put until the player applies the level-up.
            Play.Lines("left " + bram.name, "right DraftingTable", "hours 4");
            Assert.True(bram.Profession.AspiredLevel >= 2);
            Assert.True(buffs.HasBuff(GlobalGameData.Tuning.LevelUpAvailableBuff));
            Assert.DoesNotContain(LearnedTownAbilities(), a => a.name == "BuildScratchingPost");

            // The level-up opens from Bram's card; one rank of SturdyPaws is learned, then the
            // panel is closed.
            Play.Lines("click " + CardOf("Bram") + "/LevelUp", "click SturdyPaws/Learn", "click LevelUpPanel(Clone)/Close");

            // Applying the level-up brings Level up to AspiredLevel and removes the pending buff.
            // The scratching post build becomes learned only after the talent.
            Assert.Equal(bram.Profession.AspiredLevel, bram.Profession.Level);
            Assert.Equal(1, bram.Profession.GetTalentRank(Content.SturdyPaws));
            Assert.False(buffs.HasBuff(GlobalGameData.Tuning.LevelUpAvailableBuff));
            Assert.Contains(LearnedTownAbilities(), a => a.name == "BuildScratchingPost");
        }

        [Fact]
        public void J39_AnArchitectTrainsAtTheDummyUpToLevelTwoAndWorksOutThereOnceADay()
        {
            Game.Start(Level.SceneName);
            CharacterInstanceComponent bram = HireAnArchitect();
            StatisticComponent stats = bram.Description.GetComponent<StatisticComponent>();
            float strength = stats.GetStatValue(StatType.STRENGTH);

            Play.Lines("left " + bram.name);
            Order("TrainingDummy", "Work Out");
            Play.Lines("hours 2");
            // One workout adds exactly 1 strength and posts a message naming the stat.
            Assert.Equal(strength + 1, stats.GetStatValue(StatType.STRENGTH));
            Assert.Contains(Services.Town.GetMessages(), m => m.LocalizedText == "Bram worked out: STRENGTH +1");

            // Up to eight one-hour training sessions, stopping as soon as AspiredLevel is 2.
            for (int i = 0; i < 8 && bram.Profession.AspiredLevel < 2; i++)
            {
                Order("TrainingDummy", "Train");
                Play.Lines("hours 1");
            }
            Assert.Equal(2, bram.Profession.AspiredLevel);

            // Past level 2 and after his workout, the dummy has nothing more for him.
            float experience = bram.Profession.CurrentExperience;
            // After the right click, an hour passes. The dummy shows neither button, and the
            // unchanged experience shows no training took place in that hour.
            string shown = Seen.Screen("right TrainingDummy", "screen", "hours 1");
            Assert.DoesNotContain("[button] Train", shown);
            Assert.DoesNotContain("[button] Work Out", shown);
            Assert.Equal(experience, bram.Profession.CurrentExperience);
        }

        // The hire dialog closed and opened again reuses its rows: no new ones pile up behind the hidden ones.
        [Fact]
        public void J39_TheHireDialogOpenedAgainHoldsTheSameRows()
        {
            Game.Start(Level.SceneName);
            string hire = PathOf("[button] Hire", "hours 0.2", "left NoticeBoard");
            Play.Lines("click " + hire);
            // The dialog's row container is kept, so the count after reopening is read from the
            // same transform.
            Transform rows = Object.FindObjectOfType<Assets.Scripts.UI.Widgets.Dialog.SelectItemDialog>().ScrollViewContentPanel.transform;
            int count = rows.childCount;

            Play.Lines("click SelectItemDialog(Clone)/CLOSE", "left NoticeBoard", "click " + hire);
            Assert.Equal(count, rows.childCount);
        }

        [Fact]
        public void J40_AMasterTakesAnApprenticeWhoLearnsUntilTheManageDialogLetsHerGo()
        {
            Game.Start(Level.SceneName);
            CharacterInstanceComponent bram = HireAnArchitect();
            CharacterInstanceComponent leandra = Citizen("Leandra");

            Play.Lines("left " + bram.name);
            // Bram first introduces himself, so the apprenticeship offer is then available.
            Order(leandra.name, "Introduce Yourself");
            Play.Lines("hours 2");
            Order(leandra.name, "Offer Apprenticeship");
            Play.Lines("hours 1.5");

            // The offer makes her an apprentice architect with Bram as her master, and he lists
            // her among his apprentices.
            Assert.Same(Content.ApprenticeArchitect, leandra.Profession.CurrentProfessionTuning);
            Assert.Equal(bram.Description.GuidId, leandra.Profession.MasterId);
            Assert.Contains(leandra.Description.GuidId, bram.Profession.GetApprenticeGuids());
            Play.Lines("hours 1");
            Assert.True(leandra.Profession.CurrentExperience > 0);
            // Away from her master, the apprentice's "Help Master" (a right click on herself) has her follow him.
            Play.Lines("left " + leandra.name);
            Order(leandra.name, "Help Master");
            // After 0.7 hour Bram is selected again, so the screen then shows his
            // ManageApprentices button; she is still following him at that point.
            Play.Lines("hours 0.7", "left " + bram.name);
            Assert.Equal("Follow", leandra.GetComponent<InteractionQueueComponent>().CurrentVisibleInteraction?.GetLocalizedName());

            // Picking her row in the manage dialog and accepting lets her go. She is a villager
            // again, and Bram has no apprentices.
            Play.Lines("click " + PathOf("[button] ManageApprentices"), "click SelectCharacterDialog(Clone)/Content/CitizenRow(Clone)", "click SelectCharacterDialog(Clone)/ACCEPT", "hours 0.5");

            Assert.Same(Content.Villager, leandra.Profession.CurrentProfessionTuning);
            Assert.Empty(bram.Profession.GetApprenticeGuids());
        }

        [Fact]
        public void J41_AnApplicantJoinsForGoldABefriendedMerchantJoinsAndTheNextApplicantIsRefusedForWantOfHousing()
        {
            Game.Start(Level.SceneName);
            int gold = Services.InventoryManager.GetCount(InventoryItemType.GOLD);
            // While the day's applicants are awaited, Tommath chats with the merchant Mac at his stall: Mac becomes his best friend.
            Play.Lines("hours 2.7");
            CharacterInstanceComponent tommath = Citizen("Tommath"), mac = Citizen("Mac");
            Play.Lines("left " + tommath.name);
            // The loop is driven by the game clock: Tommath chats with Mac every quarter hour
            // until the hour of day reaches 16.2.
            while (Services.DateTime.GetHourOfDay() < 16.2f)
            {
                Order(mac.name, "Chat");
                Play.Lines("hours 0.25");
            }
            Assert.Equal(RelationshipTuning.RelationshipType.Best_Friend, RelationshipComponent.GetRelationshipType(tommath.gameObject, mac.gameObject));

            // The applicants panel opens from the town status, and the first applicant card is
            // taken in for ApplicantGoldCost gold.
            Play.Lines("click TownStatus/Applicants", "click Applicants/ApplicantCard(Clone)/TakeIn");

            Assert.Equal(3, Services.CharacterManager.NumPlayerControlledCharacters);
            Assert.Equal(gold - Services.Town.ApplicantGoldCost, Services.InventoryManager.GetCount(InventoryItemType.GOLD));
            Assert.Contains(Services.Town.GetMessages(), m => m.LocalizedText.EndsWith("joined the town"));

            // An NPC recruit: asked by his best friend, Mac joins the town as a villager.
            Play.Lines("left " + tommath.name);
            Order(mac.name, "Ask To Join The Town");
            Play.Lines("hours 0.5");

            // Mac is the fourth citizen under the player's control, and he joins as a villager.
            Assert.Equal(4, Services.CharacterManager.NumPlayerControlledCharacters);
            Assert.Same(Content.Villager, mac.Profession.CurrentProfessionTuning);

            Play.Output = new System.IO.StringWriter();
            Play.Lines("click TownStatus/Applicants", "click Applicants/ApplicantCard(Clone)/TakeIn", "screen");
            string screen = Play.Output.ToString();
            // Output goes back to the console, so later input prints as usual.
            Play.Output = System.Console.Out;

            // With four citizens, the next applicant's TakeIn button is disabled. The town's own
            // check refuses with a message that starts "Not enough housing".
            Assert.Contains("ApplicantCard(Clone)/TakeIn  [button (disabled)]", screen);
            Assert.Equal(4, Services.CharacterManager.NumPlayerControlledCharacters);
            Assert.False(Services.Town.CanTownAcceptApplicants(out string refusal));
            Assert.StartsWith("Not enough housing", refusal);
        }

        [Fact]
        public void J42_AnAcceptedRequestIsMetAndRewarded()
        {
            Game.Start(Level.SceneName);
            CharacterInstanceComponent tommath = Citizen("Tommath");
            CharacterObjectivesComponent requests = tommath.GetComponent<CharacterObjectivesComponent>();

            // After 3.2 hours Tommath has ReadTheNotices as his request.
            Play.Lines("hours 3.2");
            Assert.Equal("ReadTheNotices", requests.CurrentlyAvailableObjective.name);
            string card = CardOf("Tommath");
            // The balloon on his card opens the request panel, and Accept takes the request on.
            Play.Lines("click " + card + "/Request/Balloon", "click " + card + "/RequestPanel/Accept");
            Assert.True(requests.AcceptedCurrentObjective);

            // Three hours at the notice board fulfil it: the request is cleared, the reward buff
            // and message appear, and the nap spot build is unlocked.
            Play.Lines("left " + tommath.name, "right NoticeBoard", "hours 3");
            Assert.Equal(1, requests.NumFullfilledObjectives);
            Assert.Null(requests.CurrentlyAvailableObjective);
            Assert.True(tommath.GetComponent<BuffComponent>().HasBuff(GlobalGameData.Tuning.RequestFulfilledBuff));
            Assert.Contains(Services.Town.GetMessages(), m => m.LocalizedText == "Tommath is happy: Read the notices");
            Assert.True(GlobalGameData.Instance.CharactersData.IsUnlocked("Tuning/Abilities/BuildNapSpot"));
        }

        // The path of a citizen's card in the citizens list, as `screen` shows it.
        private static string CardOf(string name)
        {
            // PathOf returns the path before the text marker, so a line "P/Name  [text] Bram"
            // gives "P/Name", and cutting at the last "/Name" leaves P.
            string path = PathOf("/Name  [text] " + name);
            return path.Substring(0, path.LastIndexOf("/Name"));
        }

        // A right click on a citizen: a single order is given at once, several open the menu where the player clicks the one named.
        private static void Order(string target, string entry)
        {
            Play.Output = new System.IO.StringWriter();
            Play.Lines("right " + target, "screen");
            // Only interaction menu lines that end with the named button are considered, and the
            // first one is taken.
            string item = Play.Output.ToString().Split('\n').Select(l => l.Trim()).FirstOrDefault(l => l.Contains("InteractionMenu") && l.EndsWith("[button] " + entry));
            Play.Output = System.Console.Out;
            // No match means the right click already gave a single order and no menu opened. A
            // menu that lacks the entry also ends here, and nothing is clicked.
            if (item != null)
            {
                Play.Lines("click " + item.Substring(0, item.IndexOf("  [")));
            }
        }

        // The path `screen` shows for the first object that ends with what is shown (after the given input lines).
        private static string PathOf(string shown, params string[] lines)
        {
            Play.Output = new System.IO.StringWriter();
            // "screen" is added after the given lines, so the dump shows the state they leave.
            // First throws if no line ends with the text.
            Play.Lines(lines.Append("screen").ToArray());
            string line = Play.Output.ToString().Split('\n').Select(l => l.Trim()).First(l => l.EndsWith(shown));
            Play.Output = System.Console.Out;
            // The path is everything before the first "  [", where the host's kind marker begins.
            return line.Substring(0, line.IndexOf("  ["));
        }

        // The notice board's hire ability: its dialog offers the Architect first, for gold.
        private static CharacterInstanceComponent HireAnArchitect()
        {
            int gold = Services.InventoryManager.GetCount(InventoryItemType.GOLD);
            // Selects the notice board, clicks its Hire button, and accepts the dialog's first
            // offer. That hire costs 20 gold and brings Bram.
            Play.Lines("hours 0.2", "click " + PathOf("[button] Hire", "left NoticeBoard"), "click SelectItemDialog(Clone)/ACCEPT");
            Assert.Equal(gold - 20, Services.InventoryManager.GetCount(InventoryItemType.GOLD));
            return Citizen("Bram");
        }

        private static CharacterInstanceComponent Citizen(string name)
        {
            return Seen.Citizen(name).GetComponent<CharacterInstanceComponent>();
        }

        private static IEnumerable<AbilityAssetDefinition> LearnedTownAbilities()
        {
            // When the town has no decoration abilities, GetAbilities' null becomes an empty
            // sequence; only those learned, checked with a null argument, are kept.
            return (Services.Town.GetAbilities((int)InBuildState.BuildCategory.Decoration) ?? Enumerable.Empty<AbilityAssetDefinition>())
                .Where(a => a.HasBeenLearned(null)).Cast<AbilityAssetDefinition>();
        }
    }
}
