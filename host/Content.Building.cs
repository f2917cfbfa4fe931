// Building's assets: what the town can build (a house with its bed, a decoration, a road piece, a bridge), each placed by a
// UserlessPlaceObjectAbility the villagers bring to the town's build list; the interactions that build, repair and scratch a
// building; and the abilities a placed house offers (demolish, replace, paint, upgrade, choose residents).
using Assets.Scripts.Animation;
using Assets.Scripts.Components;
using Assets.Scripts.Components.Abilities;
using Assets.Scripts.Components.Abilities.AssetDefinitions;
using Assets.Scripts.Components.Abilities.Definitions;
using Assets.Scripts.Components.Building;
using Assets.Scripts.Components.Catalog;
using Assets.Scripts.Components.Headlines;
using Assets.Scripts.Components.Interactions;
using Assets.Scripts.Components.Inventory;
using Assets.Scripts.Components.Motives;
using Assets.Scripts.Components.PlaceableObject;
using Assets.Scripts.Components.Stats;
using Assets.Scripts.Interactions;
using Assets.Scripts.Interactions.AssetDefinitions;
using Assets.Scripts.Service;
using Assets.Scripts.Service.Persistence;
using Assets.Scripts.HelperClasses;
using Assets.Scripts.UI.StateMachine;
using Assets.Scripts.UI.Widgets.Dialog;
using Assets.Scripts.UI.Widgets.Headlines;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.Localization;
using static Assets.Scripts.Components.SlotComponent;

namespace Catizens.Host
{
    public static partial class Content
    {
        public static CatalogInfo House { get; private set; }
        public static CatalogInfo StoneHouse { get; private set; }
        public static CatalogInfo Bed { get; private set; }
        public static CatalogInfo FlowerPot { get; private set; }
        public static CatalogInfo DirtRoad { get; private set; }
        public static CatalogInfo Bridge { get; private set; }
        public static MoveOrSellTargetAbility MoveOrSellDecoration { get; private set; }

