// Economy's assets: the town's inventory items (food, wood, stone; gold is the shared content's) and the storage chest they
// are kept in.
using Assets.Scripts.Components;
using Assets.Scripts.Components.Catalog;
using Assets.Scripts.Animation;
using Assets.Scripts.Components.Interactions;
using Assets.Scripts.Components.Motives;
using Assets.Scripts.Components.Postures;
using Assets.Scripts.Components.Professions;
using Assets.Scripts.Components.Stats;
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
            gather.AdvertisedMotives = Work(20f);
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
            chop.AdvertisedMotives = Work(20f);
            HarvestDepleteableSource mine = Add("Tuning/Interactions/MineRock", Interaction<HarvestDepleteableSource>("Mine Rock"));
            mine.AnimState = OneShotAnimState.MineRock;
            mine.HarvestSlots = new[] { SlotName.ROUTING_SLOT_0 };
            mine.DepletedLootTable = Loot(Stone, 1);
            mine.AdvertisedMotives = Work(20f);
            Tree = Add("Tuning/Catalog/Tree", Catalog("Tree", PersistableParentType.TREES, Source("Tree", chop, ProfessionActivity.ChopTrees, Loot(Wood, 3), 3)));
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
