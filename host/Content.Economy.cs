// Economy's assets: the town's items (food, wood, stone, a potion; gold is the shared content's) and the storage chest with its
// contents ability; carrying and storing; a tree and a rock to harvest; the crafting recipe and its cooking pot; a self-producing
// kiln; a farm plot of carrots; a fishing spot; the market stall with its visiting merchant; the livestock pen and its cow.
using System.Linq;
using Assets.Scripts.Animation;
using Assets.Scripts.Components;
using Assets.Scripts.Components.Abilities;
using Assets.Scripts.Components.Abilities.AssetDefinitions;
using Assets.Scripts.Components.Buff;
using Assets.Scripts.Components.Building;
using Assets.Scripts.Components.Catalog;
using Assets.Scripts.Components.CharacterDescription;
using Assets.Scripts.Components.Farm;
using Assets.Scripts.Components.HistoryTracker;
using Assets.Scripts.Components.Interactions;
using Assets.Scripts.Components.Motives;
using Assets.Scripts.Components.Postures;
using Assets.Scripts.Components.Professions;
using Assets.Scripts.Components.Scenarios;
using Assets.Scripts.Components.Spawner;
using Assets.Scripts.Components.Stats;
using Assets.Scripts.Components.Trait;
using Assets.Scripts.Components.Tuning;
using Assets.Scripts.Interactions;
using Assets.Scripts.Interactions.AssetDefinitions;
using Assets.Scripts.LevelInitialization;
using Assets.Scripts.Service;
using Assets.Scripts.Service.Persistence;
using Assets.Scripts.UI.Widgets.Dialog;
using UnityEngine;
using static Assets.Scripts.Components.SlotComponent;
using static Assets.Scripts.Service.FactionManager;

namespace Catizens.Host
{
    public static partial class Content
    {
        /// <summary>
        /// Each of these is assigned once while RegisterEconomy runs, and some are read by later
        /// steps of that same method: Trading by MakeMarketStall, CowDescription by
        /// MakeLivestockPen, Gold by the buy-cow price. Moving those statements around can leave a
        /// null in a prefab or ability.
        /// </summary>
        public static CatalogInfo Gold { get; private set; }
        public static CatalogInfo Berries { get; private set; }
        public static CatalogInfo Wood { get; private set; }
        public static CatalogInfo Stone { get; private set; }
        public static CatalogInfo StorageChest { get; private set; }
        public static CatalogInfo Potion { get; private set; }
        public static ObjectLinkedPostureAssetDefinition Carrying { get; private set; }
        public static CatalogInfo Tree { get; private set; }
        public static CatalogInfo Rock { get; private set; }
        public static CatalogInfo BerryPie { get; private set; }
        public static CatalogInfo CookingPot { get; private set; }
        public static CraftRecipeAbility BakePie { get; private set; }
        public static CatalogInfo Charcoal { get; private set; }
        public static CatalogInfo Kiln { get; private set; }
        public static CatalogInfo Carrots { get; private set; }
        public static CatalogInfo FarmPlot { get; private set; }
        public static CatalogInfo Fish { get; private set; }
        public static CatalogInfo FishingSpot { get; private set; }
        public static CatalogInfo MarketStall { get; private set; }
        public static SellInventoryAbility Trading { get; private set; }
        public static CatalogInfo Milk { get; private set; }
        public static CatalogInfo CowDescription { get; private set; }
        public static CatalogInfo LivestockPen { get; private set; }
        public static BuyLivestockAbility BuyCow { get; private set; }