        /// <summary>
        /// The order of registration matters. The interactions come first because the prefabs take
        /// them. Bed must be set before either MakeHouse call, which reads it for
        /// InstalledFurniture. health, roofColors and porch must exist before the houses.
        /// StoneHouse must exist before rebuild, which names it. Both houses must exist before the
        /// build list and the Go Inside loop at the end.
        /// </summary>
        static partial void RegisterBuilding(TuningService tuning)
        {
            // Shader.Find returns null when no shader of that name is loaded, so these two names
            // must match shaders present in the build.
            tuning.BeingPlaced = new Material(Shader.Find("Placement"));
            tuning.NotYetBuilt = new Material(Shader.Find("Not Yet Built"));
            tuning.PlaceInstruction = L("Place {0.String}");
            tuning.BuildInstructionObjectPlacer = L("Left-click to place, right-click to turn");
            tuning.BuildInstructionRoad = L("Left-click and drag to lay the road");
            // ProfReq takes one string argument at index 0. ProfLevelReq also takes a number at
            // index 1, so callers must pass two arguments in that order.
            tuning.ProfReq = L("Needs {0.String}");
            tuning.ProfLevelReq = L("Needs {0.String} level {1.Number}");


            // build and repair go through Work, so both are autonomous DO_WORK chores with
            // identical advertisements. The same three instances are later passed to both houses
            // in one array, and build also goes to the bridge.
            ConstructBuilding build = Add("Tuning/Interactions/ConstructBuilding", Work<ConstructBuilding>("Build"));
            RepairObject repair = Add("Tuning/Interactions/RepairObject", Work<RepairObject>("Repair"));
            // Scratching skips Work. With Never set, villagers do not pick it on their own, and it
            // advertises 0 while granting 40 toward RELAX, so it pulls no cat in but pays off once
            // done.
            ScratchObject scratch = Add("Tuning/Interactions/ScratchBuilding", Interaction<ScratchObject>("Scratch Walls"));
            scratch.AllowAutonomousSetting = AutonomousAllowance.Never;
            scratch.AdvertisedMotives = new[] { new MotiveAdvertisement { Motive = Motive.RELAX, AdvertisedValue = 0f, GrantedValue = 40f } };
            // The sleep interaction goes to MakeBed rather than to a house, so sleeping is offered
            // by the bed that the houses install.
            LoopingMotiveRestore sleep = Add("Tuning/Interactions/SleepInBed", Restore("Sleep In Bed", Motive.ENERGY, 50f, LoopingAnimState.SleepOnGround));

            // Bed is registered before the houses because MakeHouse copies Content.Bed into each
            // house's InstalledFurniture; moved below them, the houses would be given whatever Bed
            // held then.
            Bed = Add("Tuning/Catalog/Bed", Catalog("Bed", PersistableParentType.DECORATIONS, MakeBed(sleep)));
            FlowerPot = Add("Tuning/Catalog/FlowerPot", Catalog("Flower Pot", PersistableParentType.DECORATIONS, MakeFlowerPot()));
            // Placing a flower pot costs 5 gold (see the build list below) and selling it gives
            // back 2, the same as GoldPerDeco, so each place-and-sell round trip costs 3 gold.
            FlowerPot.SellPricePerUnit = 2;
            DirtRoad = Add("Tuning/Catalog/DirtRoad", Catalog("Dirt Road", PersistableParentType.ROADS, MakeRoad()));
            // The bridge is laid by length like a road but is filed under BUILDINGS, and
            // MakeBridge gives it the build interaction so villagers construct it.
            Bridge = Add("Tuning/Catalog/Bridge", Catalog("Wooden Bridge", PersistableParentType.BUILDINGS, MakeBridge(build)));

            // With DecayPerHour at 0, this motive changes only when something acts on it. It
            // ranges from 0 to 100, and its linked stat is the house's STAMINA, which starts at 10
            // in MakeHouse.
            MotiveDefinition health = Add("Tuning/Motives/BuildingHealth", Named(Unity.Asset<DecayWithBuffsMotiveDefinition>("BuildingHealth"), m =>
            {
                m.DesireType = Motive.HEALTH;
                m.LinkedStat = StatType.STAMINA;
                m.StatMultiplier = 10;
                m.MinValue = 0;
                m.MaxValue = 100;
                m.DecayPerHour = 0f;
                // The start curve returns 1 for every hour from 0 to 24, so a house starts the
                // same whatever time it appears; the intensity curve returns 0 everywhere on 0 to
                // 1.
                m.StartValueBasedOnTime = AnimationCurve.Constant(0f, 24f, 1f);
                m.IntensityCurve = AnimationCurve.Constant(0f, 1f, 0f);
            }));

            // What a placed house offers: demolish it, paint its roof, add a porch, choose who lives in it; a wooden one can
            // be rebuilt in stone.
            DestroySelfAbility demolish = Add("Tuning/Abilities/Demolish", Named(Unity.Asset<DestroySelfAbility>("Demolish"), a =>
            {
                a.Name = L("Demolish");
                // The five house abilities use ordinals 10 (demolish), 20 (rebuild), 30 (paint),
                // 40 (porch) and 50 (residents). This numbering is separate from the order in
                // which the abilities are passed to MakeHouse.
                a.Ordinal = 10;
                a.Description = L("Pull the building down");
                a.Icon = Art("demolish");
                a.ConfirmDialog = new ConfirmDialog.Tuning
                {
                    Title = L("Demolish this building?"),
                    Description = L("The work done on it is lost."),
                    AcceptText = L("Demolish"),
                    CancelText = new LocalizedString(),
                };
            }));
            // The ColorName strings are references: "Red" is the DefaultColorRefName MakeHouse
            // gives the roof, so renaming or removing it must be matched there.
            ColorSetTuning roofColors = Add("Tuning/Colors/Roof", Named(Unity.Asset<ColorSetTuning>("RoofColors"), c => c.ValidColors = new[]
            {
                new ColorSetTuning.ColorData { ColorName = "Red", Color = Color.red, DisplayName = L("Red") },
                new ColorSetTuning.ColorData { ColorName = "Blue", Color = Color.blue, DisplayName = L("Blue") },
            }));
            SetPaintColorAbility paint = Add("Tuning/Abilities/PaintRoof", Named(Unity.Asset<SetPaintColorAbility>("PaintRoof"), a =>
            {
                a.Name = L("Paint the roof");
                a.Ordinal = 30;
                a.Description = L("Choose the roof's colour");
                a.Icon = Art("paint");
                // Roof here matches the PartType of the only PaintablePart in MakeHouse; the
                // ability and the painted renderers meet through this value.
                a.PartType = PaintableComponent.PaintPartType.Roof;
                a.ColorUISprite = Art("colour");
                a.DialogTuning = new SelectItemDialog.Tuning { Title = L("Roof colour"), ItemColumnName = L("Colour"), CountColumnName = new LocalizedString(), AcceptText = L("Paint") };
            }));
            UpgradeBuildingAbility porch = Add("Tuning/Abilities/AddPorch", Named(Unity.Asset<UpgradeBuildingAbility>("AddPorch"), a =>
            {
                a.Name = L("Add a porch");
                a.Ordinal = 40;
                a.Description = L("Villagers build a porch onto the house");
                a.Icon = Art("porch");
                // SaveKey and UpgradeMinutes are read again by MakeHouse to name the porch
                // Renovation and set its duration, so both houses' renovations follow any change
                // here. At 60 minutes the porch takes as long as building the house.
                a.SaveKey = "Porch";
                a.UpgradeMinutes = 60;
                a.StamIncrease = 5;
                a.Cost = Cost(InventoryItemType.WOOD, 5);
                // These are the house's two outside slots, at x −3 and x 3, the same pair the
                // building's own construction uses.
                a.ConstructionRoutingSlots = new[] { SlotName.ROUTING_SLOT_0, SlotName.ROUTING_SLOT_1 };
            }));
            SelectOwnersAbility residents = Add("Tuning/Abilities/ChooseResidents", Named(Unity.Asset<SelectOwnersAbility>("ChooseResidents"), a =>
            {
                a.Name = L("Choose residents");
                a.Ordinal = 50;
                a.Description = L("Choose who lives here");
                a.Icon = Art("residents");
                // Index 0 is a number filled in where the title is shown; a house's
                // OwnableObjectComponent allows 2 owners.
                a.DialogTitle = L("Choose up to {0.Number} residents");
            }));
            // The stone house takes the same interactions and shared abilities but neither rebuild
            // nor WallsUpDown, so it cannot be rebuilt again.
            StoneHouse = Add("Tuning/Catalog/StoneHouse", Catalog("Stone House", PersistableParentType.BUILDINGS,
                MakeHouse("StoneHouse", health, roofColors, porch, new InteractionAssetDefinition[] { build, repair, scratch }, demolish, paint, residents)));
            ReplaceBuildingAbility rebuild = Add("Tuning/Abilities/RebuildInStone", Named(Unity.Asset<ReplaceBuildingAbility>("RebuildInStone"), a =>
            {
                a.Name = L("Rebuild in stone");
                a.Ordinal = 20;
                a.Description = L("Replace the house with a stone one");
                a.Icon = Art("stone");
                a.Replacement = StoneHouse;
                a.Cost = Cost(InventoryItemType.STONE, 5);
            }));
            // Every trailing argument lands in MakeHouse's params array and becomes this house's
            // AbilitiesComponent.Abilities unchanged.
            House = Add("Tuning/Catalog/House", Catalog("House", PersistableParentType.BUILDINGS,
                MakeHouse("House", health, roofColors, porch, new InteractionAssetDefinition[] { build, repair, scratch }, demolish, paint, residents, rebuild, WallsUpDown)));

            // The build panel's tool that picks up a decoration to move it (click) or sell it (right-click).
            MoveOrSellDecoration = Add("Tuning/Abilities/MoveOrSellDecoration", Named(Unity.Asset<MoveOrSellTargetAbility>("MoveOrSellDecoration"), a =>
            {
                a.Name = L("Move or sell a decoration");
                a.Description = L("Click a decoration to move it, right-click it to sell it");
                a.Icon = Art("move");
                a.InstructionTitle = L("Move or sell");
                a.InstructionDesc = L("Click a decoration to move it, right-click it to sell it");
                a.SellConfirmTitle = L("Sell {0.Name}?");
                a.SellConfirmDescription = L("Sell {0.Name} for {1.Number} gold?");
                // At 2 gold per decoration, this matches FlowerPot.SellPricePerUnit set above.
                a.GoldPerDeco = 2;
            }));

            // What the town's villagers can build.
            Villager.AddedTownAbilities = Append(Villager.AddedTownAbilities,
                Add("Tuning/Abilities/PlaceHouse", Place(House, "Build a house", InBuildState.BuildCategory.Building, ObjectPlacer.PlacerType.Building, Cost(InventoryItemType.WOOD, 10))),
                Add("Tuning/Abilities/PlaceRoad", Place(DirtRoad, "Lay a dirt road", InBuildState.BuildCategory.Infrastructure, ObjectPlacer.PlacerType.Road, Cost(InventoryItemType.STONE, 2))),
                Add("Tuning/Abilities/PlaceBridge", Place(Bridge, "Build a bridge", InBuildState.BuildCategory.Infrastructure, ObjectPlacer.PlacerType.Bridge, Cost(InventoryItemType.WOOD, 6))),
                Add("Tuning/Abilities/PlaceFlowerPot", Place(FlowerPot, "Place a flower pot", InBuildState.BuildCategory.Decoration, ObjectPlacer.PlacerType.Small_Decoration, Cost(InventoryItemType.GOLD, 5))));

            // Take Shelter: a want the directive alone raises, which going into a house answers.
            DirectiveModifiedMotiveDefinition shelter = Add("Tuning/Motives/SeekShelter", Unity.Asset<DirectiveModifiedMotiveDefinition>("SEEK_SHELTER"));
            // A base intensity of 10 with a take-shelter multiplier of 1.
            shelter.DesireType = Motive.SEEK_SHELTER;
            shelter.BaseIntensity = 10;
            shelter.IntensityMultiplierTakeShelter = 1f;
            // Appended to the canonical cat's InitialMotives rather than replacing them, so
            // motives registered elsewhere stay.
            MotiveComponent motives = CatInstance.CanonicalInstance.GetComponent<MotiveComponent>();
            motives.InitialMotives = Append(motives.InitialMotives, shelter);
            GoInside goInside = Add("Tuning/Interactions/GoInside", Interaction<GoInside>("Go Inside"));
            goInside.AllowAutonomousSetting = AutonomousAllowance.Always;
            // It advertises 100 toward SEEK_SHELTER and grants 0.
            goInside.AdvertisedMotives = new[] { new MotiveAdvertisement { Motive = Motive.SEEK_SHELTER, AdvertisedValue = 100f, GrantedValue = 0f } };
            // Go Inside is added after both house prefabs exist, on top of the interaction array
            // MakeHouse gave them; the bridge, which shares build, never receives it.
            foreach (CatalogInfo house in new[] { House, StoneHouse })
            {
                InteractionProviderComponent provider = house.CanonicalInstance.GetComponent<InteractionProviderComponent>();
                provider.TargetInteractions = Append(provider.TargetInteractions, goInside);
            }
        }

