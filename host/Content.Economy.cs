// Economy's assets: the town's inventory items (food, wood, stone; gold is the shared content's) and the storage chest they
// are kept in.
using Assets.Scripts.Components;
using Assets.Scripts.Components.Abilities;
using Assets.Scripts.Components.Abilities.AssetDefinitions;
using Assets.Scripts.Components.Building;
using Assets.Scripts.Components.Catalog;
using Assets.Scripts.Components.Farm;
using Assets.Scripts.Animation;
using Assets.Scripts.Components.Interactions;
using Assets.Scripts.Components.Motives;
using Assets.Scripts.Components.Postures;
using Assets.Scripts.Components.Professions;
using Assets.Scripts.Components.Spawner;
using Assets.Scripts.Components.Stats;
using Assets.Scripts.Components.Trait;
using Assets.Scripts.Components.Tuning;
using Assets.Scripts.Interactions;
using Assets.Scripts.Interactions.AssetDefinitions;
using Assets.Scripts.Service;
using Assets.Scripts.Service.Persistence;
using UnityEngine;
using static Assets.Scripts.Components.SlotComponent;

namespace Catizens.Host
{
    public static partial class Content
    {
        public static CatalogInfo Gold { get; private set; }
        public static CatalogInfo Berries { get; private set; }
        public static CatalogInfo Wood { get; private set; }
        public static CatalogInfo Stone { get; private set; }
        public static CatalogInfo StorageChest { get; private set; }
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