        /// <summary>
        /// Statements run top to bottom and later ones read what earlier ones set. Berries must
        /// exist before the trades, BerryPie's icon before Recipe copies it, the mood buffs before
        /// MakeCow copies them, and MakeCow before MakeLivestockPen.
        /// </summary>
        static partial void RegisterEconomy(TuningService tuning)
        {
            // Gold is loaded from Resources rather than built here, so the price change on the
            // next line alters the loaded asset itself. Setting it to zero means selling gold for
            // gold is worth nothing.
            Gold = Resources.Load<CatalogInfo>("Tuning/Catalog/Gold");
            Gold.SellPricePerUnit = 0;
            // The last argument of Item becomes SellPricePerUnit. Berries sell for 2 each, wood
            // and stone for 1.
            Berries = Add("Tuning/Catalog/Berries", Item("Berries", InventoryItemType.FOOD, 2));
            Berries.CanonicalInstance.AddComponent<FoodDefinitionComponent>().Flags = FoodDefinitionComponent.FoodFlags.Raw | FoodDefinitionComponent.FoodFlags.Vegetable;
            Wood = Add("Tuning/Catalog/Wood", Item("Wood", InventoryItemType.WOOD, 1));
            Stone = Add("Tuning/Catalog/Stone", Item("Stone", InventoryItemType.STONE, 1));
            StorageChest = Add("Tuning/Catalog/StorageChest", Catalog("Storage Chest", PersistableParentType.BUILDINGS, MakeStorageChest()));
            // An item with an action on the inventory panel: a citizen takes the witch's potion out of storage and drinks it.
            tuning.PickupItemFromStorageInteraction = Add("Tuning/Interactions/TakeFromStorage", Interaction<PickupCatalogFromAnyStorage>("Take From Storage"));
            // DrinkWitchPotion is the potion's only target interaction; the potion carries it
            // through the InteractionProviderComponent added below.
            DrinkWitchPotion drink = Add("Tuning/Interactions/DrinkPotion", Interaction<DrinkWitchPotion>("Drink Potion"));
            // The drinker must be carrying the potion as the target of its carrying posture, so it
            // first has to be taken out of storage.
            drink.AllowedPostures = Holding(PostureStipulation.IS_TARGET);
            // Drinking runs only when the player asks for it; a citizen never picks it on its own.
            drink.AllowAutonomousSetting = AutonomousAllowance.Never;
            drink.AlwaysPlayedAnim = OneShotAnimState.Eat_OneShot;
            drink.SuccessAnim = OneShotAnimState.Spin;
            drink.FailureAnim = OneShotAnimState.ShakeOffWater;
            drink.ChanceSuccess01 = 0f;
            // The Queasy buff is registered inline as the failure buff and paired with the value
            // 100.
            drink.FailureBuff = new BuffIntPair { Buff = Add("Tuning/Buffs/Queasy", Buff("Queasy")), Value = 100 };
            Potion = Add("Tuning/Catalog/WitchPotion", Item("Witch Potion", InventoryItemType.CONSUMABLE, 5));
            Potion.CanonicalInstance.AddComponent<InteractionProviderComponent>().TargetInteractions = new InteractionAssetDefinition[] { drink };

            // The chest's ability lists what the town holds.
            ShowInventoryContentsAbility contents = Add("Tuning/Abilities/ShowContents", Ability<ShowInventoryContentsAbility>("Show Contents"));
            // With is given AbilitiesComponent and FactionComponent before GetComponent reads the
            // first of them, and the chest's ability list is replaced by the one contents ability.
            StorageChest.CanonicalInstance.With(typeof(AbilitiesComponent), typeof(FactionComponent)).GetComponent<AbilitiesComponent>().Abilities = new[] { contents };

            // Citizens carry what they gather (and what they take out of storage) at their carry bone.
            Carrying = Add("Tuning/Postures/Carrying", Named(Unity.Asset<ObjectLinkedPostureAssetDefinition>("Carrying"), p =>
            {
                // This posture type is the one that Holding and the gather posture list below
                // refer to, so interactions that allow carrying match it.
                p.PostureType = PostureType.CARRYING_OBJECT;
                p.Name = L("Carrying");
                p.AllowRouting = true;
            }));
            PostureComponent postures = CatInstance.CanonicalInstance.GetComponent<PostureComponent>();
            // This assignment replaces the whole list, so a cat can only stand or carry; any
            // posture an earlier step gave the canonical cat instance is dropped here.
            postures.SupportedPostures = new[] { Standing, Carrying };
            // The carried object sits 0.6 up and 0.4 forward of the cat's root, in Unity's y-up,
            // z-forward local space.
            CatInstance.CanonicalInstance.Child("Bone_Carry").transform.localPosition = new Vector3(0f, 0.6f, 0.4f);
            // Leaving the carrying posture goes through Put Down, which lets go of the carried
            // object.
            Carrying.TransitionToStandingInteraction = Add("Tuning/Interactions/PutDown", Interaction<PutDownCarriedObject>("Put Down"));
            // NONE here, unlike IS_TARGET for Store and Drink, so Put Down is allowed whatever the
            // carried object is.
            Carrying.TransitionToStandingInteraction.AllowedPostures = Holding(PostureStipulation.NONE);

            // Picked-up items go to the nearest storage; gathering goes on while carrying a stack of the same item.
            PlaceCarriedItemInStorage store = Add("Tuning/Interactions/Store", Interaction<PlaceCarriedItemInStorage>("Store"));
            store.AllowedPostures = Holding(PostureStipulation.IS_TARGET);
            // This is an explicit cast, so the tuning's GatherItemInteraction2 must really be a
            // GatherItem; otherwise registration throws an InvalidCastException.
            GatherItem gather = (GatherItem)tuning.GatherItemInteraction2;
            gather.PutInStorageInteraction = store;
            // The player has a cat carrying an item put it in the chest from the chest's menu.
            PutDownInThisStorage putInChest = Add("Tuning/Interactions/PutInStorage", Interaction<PutDownInThisStorage>("Put In Storage"));
            putInChest.AllowedPostures = Holding(PostureStipulation.NONE);
            // With makes sure the chest has an InteractionProviderComponent before it is read. Its
            // existing target interactions are passed to Append together with Put In Storage.
            InteractionProviderComponent chestMenu = StorageChest.CanonicalInstance.With(typeof(InteractionProviderComponent)).GetComponent<InteractionProviderComponent>();
            chestMenu.TargetInteractions = Append(chestMenu.TargetInteractions, putInChest);
            gather.AllowAutonomousSetting = AutonomousAllowance.Always;
            // Gathering advertises and grants 60 of the work motive, the same as chopping, mining,
            // fishing and tending. Baking gives more, at 80.
            gather.AdvertisedMotives = Work(60f);
            // Standing or carrying with no stipulation, so a citizen may keep gathering while it
            // already holds something.
            gather.AllowedPostures = new[] { new AllowedPosture { PostureType = PostureType.STANDING }, new AllowedPosture { PostureType = PostureType.CARRYING_OBJECT } };
            // Picking up is left to the player; autonomy reaches items only through the gather
            // interaction above.
            tuning.PickUpInteraction2.AllowAutonomousSetting = AutonomousAllowance.Never;

            // Working citizens' haste and stress follow their mood (Life's moods may have given them one already).
            StatisticComponent stats = CatDescription.CanonicalInstance.GetComponent<StatisticComponent>();
            // This branch only runs when no initial stats exist yet. In that case it gives a zero
            // MOOD stat and the two packing-bags buffs. If stats were already set, the buffs on
            // the MoodTrackerComponent stay as they were. MakeCow later copies them either way.
            if (stats.InitialStats == null)
            {
                stats.InitialStats = new[] { new StatisticComponent.StatValuePair { Type = StatType.MOOD, BaseValue = 0 } };
                MoodTrackerComponent mood = CatInstance.CanonicalInstance.GetComponent<MoodTrackerComponent>();
                mood.PackingBagsBuff = Add("Tuning/Buffs/Economy/PackingBags", Buff("Packing Bags"));
                mood.ThinkingOfPackingBagsBuff = Add("Tuning/Buffs/Economy/ThinkingOfPackingBags", Buff("Thinking Of Packing Bags"));
            }

            // A citizen remembers the work the player gave it (to go on with it) and its last piece of work (to finish its neighbours).
            HistoryTrackerComponent history = CatInstance.CanonicalInstance.GetComponent<HistoryTrackerComponent>();
            // A null array counts as empty. Both arrays grow by two entries in the same order, so
            // TrackedHistories[i] still lines up with MaxEntriesTracked[i], each new one keeping a
            // single entry.
            history.TrackedHistories = (history.TrackedHistories ?? new HistoryType[0]).Concat(new[] { HistoryType.User_Directed_Action, HistoryType.Work_Item }).ToArray();
            history.MaxEntriesTracked = (history.MaxEntriesTracked ?? new int[0]).Concat(new[] { 1, 1 }).ToArray();

            // Villagers work: a need for it (met when a level starts), and the simple jobs the town's sources and stations ask for.
            DecayWithBuffsMotiveDefinition work = Add("Tuning/Motives/Work", MakeMotive(Motive.DO_WORK, 8f));
            // The curve is 1 at every hour from 0 to 24. A level starting at hour 7 or at hour 20
            // evaluates to the same starting value, 1.
            work.StartValueBasedOnTime = AnimationCurve.Constant(0f, 24f, 1f);
            // Work is added to the villagers' existing added motives, with a null list treated as
            // empty.
            Villager.AddedMotives = (Villager.AddedMotives ?? new MotiveDefinition[0]).Append(work).ToArray();
            // The activities are OR'd in, so what Villager already knew stays known.
            Villager.KnownActivities |= ProfessionActivity.ChopTrees | ProfessionActivity.Mine | ProfessionActivity.SimpleHarvesting
                | ProfessionActivity.StockGatherables | ProfessionActivity.TendFarm | ProfessionActivity.TendLivestock | ProfessionActivity.Cook;

            // A tree falls after three chops and leaves its wood; a rock gives a stone a strike until it is worn out.
            HarvestGatherableFromSource chop = Add("Tuning/Interactions/ChopTree", Interaction<HarvestGatherableFromSource>("Chop Tree"));
            // Chopping yields nothing per strike. The tree's wood comes from the source's loot
            // table, three wood for three durability points.
            chop.AnimState = OneShotAnimState.ChopTree;
            chop.AdvertisedMotives = Work(60f);
            HarvestDepleteableSource mine = Add("Tuning/Interactions/MineRock", Interaction<HarvestDepleteableSource>("Mine Rock"));
            mine.AnimState = OneShotAnimState.MineRock;
            // A miner stands at ROUTING_SLOT_0 of the rock, which Provider is expected to give the
            // prefab.
            mine.HarvestSlots = new[] { SlotName.ROUTING_SLOT_0 };
            // This table is separate from the rock's own source loot of one stone passed at the
            // bottom of the method.
            mine.DepletedLootTable = Loot(Stone, 1);
            mine.AdvertisedMotives = Work(60f);
            Tree = Add("Tuning/Catalog/Tree", Catalog("Tree", PersistableParentType.TREES, Source("Tree", chop, ProfessionActivity.ChopTrees, Loot(Wood, 3), 3)));
            // Crafting: the town asks for a berry pie (three berries) on its crafting panel; a citizen bakes it at the cooking pot.
            tuning.NotEnoughResources = L("Not enough resources");
            // The grayscale material is made from a shader looked up by name at registration time
            // and is stored on the tuning.
            tuning.UIGrayscaleMaterial = new Material(Shader.Find("UI/Grayscale"));
            BerryPie = Add("Tuning/Catalog/BerryPie", Item("Berry Pie", InventoryItemType.FOOD, 8));
            // Cooked and Vegetable, where raw berries are Raw and Vegetable.
            BerryPie.CanonicalInstance.AddComponent<FoodDefinitionComponent>().Flags = FoodDefinitionComponent.FoodFlags.Cooked | FoodDefinitionComponent.FoodFlags.Vegetable;
            // One hour of crafting turns three berries into one pie. Recipe copies BerryPie's
            // icon, so BerryPie has to be built first.
            BakePie = Add("Tuning/Abilities/BerryPie", Recipe("Berry Pie", CraftRecipeAbility.RecipeCategory.Cooking, BerryPie, 1f, Cost(Berries, 3)));
            CraftRecipe cook = Add("Tuning/Interactions/BakeBerryPie", Interaction<CraftRecipe>("Bake {2.String}"));
            // The interaction is tied to this recipe only, and the pot below allows only this
            // recipe.
            cook.CraftAbility = BakePie;
            cook.RoutingSlots = new[] { SlotName.ROUTING_SLOT_0 };
            // With GatherCraftedItems set, the baked pie is gathered by the crafter;
            // CraftSpawnRadius of 1 places it within a metre of the pot.
            cook.GatherCraftedItems = true;
            cook.CraftingAnim = LoopingAnimState.Forage;
            cook.CraftSpawnRadius = 1;
            cook.AllowAutonomousSetting = AutonomousAllowance.Always;
            // Work is advertised at 80 here, against 60 elsewhere, so a citizen choosing work
            // autonomously weighs baking higher.
            cook.AdvertisedMotives = Work(80f);
            GameObject pot = Provider("CookingPot", cook).With(typeof(CraftingComponent));
            pot.GetComponent<CraftingComponent>().AllowedRecipes = new[] { BakePie };
            CookingPot = Add("Tuning/Catalog/CookingPot", Catalog("Cooking Pot", PersistableParentType.BUILDINGS, pot));
            // A self-producing station: a citizen stocks the kiln with two wood; two hours later two charcoal lie beside it.
            Charcoal = Add("Tuning/Catalog/Charcoal", Item("Charcoal", InventoryItemType.CRAFTING_MATERIAL, 3));
            // Two hours and two wood give ProducedCount 2 charcoal, one charcoal per wood.
            // Charcoal itself sells for 3.
            CraftRecipeAbility burn = Add("Tuning/Abilities/Charcoal", Recipe("Charcoal", CraftRecipeAbility.RecipeCategory.Unknown, Charcoal, 2f, Cost(Wood, 2)));
            burn.ProducedCount = 2;
            StockSelfCrafter stock = Add("Tuning/Interactions/StockKiln", Interaction<StockSelfCrafter>("Stock Kiln"));
            stock.CraftAbility = burn;
            stock.RoutingSlots = new[] { SlotName.ROUTING_SLOT_0 };
            stock.AllowAutonomousSetting = AutonomousAllowance.Always;
            stock.AdvertisedMotives = Work(60f);
            GameObject kiln = Provider("Kiln", stock).With(typeof(SelfCraftingComponent));
            // The slot array is rebuilt: the provider's first slot stays at index 0, and two
            // containment slots follow 1.2 m to the left and right of the kiln.
            kiln.GetComponent<SlotComponent>().Slots = new[]
            {
                kiln.GetComponent<SlotComponent>().Slots[0],
                new Slot { Name = SlotName.CONTAINMENT_SLOT_0, Position = new Vector3(-1.2f, 0f, 0f) },
                new Slot { Name = SlotName.CONTAINMENT_SLOT_1, Position = new Vector3(1.2f, 0f, 0f) },
            };
            SelfCraftingComponent selfCrafting = kiln.GetComponent<SelfCraftingComponent>();
            selfCrafting.Recipe = burn;
            // The two spawn slots match the two containment slots added above and the recipe's
            // ProducedCount of 2.
            selfCrafting.SpawnSlots = new[] { SlotName.CONTAINMENT_SLOT_0, SlotName.CONTAINMENT_SLOT_1 };
            Kiln = Add("Tuning/Catalog/Kiln", Catalog("Kiln", PersistableParentType.BUILDINGS, kiln));
            // Farming: citizens tend the plot's two beds (planting), carrots grow for two hours, are harvested by tending, and wither
            // six hours after they are ripe if nobody comes.
            Carrots = Add("Tuning/Catalog/Carrots", Item("Carrots", InventoryItemType.FOOD, 2));
            Carrots.CanonicalInstance.AddComponent<FoodDefinitionComponent>().Flags = FoodDefinitionComponent.FoodFlags.Raw | FoodDefinitionComponent.FoodFlags.Vegetable;
            TendFarm tend = Add("Tuning/Interactions/TendFarm", Interaction<TendFarm>("Tend Farm"));
            // Tend is the one citizens pick on their own; the beds offer it below.
            tend.AllowAutonomousSetting = AutonomousAllowance.Always;
            tend.AdvertisedMotives = Work(60f);
            TendFarmImmediate tendNow = Add("Tuning/Interactions/TendFarmNow", Interaction<TendFarmImmediate>("Tend Farm"));
            // The immediate version wraps the autonomous Tend and is the one the plot root offers,
            // never chosen autonomously.
            tendNow.TendDef = tend;
            tendNow.AllowAutonomousSetting = AutonomousAllowance.Never;
            // The plot prefab is a tuning prefab (its CropTuning) in the resource index, named as the editor names it.
            GameObject farm = Add("Prefabs/FarmPlot", MakeFarmPlot(tendNow, tend));
            // The resource name written onto the prefab is the same string it was added under; the
            // two must stay equal.
            farm.AddComponent<ResourceDBNameComponent>().SetResourceName("Prefabs/FarmPlot");
            FarmPlot = Add("Tuning/Catalog/FarmPlot", Catalog("Farm Plot", PersistableParentType.DECORATIONS, farm));
            // Fishing: a citizen with the Fisher trait fishes at the spot (three fish in it, restocked by its spawner) until one bites.
            Fish = Add("Tuning/Catalog/Fish", Item("Fish", InventoryItemType.FOOD, 3));
            Fish.CanonicalInstance.AddComponent<FoodDefinitionComponent>().Flags = FoodDefinitionComponent.FoodFlags.Raw | FoodDefinitionComponent.FoodFlags.Meat;
            // The trait is registered inline; the fishing interaction below sets no trait
            // requirement itself.
            Add("Tuning/Traits/Fisher", Named(Unity.Asset<TraitDefinition>("Fisher"), t =>
            {
                t.Trait = TraitType.Fisher;
                t.Alignment = TraitAlignment.Positive;
                t.Name = L("Fisher");
                t.Description = L("Knows how to fish");
                t.Icon = Art("Fisher");
            }));
            FishFromPool fishing = Add("Tuning/Interactions/Fish", Interaction<FishFromPool>("Fish"));
            fishing.FishCatalog = Fish;
            // Each fishing loop lasts from 10 to 30, with a base catch chance of 70. The pool
            // starts with three fish.
            fishing.LoopTimeMin = 10;
            fishing.LoopTimeMax = 30;
            fishing.BaseChanceToCatch = 70f;
            fishing.AdvertisedMotives = Work(60f);
            FishingSpot = Add("Tuning/Catalog/FishingSpot", Catalog("Fishing Spot", PersistableParentType.OTHER_HARVESTABLES, MakeFishingSpot(fishing)));
            // Trade: a merchant (Mac) comes to the market stall at 9 and leaves at 17; while he is there the stall's trade ability opens
            // the buy/sell dialog. Berries can always be bought; two trades of the day can each be made once.
            Trading = Add("Tuning/Abilities/Trade", Ability<SellInventoryAbility>("Trade"));
            Trading.NoMerchantTooltip = L("No merchant at the stall");
            Trading.GenericSellName = L("Sell");
            Trading.GenericSellDescription = L("Sell {1.Number} {0.Name} for {2.Number} gold");
            Trading.AcceptOptionName = L("Trade");
            Trading.DialogTitle = L("Market");
            // Null save keys make both of these plain purchases: 10 gold for 5 berries, and 150
            // gold for 20 stone.
            Trading.AlwaysAvailableToBuy = new[] { Trade(null, Gold, 10, Berries, 5), Trade(null, Gold, 150, Stone, 20) };
            Trading.SpecialBuyItems1 = new ShopDialogController.Trade[0];
            Trading.SpecialBuyItems2 = new ShopDialogController.Trade[0];
            // These two have save keys and so are named as sales: 5 wood for 10 gold, and 5 stone
            // for 12 gold. NumDailyTradesAvailable is 2, the same as the number of entries.
            Trading.AllTrades = new[] { Trade("WoodForGold", Wood, 5, Gold, 10), Trade("StoneForGold", Stone, 5, Gold, 12) };
            Trading.NumDailyTradesAvailable = 2;
            // The merchant profession is registered as an asset; the stall's spawner is set up
            // separately in MakeMarketStall.
            ProfessionAssetDefinition merchant = Add("Tuning/Professions/Merchant", Named(Unity.Asset<ProfessionAssetDefinition>("Merchant"), p =>
            {
                p.ProfType = ProfessionType.Merchant;
                p.Name = L("Merchant");
                p.IndefiniteArticleName = L("a Merchant");
                p.Description = L("A travelling merchant");
                p.Title = L("Merchant");
            }));
            // MakeMarketStall puts Trading on the stall, so Trading must already be assigned
            // above.
            MarketStall = Add("Tuning/Catalog/MarketStall", Catalog("Market Stall", PersistableParentType.BUILDINGS, MakeMarketStall(tuning)));
            // Livestock: the pen's ability buys a cow (60 gold). She eats at the pen's trough, goes back into the pen when she strays, and
            // when she is ready to be milked a citizen milks her (milk).
            Milk = Add("Tuning/Catalog/Milk", Item("Milk", InventoryItemType.FOOD, 3));
            Milk.CanonicalInstance.AddComponent<FoodDefinitionComponent>().Flags = FoodDefinitionComponent.FoodFlags.Raw;
            // MakeCow sets CowDescription, and MakeLivestockPen gives it to the pen's spawner on
            // the next line, so these two calls cannot swap.
            MakeCow();
            LivestockPen = Add("Tuning/Catalog/LivestockPen", Catalog("Livestock Pen", PersistableParentType.BUILDINGS, MakeLivestockPen()));
            // The rock is a source with four durability points, dropping one stone for each
            // harvest.
            Rock = Add("Tuning/Catalog/Rock", Catalog("Rock", PersistableParentType.OTHER_HARVESTABLES, Source("Rock", mine, ProfessionActivity.Mine, Loot(Stone, 1), 4)));

        }

