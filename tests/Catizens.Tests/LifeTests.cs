// The citizens' life (J13-J19) through the host's Meadow: eating, sleeping, buffs and moods, traits, social life, gifts, equipment.
using System.Collections.Generic;
using System.IO;
using Assets.Scripts.Components;
using Assets.Scripts.Components.HistoryTracker;
using Assets.Scripts.Components.Motives;
using Assets.Scripts.Components.Postures;
using Assets.Scripts.Interactions.AssetDefinitions;
using Assets.Scripts.Components.Relationships;
using Assets.Scripts.Components.Stats;
using Assets.Scripts.Components.Trait;
using Assets.Scripts.UI.StateMachine;
using Assets.Scripts.Service;
using Catizens.Host;
using UnityEngine;
using Xunit;
using static Catizens.Tests.Seen;

namespace Catizens.Tests
{
    /// <summary>
    /// Each test starts the host's level, chooses citizens and targets with left and right clicks,
    /// and picks entries from the menus the screen dump shows. Game hours then pass, and the
    /// motives, buffs, relationships and town messages are checked.
    /// </summary>
    public class LifeTests
    {
        public LifeTests()
        {
            Fresh.Player();
        }

        // A citizen's name as the town prints it and the mouse finds it (name and id).
        private static string Name(string name)
        {
            return Citizen(name).name;
        }

        private static bool HasBuff(GameObject citizen, string name)
        {
            // Buffs are matched by their definition's asset name, not by any localized caption;
            // the first match returns true.
            foreach (Assets.Scripts.Components.Buff.BuffInstance buff in citizen.GetComponent<BuffComponent>().Buffs)
            {
                if (buff.Definition.name == name)
                {
                    return true;
                }
            }
            return false;
        }

        // A click on the button the screen shows with the given caption.
        private static void Click(string caption)
        {
            // The whole screen is dumped, and each line is searched for a button whose caption
            // matches exactly.
            string screen = Screen("screen");
            foreach (string line in screen.Split('\n'))
            {
                // An index above zero also requires a path in front of the button marker.
                int at = line.IndexOf("  [button] " + caption);
                // 11 is the length of "  [button] " (two spaces, eight characters of "[button]",
                // one space), so rest is whatever follows the caption.
                string rest = at > 0 ? line.Substring(at + 11 + caption.Length).TrimEnd() : null;
                // A button matches only if nothing follows the caption, or a " | " follows it. For
                // example, Click("Eat") skips "P  [button] Eat...", because rest is "...".
                // Disabled buttons never match, since their marker differs.
                if (rest == "" || rest != null && rest.StartsWith(" | "))
                {
                    // The click goes to the path, which is everything before the button marker.
                    Play.Lines("click " + line.Substring(0, at).Trim());
                    return;
                }
            }
            Assert.Fail("no button " + caption + " on the screen:\n" + screen);
        }

        private static int Relationship(GameObject a, GameObject b)
        {
            // The value a holds toward b is looked up by b's description GuidId; J17 checks that
            // it matches b's value toward a.
            return a.GetComponent<CharacterInstanceComponent>().Relationships.GetRelationshipValue(b.GetComponent<CharacterInstanceComponent>().Description.GuidId);
        }

        [Fact]
        public void J13_CitizensEatFoodFromStorageAndTheSameFoodGetsBoring()
        {
            Game.Start(Level.SceneName);
            int berries = Services.InventoryManager.GetCount(Content.Berries);
            GameObject leandra = Citizen("Leandra");
            Play.Lines("hours 0.2", "left " + Name("Leandra"));
            // Three meals of the same food from the chest, two hours apart, are enough for the
            // Boring Diet buff.
            for (int i = 0; i < 3; i++)
            {
                Play.Lines("right StorageChest");
                Click("Eat...");
                Click("Berries");
                Click("Eat");
                Play.Lines("hours 2");
            }

            // The check is at most berries - 3, not exactly that, because other citizens may take
            // berries from storage while this runs.
            Assert.True(Services.InventoryManager.GetCount(Content.Berries) <= berries - 3);
            Assert.True(HasBuff(leandra, "Boring Diet"));
            Assert.True(leandra.GetComponent<MotiveComponent>().GetMotiveData(Motive.FOOD).Value > 80f);

            Play.Lines("hours 6");

            // Tommath was never ordered to eat, so a food history for him shows he ate on his own
            // during the six hours.
            Assert.NotEmpty(Citizen("Tommath").GetComponent<HistoryTrackerComponent>().GetHistory(HistoryType.Food));
        }