        // Work a villager does on a building when in the mood for work: worth as much as the town's best chore (cooking), so a
        // building site or a damaged house is not left while there are kilns to stock and plots to tend.
        private static T Work<T>(string name) where T : InteractionAssetDefinition
        {
            T def = Interaction<T>(name);
            def.AllowAutonomousSetting = AutonomousAllowance.Always;
            def.AdvertisedMotives = new[] { new MotiveAdvertisement { Motive = Motive.DO_WORK, AdvertisedValue = 80f, GrantedValue = 10f } };
            return def;
        }

        /// <summary>
        /// One placing ability per catalog entry: its asset name is "Place " plus the catalog's
        /// name, and its icon is looked up by that same catalog name.
        /// </summary>
        private static UserlessPlaceObjectAbility Place(CatalogInfo catalog, string description, InBuildState.BuildCategory category, ObjectPlacer.PlacerType placer, AbilityCostTuning cost)
        {
            return Named(Unity.Asset<UserlessPlaceObjectAbility>("Place " + catalog.name), a =>
            {
                a.Description = L(description);
                a.Icon = Art(catalog.name);
                a.PlacedItemCatalog = catalog;
                a.Category = category;
                a.PlacerToCreate = placer;
                a.Cost = cost;
            });
        }

        /// <summary>
        /// Only one item type per cost. For example, Cost(WOOD, 10) yields ItemCosts with a single
        /// WOOD × 10 pair, and no cost built here mixes items.
        /// </summary>
        private static AbilityCostTuning Cost(InventoryItemType item, int count)
        {
            return new AbilityCostTuning { ItemCosts = new[] { new ItemCountPair { ItemType = item, Count = count } } };
        }