        /// <summary>
        /// Returns a one-entry list: only the carrying posture, with the stipulation asked for.
        /// IS_TARGET means the carried thing is the interaction's target; NONE adds no condition.
        /// </summary>
        private static AllowedPosture[] Holding(PostureStipulation stipulation)
        {
            return new[] { new AllowedPosture { PostureType = PostureType.CARRYING_OBJECT, Stipulation = stipulation } };
        }

        /// <summary>
        /// Advertised and granted values are equal, so a citizen gets as much work motive as the
        /// interaction promised. For example, Work(60f) gives 60 on both.
        /// </summary>
        private static MotiveAdvertisement[] Work(float value)
        {
            return new[] { new MotiveAdvertisement { Motive = Motive.DO_WORK, AdvertisedValue = value, GrantedValue = value } };
        }

        /// <summary>
        /// A single catalog cost of count units. Cost(Berries, 3) asks for three berries.
        /// </summary>
        private static AbilityCostTuning Cost(CatalogInfo item, int count)
        {
            return new AbilityCostTuning { CatalogCosts = new[] { new CatalogDataIntPair(item, count) } };
        }

        /// <summary>
        /// The description is the name again, and the icon is the product's, so the product needs
        /// its Icon set before this call.
        /// </summary>
        private static CraftRecipeAbility Recipe(string name, CraftRecipeAbility.RecipeCategory category, CatalogInfo product, float hours, AbilityCostTuning cost)
        {
            CraftRecipeAbility recipe = Unity.Asset<CraftRecipeAbility>(name);
            recipe.Name = L(name);
            recipe.Description = L(name);
            recipe.Icon = product.Icon;
            recipe.Category = category;
            recipe.ProducedItem = product;
            recipe.HoursToCraft = hours;
            recipe.Cost = cost;
            return recipe;
        }

