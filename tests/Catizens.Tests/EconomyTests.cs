// The economy (J30-J38) through the host's Meadow: gathering, storing, the inventory view, trade, crafting, farming, fishing, livestock.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Assets.Scripts.Components;
using Assets.Scripts.Components.Catalog;
using Assets.Scripts.Components.Farm;
using Assets.Scripts.Components.Postures;
using Assets.Scripts.Components.Scenarios;
using Assets.Scripts.Service;
using Assets.Scripts.Service.Events;
using Catizens.Host;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;
using static Catizens.Tests.Seen;

namespace Catizens.Tests
{
    /// <summary>
    /// Each test drives the Meadow with input lines and then checks the town's stock. Until lets
    /// game hours pass, Frames steps single frames when timing is tight, Placed finds objects by
    /// catalog entry, and PathOf and Row read the screen text. Stored counts what reaches storage
    /// from the moment Watch is called.
    /// </summary>
    public class EconomyTests
    {
        public EconomyTests()
        {
            Fresh.Player();
        }

        [Fact]
        public void TheTownStartsWithTheLevelsStockAndAStorageChest()
        {
            Game.Start(Level.SceneName);
            Play.Lines("hours 0.1");

            // Later tests count from this starting stock: 100 gold, 10 berries, 20 wood and 10
            // stone.
            Assert.Equal(100, Services.InventoryManager.GetCount(InventoryItemType.GOLD));
            Assert.Equal(10, Services.InventoryManager.GetCount(Content.Berries));
            Assert.Equal(20, Services.InventoryManager.GetCount(Content.Wood));
            Assert.Equal(10, Services.InventoryManager.GetCount(Content.Stone));
            Assert.True(Services.InventoryManager.HasContainers());
        }

        [Fact]
        public void J30_ACitizenMinesTheRockOnOrder()
        {
            Game.Start(Level.SceneName);
            // Watch runs before any time passes, so the baseline is the starting stock.
            Stored stored = Stored.Watch(Content.Stone);
            // Single also checks that the level holds exactly one rock.
            DurabilityComponent rock = Placed(Content.Rock).Single().GetComponent<DurabilityComponent>();
            Play.Lines("hours 0.2", "left " + Citizen("Leandra").name, "right Rock");
            // Until waits at most 8 game hours, in half-hour steps, for the first stone to be
            // stored.
            Until(() => stored.Added(Content.Stone) > 0, 8f);

            Assert.True(rock.Durability < 4f);
            Assert.True(stored.Added(Content.Stone) > 0);
        }

        [Fact]
        public void J31_TheFelledTreesLogsAreCarriedToStorage()
        {
            Game.Start(Level.SceneName);
            Stored stored = Stored.Watch(Content.Wood);
            // The trees are counted first so that the felled tree shows up as exactly one fewer.
            int trees = Placed(Content.Tree).Count();
            Play.Lines("hours 0.2", "left " + Citizen("Leandra").name, "right Tree");
            // One felled tree gives three logs. The wait ends only when all three are stored and
            // none is left lying on the ground.
            Until(() => stored.Added(Content.Wood) == 3 && !Placed(Content.Wood).Any(), 10f);

            Assert.Equal(trees - 1, Placed(Content.Tree).Count());
            Assert.Equal(3, stored.Added(Content.Wood));
            Assert.Empty(Placed(Content.Wood));
            Assert.False(CarryPosture.IsCarryingAnything(Citizen("Leandra")));
        }