        [Fact]
        public void J14_ACitizenSleepsByTheCampfireAndFeelsItAndAnotherGoesHome()
        {
            Game.Start(Level.SceneName, () => BuildingTests.BuiltHouse("House", 4f, 18f));
            Play.Lines("hours 0.2", "left " + Name("Leandra"), "right Campfire");
            GameObject leandra = Citizen("Leandra");
            InteractionQueueComponent queue = leandra.GetComponent<InteractionQueueComponent>();
            // Quarter hours pass, at most 20 of them (5 game hours), until the running interaction
            // is sleeping by the campfire. The null-conditional lets the loop go on while nothing
            // is running.
            for (int i = 0; i < 20 && !(queue.RunningInteraction?.Definition is SleepNextToCampFire); i++)
            {
                Play.Lines("hours 0.25");
            }
            // Energy is read once she is asleep, so the next 0.2 hour must raise it.
            float energy = leandra.GetComponent<MotiveComponent>().GetMotiveData(Motive.ENERGY).Value;

            Play.Lines("hours 0.2");

            Assert.Equal(PostureType.LYING_IN_BED, leandra.GetComponent<PostureComponent>().CurrentPostureType);
            Assert.True(leandra.GetComponent<MotiveComponent>().GetMotiveData(Motive.ENERGY).Value > energy);

            Play.Lines("hours 4");

            Assert.True(HasBuff(leandra, "Slept On The Ground"));

            // Tommath, sent home by the player while his request listens to his interactions' success.
            Play.Lines("left House", "click ObjectDetails/Abilities/AbilityButton(Clone)", "click Content/CitizenRow(Clone)", "click Content/CitizenRow(Clone)[2]", "click ACCEPT");
            GameObject tommath = Citizen("Tommath");
            Assert.NotNull(tommath.GetComponent<CharacterObjectivesComponent>().CurrentlyAvailableObjective);
            Vector3 at = Vector3.zero;
            // Whatever Errors reports for this block must be empty, so the walk home has to run
            // without errors.
            string errors = Errors(() =>
            {
                // The mouse finds him once nothing stands between him and the camera.
                InteractionQueueComponent his = tommath.GetComponent<InteractionQueueComponent>();
                bool started = false;
                // Up to 60 steps of 0.05 hour (3 game hours): the loop ends once GoHome has been
                // seen to start and has then left his queue.
                for (int i = 0; i < 60 && !(started && !his.HasInteractionWithDefinitionOfType(typeof(GoHome))); i++)
                {
                    // Until GoHome is queued, he is selected and right-clicked on himself at every
                    // step, because the mouse finds him only once nothing is in the way.
                    if (!started && !his.HasInteractionWithDefinitionOfType(typeof(GoHome)))
                    {
                        Play.Lines("left " + Name("Tommath"), "right " + Name("Tommath"));
                    }
                    // The flag is kept once set, so a GoHome that ends can't be mistaken for one
                    // not yet started.
                    started |= his.HasInteractionWithDefinitionOfType(typeof(GoHome));
                    Play.Lines("hours 0.05");
                }
                // His position is taken right when GoHome ends, before more time can move him; it
                // must be within 1 unit of the house's main entrance slot.
                at = tommath.transform.position;
                Play.Lines("hours 0.1");
            });

            Assert.Equal("", errors);
            GameObject house = GameObject.Find("House");
            Assert.True(Vector3.Distance(house.GetComponent<SlotComponent>().GetSlotWorldPosition(house.GetComponent<BuildingComponent>().MainEntranceSlot), at) < 1f);
        }

        [Fact]
        public void J15_ATeasedCitizenWhoseMoodStaysLowDesertsTheTown()
        {
            Game.Start(Level.SceneName);
            // Leandra meets Tommath first, so Tease is offered on him afterwards.
            Play.Lines("hours 0.2", "left " + Name("Leandra"), "right " + Name("Tommath"), "hours 1");
            GameObject tommath = Citizen("Tommath");
            for (int i = 0; i < 3; i++)
            {
                Play.Lines("right " + Name("Tommath"));
                Click("Tease");
                Play.Lines("hours 1");
            }

            // Three teases an hour apart stack the Teased buff three times and bring his mood to
            // ReallyBad.
            Assert.Equal(3, tommath.GetComponent<BuffComponent>().GetBuffStacks(Content.Teased));
            Assert.Equal(MoodTuning.MoodName.ReallyBad, tommath.GetComponent<MoodTrackerComponent>().CurrentMoodName);

            // After four more hours in that mood he is gone from the town, and a message says so.
            Play.Lines("hours 4");

            Assert.Null(Citizen("Tommath"));
            Assert.Contains(Services.Town.GetMessages(), m => m.LocalizedText == "Tommath packed their bags and left town");
        }

