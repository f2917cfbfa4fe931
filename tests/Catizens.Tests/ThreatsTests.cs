// Threats and the world (J43-J48) through the host: fights, night raids, weather, time and speed, the fog of war.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Assets.Scripts.Components;
using Assets.Scripts.Components.CharacterDescription;
using Assets.Scripts.Components.Combat;
using Assets.Scripts.Components.Motives;
using Assets.Scripts.Components.Postures;
using Assets.Scripts.Components.Scenarios;
using Assets.Scripts.Components.Stats;
using Assets.Scripts.Components.Tuning;
using Assets.Scripts.Interactions;
using Assets.Scripts.Interactions.AssetDefinitions;
using Assets.Scripts.Service;
using Assets.Scripts.UI.Widgets.Objectives;
using Catizens.Host;
using UnityEngine;
using Xunit;
using static Assets.Scripts.Service.FactionManager;
using static Catizens.Tests.Seen;

namespace Catizens.Tests
{
    public class ThreatsTests
    {
        public ThreatsTests()
        {
            Fresh.Player();
            Game.Start(Level.SceneName);
        }

        private static IEnumerable<GameObject> Hostiles()
        {
            return Services.CharacterManager.GetAllCharacters().Where(c => Services.Factions.GetFaction(c) != FactionType.PLAYER).ToList();
        }

        private static float Need(GameObject character, Motive motive)
        {
            return character.GetComponent<MotiveComponent>().GetMotiveValue(motive, 0f);
        }

        // The night's visitors come, the Knight fights them on his own (health goes down); in the fight the player has him use his
        // Power Strike from the ability bar.
        [Fact]
        public void J43_FightersFightHostiles()
        {
            GameObject knight = Citizen("Tommath");
            StringWriter screen = new StringWriter();
            Play.Output = screen;
            Play.Lines("left Tommath(3)", "key Ctrl+Alpha1", "key F3", "hours 15", "key F1", "key Alpha1");
            for (int step = 0; step < 80 && !screen.ToString().Contains("[button] Power Strike"); step++)
            {
                Play.Lines("hours 0.1", "screen");
            }
            Assert.True(Services.Combat.IsInCombat(knight));

            Play.Lines("click Abilities/AbilityButton(Clone)");
            Assert.True(knight.GetComponent<InteractionQueueComponent>().HasInteractionWithDefinitionOfType(typeof(Combat_SpecialAttack)));
            // Raiders hit while they run home with their loot leave the level: look at the hostiles as the hour goes.
            float lowest = 15f;
            for (int step = 0; step < 10; step++)
            {
                Play.Lines("hours 0.1");
                lowest = Hostiles().Select(hostile => Need(hostile, Motive.HEALTH)).Append(lowest).Min();
            }
            Assert.True(lowest <= 12f);
        }

        // The player has the Knight guard a spot by the storage (his Guard ability, then the ground); the night's raiders break his
        // guard off for a fight, and once it is over he takes his Guard up again.
        [Fact]
        public void J43_TheKnightTakesUpHisGuardAgainAfterTheFight()
        {
            GameObject knight = Citizen("Tommath");
            InteractionQueueComponent queue = knight.GetComponent<InteractionQueueComponent>();
            Play.Lines("key F3", "hours 12.5", "left Tommath(3)", "click Abilities/AbilityButton(Clone)[2]", "left 8 -6", "hours 0.5");
            Assert.Equal("Guard", queue.CurrentVisibleInteraction.GetLocalizedName());
            for (int step = 0; step < 60 && !Services.Combat.IsInCombat(knight); step++)
            {
                Play.Lines("hours 0.1");
            }
            Assert.True(Services.Combat.IsInCombat(knight));
            for (int step = 0; step < 120 && (Services.Combat.IsInCombat(knight) || queue.CurrentVisibleInteraction?.GetLocalizedName() != "Guard"); step++)
            {
                Play.Lines("hours 0.1");
            }
            Assert.Equal("Guard", queue.CurrentVisibleInteraction.GetLocalizedName());
        }