        [Fact]
        public void J31_ACarriedItemIsPutInTheChestFromItsMenu()
        {
            // The berry pile is placed under the level's gatherables parent, as the level's own
            // piles are. Its name is copied without "(Clone)" so that "right Berries" finds it,
            // and it gets an object id of its own, -100.
            Game.Start(Level.SceneName, () =>
            {
                Transform parent = Object.FindObjectsOfType<Assets.Scripts.Service.Persistence.PersistableObjectParent>()
                    .First(p => p.ParentType == Assets.Scripts.Service.Persistence.PersistableParentType.GATHERABLES).transform;
                GameObject berries = Object.Instantiate(Content.Berries.CanonicalInstance, new Vector3(4f, 0f, -2f), Quaternion.identity, parent);
                berries.name = Content.Berries.CanonicalInstance.name;
                berries.AddComponent<ObjectIdComponent>().Set("m_Id", -100L);
            });
            Stored stored = Stored.Watch(Content.Berries);
            string chest = Screen("hours 0.1", "left " + Citizen("Leandra").name, "right StorageChest", "screen");
            // A cat that carries nothing gets no Put In Storage entry in the chest's menu.
            Assert.DoesNotContain("] Put In Storage", chest);

            string pile = Screen("right Berries", "screen");
            // As soon as the cat holds the pile (its needs come first once it is idle), the player has it put in the chest.
            Play.Lines("click " + PathOf(pile, "] Pick Up"));
            // Frames is used here instead of Until, so the chest's menu is opened on the first
            // frame the cat holds the pile.
            Frames(() => CarryPosture.IsCarryingAnything(Citizen("Leandra")));
            chest = Screen("right StorageChest", "screen");
            Play.Lines("click " + PathOf(chest, "] Put In Storage"));
            Frames(() => stored.Added(Content.Berries) > 0);

            // The whole pile arrives as one item, and nothing is left on the ground or in the
            // cat's paws.
            Assert.Equal(1, stored.Added(Content.Berries));
            Assert.Empty(Placed(Content.Berries));
            Assert.False(CarryPosture.IsCarryingAnything(Citizen("Leandra")));
        }

        [Fact]
        public void J32_ThePanelsAndTheChestListTheTownsItemsAndAnItemsActionIsQueued()
        {
            Game.Start(Level.SceneName);
            // The chest's first ability opens the item dialog. Its rows read "name | description |
            // count" for the same items the storage panel lists.
            string screen = Screen("hours 0.1", "left StorageChest", "click ObjectDetails/Abilities/AbilityButton(Clone)", "screen");

            // Every item type is checked, and each canonical item held must show its count in its
            // storage panel row and in one of the dialog's rows.
            foreach (InventoryItemType type in System.Enum.GetValues(typeof(InventoryItemType)))
            {
                foreach (KeyValuePair<CatalogInfo, int> item in Services.InventoryManager.GetCanonicalsInInventory(type))
                {
                    string name = Assets.Scripts.Service.Localization.LocalizeString(item.Key.Name);
                    Assert.Contains("/Count  [text] " + item.Value, Row(screen, "StoragePanel", name));
                    string description = Assets.Scripts.Service.Localization.LocalizeString(item.Key.Description);
                    Assert.Contains("SelectItemDialog(Clone)/Content/ItemDialogRow(Clone)", PathOf(screen, "[button] " + name + " | " + description + " | " + item.Value));
                }
            }
            // Gold shows in the inventory panel rather than the storage panel.
            Assert.Contains("/Count  [text] 100", Row(screen, "InventoryPanel", "Gold"));

            // The potion's action: the selected citizen takes it out of storage and drinks it.
            screen = Screen("click SelectItemDialog(Clone)/ACCEPT", "left " + Citizen("Leandra").name, "screen");
            string potion = Row(screen, "StoragePanel", "Witch Potion");
            // The row's first line starts with the path of its Icon or Name child. The path is the
            // text before the double space, and swapping that child's name for Use gives the row's
            // Use button, so ".../Row/Name  [text] Witch Potion" becomes ".../Row/Use". The first
            // menu item is then taken.
            Play.Lines("click " + potion.Split('\n')[0].Trim().Split("  ")[0].Replace("/Icon", "/Use").Replace("/Name", "/Use"), "click InteractionMenu(Clone)/Item0");
            Until(() => Citizen("Leandra").GetComponent<BuffComponent>().Buffs.Any(b => b.Definition.name == "Queasy"), 4f);
            // The potion count drops to zero, so the potion was taken out of storage and not just
            // left in it.
            Assert.Equal(0, Services.InventoryManager.GetCount(Content.Potion));
            Assert.Contains(Citizen("Leandra").GetComponent<BuffComponent>().Buffs, b => b.Definition.name == "Queasy");
        }