        [Fact]
        public void J16_TraitsApplyAndACitizenLearnsOneFromItsBestFriend()
        {
            Game.Start(Level.SceneName);
            Play.Lines("hours 0.2");
            GameObject leandra = Citizen("Leandra");
            GameObject tommath = Citizen("Tommath");
            // At the start Leandra has Domestic as her only trait; the checks after it show
            // Tommath with the Outgoing buff and the Domestic hay pile offered among the
            // decorations.
            Assert.Equal(new[] { TraitType.Domestic }, leandra.GetComponent<CharacterInstanceComponent>().Traits.GetAllTraits());
            Assert.True(HasBuff(tommath, "Outgoing"));
            Assert.Contains(Services.Town.GetBuildAbilities(InBuildState.BuildCategory.Decoration), a => a.PlacedItemCatalog == Content.HayPile);

            Play.Lines("left " + Name("Leandra"), "right " + Name("Tommath"), "hours 1");
            // There is no cap on how many times this loops: it chats hour after hour until the
            // relationship type is Best_Friend.
            while (RelationshipComponent.GetRelationshipType(leandra, tommath) != RelationshipTuning.RelationshipType.Best_Friend)
            {
                Play.Lines("right " + Name("Tommath"));
                Click("Chat");
                Play.Lines("hours 1");
            }
            Play.Lines("right " + Name("Tommath"));
            Click("Learn Socialite");
            Play.Lines("hours 1");
            // Learning a trait asks which one to give up. Choosing Domestic leaves Socialite as
            // her only trait, and she gains the Outgoing buff that Tommath has.
            Click("Domestic");
            Click("OK");
            Play.Lines("hours 1");

            Assert.Equal(new[] { TraitType.Socialite }, leandra.GetComponent<CharacterInstanceComponent>().Traits.GetAllTraits());
            Assert.True(HasBuff(leandra, "Outgoing"));
        }

        [Fact]
        public void J17_CitizensGetToKnowEachOtherAndChat()
        {
            Game.Start(Level.SceneName);
            Play.Lines("hours 1");
            GameObject leandra = Citizen("Leandra");
            GameObject tommath = Citizen("Tommath");
            // An hour after the start the two have already met, and this is the relationship value
            // from that meeting.
            int met = Relationship(leandra, tommath);
            Assert.True(RelationshipComponent.HasMet(leandra, tommath, out _));

            Play.Lines("left " + Name("Leandra"), "right " + Name("Tommath"));
            Click("Chat");
            Play.Lines("hours 2", "click ShowRelationships");

            Assert.True(Relationship(leandra, tommath) > met);
            // A chat raises the relationship, and both sides hold the same value afterwards.
            Assert.Equal(Relationship(leandra, tommath), Relationship(tommath, leandra));
            string type = RelationshipComponent.GetRelationshipTuning(leandra, tommath).Name.GetLocalizedString();
            // The first character button in the relationships panel must show the relationship
            // type under its localized name.
            Assert.Contains("Relationships/CharacterButton_0/Status  [text] " + type, Screen("screen"));
        }

        [Fact]
        public void J17_TheOtherSocialsAreOfferedWhenTheirTestsPassAndDoWhatTheyDo()
        {
            Game.Start(Level.SceneName);
            Play.Lines("hours 1");
            GameObject leandra = Citizen("Leandra");
            GameObject tommath = Citizen("Tommath");

            // Her trait's topic; once talked about, it waits for its cooldown.
            Play.Lines("left " + Name("Leandra"));
            Ask("Tommath", "Talk About Home Cooking");
            Play.Lines("hours 1");
            string menu = MenuOn("Tommath");
            // After it has been talked about, the trait's topic waits for its cooldown and is
            // missing from both pages of the menu.
            Assert.DoesNotContain("[button] Talk About Home Cooking", menu);
            Assert.Contains("[button] Fight", menu);
            Assert.Contains("[button] Get To Know", menu);
            Assert.Contains("[button] Give What You Carry", menu);
            // Apologize, Brag and Offer Advice are not offered yet, because their tests do not
            // pass before a fight or the Shallow trait.
            Assert.DoesNotContain("[button] Apologize", menu);
            Assert.DoesNotContain("[button] Brag", menu);
            Assert.DoesNotContain("[button] Offer Advice", menu);

            // A fight: both remember it and it hurts; the one who started it can apologize, and the memory goes.
            int liked = Relationship(tommath, leandra);
            Ask("Tommath", "Fight");
            Play.Lines("hours 1");
            Assert.True(HasBuff(leandra, "Recently Fought") && HasBuff(tommath, "Recently Fought"));
            // The fight lowers what Tommath thinks of Leandra. After her apology, neither of them
            // has the Recently Fought buff.
            Assert.True(Relationship(tommath, leandra) < liked);
            Assert.Contains(Services.Town.GetMessages(), m => m.LocalizedText == "Leandra started a fight with Tommath");
            Ask("Tommath", "Apologize");
            Play.Lines("hours 1");
            Assert.False(HasBuff(leandra, "Recently Fought") || HasBuff(tommath, "Recently Fought"));

            // A Shallow cat brags of being cleverer.
            leandra.GetComponent<CharacterInstanceComponent>().Traits.AddTrait(TraitType.Shallow);
            Ask("Tommath", "Brag");
            // At most 12 quarter hours (3 game hours) pass while waiting for the Bragged buff.
            for (int i = 0; i < 12 && !HasBuff(leandra, "Bragged"); i++)
            {
                Play.Lines("hours 0.25");
            }
            Assert.True(HasBuff(leandra, "Bragged"));
        }