        /// <summary>
        /// One loot set with one entry whose minimum and maximum are equal, so a drop is always
        /// exactly count. Loot(Wood, 3) drops three wood each time.
        /// </summary>
        private static LootDropsTable Loot(CatalogInfo item, int count)
        {
            LootDropsTable table = new LootDropsTable();
            table.LootSets.Add(new LootDropsSet { LootEntries = { new LootDropEntry { DroppedCatalog = item, MinCount = count, MaxCount = count } } });
            return table;
        }

        // A source of items: harvesting it wears it down (durability points) and drops its loot around it.
        private static GameObject Source(string name, InteractionAssetDefinition harvest, ProfessionActivity activity, LootDropsTable loot, int durability)
        {
            // The harvest interaction comes from Provider; the source and durability components
            // are added next to it.
            GameObject go = Provider(name, harvest);
            go.With(typeof(GatherableSourceComponent), typeof(DurabilityComponent));
            GatherableSourceComponent source = go.GetComponent<GatherableSourceComponent>();
            source.ProfessionActivity = activity;
            source.LootTable = loot;
            // Loot lands within 1.5 m of the source.
            source.LootDropRadius = 1.5f;
            // Durability sets how many harvests the source takes: 3 for the tree, 4 for the rock.
            go.GetComponent<DurabilityComponent>().DurabilityPoints = durability;
            return go;
        }