        [Fact]
        public void J33_TheMerchantTradesAtTheStallWithinTheDailyLimit()
        {
            Game.Start(Level.SceneName);
            // Before the merchant arrives the stall is there but Trade is disabled and no one is
            // taking part.
            MerchantScheduler merchant = Placed(Content.MarketStall).Single().GetComponent<MerchantScheduler>();
            Assert.Contains("[button (disabled)] Trade", Screen("hours 0.2", "left MarketStall", "screen"));
            Assert.False(merchant.HasActiveParticipants());

            // The test waits up to two game hours for the merchant to take up the stall.
            Until(() => merchant.HasActiveParticipants(), 2f);
            string screen = Screen("left " + Citizen("Leandra").name, "left MarketStall", "click ObjectDetails/Abilities/AbilityButton(Clone)", "screen");
            Assert.Contains("[button (disabled)] Buy 20 Stone", screen);
            // Buying 5 berries costs 10 gold, so gold goes 100 to 90 and berries 10 to 15.
            Play.Lines("click " + PathOf(screen, "] Buy 5 Berries"), "click Buy/ACCEPT");
            Assert.Equal(90, Services.InventoryManager.GetCount(Content.Gold));
            Assert.Equal(15, Services.InventoryManager.GetCount(Content.Berries));

            // Selling 5 wood returns the 10 gold, so gold is back at 100 and wood goes 20 to 15.
            Play.Lines("click " + PathOf(screen, "] Sell 5 Wood"), "click Sell/ACCEPT");
            Assert.Equal(100, Services.InventoryManager.GetCount(Content.Gold));
            Assert.Equal(15, Services.InventoryManager.GetCount(Content.Wood));
            // When the trade dialog is opened again, the wood offer is gone after one sale while
            // the stone offer is still listed.
            screen = Screen("click BuySellDialog(Clone)/Close", "click ObjectDetails/Abilities/AbilityButton(Clone)", "screen");
            Assert.DoesNotContain("] Sell 5 Wood", screen);
            Assert.Contains("] Sell 5 Stone", screen);

            Play.Lines("click BuySellDialog(Clone)/Close");
            // The merchant stays until at least 17 o'clock. The character whose name starts with
            // "Mac" is then expected to leave within three more hours.
            Until(() => !merchant.HasActiveParticipants(), 9f);
            Assert.True(Services.DateTime.GetHourOfDay() >= 17f);
            Until(() => !Services.CharacterManager.GetAllCharacters().Any(c => c.name.StartsWith("Mac")), 3f);
            Assert.DoesNotContain(Services.CharacterManager.GetAllCharacters(), c => c.name.StartsWith("Mac"));
        }

        [Fact]
        public void J34_TheTownCraftsABerryPieAndCancellingRefunds()
        {
            Game.Start(Level.SceneName);
            Stored stored = Stored.Watch(Content.BerryPie);
            // Two clicks on the recipe make one queue item with two repeats. Berries fall from 10
            // to 4 at once, so each pie takes 3 berries when it is queued.
            Play.Lines("hours 0.1", "click CraftingButton", "click RecipeRow(Clone)", "click RecipeRow(Clone)");
            Assert.Equal(4, Services.InventoryManager.GetCount(Content.Berries));
            Assert.Equal(2, Services.Crafting.GetQueueItems().Single().RequestedRepeats);

            // The cancel returns all 6 berries and empties the queue.
            Play.Lines("click QueueRow(Clone)/Cancel");
            Assert.Equal(10, Services.InventoryManager.GetCount(Content.Berries));
            Assert.Empty(Services.Crafting.GetQueueItems());

            Play.Lines("click RecipeRow(Clone)");
            Until(() => stored.Added(Content.BerryPie) > 0, 8f);
            Assert.Equal(1, stored.Added(Content.BerryPie));
            Assert.Empty(Services.Crafting.GetQueueItems());
        }

        [Fact]
        public void J35_ACitizenStocksTheKilnAndCharcoalComesOut()
        {
            Game.Start(Level.SceneName);
            Stored stored = Stored.Watch(Content.Charcoal);
            int wood = Services.InventoryManager.GetCount(Content.Wood);
            // No order is given: the citizens stock the kiln on their own. Charcoal still lying on
            // the ground counts toward the two pieces, as does charcoal already stored.
            Until(() => stored.Added(Content.Charcoal) + Placed(Content.Charcoal).Count() >= 2, 12f);

            Assert.True(stored.Added(Content.Charcoal) + Placed(Content.Charcoal).Count() >= 2);
            // At least two wood have left the stock for the kiln.
            Assert.True(Services.InventoryManager.GetCount(Content.Wood) <= wood - 2);
        }