        // A house: a building site the villagers build up (walls, then roof), with a bed inside, room for two residents, a
        // roof that can be painted, a porch it can be upgraded with, and health that scratching takes and repairs give back.
        private static GameObject MakeHouse(string name, MotiveDefinition health, ColorSetTuning roofColors, UpgradeBuildingAbility porch,
            InteractionAssetDefinition[] interactions, params AbilityAssetDefinition[] abilities)
        {
            // Every GetComponent below relies on its type being in this list of twelve;
            // HeadlineManagerComponent is not among them and is added by AddComponent further
            // down.
            GameObject go = Unity.Prefab(name, typeof(PlaceableObjectComponent), typeof(BuildingComponent), typeof(SlotComponent), typeof(InteractionProviderComponent),
                typeof(StatisticComponent), typeof(MotiveComponent), typeof(OwnableObjectComponent), typeof(BoxCollider), typeof(AbilitiesComponent),
                typeof(UpgradeableComponent), typeof(PaintableComponent), typeof(LootComponent));
            go.layer = Utils.Layers.Building;
            // Box centres the 4×3×4 collider at y 1.5, so it spans y 0 to 3, the same box as the
            // placement blocker and the indoor floor volume below.
            Box(go, new Vector3(4f, 3f, 4f));
            go.GetComponent<PlaceableObjectComponent>().PlacementBlockers = new[] { new PlaceableObjectComponent.PlacementBox { Center = new Vector3(0f, 1.5f, 0f), Size = new Vector3(4f, 3f, 4f) } };
            // Slots 0 and 1 sit at x −3 and x 3, outside the footprint's ±2 edges. They are turned
            // 90° and 270° about y, so each faces +x or −x toward the house's centre. Slot 2 is
            // inside, at (−1, 0, −1).
            go.GetComponent<SlotComponent>().Slots = new[]
            {
                new Slot { Name = SlotName.ROUTING_SLOT_0, Position = new Vector3(-3f, 0f, 0f), Rotation = new Vector3(0f, 90f, 0f) },
                new Slot { Name = SlotName.ROUTING_SLOT_1, Position = new Vector3(3f, 0f, 0f), Rotation = new Vector3(0f, 270f, 0f) },
                new Slot { Name = SlotName.ROUTING_SLOT_2, Position = new Vector3(-1f, 0f, -1f), Rotation = new Vector3(0f, 90f, 0f) },
            };
            go.GetComponent<InteractionProviderComponent>().TargetInteractions = interactions;
            StatisticComponent stats = go.GetComponent<StatisticComponent>();
            // STAMINA starts at 10, and AutoInit is set so these initial stats apply.
            stats.InitialStats = new[] { new StatisticComponent.StatValuePair { Type = StatType.STAMINA, BaseValue = 10 } };
            stats.AutoInit = true;
            go.GetComponent<MotiveComponent>().InitialMotives = new[] { health };
            OwnableObjectComponent ownable = go.GetComponent<OwnableObjectComponent>();
            ownable.Ownership = OwnableObjectComponent.OwnershipType.House;
            // Two owners, the same limit as the bed installed inside.
            ownable.MaxOwners = 2;
            // Headline builds a new prefab on each call, so the wooden and stone houses each get
            // their own; the health bar shows at height 4, above the 3-tall box.
            go.AddComponent<HeadlineManagerComponent>().HeadlinePrefab = Headline();
            go.GetComponent<HeadlineManagerComponent>().HealthDisplayHeight = 4f;

            // Inside, people walk; nothing else is built there.
            GameObject floor = go.Child("Floor", typeof(NavMeshModifierVolume), typeof(NavMeshSourceTag));
            // The volume repeats the collider's size and centre, covering the whole 4×3×4
            // interior.
            floor.GetComponent<NavMeshModifierVolume>().size = new Vector3(4f, 3f, 4f);
            floor.GetComponent<NavMeshModifierVolume>().center = new Vector3(0f, 1.5f, 0f);
            floor.GetComponent<NavMeshModifierVolume>().area = Utils.NavMeshAreas.Indoor;

            BuildingComponent building = go.GetComponent<BuildingComponent>();
            building.MinutesToComplete = 60;
            building.PopularityContribution = 10;
            building.ConstructionRoutingSlots = new[] { SlotName.ROUTING_SLOT_0, SlotName.ROUTING_SLOT_1 };
            // The way in: a spot just inside the door (on the indoor floor), where going inside and going home lead.
            building.MainEntranceSlot = SlotName.ROUTING_SLOT_2;
            // Index 0 is the walls and index 1 the roof. The paintable part below reads
            // BuildOrder[1] as the roof renderer, so inserting a part before the roof would
            // repaint the wrong mesh.
            building.BuildOrder = new System.Collections.Generic.List<GameObject> { go.Child("Walls", typeof(MeshRenderer)), go.Child("Roof", typeof(MeshRenderer)) };
            // Walls down, they and the roof hide and the pointer reaches what is inside (the bed).
            building.BuildOrder.ForEach(part => part.tag = "WallsDownHidden");
            GameObject porchModel = go.Child("Porch", typeof(MeshRenderer));
            // The porch model starts inactive and is referenced only as the renovation's
            // replacement.
            porchModel.SetActive(false);
            building.Renovations = new[]
            {
                new BuildingComponent.Renovation
                {
                    // The renovation's name is the porch ability's SaveKey, which ties the two
                    // together.
                    Name = porch.SaveKey,
                    MinutesToComplete = porch.UpgradeMinutes,
                    ConstructionChanges = new[] { new GameObjectReplacement { Replacement = porchModel } },
                    FurnitureChanges = new CatalogReplacement[0],
                },
            };
            go.GetComponent<AbilitiesComponent>().Abilities = abilities;
            // Pulled down, a house leaves some of its wood behind.
            go.GetComponent<LootComponent>().LootTable.LootSets.Add(new LootDropsSet { LootEntries = { new LootDropEntry { DroppedCatalog = Wood, MinCount = 4, MaxCount = 4 } } });
            // Only the porch is an upgrade, and the same porch asset is shared by both houses.
            go.GetComponent<UpgradeableComponent>().UpgradeAbilities = new UpgradeObjectAbility[] { porch };
            go.GetComponent<PaintableComponent>().Paintables = new[]
            {
                new PaintableComponent.PaintablePart
                {
                    // "_BaseColor" is the material property the chosen colour is written to, and
                    // "Red" must be a ColorName in roofColors.
                    PartType = PaintableComponent.PaintPartType.Roof,
                    AffectedRenderers = new[] { building.BuildOrder[1].GetComponent<MeshRenderer>() },
                    ColorPropertyName = "_BaseColor",
                    PossibleColors = roofColors,
                    DefaultColorRefName = "Red",
                },
            };
            // The bed sits at (−1, 0, 1), inside the footprint; this reads the static Bed, so it
            // depends on Bed being registered first.
            building.InstalledFurniture = new System.Collections.Generic.List<BuildingComponent.FurnitureLocationData>
            {
                new BuildingComponent.FurnitureLocationData { CatalogInfo = Bed, Position = new Vector3(-1f, 0f, 1f), Rotation = Vector3.zero },
            };
            return go;
        }