        static partial void RegisterEconomy(TuningService tuning)
        {
            Gold = Resources.Load<CatalogInfo>("Tuning/Catalog/Gold");
            Berries = Add("Tuning/Catalog/Berries", Item("Berries", InventoryItemType.FOOD, 2));
            Berries.CanonicalInstance.AddComponent<FoodDefinitionComponent>().Flags = FoodDefinitionComponent.FoodFlags.Raw | FoodDefinitionComponent.FoodFlags.Vegetable;
            Wood = Add("Tuning/Catalog/Wood", Item("Wood", InventoryItemType.WOOD, 1));
            Stone = Add("Tuning/Catalog/Stone", Item("Stone", InventoryItemType.STONE, 1));
            StorageChest = Add("Tuning/Catalog/StorageChest", Catalog("Storage Chest", PersistableParentType.BUILDINGS, MakeStorageChest()));

            // Citizens carry what they gather (and what they take out of storage) at their carry bone.
            Carrying = Add("Tuning/Postures/Carrying", Named(Unity.Asset<ObjectLinkedPostureAssetDefinition>("Carrying"), p =>
            {
                p.PostureType = PostureType.CARRYING_OBJECT;
                p.Name = L("Carrying");
                p.AllowRouting = true;
            }));
            PostureComponent postures = CatInstance.CanonicalInstance.GetComponent<PostureComponent>();
            postures.SupportedPostures = new[] { Standing, Carrying };
            CatInstance.CanonicalInstance.Child("Bone_Carry").transform.localPosition = new Vector3(0f, 0.6f, 0.4f);
            Carrying.TransitionToStandingInteraction = Add("Tuning/Interactions/PutDown", Interaction<PutDownCarriedObject>("Put Down"));
            Carrying.TransitionToStandingInteraction.AllowedPostures = Holding(PostureStipulation.NONE);

            // Picked-up items go to the nearest storage; gathering goes on while carrying a stack of the same item.
            PlaceCarriedItemInStorage store = Add("Tuning/Interactions/Store", Interaction<PlaceCarriedItemInStorage>("Store"));
            store.AllowedPostures = Holding(PostureStipulation.IS_TARGET);
            GatherItem gather = (GatherItem)tuning.GatherItemInteraction2;
            gather.PutInStorageInteraction = store;
            gather.AllowAutonomousSetting = AutonomousAllowance.Always;
            gather.AdvertisedMotives = Work(60f);
            gather.AllowedPostures = new[] { new AllowedPosture { PostureType = PostureType.STANDING }, new AllowedPosture { PostureType = PostureType.CARRYING_OBJECT } };
            tuning.PickUpInteraction2.AllowAutonomousSetting = AutonomousAllowance.Never;

            // Working citizens' haste and stress follow their mood (Life's moods may have given them one already).
            StatisticComponent stats = CatDescription.CanonicalInstance.GetComponent<StatisticComponent>();
            if (stats.InitialStats == null)
            {
                stats.InitialStats = new[] { new StatisticComponent.StatValuePair { Type = StatType.MOOD, BaseValue = 0 } };
                MoodTrackerComponent mood = CatInstance.CanonicalInstance.GetComponent<MoodTrackerComponent>();
                mood.PackingBagsBuff = Add("Tuning/Buffs/PackingBags", Buff("Packing Bags"));
                mood.ThinkingOfPackingBagsBuff = Add("Tuning/Buffs/ThinkingOfPackingBags", Buff("Thinking Of Packing Bags"));
            }

            // Villagers work: a need for it, and the simple jobs the town's sources and stations ask for.
            Villager.AddedMotives = new[] { Add("Tuning/Motives/Work", MakeMotive(Motive.DO_WORK, 8f)) };
            Villager.KnownActivities |= ProfessionActivity.ChopTrees | ProfessionActivity.Mine | ProfessionActivity.SimpleHarvesting
                | ProfessionActivity.StockGatherables | ProfessionActivity.TendFarm | ProfessionActivity.TendLivestock | ProfessionActivity.Cook;

            // A tree falls after three chops and leaves its wood; a rock gives a stone a strike until it is worn out.
            HarvestGatherableFromSource chop = Add("Tuning/Interactions/ChopTree", Interaction<HarvestGatherableFromSource>("Chop Tree"));
            chop.AnimState = OneShotAnimState.ChopTree;
            chop.AdvertisedMotives = Work(60f);
            HarvestDepleteableSource mine = Add("Tuning/Interactions/MineRock", Interaction<HarvestDepleteableSource>("Mine Rock"));
            mine.AnimState = OneShotAnimState.MineRock;
            mine.HarvestSlots = new[] { SlotName.ROUTING_SLOT_0 };
            mine.DepletedLootTable = Loot(Stone, 1);
            mine.AdvertisedMotives = Work(60f);
            Tree = Add("Tuning/Catalog/Tree", Catalog("Tree", PersistableParentType.TREES, Source("Tree", chop, ProfessionActivity.ChopTrees, Loot(Wood, 3), 3)));
            // Crafting: the town asks for a berry pie (three berries) on its crafting panel; a citizen bakes it at the cooking pot.
            tuning.NotEnoughResources = L("Not enough resources");
            tuning.UIGrayscaleMaterial = new Material(Shader.Find("UI/Grayscale"));
            BerryPie = Add("Tuning/Catalog/BerryPie", Item("Berry Pie", InventoryItemType.FOOD, 8));
            BerryPie.CanonicalInstance.AddComponent<FoodDefinitionComponent>().Flags = FoodDefinitionComponent.FoodFlags.Cooked | FoodDefinitionComponent.FoodFlags.Vegetable;
            BakePie = Add("Tuning/Abilities/BerryPie", Recipe("Berry Pie", CraftRecipeAbility.RecipeCategory.Cooking, BerryPie, 1f, Cost(Berries, 3)));
            CraftRecipe cook = Add("Tuning/Interactions/BakeBerryPie", Interaction<CraftRecipe>("Bake {2.String}"));
            cook.CraftAbility = BakePie;
            cook.RoutingSlots = new[] { SlotName.ROUTING_SLOT_0 };
            cook.GatherCraftedItems = true;
            cook.CraftingAnim = LoopingAnimState.Forage;
            cook.CraftSpawnRadius = 1;
            cook.AllowAutonomousSetting = AutonomousAllowance.Always;
            cook.AdvertisedMotives = Work(80f);
            GameObject pot = Provider("CookingPot", cook).With(typeof(CraftingComponent));
            pot.GetComponent<CraftingComponent>().AllowedRecipes = new[] { BakePie };
            CookingPot = Add("Tuning/Catalog/CookingPot", Catalog("Cooking Pot", PersistableParentType.BUILDINGS, pot));
            // A self-producing station: a citizen stocks the kiln with two wood; two hours later two charcoal lie beside it.
            Charcoal = Add("Tuning/Catalog/Charcoal", Item("Charcoal", InventoryItemType.CRAFTING_MATERIAL, 3));
            CraftRecipeAbility burn = Add("Tuning/Abilities/Charcoal", Recipe("Charcoal", CraftRecipeAbility.RecipeCategory.Unknown, Charcoal, 2f, Cost(Wood, 2)));
            burn.ProducedCount = 2;
            StockSelfCrafter stock = Add("Tuning/Interactions/StockKiln", Interaction<StockSelfCrafter>("Stock Kiln"));
            stock.CraftAbility = burn;
            stock.RoutingSlots = new[] { SlotName.ROUTING_SLOT_0 };
            stock.AllowAutonomousSetting = AutonomousAllowance.Always;
            stock.AdvertisedMotives = Work(60f);
            GameObject kiln = Provider("Kiln", stock).With(typeof(SelfCraftingComponent));
            kiln.GetComponent<SlotComponent>().Slots = new[]
            {
                kiln.GetComponent<SlotComponent>().Slots[0],
                new Slot { Name = SlotName.CONTAINMENT_SLOT_0, Position = new Vector3(-1.2f, 0f, 0f) },
                new Slot { Name = SlotName.CONTAINMENT_SLOT_1, Position = new Vector3(1.2f, 0f, 0f) },
            };
            SelfCraftingComponent selfCrafting = kiln.GetComponent<SelfCraftingComponent>();
            selfCrafting.Recipe = burn;
            selfCrafting.SpawnSlots = new[] { SlotName.CONTAINMENT_SLOT_0, SlotName.CONTAINMENT_SLOT_1 };
            Kiln = Add("Tuning/Catalog/Kiln", Catalog("Kiln", PersistableParentType.BUILDINGS, kiln));
            // Farming: citizens tend the plot's two beds (planting), carrots grow for three hours, are harvested by tending, and wither
            // six hours after they are ripe if nobody comes.
            Carrots = Add("Tuning/Catalog/Carrots", Item("Carrots", InventoryItemType.FOOD, 2));
            Carrots.CanonicalInstance.AddComponent<FoodDefinitionComponent>().Flags = FoodDefinitionComponent.FoodFlags.Raw | FoodDefinitionComponent.FoodFlags.Vegetable;
            TendFarm tend = Add("Tuning/Interactions/TendFarm", Interaction<TendFarm>("Tend Farm"));
            tend.AllowAutonomousSetting = AutonomousAllowance.Always;
            tend.AdvertisedMotives = Work(60f);
            TendFarmImmediate tendNow = Add("Tuning/Interactions/TendFarmNow", Interaction<TendFarmImmediate>("Tend Farm"));
            tendNow.TendDef = tend;
            tendNow.AllowAutonomousSetting = AutonomousAllowance.Never;
            // The plot prefab is a tuning prefab (its CropTuning) in the resource index, named as the editor names it.
            GameObject farm = Add("Prefabs/FarmPlot", MakeFarmPlot(tendNow, tend));
            farm.AddComponent<ResourceDBNameComponent>().SetResourceName("Prefabs/FarmPlot");
            FarmPlot = Add("Tuning/Catalog/FarmPlot", Catalog("Farm Plot", PersistableParentType.DECORATIONS, farm));
            // Fishing: a citizen with the Fisher trait fishes at the spot (three fish in it, restocked by its spawner) until one bites.
            Fish = Add("Tuning/Catalog/Fish", Item("Fish", InventoryItemType.FOOD, 3));
            Fish.CanonicalInstance.AddComponent<FoodDefinitionComponent>().Flags = FoodDefinitionComponent.FoodFlags.Raw | FoodDefinitionComponent.FoodFlags.Meat;
            Add("Tuning/Traits/Fisher", Named(Unity.Asset<TraitDefinition>("Fisher"), t =>
            {
                t.Trait = TraitType.Fisher;
                t.Alignment = TraitAlignment.Positive;
                t.Name = L("Fisher");
                t.Description = L("Knows how to fish");
            }));
            FishFromPool fishing = Add("Tuning/Interactions/Fish", Interaction<FishFromPool>("Fish"));
            fishing.FishCatalog = Fish;
            fishing.LoopTimeMin = 10;
            fishing.LoopTimeMax = 30;
            fishing.BaseChanceToCatch = 40f;
            fishing.AdvertisedMotives = Work(60f);
            FishingSpot = Add("Tuning/Catalog/FishingSpot", Catalog("Fishing Spot", PersistableParentType.OTHER_HARVESTABLES, MakeFishingSpot(fishing)));
            Rock = Add("Tuning/Catalog/Rock", Catalog("Rock", PersistableParentType.OTHER_HARVESTABLES, Source("Rock", mine, ProfessionActivity.Mine, Loot(Stone, 1), 4)));

        }