        [Fact]
        public void J36_TheFarmPlotIsPlantedGrowsAndIsHarvested()
        {
            Game.Start(Level.SceneName);
            Stored stored = Stored.Watch(Content.Carrots);
            FarmComponent farm = Placed(Content.FarmPlot).Single().GetComponent<FarmComponent>();
            HashSet<GrowthPhaseType> phases = new HashSet<GrowthPhaseType>();
            // Bed1 is tended, then Bed2 after an hour and a half, so both beds are planted.
            Play.Lines("hours 0.2", "left " + Citizen("Leandra").name, "right Bed1", "hours 1.5", "right Bed2");
            // Until checks before its first step, so the starting phase is recorded too.
            // HashSet.Add returns false for a phase already seen, so the wait ends the first time
            // HARVESTABLE is added, and GROWING must have been seen on the way.
            Until(() => phases.Add(farm.GetCurrentGrowthPhaseType()) && farm.GetCurrentGrowthPhaseType() == GrowthPhaseType.HARVESTABLE, 12f);
            Assert.Contains(GrowthPhaseType.GROWING, phases);
            Assert.Contains(GrowthPhaseType.HARVESTABLE, phases);

            // Tending ripe carrots harvests them: a stack of two carrots per bed, which citizens carry to storage.
            System.Func<int> harvested = () => stored.Added(Content.Carrots) + Placed(Content.Carrots).Sum(c => c.GetComponent<StackedGatherableComponent>().CurrentStacks);
            Play.Lines("right Bed1", "hours 1.5", "right Bed2");
            Until(() => harvested() >= 2, 8f);
            Assert.True(harvested() >= 2);
        }

        [Fact]
        public void J37_ACitizenFishesAtTheSpot()
        {
            Game.Start(Level.SceneName);
            Stored stored = Stored.Watch(Content.Fish);
            Play.Lines("hours 0.2", "left " + Citizen("Tommath").name);
            // The fishing order is given again up to three times, each time with up to three hours
            // for a fish to reach storage.
            for (int cast = 0; cast < 3 && stored.Added(Content.Fish) == 0; cast++)
            {
                Play.Lines("right FishingSpot");
                Until(() => stored.Added(Content.Fish) > 0, 3f);
            }

            Assert.True(stored.Added(Content.Fish) > 0);
            // The spot shows fewer than three stacks once a fish has been taken.
            Assert.True(Placed(Content.FishingSpot).Single().GetComponent<StackedGatherableComponent>().CurrentStacks < 3);
        }

        [Fact]
        public void J38_ThePenBuysACowWhoEatsAtTheTroughInsideThePen()
        {
            Game.Start(Level.SceneName);
            LivestockPenComponent pen = Placed(Content.LivestockPen).Single().GetComponent<LivestockPenComponent>();
            // The pen's first ability buys the cow. Gold goes from 100 to 40, so the cow costs 60,
            // and the button shows disabled afterwards.
            string screen = Screen("hours 0.2", "left LivestockPen", "click ObjectDetails/Abilities/AbilityButton(Clone)", "screen");
            GameObject cow = Citizen("Bessie");
            Assert.True(pen.ContainsLivestock(cow.GetObjectId()));
            Assert.Equal(40, Services.InventoryManager.GetCount(Content.Gold));
            Assert.Contains("[button (disabled)] Buy Cow", screen);

            // The trough is the pen's child stack, and the test takes fewer than ten stacks as the
            // cow having eaten.
            StackedGatherableComponent trough = pen.GetComponentInChildren<StackedGatherableComponent>();
            Until(() => trough.CurrentStacks < 10, 10f);
            Assert.True(trough.CurrentStacks < 10);
            // The leash check confirms that the cow is still within range of the pen.
            Assert.True(cow.GetComponent<LeashComponent>().IsOwnerWithinLeash());
        }

        // Rule: a ripe crop that nobody harvests withers when its time is up (a plot far from the citizens, planted as by a farmer).
        [Fact]
        public void ARipeCropNobodyTendsWithers()
        {
            // The setup callback sets far, so it is not null once Game.Start returns.
            GameObject far = null;
            Game.Start(Level.SceneName, () =>
            {
                Transform parent = Object.FindObjectsOfType<Assets.Scripts.Service.Persistence.PersistableObjectParent>()
                    .First(p => p.ParentType == Assets.Scripts.Service.Persistence.PersistableParentType.DECORATIONS).transform;
                // The plot at (45, -45) lies far from the citizens. With the catalog reference
                // added, Placed and the rest of the game treat it as a placed farm plot.
                far = Object.Instantiate(Content.FarmPlot.CanonicalInstance, new Vector3(45f, 0f, -45f), Quaternion.identity, parent);
                far.AddComponent<CatalogReferenceComponent>().CatalogInfo = Content.FarmPlot;
                far.AddComponent<ObjectIdComponent>().Set("m_Id", -100L);
            });
            FarmComponent farm = far.GetComponent<FarmComponent>();
            // Each bed is tended with the plot itself as the tender, so it is planted without any
            // citizen.
            foreach (FarmDirtPlotComponent bed in farm.DirtPlots)
            {
                bed.Tend(far);
            }
            // The crop is ripe after 3.1 game hours, and six hours more with no harvest leave it
            // withered.
            Play.Lines("hours 3.1");
            Assert.Equal(GrowthPhaseType.HARVESTABLE, farm.GetCurrentGrowthPhaseType());

            Play.Lines("hours 6");
            Assert.Equal(GrowthPhaseType.WITHERED, farm.GetCurrentGrowthPhaseType());
            // Every withered bed can be tended again.
            Assert.All(farm.DirtPlots, bed => Assert.True(bed.CanBeTended));
        }