        // The bed inside a house: it houses two residents (the town's population limit rises by two) and they sleep in it.
        private static GameObject MakeBed(InteractionAssetDefinition sleep)
        {
            GameObject go = Provider("Bed", sleep);
            // Ownership and population are added onto the object Provider returns; MaxOwners 2
            // keeps the bed in step with the house's limit.
            go.AddComponent<OwnableObjectComponent>().Ownership = OwnableObjectComponent.OwnershipType.Bed;
            go.GetComponent<OwnableObjectComponent>().MaxOwners = 2;
            go.AddComponent<PopulationModifierComponent>().AdditionToPopulation = 2;
            return go;
        }

        // A decoration: it brightens the town (popularity) and stands in the way of anything built over it.
        private static GameObject MakeFlowerPot()
        {
            // The collider, placement blocker and nav obstacle all describe the same 1×1×1 cube.
            GameObject go = Unity.Prefab("FlowerPot", typeof(PlaceableObjectComponent), typeof(DecorationComponent), typeof(BoxCollider), typeof(NavMeshObstacle), typeof(MeshRenderer));
            go.layer = Utils.Layers.GameObject;
            Box(go, new Vector3(1f, 1f, 1f));
            go.GetComponent<PlaceableObjectComponent>().PlacementBlockers = new[] { new PlaceableObjectComponent.PlacementBox { Center = new Vector3(0f, 0.5f, 0f), Size = new Vector3(1f, 1f, 1f) } };
            // It contributes 3 to popularity, against 10 for a house and 5 for a bridge.
            go.GetComponent<DecorationComponent>().PopularityContribution = 3;
            go.GetComponent<NavMeshObstacle>().size = new Vector3(1f, 1f, 1f);
            return go;
        }