        private static GameObject MakeFarmPlot(InteractionAssetDefinition tendNow, InteractionAssetDefinition tend)
        {
            // The plot root offers only the immediate tend, while each bed below offers the
            // autonomous one.
            GameObject go = Provider("FarmPlot", tendNow).With(typeof(FarmComponent), typeof(CropTuning), typeof(PlaceableObjectComponent), typeof(DecorationComponent));
            // The root collider is a flat 4 by 2 m slab, 0.2 m high and centred on the root.
            go.GetComponent<BoxCollider>().size = new Vector3(4f, 0.2f, 2f);
            go.GetComponent<BoxCollider>().center = Vector3.zero;
            Obstacle(go);
            CropTuning crop = go.GetComponent<CropTuning>();
            crop.CropCatalog = Carrots;
            // The damaged phase is kept apart from the growth phases, with its own model and no
            // phase type or timer.
            crop.DamagedPhase = new CropGrowthPhase { PhaseName = "Damaged", Model = Unity.Prefab("DamagedCarrots") };
            // The phases are assigned through Set under the name m_GrowthPhases. Untended, a crop
            // turns ripe 2 hours after it starts growing and withers 6 hours later: planted at 8,
            // ripe at 10, withered at 16.
            crop.Set("m_GrowthPhases", new[]
            {
                new CropGrowthPhase { PhaseName = "Growing", PhaseType = GrowthPhaseType.GROWING, Model = Unity.Prefab("CarrotSprouts"), HoursTillNextPhase = 2f },
                new CropGrowthPhase { PhaseName = "Ripe", PhaseType = GrowthPhaseType.HARVESTABLE, Model = Unity.Prefab("RipeCarrots"), HoursTillNextPhase = 6f },
                new CropGrowthPhase { PhaseName = "Withered", PhaseType = GrowthPhaseType.WITHERED, Model = Unity.Prefab("WitheredCarrots"), HoursTillNextPhase = 6f },
            });
            // Placement is blocked over a 4 by 1 by 2 m box, taller than the 0.2 m collider.
            go.GetComponent<PlaceableObjectComponent>().PlacementBlockers = new[] { new PlaceableObjectComponent.PlacementBox { Size = new Vector3(4f, 1f, 2f) } };
            // Both beds share these two materials, so anything that changes one material changes
            // how both beds look.
            Material dry = new Material(Shader.Find("Standard")) { name = "DryDirt" };
            Material wet = new Material(Shader.Find("Standard")) { name = "WetDirt" };
            for (int i = 0; i < 2; i++)
            {
                GameObject bed = go.Child("Bed" + (i + 1), typeof(FarmDirtPlotComponent), typeof(MeshRenderer), typeof(InteractionProviderComponent), typeof(SlotComponent), typeof(BoxCollider));
                bed.layer = Utils.Layers.GameObject;
                // With i at 0 and 1, x is -1 and +1. The 1.8 m wide beds span -1.9 to -0.1 and 0.1
                // to 1.9, inside the root's 4 m width with a 0.2 m gap between them.
                bed.transform.localPosition = new Vector3(i * 2f - 1f, 0f, 0f);
                bed.GetComponent<InteractionProviderComponent>().TargetInteractions = new[] { tend };
                // A tender stands 1.5 m behind the bed, in its -z direction, at that bed's own
                // routing slot.
                bed.GetComponent<SlotComponent>().Slots = new[] { new Slot { Name = SlotName.ROUTING_SLOT_0, Position = new Vector3(0f, 0f, -1.5f) } };
                bed.GetComponent<BoxCollider>().size = new Vector3(1.8f, 0.3f, 1.8f);
                FarmDirtPlotComponent plot = bed.GetComponent<FarmDirtPlotComponent>();
                plot.RoutingSlots = new[] { SlotName.ROUTING_SLOT_0 };
                plot.Mesh = bed.GetComponent<MeshRenderer>();
                plot.DirtDry = dry;
                plot.DirtWet = wet;
            }
            return go;
        }