        // A cat at no health is knocked out and loses a life; out of lives it dies: the death message, and for the main character
        // the game is over (its dialog shows and the game pauses).
        [Fact]
        public void MainCharacterOutOfLivesDiesAndTheGameIsOver()
        {
            StringWriter screen = new StringWriter();
            Play.Output = screen;
            GameObject leandra = Citizen("Leandra");
            StatData lives = leandra.GetComponent<CharacterInstanceComponent>().Stats.GetStatData(StatType.LIVES);
            lives.AddStaticChange(1 - lives.Value);
            leandra.GetComponent<MotiveComponent>().GetMotiveData(Motive.HEALTH).SetValue(0f);
            Play.Lines("hours 1", "screen");

            Assert.True(leandra.GetComponent<CharacterInstanceComponent>().HasFlag(SimpleCharacterDescription.CharacterFlags.DEAD));
            Assert.Contains(Services.Town.GetMessages(), m => m.LocalizedText == "Leandra has died");
            Assert.Contains("ConfirmDialog(Clone)/Description  [text] Leandra has died. The town cannot go on without them.", screen.ToString());
            Assert.Equal(DateTimeService.GameSpeed.Paused, Services.DateTime.CurrentGameSpeed);
        }

        // A cat at no health is knocked out; another cat revives it (the player's right-click), and it gets up and walks where the
        // player sends it.
        [Fact]
        public void J43_ARevivedCatGetsUpAndWalks()
        {
            GameObject tommath = Citizen("Tommath");
            tommath.GetComponent<MotiveComponent>().GetMotiveData(Motive.HEALTH).SetValue(0f);
            Play.Lines("hours 0.2");
            Assert.Equal(PostureType.DYING_ON_GROUND, tommath.GetComponent<PostureComponent>().CurrentPostureType);

            Play.Lines("left Leandra(2)", "right Tommath(3)", "hours 3", "left Tommath(3)", "right -6 10");
            Vector3 spot = new Vector3(-6f, tommath.transform.position.y, 10f);
            for (int step = 0; step < 30 && Vector3.Distance(tommath.transform.position, spot) > 1.5f; step++)
            {
                Play.Lines("hours 0.1");
            }
            Assert.True(Vector3.Distance(tommath.transform.position, spot) <= 1.5f);
        }

        // At night raiders come out of the fog, steal from the storage (the town's message says so) and leave with it.
        [Fact]
        public void J44_RaidersStealAtNight()
        {
            int stock = Stock();
            Play.Lines("key F3", "hours 14.5");
            Assert.Equal(2, Hostiles().Count());
            Assert.All(Hostiles(), raider => Assert.Equal(FactionType.GOBLINS, Services.Factions.GetFaction(raider)));

            Play.Lines("hours 6");
            Assert.True(Stock() < stock);
            Assert.Contains(Services.Town.GetMessages(), m => m.LocalizedText.Contains("stealing from the town's storage"));
            Assert.DoesNotContain(Hostiles(), hostile => Services.Factions.GetFaction(hostile) == FactionType.GOBLINS);
        }

        // The raiders struck down while the first picks up what he took from the storage: it stays in the storage.
        [Fact]
        public void J44_RaidersStruckDownAtTheStorageLeaveTheLootThere()
        {
            Play.Lines("key F3", "hours 15");
            int stock = Stock();
            for (int i = 0; i < 2000 && (Stock() == stock || !Hostiles().Any(h => h.GetComponent<InteractionQueueComponent>().RunningInteraction?.GetLocalizedName() == "Steal")); i++)
            {
                stock = Stock();
                Play.Lines("wait 0.05");
            }
            Assert.DoesNotContain(Hostiles(), CarryPosture.IsCarryingAnything);

            foreach (GameObject raider in Hostiles().Where(h => Services.Factions.GetFaction(h) == FactionType.GOBLINS))
            {
                raider.GetComponent<MotiveComponent>().GetMotiveData(Motive.HEALTH).SetValue(0f);
            }
            Play.Lines("wait 3");
            Assert.Equal(stock, Stock());
        }

        private static int Stock()
        {
            return Services.InventoryManager.GetCount(InventoryItemType.FOOD) + Services.InventoryManager.GetCount(InventoryItemType.WOOD)
                + Services.InventoryManager.GetCount(InventoryItemType.STONE);
        }