        // A road piece, laid from where the click starts for its length: the ground under it becomes road.
        private static GameObject MakeRoad()
        {
            GameObject go = Unity.Prefab("DirtRoad", typeof(PlaceableObjectComponent), typeof(RoadComponent), typeof(BoxCollider));
            go.layer = Utils.Layers.GameObject;
            go.tag = "Road";
            PlaceableObjectComponent placeable = go.GetComponent<PlaceableObjectComponent>();
            placeable.AllowVariableLengthPlacement = true;
            placeable.PlacementBlockers = new[] { new PlaceableObjectComponent.PlacementBox { Center = new Vector3(0f, 0.1f, -1f), Size = new Vector3(2f, 0.2f, 0f) } };
            // The road's nav volume and source tag both start disabled; RoadComponent receives
            // references to them below.
            GameObject volume = go.Child("RoadArea", typeof(NavMeshModifierVolume), typeof(NavMeshSourceTag));
            volume.GetComponent<NavMeshModifierVolume>().area = Utils.NavMeshAreas.Road;
            volume.GetComponent<NavMeshModifierVolume>().size = new Vector3(2f, 1f, 2f);
            volume.GetComponent<NavMeshModifierVolume>().enabled = false;
            volume.GetComponent<NavMeshSourceTag>().enabled = false;
            RoadComponent road = go.GetComponent<RoadComponent>();
            road.PopularityContributionPerUnit = 1;
            // A road can be 2 to 50 long and is made of segments of Value 1.
            road.MinLength = 2;
            road.MaxLength = 50;
            road.PrefabSegments = new[] { new PrefabIntPair { Prefab = Unity.Prefab("RoadSegment", typeof(MeshRenderer)), Value = 1 } };
            road.Collider = go.GetComponent<BoxCollider>();
            road.Collider.size = new Vector3(2f, 0.2f, 2f);
            road.ModifierVolume = volume.GetComponent<NavMeshModifierVolume>();
            road.ModifierTag = volume.GetComponent<NavMeshSourceTag>();
            return go;
        }