        // A pool with up to three fish; its spawner puts fish back every few hours.
        private static GameObject MakeFishingSpot(InteractionAssetDefinition fishing)
        {
            // Fish1 to Fish3 are the three stack visuals, one per fish left in the pool.
            GameObject go = Provider("FishingSpot", fishing).With(typeof(StackedGatherableComponent), typeof(FishingSpawner));
            go.GetComponent<BoxCollider>().size = new Vector3(2f, 0.2f, 2f);
            Obstacle(go);
            StackedGatherableComponent fish = go.GetComponent<StackedGatherableComponent>();
            fish.StackVisuals = new[] { go.Child("Fish1"), go.Child("Fish2"), go.Child("Fish3") };
            // MinStacks 0 lets the pool be fished out completely; it starts full at 3 stacks,
            // written by field name.
            fish.MinStacks = 0;
            fish.Set("m_CurrentStacks", 3);
            FishingSpawner spawner = go.GetComponent<FishingSpawner>();
            spawner.FishingSpots = new[] { fish };
            // The first restock comes 6 hours in, then attempts follow at least 6 hours apart,
            // with MaxHourDifferenceFromMin set to 2.
            spawner.HoursBeforeFirstSpawn = 6f;
            spawner.MinHoursBetweenSpawnAttempts = 6f;
            spawner.MaxHourDifferenceFromMin = 2f;
            return go;
        }

        /// <summary>
        /// Unlike the overload that takes an ordinal, this one sets no Ordinal and uses the name as
        /// the description.
        /// </summary>
        private static T Ability<T>(string name) where T : AbilityAssetDefinition
        {
            T ability = Unity.Asset<T>(name);
            ability.Name = L(name);
            ability.Description = L(name);
            ability.Icon = Art(name);
            return ability;
        }

        // A trade at the market: what the town gives (from) and gets (to); with a save key it is one of the day's limited trades.
        private static ShopDialogController.Trade Trade(string saveKey, CatalogInfo from, int fromCount, CatalogInfo to, int toCount)
        {
            // A null save key gives a buy name built from the item received, otherwise a sell name
            // built from the item given. For example, Trade("WoodForGold", Wood, 5, Gold, 10) is
            // named "Sell {0.Number} " plus Wood's asset name.
            string name = saveKey == null ? "Buy {1.Number} " + to.name : "Sell {0.Number} " + from.name;
            return new ShopDialogController.Trade
            {
                SaveKey = saveKey,
                From = new CatalogDataIntPair(from, fromCount),
                To = new CatalogDataIntPair(to, toCount),
                Name = L(name),
                Description = L("{3.Number} {1.Name} for {2.Number} {0.Name}"),
                Icon = to.Icon,
            };
        }

        // The stall: its merchant arrives from the road to the south and stands at the counter; the stall's trade ability sells.
        private static GameObject MakeMarketStall(TuningService tuning)
        {
            // The stall has no Provider interaction; the player reaches trade only through the
            // AbilitiesComponent's Trading ability.
            GameObject go = Unity.Prefab("MarketStall", typeof(MerchantScheduler), typeof(OwnableObjectComponent), typeof(AbilitiesComponent),
                typeof(FactionComponent), typeof(SlotComponent), typeof(BoxCollider));
            go.layer = Utils.Layers.GameObject;
            // The collider is 1.5 m tall and centred 0.75 m up, so its base rests on the stall's
            // root.
            go.GetComponent<BoxCollider>().size = new Vector3(2f, 1.5f, 1f);
            go.GetComponent<BoxCollider>().center = new Vector3(0f, 0.75f, 0f);
            Obstacle(go);
            go.GetComponent<AbilitiesComponent>().Abilities = new AbilityAssetDefinition[] { Trading };
            // Ownership is Role_Scheduler, the type the MerchantScheduler on this same prefab goes
            // with.
            go.GetComponent<OwnableObjectComponent>().Ownership = OwnableObjectComponent.OwnershipType.Role_Scheduler;
            Transform counter = go.Child("Counter").transform;
            counter.localPosition = new Vector3(0f, 0f, 1.5f);
            Transform road = go.Child("Road").transform;
            // The road point is 12 m in -z from the stall and is the scenario's only spawn point.
            // The counter is 1.5 m in +z.
            road.localPosition = new Vector3(0f, 0f, -12f);
            CharacterSpawnPoint spawner = go.Child("MerchantSpawner", typeof(CharacterSpawnPoint)).GetComponent<CharacterSpawnPoint>();
            spawner.DescriptionCatalog = CatDescription;
            spawner.PremadeId = CharacterSpawnPoint.KnownCharacterPremadeId.Mac;
            // The merchant spawns as a neutral character, with no master premade.
            spawner.OverrideFaction = FactionType.NEUTRAL;
            spawner.MasterPremadeId = CharacterSpawnPoint.KnownCharacterPremadeId.None;
            MerchantScheduler scheduler = go.GetComponent<MerchantScheduler>();
            // The scheduler's hours are 9 and 17, and the counter is its centre and its only test
            // path point.
            scheduler.ArriveHour = 9f;
            scheduler.LeaveHour = 17f;
            scheduler.CenterTransform = counter;
            scheduler.TestPathPoints = new[] { counter };
            scheduler.ChooseScenarioOption = Assets.Scripts.Components.Combat.Scenario.ScenarioChooseOption.RandomWeighted;
            // The go-home interaction is registered inside this method, so it exists only once the
            // stall is built.
            scheduler.LeaveInteraction = Add("Tuning/Interactions/NPCGoHome", Interaction<NPCGoHome>("Go Home"));
            scheduler.PossibleScenarios = new[]
            {
                new Assets.Scripts.Components.Combat.Scenario
                {
                    Name = "Merchant",
                    PossibleSpawners = new[] { spawner },
                    SpawnPoints = new[] { road },
                    MinNumToSpawn = 1,
                    MaxNumToSpawn = 1,
                    RequireSpawnPointsRoutable = false,
                    Weight = 1f,
                    PushedInteraction = tuning.GoHere2,
                    FindClosestStorageLocation = false,
                },
            };
            return go;
        }