        // The witch's hut starts her story when the level loads: the player talks to her, she asks for wood, and her request is
        // a quest objective.
        [Fact]
        public void J45_TalkToTheWitch()
        {
            StringWriter screen = new StringWriter();
            Play.Output = screen;
            Play.Lines("hours 0.5", "right WitchHut", "screen");
            Assert.Contains("CharacterSpeechDialog(Clone)/Speech  [text] Welcome, little cats. I am the witch of this meadow.", screen.ToString());
            Play.Lines("click CharacterSpeechDialog(Clone)/ACCEPT", "wait 1", "click CharacterSpeechDialog(Clone)/ACCEPT", "wait 1", "screen");
            Assert.Contains("Speech  [text] Bring me 25 wood for my cauldron's fire, and I will pay you well.", screen.ToString());
            Assert.Null(Services.Objectives.GetQuestObjectives());

            Play.Lines("click CharacterSpeechDialog(Clone)/ACCEPT", "wait 1");
            IObjectiveOwner quest = Assert.Single(Services.Objectives.GetQuestObjectives());
            Assert.Equal("Bring the witch 25 wood", quest.CurrentlyAvailableObjective.GetLocalizedName());

            // Met by gathering: two cats fell trees of the grove; once the wood is in, she asks for it and pays.
            int gold = Services.InventoryManager.GetCount(Content.Gold);
            Play.Lines("left Leandra(2)", "right -3 -11", "left Tommath(3)", "right 2 -12");
            for (int i = 0; i < 16 && !screen.ToString().Contains("You have the wood!"); i++)
            {
                Play.Lines("hours 0.5", "screen");
            }
            Play.Lines("click CharacterSpeechDialog(Clone)/ACCEPT", "wait 1", "click CharacterSpeechDialog(Clone)/ACCEPT", "wait 1");
            Assert.Equal(gold + 50, Services.InventoryManager.GetCount(Content.Gold));
        }

        // Cats ordered to lay siege to the witch's hut batter it down (a cat not ordered leaves it be); it drops its wood, and the
        // witch rises undead in a forced rain: her last speech.
        [Fact]
        public void J45_TheWitchsHutFallsToASiege()
        {
            GameObject hut = Object.FindObjectsOfType<CatalogReferenceComponent>().First(c => c.CatalogInfo == Content.WitchHut).gameObject;
            MotiveIntensityPair health = hut.GetComponent<MotiveComponent>().GetMotiveData(Motive.HEALTH);
            float start = health.Value;
            string screen = Screen("hours 0.3");
            bool leandraAttacked = false, battered = false;
            for (int i = 0; i < 20 && hut != null; i++)
            {
                screen += Screen("left Tommath(3)", "right WitchHut", "click InteractionMenu(Clone)/Item1", "hours 0.2", "screen");
                leandraAttacked |= Citizen("Leandra").GetComponent<InteractionQueueComponent>().CurrentVisibleInteraction?.Definition.name == "Lay Siege";
                battered |= hut != null && health.Value < start;
            }

            Assert.True(battered);
            Assert.True(hut == null);
            Assert.False(leandraAttacked);
            Assert.Contains("CharacterSpeechDialog(Clone)/Speech  [text] You will regret this!", screen);
            Assert.Equal(WeatherDefinition.WeatherTypes.Rain, Services.Weather.CurrentWeatherType);
            Assert.Equal(FactionType.UNDEAD, Services.CharacterManager.GetAllCharacters().Select(c => c.GetComponent<CharacterInstanceComponent>().Description)
                .First(d => d.FullName == "Morwen").Faction);
            Assert.Contains(Object.FindObjectsOfType<CatalogReferenceComponent>(), c => c.CatalogInfo == Content.Wood);
        }

        // On the riverbank the raiders' envoy, started from the debug console, has come to the town.
        private static GameObject Envoy()
        {
            Game.Start(Level.SecondLevelName);
            Play.Lines("key BackQuote", "type startScenario PeaceEnvoy", "key BackQuote", "hours 3");
            return Citizen("Parley");
        }

        // The envoy's offer accepted, the first cat negotiates until the envoy agrees to a truce.
        private static void NegotiateUntilTruce()
        {
            Play.Lines("click ConfirmDialog(Clone)/ACCEPT", "wait 1", "click BlockingDialogContainer/CitizensList/Cards/CitizenCard(Clone)");
            string screen = "";
            for (int i = 0; i < 12 && !screen.Contains("Our chief agrees to a truce."); i++)
            {
                screen = Screen("hours 0.25", "screen");
            }
        }