        private static AllowedPosture[] Holding(PostureStipulation stipulation)
        {
            return new[] { new AllowedPosture { PostureType = PostureType.CARRYING_OBJECT, Stipulation = stipulation } };
        }

        private static MotiveAdvertisement[] Work(float value)
        {
            return new[] { new MotiveAdvertisement { Motive = Motive.DO_WORK, AdvertisedValue = value, GrantedValue = value } };
        }

        private static AbilityCostTuning Cost(CatalogInfo item, int count)
        {
            return new AbilityCostTuning { CatalogCosts = new[] { new CatalogDataIntPair(item, count) } };
        }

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

        private static LootDropsTable Loot(CatalogInfo item, int count)
        {
            LootDropsTable table = new LootDropsTable();
            table.LootSets.Add(new LootDropsSet { LootEntries = { new LootDropEntry { DroppedCatalog = item, MinCount = count, MaxCount = count } } });
            return table;
        }

        // A source of items: harvesting it wears it down (durability points) and drops its loot around it.
        private static GameObject Source(string name, InteractionAssetDefinition harvest, ProfessionActivity activity, LootDropsTable loot, int durability)
        {
            GameObject go = Provider(name, harvest);
            go.With(typeof(GatherableSourceComponent), typeof(DurabilityComponent));
            GatherableSourceComponent source = go.GetComponent<GatherableSourceComponent>();
            source.ProfessionActivity = activity;
            source.LootTable = loot;
            source.LootDropRadius = 1.5f;
            go.GetComponent<DurabilityComponent>().DurabilityPoints = durability;
            return go;
        }