        // A bridge: an end piece at each side (where the walkways join the ground and builders stand) and planks between.
        private static GameObject MakeBridge(InteractionAssetDefinition build)
        {
            // The root has no slots of its own; slots 0 and 1, named by ConstructionSlots, come
            // from the two end pieces BridgeEnd builds.
            GameObject go = Unity.Prefab("WoodenBridge", typeof(PlaceableObjectComponent), typeof(BridgeComponent), typeof(SlotComponent), typeof(InteractionProviderComponent), typeof(BoxCollider));
            go.layer = Utils.Layers.GameObject;
            go.tag = "Bridge";
            PlaceableObjectComponent placeable = go.GetComponent<PlaceableObjectComponent>();
            placeable.AllowVariableLengthPlacement = true;
            placeable.PlacementBlockers = new[] { new PlaceableObjectComponent.PlacementBox { Center = new Vector3(0f, 0.5f, -1f), Size = new Vector3(2f, 1f, 0f) } };
            go.GetComponent<InteractionProviderComponent>().TargetInteractions = new[] { build };
            go.GetComponent<SlotComponent>().Slots = new Slot[0];
            GameObject deck = go.Child("Deck", typeof(NavMeshModifierVolume));
            deck.GetComponent<NavMeshModifierVolume>().area = Utils.NavMeshAreas.Road;
            BridgeComponent bridge = go.GetComponent<BridgeComponent>();
            // A bridge can be 6 to 20 long. Each end segment has Value 2 and each plank Value 1,
            // and the collider's initial depth of 6 equals MinLength.
            bridge.MinLength = 6;
            bridge.MaxLength = 20;
            bridge.MinutesToBuildPerLength = 10f;
            bridge.PopularityContribution = 5;
            bridge.StartSegment = new PrefabIntPair { Prefab = BridgeEnd("BridgeStart", SlotName.ROUTING_SLOT_0, -1.5f), Value = 2 };
            bridge.EndSegment = new PrefabIntPair { Prefab = BridgeEnd("BridgeEnd", SlotName.ROUTING_SLOT_1, 3.5f), Value = 2 };
            bridge.MiddleSegments = new[] { new PrefabIntPair { Prefab = Unity.Prefab("BridgePlank", typeof(MeshRenderer)), Value = 1 } };
            bridge.Collider = go.GetComponent<BoxCollider>();
            bridge.Collider.size = new Vector3(2f, 1f, 6f);
            bridge.NavMeshModifier = deck.GetComponent<NavMeshModifierVolume>();
            bridge.ConstructionSlots = new[] { SlotName.ROUTING_SLOT_0, SlotName.ROUTING_SLOT_1 };
            return go;
        }

