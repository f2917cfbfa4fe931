// Economy's assets: the town's inventory items (food, wood, stone; gold is the shared content's) and the storage chest they
// are kept in.
using Assets.Scripts.Components;
using Assets.Scripts.Components.Catalog;
using Assets.Scripts.Components.Postures;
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

        static partial void RegisterEconomy(TuningService tuning)
        {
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

            Gold = Resources.Load<CatalogInfo>("Tuning/Catalog/Gold");
            Berries = Add("Tuning/Catalog/Berries", Item("Berries", InventoryItemType.FOOD, 2));
            Berries.CanonicalInstance.AddComponent<FoodDefinitionComponent>().Flags = FoodDefinitionComponent.FoodFlags.Raw | FoodDefinitionComponent.FoodFlags.Vegetable;
            Wood = Add("Tuning/Catalog/Wood", Item("Wood", InventoryItemType.WOOD, 1));
            Stone = Add("Tuning/Catalog/Stone", Item("Stone", InventoryItemType.STONE, 1));
            StorageChest = Add("Tuning/Catalog/StorageChest", Catalog("Storage Chest", PersistableParentType.BUILDINGS, MakeStorageChest()));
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