        // The cow: a livestock description (her profession makes her ready to be milked every few hours) and her body in the world.
        private static void MakeCow()
        {
            BuffAssetDefinition ready = Add("Tuning/Buffs/ReadyToMilk", Buff("Ready To Milk"));
            // Unlike hidden buffs, Ready To Milk is shown in the UI, and milking requires it
            // below.
            ready.IsHiddenInUI = false;
            DecayWithBuffsMotiveDefinition udder = Add("Tuning/Motives/Milk", MakeMotive(Motive.PRODUCE_ITEM, 15f));
            // The udder starts at 0.5 at any hour of the day, compared with 1 for the work motive.
            udder.StartValueBasedOnTime = AnimationCurve.Constant(0f, 24f, 0.5f);
            // BuffTimes pairs a buff with a value: no buff at 40, Ready To Milk at 0.
            udder.BuffTimes = new[] { new BuffIntPair { Buff = null, Value = 40 }, new BuffIntPair { Buff = ready, Value = 0 } };
            ProfessionAssetDefinition livestock = Add("Tuning/Professions/Livestock", Named(Unity.Asset<ProfessionAssetDefinition>("Livestock"), p =>
            {
                p.ProfType = ProfessionType.GenericLivestock;
                p.Name = L("Livestock");
                p.IndefiniteArticleName = L("livestock");
                p.Description = L("A farm animal");
                p.Title = L("Livestock");
                // Only cows with this profession get the udder motive, through the profession's
                // AddedMotives.
                p.AddedMotives = new MotiveDefinition[] { udder };
            }));

            SocialB beMilked = Add("Tuning/Interactions/BeMilked", Interaction<SocialB>("Be Milked"));
            beMilked.AllowedAgeSpecies = AgeSpeciesFlags.Adult_Cow;
            HarvestProduceableFromLivestock milk = Add("Tuning/Interactions/MilkCow", Interaction<HarvestProduceableFromLivestock>("Milk"));
            // The milk interaction requires Ready To Milk on the cow, and its social B side is the
            // Be Milked interaction, limited to adult cows.
            milk.RequiredBuff = ready;
            milk.CustomSocialBDefinition = beMilked;
            milk.SocialBName = L("Be milked by {1.Name}");
            milk.ForceEnterSocialPosture = false;
            milk.DefaultAnimStateB = OneShotAnimState.BeHarvested_Oneshot;
            // No social outcomes are weighted; the result is the one milk dropped and +100 to the
            // cow's PRODUCE_ITEM motive.
            milk.Outcomes = new SocialA.SocialOutcomeWeightPair[0];
            milk.ProducedItems = Loot(Milk, 1);
            milk.TargetMotiveChanges = new[] { new MotiveFloatPair { Motive = Motive.PRODUCE_ITEM, Value = 100f } };
            // Only a citizen who knows TendLivestock can milk, which RegisterEconomy gives to
            // villagers above.
            milk.RequireActorKnowsActivity = ProfessionActivity.TendLivestock;
            milk.AllowAutonomousSetting = AutonomousAllowance.Always;
            milk.AdvertisedMotives = Work(60f);
            ReturnToLeashArea backToPen = Add("Tuning/Interactions/ReturnToPen", Interaction<ReturnToLeashArea>("Return To Pen"));
            backToPen.AllowedAgeSpecies = AgeSpeciesFlags.Adult_Cow;
            backToPen.AllowAutonomousSetting = AutonomousAllowance.Always;
            // Return To Pen uses a leash radius of 3 and advertises BE_LIVESTOCK at 100, the
            // motive that Stay In Pen keeps wanting.
            backToPen.NotInCombatLeashRadius = 3f;
            backToPen.AdvertisedMotives = new[] { new MotiveAdvertisement { Motive = Motive.BE_LIVESTOCK, AdvertisedValue = 100f, GrantedValue = 100f } };

            // The cow's body starts as a cat instance, so it brings the cat's components, and is
            // then renamed and changed.
            GameObject body = MakeCatInstance();
            body.name = "Cow";
            MoodTrackerComponent catMood = CatInstance.CanonicalInstance.GetComponent<MoodTrackerComponent>();
            // The cow shares the cat's packing-bags buffs, which must already be set on the cat
            // instance when this runs.
            body.GetComponent<MoodTrackerComponent>().PackingBagsBuff = catMood.PackingBagsBuff;
            body.GetComponent<MoodTrackerComponent>().ThinkingOfPackingBagsBuff = catMood.ThinkingOfPackingBagsBuff;
            body.With(typeof(LivestockComponent), typeof(LeashComponent), typeof(InteractionProviderComponent));
            // AgeSpecies Adult_Cow is the flag that Be Milked, Return To Pen and Eat From Trough
            // are limited to.
            body.GetComponent<CharacterInstanceComponent>().AgeSpecies = AgeSpeciesFlags.Adult_Cow;
            body.GetComponent<FactionComponent>().IsHumanoidMember = false;
            // This replaces the cat's initial motives instead of adding to them, so the cow only
            // feels food (decay 10) and staying in the pen (decay 2).
            body.GetComponent<MotiveComponent>().InitialMotives = new MotiveDefinition[]
            {
                Add("Tuning/Motives/CowFood", MakeMotive(Motive.FOOD, 10f)),
                Add("Tuning/Motives/StayInPen", MakeMotive(Motive.BE_LIVESTOCK, 2f)),
            };
            body.GetComponent<InteractionProviderComponent>().TargetInteractions = new InteractionAssetDefinition[] { milk, backToPen };
            CatalogInfo cow = Add("Tuning/Catalog/Cow", Catalog("Cow", PersistableParentType.NPC_CHARACTERS, body));

            GameObject description = MakeCatDescription();
            description.name = "CowDescription";
            // The faction is written by field name, and the call's result is used to point the
            // description at the cow body's catalog.
            description.GetComponent<CharacterDescriptionComponent>().Set("m_Faction", FactionType.LIVESTOCK).InstanceCatalog = cow;
            description.GetComponent<ProfessionComponent>().DefaultProfession = livestock;
            // The cow gets only a zero MOOD stat, set directly whatever the cat description had.
            description.GetComponent<StatisticComponent>().InitialStats = new[] { new StatisticComponent.StatValuePair { Type = StatType.MOOD, BaseValue = 0 } };
            // NEVER_IN_WORLD: the description is a catalog entry that the pen's spawner reads, not
            // an object placed in the world.
            CowDescription = Add("Tuning/Catalog/CowDescription", Catalog("Cow Description", PersistableParentType.NEVER_IN_WORLD, description));
        }