        private static GameObject MakeFarmPlot(InteractionAssetDefinition tendNow, InteractionAssetDefinition tend)
        {
            GameObject go = Provider("FarmPlot", tendNow).With(typeof(FarmComponent), typeof(CropTuning), typeof(PlaceableObjectComponent), typeof(DecorationComponent));
            go.GetComponent<BoxCollider>().size = new Vector3(4f, 0.2f, 2f);
            go.GetComponent<BoxCollider>().center = Vector3.zero;
            CropTuning crop = go.GetComponent<CropTuning>();
            crop.CropCatalog = Carrots;
            crop.DamagedPhase = new CropGrowthPhase { PhaseName = "Damaged", Model = Unity.Prefab("DamagedCarrots") };
            crop.Set("m_GrowthPhases", new[]
            {
                new CropGrowthPhase { PhaseName = "Growing", PhaseType = GrowthPhaseType.GROWING, Model = Unity.Prefab("CarrotSprouts"), HoursTillNextPhase = 3f },
                new CropGrowthPhase { PhaseName = "Ripe", PhaseType = GrowthPhaseType.HARVESTABLE, Model = Unity.Prefab("RipeCarrots"), HoursTillNextPhase = 6f },
                new CropGrowthPhase { PhaseName = "Withered", PhaseType = GrowthPhaseType.WITHERED, Model = Unity.Prefab("WitheredCarrots"), HoursTillNextPhase = 6f },
            });
            go.GetComponent<PlaceableObjectComponent>().PlacementBlockers = new[] { new PlaceableObjectComponent.PlacementBox { Size = new Vector3(4f, 1f, 2f) } };
            Material dry = new Material(Shader.Find("Standard")) { name = "DryDirt" };
            Material wet = new Material(Shader.Find("Standard")) { name = "WetDirt" };
            for (int i = 0; i < 2; i++)
            {
                GameObject bed = go.Child("Bed" + (i + 1), typeof(FarmDirtPlotComponent), typeof(MeshRenderer), typeof(InteractionProviderComponent), typeof(SlotComponent), typeof(BoxCollider));
                bed.layer = Utils.Layers.GameObject;
                bed.transform.localPosition = new Vector3(i * 2f - 1f, 0f, 0f);
                bed.GetComponent<InteractionProviderComponent>().TargetInteractions = new[] { tend };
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
            GameObject go = Provider("FishingSpot", fishing).With(typeof(StackedGatherableComponent), typeof(FishingSpawner));
            go.GetComponent<BoxCollider>().size = new Vector3(2f, 0.2f, 2f);
            StackedGatherableComponent fish = go.GetComponent<StackedGatherableComponent>();
            fish.StackVisuals = new[] { go.Child("Fish1"), go.Child("Fish2"), go.Child("Fish3") };
            fish.MinStacks = 0;
            fish.Set("m_CurrentStacks", 3);
            FishingSpawner spawner = go.GetComponent<FishingSpawner>();
            spawner.FishingSpots = new[] { fish };
            spawner.HoursBeforeFirstSpawn = 6f;
            spawner.MinHoursBetweenSpawnAttempts = 6f;
            spawner.MaxHourDifferenceFromMin = 2f;
            return go;
        }

        // An inventory item: a pile a citizen can pick up and carry, of up to three stacks.
        private static CatalogInfo Item(string name, InventoryItemType type, int price)
        {
            GameObject go = Unity.Prefab(name, typeof(StackedGatherableComponent), typeof(BoxCollider));
            go.layer = Utils.Layers.GameObject;
            go.GetComponent<StackedGatherableComponent>().StackVisuals = new[] { go.Child("Stack1"), go.Child("Stack2"), go.Child("Stack3") };
            go.GetComponent<BoxCollider>().size = new Vector3(0.5f, 0.5f, 0.5f);
            CatalogInfo catalog = Catalog(name, PersistableParentType.GATHERABLES, go);
            catalog.Icon = Art(name);
            catalog.IsInventoryItem = true;
            catalog.ItemType = type;
            catalog.CanBePickedUp = true;
            catalog.IsGatherable = true;
            catalog.GatherIcon = catalog.Icon;
            catalog.SellPricePerUnit = price;
            return catalog;
        }

        // A standalone chest that holds every kind of item, with a slot to stand at while storing.
        private static GameObject MakeStorageChest()
        {
            GameObject go = Unity.Prefab("StorageChest", typeof(ContainerComponent), typeof(SlotComponent), typeof(BoxCollider));
            go.layer = Utils.Layers.GameObject;
            ContainerComponent container = go.GetComponent<ContainerComponent>();
            container.IsEnabledOnLevelLoad = true;
            container.StoreRoutingSlots = new[] { SlotName.ROUTING_SLOT_0 };
            go.GetComponent<SlotComponent>().Slots = new[] { new Slot { Name = SlotName.ROUTING_SLOT_0, Position = new Vector3(0f, 0f, 1.5f), Rotation = new Vector3(0f, 180f, 0f) } };
            go.GetComponent<BoxCollider>().size = new Vector3(1.5f, 1f, 1f);
            go.GetComponent<BoxCollider>().center = new Vector3(0f, 0.5f, 0f);
            return go;
        }
    }
}