        // On the riverbank the raiders may send an envoy instead of a raid (started here from the debug console): the player right-clicks
        // him and picks a cat to negotiate; agreed, he asks for wood, and once it is in the raids end and the raiders are friends.
        [Fact]
        public void J45_TheRaidersEnvoyMakesPeace()
        {
            GameObject envoy = Envoy();
            Assert.Equal(FactionType.NEUTRAL, Services.Factions.GetFaction(envoy));
            string screen = Screen("right " + envoy.name, "wait 1", "screen");
            Assert.Contains("ConfirmDialog(Clone)/Description  [text] An envoy of the raiders has come to talk peace. Send a cat to negotiate?", screen);

            NegotiateUntilTruce();
            screen = Screen("click CharacterSpeechDialog(Clone)/ACCEPT", "wait 1", "screen");
            Assert.Contains("Requests/CharacterObjectiveListItem(Clone)  [button] Parley: Bring the envoy 25 wood (20/25)", screen);

            Play.Lines("click CharacterSpeechDialog(Clone)/ACCEPT", "wait 1", "left Leandra(2)", "right -1 -9", "left Tommath(3)", "right 2 -12");
            for (int i = 0; i < 24 && !screen.Contains("No more raids."); i++)
            {
                screen = Screen("hours 0.5", "screen");
            }
            Assert.Contains("CharacterSpeechDialog(Clone)/Speech  [text] The wood is ours, the peace is yours. No more raids.", screen);
            Assert.Equal(LevelEventScheduler.Status.Ended, GameObject.Find("Raiders").GetComponent<LevelAttackScheduler>().CurrentStatus);
            Assert.Equal(FactionReaction.FRIENDLY, Services.Factions.GetFactionReaction(FactionType.PLAYER, FactionType.GOBLINS));
        }

        // Left without the wood he asked for, the envoy goes: there is no peace, and the raiders come again in the next nights.
        [Fact]
        public void J45_TheRaidsComeAgainWhenTheEnvoyGetsNoWood()
        {
            Play.Lines("right " + Envoy().name, "wait 1");
            NegotiateUntilTruce();
            string screen = "";
            Play.Lines("click CharacterSpeechDialog(Clone)/ACCEPT", "wait 1", "click CharacterSpeechDialog(Clone)/ACCEPT", "wait 1");
            for (int i = 0; i < 30 && !screen.Contains("Then there is no peace."); i++)
            {
                screen = Screen("hours 1", "screen");
            }
            Assert.Contains("CharacterSpeechDialog(Clone)/Speech  [text] Then there is no peace.", screen);

            Play.Lines("click CharacterSpeechDialog(Clone)/ACCEPT");
            bool raided = false;
            for (int i = 0; i < 72 && !raided; i++)
            {
                Play.Lines("hours 1");
                raided = Hostiles().Any(c => Services.Factions.GetFaction(c) == FactionType.GOBLINS);
            }
            Assert.True(raided);
        }

        // The envoy killed while the town gathers his wood: the talks are over, he says so in his last dialog, and the raids go on.
        [Fact]
        public void J45_AKilledEnvoyEndsThePeaceTalks()
        {
            GameObject envoy = Envoy();
            Play.Lines("right " + envoy.name, "wait 1");
            NegotiateUntilTruce();
            Play.Lines("click CharacterSpeechDialog(Clone)/ACCEPT", "wait 1", "click CharacterSpeechDialog(Clone)/ACCEPT", "wait 1");
            envoy.GetComponent<MotiveComponent>().GetMotiveData(Motive.HEALTH).SetValue(0f);
            string screen = "";
            for (int i = 0; i < 12 && !screen.Contains("You attacked an envoy!"); i++)
            {
                screen = Screen("hours 0.5", "screen");
            }
            Assert.Contains("CharacterSpeechDialog(Clone)/Speech  [text] You attacked an envoy! There will be no peace.", screen);
            Assert.Equal(LevelEventScheduler.Status.Active, GameObject.Find("Raiders").GetComponent<LevelAttackScheduler>().CurrentStatus);
        }