        // Runs frames until the town is done, ten seconds at most.
        private static void Frames(System.Func<bool> done)
        {
            // The loop stops after at most 300 frames of Game.FrameTime each, whether or not the
            // town is done.
            for (int i = 0; i < 300 && !done(); i++)
            {
                UnityEngine.Headless.Player.Frame(Game.FrameTime);
            }
        }

        // Lets game time pass, half an hour at a time, until the town is done or the hours are up.
        private static void Until(System.Func<bool> done, float maxHours)
        {
            // Done is checked before each half-hour step, so nothing plays if it is already true.
            // With maxHours 8 there are at most 16 steps.
            for (float h = 0f; h < maxHours && !done(); h += 0.5f)
            {
                Play.Lines("hours 0.5");
            }
        }

        /// <summary>
        /// The match is on the CatalogInfo instance. The result is lazy, so each Count or Any runs
        /// a new search of the scene.
        /// </summary>
        private static IEnumerable<GameObject> Placed(CatalogInfo catalog)
        {
            return Object.FindObjectsOfType<CatalogReferenceComponent>().Where(c => c.CatalogInfo == catalog).Select(c => c.gameObject);
        }

        // The path of the object whose line on the screen shows the text.
        private static string PathOf(string screen, string text)
        {
            // Screen lines read "path  [kind] text", and the path ends at the first double space.
            // First throws if no line shows the text.
            return screen.Split('\n').First(l => l.Contains(text)).Trim().Split("  ")[0];
        }

        // The lines the screen shows for the row of a panel that names an item.
        private static string Row(string screen, string panel, string name)
        {
            string[] lines = screen.Split('\n');
            // The row is found by its Name child inside the panel, matched on the whole name at
            // the end of the line.
            string nameLine = lines.First(l => l.Contains(panel + "/") && l.EndsWith("/Name  [text] " + name));
            // The prefix is the row's own path: "StoragePanel/.../Row/Name  [text] Wood" gives
            // "StoragePanel/.../Row".
            string prefix = nameLine.Trim().Substring(0, nameLine.Trim().IndexOf("/Name"));
            // Only lines under that row are kept, and the trailing "/" keeps a row such as
            // Row(Clone)[12] out of Row(Clone)[1].
            return string.Join("\n", lines.Where(l => l.Trim().StartsWith(prefix + "/")));
        }

        // Counts what reaches the town's inventory, as the inventory panel hears of it.
        private class Stored : MonoBehaviour, IGlobalEventHandler
        {
            private readonly Dictionary<CatalogInfo, int> mLast = new Dictionary<CatalogInfo, int>();
            private readonly Dictionary<CatalogInfo, int> mAdded = new Dictionary<CatalogInfo, int>();

            /// <summary>
            /// Only the items passed in are tracked, and Added on any other item throws
            /// KeyNotFoundException. The listener is registered on the new GameObject.
            /// </summary>
            public static Stored Watch(params CatalogInfo[] items)
            {
                Stored stored = new GameObject("Stored").AddComponent<Stored>();
                foreach (CatalogInfo item in items)
                {
                    stored.mLast[item] = Services.InventoryManager.GetCount(item);
                    stored.mAdded[item] = 0;
                }
                Services.EventsManager.AddListener(GlobalEventType.kGatherableChangedInInventory, stored.gameObject);
                return stored;
            }

            public int Added(CatalogInfo item)
            {
                return mAdded[item];
            }

            public void OnEvent(GlobalEventType eventType, BaseEventData eventData)
            {
                // The keys are copied so that mLast can be written while the loop runs. Every
                // change event rereads the count of every watched item.
                foreach (CatalogInfo item in mLast.Keys.ToList())
                {
                    int count = Services.InventoryManager.GetCount(item);
                    mAdded[item] += Mathf.Max(0, count - mLast[item]);
                    mLast[item] = count;
                }
            }
        }
    }
}