        /// <summary>
        /// The slot's name comes from the argument, so the start piece carries slot 0 at z −1.5 and
        /// the end piece slot 1 at z 3.5. Both are placed at x 1.5 and turned 270°, facing −x.
        /// </summary>
        private static GameObject BridgeEnd(string name, SlotName slot, float groundZ)
        {
            GameObject go = Unity.Prefab(name, typeof(MeshRenderer), typeof(NavMeshLink), typeof(SlotComponent));
            go.GetComponent<NavMeshLink>().startPoint = new Vector3(0f, 0f, groundZ);
            go.GetComponent<NavMeshLink>().endPoint = new Vector3(0f, 0f, groundZ);
            go.GetComponent<SlotComponent>().Slots = new[] { new Slot { Name = slot, Position = new Vector3(1.5f, 0f, groundZ), Rotation = new Vector3(0f, 270f, 0f) } };
            return go;
        }

        // What shows over a building when it is selected or in build mode: its outline and its health bar (which a building
        // site fills as it is built).
        private static GameObject Headline()
        {
            // This builds a new headline prefab on each call; the outline prefab's SelectionSprite
            // points at its own SpriteRenderer.
            GameObject go = Unity.Prefab("BuildingHeadline", typeof(SelectionDisplayComponent));
            SelectionDisplayComponent selection = go.GetComponent<SelectionDisplayComponent>();
            selection.RootTransform = go.Child("Root").transform;
            GameObject outline = Unity.Prefab("SelectionOutline", typeof(SpriteRenderer), typeof(SelectionSpriteRenderer));
            outline.GetComponent<SelectionSpriteRenderer>().SelectionSprite = outline.GetComponent<SpriteRenderer>();
            selection.SelectionPrefab = outline.GetComponent<SelectionSpriteRenderer>();
            GameObject bar = Unity.Prefab("HealthBar", typeof(RectTransform), typeof(HealthDisplayWidget));
            HealthDisplayWidget health = bar.GetComponent<HealthDisplayWidget>();
            health.Background = Ui.Image(bar, "Background");
            // Foreground is a child of Background. Because it is a Filled image, its fillAmount
            // sets how much of the health sprite shows.
            health.Foreground = Ui.Image(health.Background.gameObject, "Foreground");
            health.Foreground.sprite = Art("health");
            health.Foreground.type = UnityEngine.UI.Image.Type.Filled;
            selection.HealthDisplayPrefab = health;
            return go;
        }

        /// <summary>
        /// This needs a BoxCollider already on go. The centre is raised by half the height so the
        /// box rests on the object's origin: size (4, 3, 4) gives centre (0, 1.5, 0), spanning y 0
        /// to 3.
        /// </summary>
        private static void Box(GameObject go, Vector3 size)
        {
            BoxCollider box = go.GetComponent<BoxCollider>();
            box.size = size;
            box.center = new Vector3(0f, size.y / 2f, 0f);
        }
    }
}