        // A fenced pen (six metres square) with a trough of feed; its ability buys a cow, who is kept inside.
        private static GameObject MakeLivestockPen()
        {
            GameObject go = Unity.Prefab("LivestockPen", typeof(LivestockPenComponent), typeof(AbilitiesComponent), typeof(FactionComponent), typeof(SlotComponent), typeof(BoxCollider));
            go.layer = Utils.Layers.GameObject;
            // The collider is a 0.5 m post at x 3, z -3, which is half of the 6 m width and length
            // away from the root, a corner of the pen.
            go.GetComponent<BoxCollider>().size = new Vector3(0.5f, 1f, 0.5f);
            go.GetComponent<BoxCollider>().center = new Vector3(3f, 0.5f, -3f);
            Obstacle(go);
            // Cows spawn at CONTAINMENT_SLOT_0, 1 m in +z of the root, and the pen holds at most
            // two.
            go.GetComponent<SlotComponent>().Slots = new[] { new Slot { Name = SlotName.CONTAINMENT_SLOT_0, Position = new Vector3(0f, 0f, 1f) } };
            LivestockPenComponent pen = go.GetComponent<LivestockPenComponent>();
            pen.MaxLivestock = 2;
            pen.Width = 6f;
            pen.Length = 6f;
            pen.SpawnPoints = new[] { SlotName.CONTAINMENT_SLOT_0 };
            CharacterSpawnPoint spawner = go.Child("CowSpawner", typeof(CharacterSpawnPoint)).GetComponent<CharacterSpawnPoint>();
            spawner.DescriptionCatalog = CowDescription;
            spawner.PremadeId = CharacterSpawnPoint.KnownCharacterPremadeId.Livestock_Cow;
            spawner.MasterPremadeId = CharacterSpawnPoint.KnownCharacterPremadeId.None;
            BuyCow = Add("Tuning/Abilities/BuyCow", Ability<BuyLivestockAbility>("Buy Cow"));
            // A cow costs 60 gold, paid from the Gold asset loaded at the top of RegisterEconomy.
            BuyCow.Cost = new AbilityCostTuning { CatalogCosts = new[] { new CatalogDataIntPair(Gold, 60) } };
            BuyCow.LivestockSpawner = spawner;
            BuyCow.PremadeIds = new[] { BuyLivestockAbility.LiveStockIds.Livestock_Cow_Brown };
            go.GetComponent<AbilitiesComponent>().Abilities = new AbilityAssetDefinition[] { BuyCow };

            EatFromTrough eat = Add("Tuning/Interactions/EatFromTrough", Interaction<EatFromTrough>("Eat From Trough"));
            eat.RoutingSlots = new[] { SlotName.ROUTING_SLOT_0 };
            eat.AllowedAgeSpecies = AgeSpeciesFlags.Adult_Cow;
            eat.AllowAutonomousSetting = AutonomousAllowance.Always;
            eat.AdvertisedMotives = new[] { new MotiveAdvertisement { Motive = Motive.FOOD, AdvertisedValue = 100f, GrantedValue = 100f } };
            GameObject trough = Provider("Trough", eat).With(typeof(StackedGatherableComponent));
            // The trough is parented without keeping its world position, so (2, 0, 2) is measured
            // from the pen root.
            trough.transform.SetParent(go.transform, false);
            trough.transform.localPosition = new Vector3(2f, 0f, 2f);
            // The trough's first slot, made by Provider, is moved 1.2 m in front of it on -z; the
            // eat interaction routes there.
            trough.GetComponent<SlotComponent>().Slots[0].Position = new Vector3(0f, 0f, -1.2f);
            StackedGatherableComponent feed = trough.GetComponent<StackedGatherableComponent>();
            // Ten feed visuals, Feed1 to Feed10, and the trough starts full at 10 stacks.
            feed.StackVisuals = new GameObject[10];
            for (int i = 0; i < feed.StackVisuals.Length; i++)
            {
                feed.StackVisuals[i] = trough.Child("Feed" + (i + 1));
            }
            feed.Set("m_CurrentStacks", 10);
            return go;
        }

        // An inventory item: a pile a citizen can pick up and carry, of up to three stacks.
        private static CatalogInfo Item(string name, InventoryItemType type, int price)
        {
            GameObject go = Unity.Prefab(name, typeof(StackedGatherableComponent), typeof(BoxCollider), typeof(CatalogReferenceComponent));
            go.layer = Utils.Layers.GameObject;
            // Three visuals, Stack1 to Stack3, one per stack the pile can show.
            go.GetComponent<StackedGatherableComponent>().StackVisuals = new[] { go.Child("Stack1"), go.Child("Stack2"), go.Child("Stack3") };
            go.GetComponent<BoxCollider>().size = new Vector3(0.5f, 0.5f, 0.5f);
            // Items go in the GATHERABLES parent, with their own art as both the icon and the
            // gather icon.
            CatalogInfo catalog = Catalog(name, PersistableParentType.GATHERABLES, go);
            catalog.Icon = Art(name);
            catalog.IsInventoryItem = true;
            catalog.ItemType = type;
            catalog.CanBePickedUp = true;
            catalog.IsGatherable = true;
            catalog.GatherIcon = catalog.Icon;
            catalog.SellPricePerUnit = price;
            // The prefab points back at its catalog entry, which in turn holds the prefab, so the
            // two reference each other.
            go.GetComponent<CatalogReferenceComponent>().CatalogInfo = catalog;
            return catalog;
        }

        // A standalone chest that holds every kind of item, with a slot to stand at while storing.
        private static GameObject MakeStorageChest()
        {
            GameObject go = Unity.Prefab("StorageChest", typeof(ContainerComponent), typeof(SlotComponent), typeof(BoxCollider));
            go.layer = Utils.Layers.GameObject;
            ContainerComponent container = go.GetComponent<ContainerComponent>();
            // The chest is enabled when a level loads, and storing routes to ROUTING_SLOT_0.
            container.IsEnabledOnLevelLoad = true;
            container.StoreRoutingSlots = new[] { SlotName.ROUTING_SLOT_0 };
            // The slot is 1.5 m in +z, turned 180 degrees about y, so a cat standing there faces
            // back toward the chest.
            go.GetComponent<SlotComponent>().Slots = new[] { new Slot { Name = SlotName.ROUTING_SLOT_0, Position = new Vector3(0f, 0f, 1.5f), Rotation = new Vector3(0f, 180f, 0f) } };
            go.GetComponent<BoxCollider>().size = new Vector3(1.5f, 1f, 1f);
            go.GetComponent<BoxCollider>().center = new Vector3(0f, 0.5f, 0f);
            // The collider is 1.5 m wide and 1 m high, lifted 0.5 m so it rests on the ground.
            // Obstacle's result is returned as the prefab.
            return Obstacle(go);
        }
    }
}