        // What the menu on a citizen offers, page after page (it shows five at a time).
        private static string MenuOn(string citizen)
        {
            string menu = Screen("right " + Name(citizen), "screen");
            // Only a second page is fetched, through More, and its dump is added to the first.
            return menu.Contains("InteractionMenu(Clone)/More  [button]") ? menu + Screen("click InteractionMenu(Clone)/More", "screen") : menu;
        }

        // The selected citizen asks another for the social of the given caption, from whichever page of the menu shows it.
        private static void Ask(string citizen, string caption)
        {
            // The first page is checked loosely, with Contains. If the caption is not there, More
            // opens the second page, and Click then fails with the screen if the caption is still
            // missing.
            if (!Screen("right " + Name(citizen), "screen").Contains("[button] " + caption))
            {
                Play.Lines("click InteractionMenu(Clone)/More");
            }
            Click(caption);
        }

        [Fact]
        public void J18_ACitizenBuysAGiftThatTheReceiverOpensAndUses()
        {
            Game.Start(Level.SceneName);
            Play.Lines("wait 0.1", "left " + Name("Leandra"), "right GiftShop");
            // Before Leandra has met anyone, the gift shop offers no one to give to.
            Assert.Contains("[text] Leandra doesn't know anyone to give a gift to", Screen("screen"));

            // Right-clicking Tommath makes her meet him, so he is listed at the shop afterwards.
            Play.Lines("right " + Name("Tommath"), "hours 1");
            GameObject leandra = Citizen("Leandra");
            GameObject tommath = Citizen("Tommath");
            int gold = Services.InventoryManager.GetCount(InventoryItemType.GOLD);
            int liked = Relationship(tommath, leandra);

            Play.Lines("right GiftShop");
            Click("Tommath");
            Click("Buy for 20 gold");
            // Six hours let the gift be bought, given, opened and put on. Tommath then has an
            // accessory and thinks at least 20 better of Leandra.
            Play.Lines("hours 6");

            Assert.Equal(gold - 20, Services.InventoryManager.GetCount(InventoryItemType.GOLD));
            Assert.NotNull(tommath.GetComponent<EquipmentRendererComponent>().GetEquippedInSlot(EquipmentSlot.ACCESSORY));
            Assert.True(Relationship(tommath, leandra) >= liked + 20);

            // A second gift for Tommath, who already wears the only gift there is: no gift can be chosen, and no gold is taken.
            Play.Lines("left " + Name("Leandra"), "right GiftShop");
            Click("Tommath");
            Click("Buy for 20 gold");
            Play.Lines("hours 2");
            // Gold is still the amount after the first gift: the second purchase takes nothing.
            Assert.Equal(gold - 20, Services.InventoryManager.GetCount(InventoryItemType.GOLD));
        }

        [Fact]
        public void J19_ACitizenPutsOnACollarFromStorageAndTakesItOff()
        {
            Game.Start(Level.SceneName);
            GameObject leandra = Citizen("Leandra");
            StatisticComponent stats = leandra.GetComponent<CharacterInstanceComponent>().Stats;
            float luck = stats.GetStatValue(StatType.LUCK);

            Play.Lines("hours 0.2", "left " + Name("Leandra"), "right StorageChest");
            Click("Equip...");
            Click("Bell Collar");
            Click("Equip");
            Play.Lines("hours 2");

            // The collar adds 2 luck while worn. The chest's only collar has been taken, so none
            // is left in storage.
            Assert.Equal(luck + 2, stats.GetStatValue(StatType.LUCK));
            Assert.Equal(0, Services.InventoryManager.GetCount(Content.BellCollar));

            // Leandra is still selected, so the Unequip button is on her panel; taking the collar
            // off restores the old luck.
            Click("Unequip");
            Play.Lines("hours 3");

            Assert.Equal(luck, stats.GetStatValue(StatType.LUCK));
            Assert.Null(leandra.GetComponent<EquipmentRendererComponent>().GetEquippedInSlot(EquipmentSlot.ACCESSORY));
        }
    }
}