        // Catmas on the riverbank: at two in the afternoon, once the town has a house, a reveler comes to the town's house. Talked to, he gives the town the
        // festive tree to build; the cats build it and decorate it, he thanks them and snow falls.
        [Fact]
        public void J45_CatmasComesWithItsTreeAndSnow()
        {
            Game.Start(Level.SecondLevelName);
            Play.Lines("click Build", "click BuildingList/Rows/BuildItemRow(Clone)", "click BuildButton", "left 2 -3", "click Close", "key F3", "hours 7.5");
            GameObject reveler = Citizen("Claws");
            string screen = Screen("key F1", "right " + reveler.name, "wait 1", "screen");
            Assert.Contains("CharacterSpeechDialog(Clone)/Speech  [text] Merry Catmas! Every town should have a festive tree.", screen);

            screen = Screen("click CharacterSpeechDialog(Clone)/ACCEPT", "wait 3", "click CharacterSpeechDialog(Clone)/ACCEPT", "wait 1", "click Build", "screen");
            Assert.Contains("BuildingList/Rows/BuildItemRow(Clone)[2]  [button] Festive Tree | Put up a festive tree", screen);
            Play.Lines("click BuildingList/Rows/BuildItemRow(Clone)[2]", "click BuildButton", "left -1 6", "click Close", "key F3");
            for (int i = 0; i < 30 && !screen.Contains("Now hang ornaments on it."); i++)
            {
                screen = Screen("hours 0.5", "screen");
            }
            Play.Lines("click CharacterSpeechDialog(Clone)/ACCEPT", "left FestiveTree(Clone)", "click ObjectDetails/Abilities/AbilityButton(Clone)",
                "left Leandra(2)", "right FestiveTree(Clone)", "left Tommath(3)", "right FestiveTree(Clone)");
            for (int i = 0; i < 30 && !screen.Contains("Let it snow."); i++)
            {
                screen = Screen("hours 0.5", "screen");
            }
            Assert.Contains("CharacterSpeechDialog(Clone)/Speech  [text] What a festive town! Let it snow.", screen);
            Play.Lines("click CharacterSpeechDialog(Clone)/ACCEPT", "hours 0.5");
            Assert.Equal(WeatherDefinition.WeatherTypes.Snow, Services.Weather.CurrentWeatherType);
        }

        // The weather changes on its alarm; rain or snow soaks or chills the cats, who go to the shelter.
        [Fact]
        public void J46_WeatherChangesAndCatsTakeShelter()
        {
            HashSet<WeatherDefinition.WeatherTypes> seen = new HashSet<WeatherDefinition.WeatherTypes> { Services.Weather.CurrentWeatherType };
            float lowest = 100f;
            bool sheltered = false;
            Play.Lines("key F3");
            for (int hour = 0; hour < 20 && !sheltered; hour++)
            {
                Play.Lines("hours 1");
                seen.Add(Services.Weather.CurrentWeatherType);
                foreach (GameObject cat in new[] { Citizen("Leandra"), Citizen("Tommath") })
                {
                    lowest = Mathf.Min(lowest, Need(cat, Motive.DRYNESS), Need(cat, Motive.TEMPERATURE));
                    Interaction doing = cat.GetComponent<InteractionQueueComponent>().CurrentVisibleInteraction;
                    sheltered |= doing != null && doing.Definition.name == "Take Shelter";
                }
            }

            Assert.True(seen.Count > 1);
            Assert.True(lowest < 60f);
            Assert.True(sheltered);
        }

        // The time widget's buttons and the hotkeys pause, play and change the speed; day turns to night, and a new day comes.
        [Fact]
        public void J47_TimeAndSpeed()
        {
            StringWriter screen = new StringWriter();
            Play.Output = screen;
            Play.Lines("key F3");
            Assert.Equal(DateTimeService.GameSpeed.Fastest, Services.DateTime.CurrentGameSpeed);
            Assert.Equal(4f, Time.timeScale);
            Play.Lines("key Space", "screen");
            Assert.Equal(DateTimeService.GameSpeed.Paused, Services.DateTime.CurrentGameSpeed);
            Assert.Contains("TimeWidget/Paused  [image] Paused", screen.ToString());
            Play.Lines("click TimeWidget/Slow");
            Assert.Equal(DateTimeService.GameSpeed.Custom, Services.DateTime.CurrentGameSpeed);
            Play.Lines("key Space", "key Space");
            Assert.Equal(DateTimeService.GameSpeed.Custom, Services.DateTime.CurrentGameSpeed);

            Play.Lines("key F3", "hours 15", "screen");
            Assert.False(Services.DateTime.IsDayTime());
            Assert.Contains("TimeWidget/SunMoon  [image] Moon", screen.ToString());
            Play.Lines("hours 2");
            Assert.Equal(1, Services.DateTime.Days);

            // The escape menu pauses while open and gives back the speed the player chose, paused included.
            Play.Lines("key Escape", "click EscapeMenu/Resume");
            Assert.Equal(DateTimeService.GameSpeed.Fastest, Services.DateTime.CurrentGameSpeed);
            Play.Lines("click TimeWidget/Pause", "key Escape", "key Escape");
            Assert.Equal(DateTimeService.GameSpeed.Paused, Services.DateTime.CurrentGameSpeed);
        }

        // A cat sent out reveals the fog where it goes; what was in complete fog becomes something the cats do on their own; the fog is
        // saved with the level and restored on load.
        [Fact]
        public void J48_CitizensRevealTheFog()
        {
            GameObject rock = Object.FindObjectsOfType<CatalogReferenceComponent>().First(c => c.CatalogInfo == Content.SunnyRock).gameObject;
            InteractionAssetDefinition sunbathe = rock.GetComponent<InteractionProviderComponent>().TargetInteractions[0];
            Play.Lines("hours 0.5");
            Assert.True(Services.FogOfWar.IsInCompleteFog(rock.transform.position));
            Assert.False(sunbathe.ComprehensiveTest(new InteractionData(Citizen("Tommath"), rock, Interaction.InteractionPriority.AUTONOMY)).Passed);

            Play.Lines("left Leandra(2)", "right 27 25", "key F3", "hours 5");
            Assert.False(Services.FogOfWar.IsInCompleteFog(rock.transform.position));
            // The market's merchant (no citizen, so not held back by the fog) may have the rock until he leaves at 17.
            bool sunbathes = false;
            while (!sunbathes && Services.DateTime.GetHourOfDay() < 19.5f)
            {
                Play.Lines("hours 0.5");
                sunbathes = new[] { Citizen("Leandra"), Citizen("Tommath") }.Any(cat => cat.GetComponent<InteractionQueueComponent>().CurrentVisibleInteraction?.Definition == sunbathe
                    || sunbathe.ComprehensiveTest(new InteractionData(cat, rock, Interaction.InteractionPriority.AUTONOMY)).Passed);
            }
            Assert.True(sunbathes);

            // Just after the evening's autosave: what the cats have seen and are not near now was seen before the save.
            Play.Lines("hours " + (20.1f - Services.DateTime.GetHourOfDay()).ToString(System.Globalization.CultureInfo.InvariantCulture));
            List<Vector3> seenBefore = SeenAwayFromCats(13f);
            Assert.NotEmpty(seenBefore);
            // Continuing the game from the title screen loads the save: the fog there is as it was.
            Game.Start();
            Play.Lines("click Continue", "wait 5");
            Assert.Equal(Level.SceneName, UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
            Assert.All(seenBefore.Intersect(Grid().Where(AwayFromCats(12.6f))), p => Assert.False(Services.FogOfWar.IsInCompleteFog(p)));
            Assert.True(Services.FogOfWar.IsInCompleteFog(new Vector3(-40f, 0f, -40f)));
        }

        private static IEnumerable<Vector3> Grid()
        {
            return Enumerable.Range(-15, 31).SelectMany(x => Enumerable.Range(-15, 31).Select(z => new Vector3(x * 3f, 0f, z * 3f)));
        }

        private static System.Func<Vector3, bool> AwayFromCats(float distance)
        {
            List<Vector3> cats = Services.CharacterManager.GetAllCharacters().Select(c => c.transform.position).ToList();
            return p => cats.All(c => Vector3.Distance(c, p) > distance);
        }

        private static List<Vector3> SeenAwayFromCats(float distance)
        {
            return Grid().Where(AwayFromCats(distance)).Where(p => !Services.FogOfWar.IsInCompleteFog(p)).ToList();
        }
    }
}
