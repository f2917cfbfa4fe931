// The game's assets a Unity build would ship (tuning ScriptableObjects and prefabs), made in code and handed to Resources
// under their resource paths, with the "ResourceDB" index the game's ResourceDB reads. The fewest that a level's citizens need.
using System.Collections.Generic;
using Assets.Scripts.Animation;
using Assets.Scripts.Components;
using Assets.Scripts.Components.Buff;
using Assets.Scripts.Components.Catalog;
using Assets.Scripts.Components.CharacterDescription;
using Assets.Scripts.Components.Interactions;
using Assets.Scripts.Components.Motives;
using Assets.Scripts.Components.Postures;
using Assets.Scripts.Components.Professions;
using Assets.Scripts.Components.Relationships;
using Assets.Scripts.Components.Stats;
using Assets.Scripts.Components.Trait;
using Assets.Scripts.Components.Tuning;
using Assets.Scripts.Interactions;
using Assets.Scripts.Interactions.AssetDefinitions;
using Assets.Scripts.Service;
using Assets.Scripts.Service.Persistence;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.Headless;
using UnityEngine.Localization;
using static Assets.Scripts.Components.SlotComponent;
using static Assets.Scripts.Service.FactionManager;

namespace Catizens.Host
{
    public static partial class Content
    {
        /// <summary>
        /// Name of the localization table that every string made by L goes into; Register also
        /// makes it the default table, so a LocalizedString built without a table name still
        /// resolves here.
        /// </summary>
        public const string StringTable = "Catizens";

        /// <summary>
        /// Every resource path passed to Add, in the order it was added. Register clears it at its
        /// start and joins it into the ResourceDB index at its end, so a second Register call does
        /// not list the same paths twice.
        /// </summary>
        private static readonly List<string> sPaths = new List<string>();
        /// <summary>
        /// The two relationship buffs are kept in fields rather than locals because
        /// MakeCatDescription reads them. Both are assigned in Register before MakeCatDescription
        /// runs.
        /// </summary>
        private static BuffAssetDefinition sNearFriends;
        private static BuffAssetDefinition sNearEnemies;

        /// <summary>
        /// Set only at the very end of Register. Game.Start calls Register only while this is still
        /// null, so it also marks that registration has finished.
        /// </summary>
        public static GlobalGameData GlobalGameDataPrefab { get; private set; }
        public static LevelDefinition Level { get; private set; }
        /// <summary>
        /// The description prefab's CharacterDescriptionComponent points back to CatInstance, so
        /// CatInstance is registered first.
        /// </summary>
        public static CatalogInfo CatDescription { get; private set; }
        public static CatalogInfo CatInstance { get; private set; }
        public static CatalogInfo NapSpot { get; private set; }
        public static CatalogInfo FoodBowl { get; private set; }
        public static CatalogInfo ScratchingPost { get; private set; }
        public static PostureAssetDefinition Standing { get; private set; }
        public static ProfessionAssetDefinition Villager { get; private set; }
        /// <summary>
        /// Food, Energy and Relax, decaying 6, 4 and 5 per hour. The cat prefab's MotiveComponent
        /// starts with exactly this array.
        /// </summary>
        public static MotiveDefinition[] CatMotives { get; private set; }

        // The premade citizens: id (hex), name, gender, flags (V = valid for initial villager), rarity, profession, traits, stats.
        private const string kCharactersHeader =
            "PremadeId,Name,Gender,Flags,HeadShape,EyeTexture,MouthTexture,BodyTexture,PatternTexture,EyeColor,BodyColor,PatternColor,Rarity,Profession,Traits,#STRENGTH,#STAMINA,#LUCK,#INTELLECT,#SPEED\n";

        /// <summary>
        /// The header plus seven rows, each ending in a newline, so rows appended later by
        /// AddPremades begin on a line of their own. Empty Profession and Traits cells are left
        /// empty rather than filled.
        /// </summary>
        private const string kCharacters = kCharactersHeader +
            "1,Leandra,F,VM,,,,,,,,,1,Villager,Domestic,3,3,2,3,3\n" +
            "2,Tommath,M,V,,,,,,,,,1,Villager,Socialite;Fisher,3,2,3,2,3\n" +
            "3,Pip,F,V,,,,,,,,,1,,,2,3,3,3,2\n" +
            "4,Mira,F,V,,,,,,,,,0,,,3,3,2,4,2\n" +
            "5,Rusty,M,V,,,,,,,,,0,,,2,3,3,3,3\n" +
            "6,Bram,M,V,,,,,,,,,0,Architect,,4,3,2,3,2\n" +
            "7,Odo,M,V,,,,,,,,,0,Farmer,,3,4,2,2,3\n";

        /// <summary>
        /// Order matters below: Villager, Standing, CatMotives and both relationship buffs must
        /// exist before the cat prefabs are built, because the builders read those fields and
        /// properties. The ResourceDB index is written last so it includes paths added by the area
        /// registrations.
        /// </summary>
        public static void Register()
        {
            // Both collections are cleared so that a repeated call rebuilds them from scratch
            // instead of adding to the old entries.
            sPaths.Clear();
            LocalizationTables.Clear();
            LocalizationTables.DefaultTable = StringTable;

            // Easy sets only its type, name and description; its multipliers keep whatever
            // defaults the asset class gives them. Normal also sets PopularityThresholdsMultiplier
            // to 1.25 and StatIncreaseMultiplier to 1.0.
            Add("Tuning/Difficulty/Easy", Named(Unity.Asset<GameDifficultyDefinition>("Easy"), d =>
            {
                d.DifficultyType = GameDifficulty.Easy;
                d.Name = L("Easy");
                d.Description = L("Easy");
            }));
            Add("Tuning/Difficulty/Normal", Named(Unity.Asset<GameDifficultyDefinition>("Normal"), d =>
            {
                d.DifficultyType = GameDifficulty.Normal;
                d.Name = L("Normal");
                d.Description = L("Normal");
                d.PopularityThresholdsMultiplier = 1.25f;
                d.StatIncreaseMultiplier = 1.0f;
            }));
            Level = Add("Tuning/Levels/Meadow", Named(Unity.Asset<LevelDefinition>("Meadow"), l =>
            {
                // Written as Host.Level because, inside Content, the bare name Level refers to the
                // LevelDefinition property being assigned here, not to the Level class.
                l.SceneNameToLoad = Host.Level.SceneName;
                l.LevelIndex = 0;
                l.Name = L("The Meadow");
                l.Description = L("A quiet meadow");
            }));

            // Kept in locals because they are handed to TuningService further down, once the
            // GlobalGameData prefab exists.
            MoodTuning mood = Add("Tuning/Mood", MakeMood());
            RelationshipTuning relationships = Add("Tuning/Relationships", MakeRelationships());
            Add("Tuning/GlobalTraitTuning", Unity.Asset<GlobalTraitTuning>("GlobalTraitTuning"));

            Standing = Add("Tuning/Postures/Standing", Named(Unity.Asset<PostureAssetDefinition>("Standing"), p =>
            {
                p.PostureType = PostureType.STANDING;
                p.Name = L("Standing");
                p.AllowRouting = true;
            }));

            CatMotives = new MotiveDefinition[]
            {
                Add("Tuning/Motives/Food", MakeMotive(Motive.FOOD, 6f)),
                Add("Tuning/Motives/Energy", MakeMotive(Motive.ENERGY, 4f)),
                Add("Tuning/Motives/Relax", MakeMotive(Motive.RELAX, 5f)),
            };

            // The profession allows at most 10 levels. MakeCatDescription makes it every citizen's
            // default profession, so it has to be assigned before that builder runs.
            Villager = Add("Tuning/Professions/Villager", Named(Unity.Asset<ProfessionAssetDefinition>("Villager"), p =>
            {
                p.ProfType = ProfessionType.Villager;
                p.Name = L("Villager");
                p.IndefiniteArticleName = L("a Villager");
                p.Description = L("A villager");
                p.Title = L("Villager");
                p.MaxLevel = 10;
            }));

            // Interactions the tuning names.
            GoHere goHere = Add("Tuning/Interactions/GoHere", Interaction<GoHere>("Go Here"));
            // Uses the same GoHere type as goHere but is a separate asset with its own path and
            // name. TuningService receives the two through different fields.
            GoHere goToTown = Add("Tuning/Interactions/GoToTown", Interaction<GoHere>("Go To Town"));
            PickupCarryObject pickUp = Add("Tuning/Interactions/PickUp", Interaction<PickupCarryObject>("Pick Up"));
            GatherItem gather = Add("Tuning/Interactions/Gather", Interaction<GatherItem>("Gather"));
            PlayIdle idle = Add("Tuning/Interactions/PlayIdle", Interaction<PlayIdle>("Idle"));

            // Need-restoring interactions, each on an object of the level.
            LoopingMotiveRestore nap = Add("Tuning/Interactions/Nap", Restore("Nap", Motive.ENERGY, 40f, LoopingAnimState.SleepOnGround));
            // The three restore rates are 60 for Food, 40 for Energy and 50 for Relax, against
            // decay rates of 6, 4 and 5. For example, Food drains 6 per hour, and eating refills
            // it at 60 per hour.
            LoopingMotiveRestore eat = Add("Tuning/Interactions/EatFromBowl", Restore("Eat From Bowl", Motive.FOOD, 60f, LoopingAnimState.Eat));
            LoopingMotiveRestore scratch = Add("Tuning/Interactions/Scratch", Restore("Scratch", Motive.RELAX, 50f, LoopingAnimState.GroomSelf));

            // Each object is a Provider prefab offering one restore interaction, parented under
            // DECORATIONS by default.
            NapSpot = Add("Tuning/Catalog/NapSpot", Catalog("Nap Spot", PersistableParentType.DECORATIONS, Provider("NapSpot", nap)));
            FoodBowl = Add("Tuning/Catalog/FoodBowl", Catalog("Food Bowl", PersistableParentType.DECORATIONS, Provider("FoodBowl", eat)));
            ScratchingPost = Add("Tuning/Catalog/ScratchingPost", Catalog("Scratching Post", PersistableParentType.DECORATIONS, Provider("ScratchingPost", scratch)));
            // Gold has no interaction: it is a bare prefab, never placed in the world, and turned
            // into an inventory item of type GOLD just below.
            CatalogInfo gold = Add("Tuning/Catalog/Gold", Catalog("Gold", PersistableParentType.NEVER_IN_WORLD, Unity.Prefab("Gold")));
            gold.IsInventoryItem = true;
            gold.ItemType = InventoryItemType.GOLD;

            // Buffs the tuning names.
            BuffAssetDefinition carrying = Add("Tuning/Buffs/CarryingItem", Buff("Carrying Item"));
            BuffAssetDefinition travel = Add("Tuning/Buffs/InitialTravel", Buff("Travelled"));
            BuffAssetDefinition fulfilled = Add("Tuning/Buffs/RequestFulfilled", Buff("Request Fulfilled"));
            BuffAssetDefinition levelUp = Add("Tuning/Buffs/LevelUpAvailable", Buff("Level Up Available"));
            BuffAssetDefinition boringDiet = Add("Tuning/Buffs/BoringDiet", Buff("Boring Diet"));
            BuffAssetDefinition resident = Add("Tuning/Buffs/PermanentResident", Buff("Permanent Resident"));
            BuffAssetDefinition hasObjective = Add("Tuning/Buffs/HasObjective", Buff("Has Objective"));
            BuffAssetDefinition onRoad = Add("Tuning/Buffs/OnRoad", Buff("On Road"));
            // Stored in the static fields, not in locals, so that MakeCatDescription can attach
            // them to the RelationshipComponent.
            sNearFriends = Add("Tuning/Buffs/NearFriends", Buff("Near Friends"));
            sNearEnemies = Add("Tuning/Buffs/NearEnemies", Buff("Near Enemies"));

            // CatInstance must be assigned before MakeCatDescription runs, since the description
            // prefab links to it. The instance prefab in turn needs Standing and CatMotives, which
            // are already set above.
            CatInstance = Add("Tuning/Catalog/CatInstance", Catalog("Cat", PersistableParentType.PLAYER_CHARACTERS, MakeCatInstance()));
            CatDescription = Add("Tuning/Catalog/CatDescription", Catalog("Cat Description", PersistableParentType.NEVER_IN_WORLD, MakeCatDescription()));

            // One prefab carries GlobalGameData, TuningService and OptionsManager. Later lines
            // fetch each component from it to fill in.
            GameObject ggd = Unity.Prefab("GlobalGameData", typeof(GlobalGameData), typeof(TuningService), typeof(OptionsManager));
            GlobalGameData globalData = ggd.GetComponent<GlobalGameData>();
            globalData.DefaultDifficulty = GameDifficulty.Easy;
            // Each audio source lives on its own child object, so the UI sound effects and the
            // jingles play through separate AudioSources.
            globalData.UISFXSource = ggd.Child("UISFX", typeof(AudioSource)).GetComponent<AudioSource>();
            globalData.UIJingleSource = ggd.Child("UIJingle", typeof(AudioSource)).GetComponent<AudioSource>();
            ggd.GetComponent<OptionsManager>().AvailableHotKeys = HotKeys();
            TuningService tuning = ggd.GetComponent<TuningService>();
            tuning.GoHere2 = goHere;
            tuning.GoToTownInteraction2 = goToTown;
            tuning.PickUpInteraction2 = pickUp;
            tuning.GatherItemInteraction2 = gather;
            tuning.PlayIdleInteraction = idle;
            // Five wait times, in minutes, rising from 0 to 20.
            tuning.AutonomyWaitMinsAfterInteraction = new float[] { 0f, 2f, 5f, 10f, 20f };
            tuning.CarryingItemBuff = carrying;
            tuning.InitialTravelToLevelBuff = travel;
            tuning.RequestFulfilledBuff = fulfilled;
            tuning.LevelUpAvailableBuff = levelUp;
            tuning.BoringDietBuff = boringDiet;
            tuning.PermanentResidentBuff = resident;
            tuning.HasObjectiveBuff = hasObjective;
            tuning.OnRoadBuff = onRoad;
            // Five colors. Only the second and fourth differ from white or yellow: red and green.
            tuning.BuffInstanceAlignmentColors = new[] { Color.white, Color.red, Color.white, Color.green, Color.yellow };
            tuning.MoodData = mood;
            tuning.RelationshipData = relationships;
            tuning.StatUIData = MakeStatUi();
            // Ten thresholds, each larger than the one before. The gaps grow by 50 each step: 100,
            // 150, 200, up to 500.
            tuning.ExperienceTillNextLevel = new[] { 100, 200, 350, 550, 800, 1100, 1450, 1850, 2300, 2800 };
            tuning.RarityColors = new[] { Color.white, Color.green, Color.blue, Color.magenta, Color.yellow };
            // A fresh AudioMixer is created and assigned here; no other setup is done on it.
            tuning.MasterMixer = new AudioMixer();
            // Each area's assets, in its own file (Content.<Area>.cs).
            RegisterCampaign(tuning);
            // Each area gets the same TuningService instance, so whatever fields they set end up
            // on the GlobalGameData prefab built above.
            RegisterSaves(tuning);
            RegisterControl(tuning);
            RegisterEconomy(tuning);
            RegisterBuilding(tuning);
            RegisterLife(tuning);
            RegisterPeople(tuning);
            RegisterThreats(tuning);
            RegisterVisitors(tuning);
            RegisterHelp(tuning);
            RegisterTutorial(tuning);
            RegisterScenarios(tuning);
            // Assigned only after every area has registered, because Game.Start reads this
            // property to decide whether Register still has to run.
            GlobalGameDataPrefab = globalData;

            // The index is a single text asset with one resource path per line, in the order Add
            // received them.
            Resources.Add("ResourceDB", new TextAsset(string.Join("\n", sPaths)));
        }

        // The keybinds the settings list, with their default keys.
        private static OptionsManager.HotKeyTuning[] HotKeys()
        {
            (HotKeyType key, KeyCode code)[] defaults =
            {
                (HotKeyType.Keyboard_CameraRotateCW, KeyCode.E), (HotKeyType.Keyboard_CameraRotateCCW, KeyCode.Q),
                (HotKeyType.Keyboard_CameraPanUp, KeyCode.W), (HotKeyType.Keyboard_CameraPanDown, KeyCode.S),
                (HotKeyType.Keyboard_CameraPanLeft, KeyCode.A), (HotKeyType.Keyboard_CameraPanRight, KeyCode.D),
                (HotKeyType.Keyboard_CameraZoomIn, KeyCode.R), (HotKeyType.Keyboard_CameraZoomOut, KeyCode.F),
                (HotKeyType.Mouse_CameraPan, KeyCode.Mouse2), (HotKeyType.Mouse_CameraZoom, KeyCode.Mouse2), (HotKeyType.Mouse_CameraRotate, KeyCode.Mouse2),
                (HotKeyType.Mouse_GameplaySelect, KeyCode.Mouse0), (HotKeyType.Mouse_GameplayInteract, KeyCode.Mouse1),
                (HotKeyType.GameplaySpeedPause, KeyCode.P), (HotKeyType.GameplaySpeed1, KeyCode.F1), (HotKeyType.GameplaySpeed2, KeyCode.F2),
                (HotKeyType.GameplaySpeed3, KeyCode.F3), (HotKeyType.GameplayTogglePause, KeyCode.Space), (HotKeyType.GameplayToggleUI, KeyCode.U),
                (HotKeyType.GameplayGroup1, KeyCode.Alpha1), (HotKeyType.GameplayGroup2, KeyCode.Alpha2), (HotKeyType.GameplayGroup3, KeyCode.Alpha3),
                (HotKeyType.GameplayGroup4, KeyCode.Alpha4), (HotKeyType.GameplayGroup5, KeyCode.Alpha5),
                (HotKeyType.BuildRotateLeft, KeyCode.Z), (HotKeyType.BuildRotateRight, KeyCode.X), (HotKeyType.BuildCancelConstruction, KeyCode.Delete),
                (HotKeyType.BuildToggleMenu, KeyCode.B), (HotKeyType.BuildToggleWalls, KeyCode.V),
            };
            // The display name is the enum name run through L. The restriction test assumes the
            // mouse keys sit in one contiguous enum range: any key whose value falls between
            // Mouse_CameraPan and Mouse_GameplayInteract is MouseOnly, and every other key is
            // KeyboardOnly.
            return System.Array.ConvertAll(defaults, d => new OptionsManager.HotKeyTuning
            {
                HotKey = d.key,
                DisplayName = L(d.key.ToString()),
                Default = d.code,
                Restriction = d.key >= HotKeyType.Mouse_CameraPan && d.key <= HotKeyType.Mouse_GameplayInteract ? HotKeyRestriction.MouseOnly : HotKeyRestriction.KeyboardOnly,
            });
        }

        // CharacterManager's data: the citizens' names and the premade characters of the player's faction.
        public static void SetUpCharacters(CharacterManager characters)
        {
            // Each name list is one TextAsset with one name per line. Three of the four female
            // names and all four male names also appear among the premade rows.
            characters.FemaleFirstNames = new TextAsset("Leandra\nMira\nPip\nSaffron");
            characters.MaleFirstNames = new TextAsset("Tommath\nBram\nOdo\nRusty");
            // Only the PLAYER faction starts with a premade set. AddPremades adds other factions
            // or extends existing ones.
            characters.PredefinedCharacters = new[]
            {
                new CharacterManager.FactionCharacterDefPair { Faction = FactionType.PLAYER, Characters = new TextAsset(kCharacters) },
            };
        }

        // Premade characters of another faction (rows of the characters file): CharacterManager keeps one set a faction.
        public static void AddPremades(CharacterManager characters, FactionType faction, string rows)
        {
            // Looks for an existing set for this faction first, so one faction never ends up with
            // two pairs.
            foreach (CharacterManager.FactionCharacterDefPair pair in characters.PredefinedCharacters)
            {
                if (pair.Faction == faction)
                {
                    // The rows are appended straight onto the existing text. They must end in a
                    // newline, just as the kCharacters rows do, or the next appended row would
                    // join the last line.
                    pair.Characters = new TextAsset(pair.Characters.text + rows);
                    return;
                }
            }
            // A new faction gets its own copy of the header in front of its rows. For example, the
            // NEUTRAL merchant row becomes a new pair containing the header and then that one row.
            characters.PredefinedCharacters = Append(characters.PredefinedCharacters,
                new CharacterManager.FactionCharacterDefPair { Faction = faction, Characters = new TextAsset(kCharactersHeader + rows) });
        }

        // Missing art: a blank placeholder sprite named for what it shows.
        public static Sprite Art(string name)
        {
            // A 4×4 texture with a rect covering the whole of it and a centered pivot. The name is
            // the only thing that tells one such sprite from another.
            Sprite sprite = Sprite.Create(new Texture2D(4, 4), new Rect(0f, 0f, 4f, 4f), new Vector2(0.5f, 0.5f));
            sprite.name = name;
            return sprite;
        }

        public static LocalizedString L(string text)
        {
            // The text serves as both key and value, so the English string itself is what the
            // LocalizedString looks up.
            LocalizationTables.AddString(StringTable, text, text);
            return new LocalizedString(StringTable, text);
        }

        private static T Add<T>(string path, T asset) where T : Object
        {
            // The path is recorded before the asset is registered, so the index lists paths in
            // registration order.
            sPaths.Add(path);
            Resources.Add(path, asset);
            return asset;
        }

        /// <summary>
        /// Builds a new array rather than resizing the old one. A null array counts as empty. For
        /// example, two old items plus one new one gives a length of 3, with the old items at
        /// indices 0 and 1 and the new item at index 2.
        /// </summary>
        internal static T[] Append<T>(T[] array, params T[] items)
        {
            T[] result = new T[(array?.Length ?? 0) + items.Length];
            array?.CopyTo(result, 0);
            items.CopyTo(result, result.Length - items.Length);
            return result;
        }

        /// <summary>
        /// Runs the setter on the asset and returns the same asset, so an asset can be created,
        /// filled in and passed to Add in one expression.
        /// </summary>
        private static T Named<T>(T asset, System.Action<T> set)
        {
            set(asset);
            return asset;
        }

        private static T Interaction<T>(string name) where T : InteractionAssetDefinition
        {
            T def = Unity.Asset<T>(name);
            def.Name = L(name);
            // Only STANDING is allowed. Standing is also the only posture the cat prefab supports,
            // so every interaction made here matches it.
            def.AllowedPostures = new[] { new AllowedPosture { PostureType = PostureType.STANDING } };
            return def;
        }

        private static LoopingMotiveRestore Restore(string name, Motive motive, float perHour, LoopingAnimState loop)
        {
            // Starts from the common interaction setup, so restore interactions also allow only
            // the standing posture.
            LoopingMotiveRestore def = Interaction<LoopingMotiveRestore>(name);
            def.AllowAutonomousSetting = AutonomousAllowance.Always;
            def.MainMotiveToRestore = motive;
            def.LoopAnimation = loop;
            def.MinLoopMinutes = 30f;
            // ROUTING_SLOT_0 is the same slot name that Provider puts on the object. The cat
            // stands at that slot, 1.5 units in front of the object and turned 180 degrees.
            def.RoutingSlots = new[] { SlotName.ROUTING_SLOT_0 };
            // The same per-hour value is used as both the advertised amount and the granted
            // amount.
            def.AdvertisedMotives = new[] { new MotiveAdvertisement { Motive = motive, AdvertisedValue = perHour, GrantedValue = perHour } };
            return def;
        }

        private static BuffAssetDefinition Buff(string name)
        {
            // Every buff made here uses its name as its description too, and is hidden in the UI.
            BuffAssetDefinition buff = Unity.Asset<BuffAssetDefinition>(name);
            buff.Name = L(name);
            buff.Description = L(name);
            buff.IsHiddenInUI = true;
            return buff;
        }

        private static CatalogInfo Catalog(string name, PersistableParentType parent, GameObject prefab)
        {
            // The catalog name is used as its description as well. The prefab becomes the
            // canonical instance the catalog entry points to.
            CatalogInfo catalog = Unity.Asset<CatalogInfo>(name);
            catalog.Name = L(name);
            catalog.Description = L(name);
            catalog.DefaultParentType = parent;
            catalog.CanonicalInstance = prefab;
            return catalog;
        }

        // An object that offers one interaction, with a slot to stand at while using it.
        private static GameObject Provider(string name, InteractionAssetDefinition interaction)
        {
            GameObject go = Unity.Prefab(name, typeof(InteractionProviderComponent), typeof(SlotComponent), typeof(BoxCollider));
            go.layer = Utils.Layers.GameObject;
            go.GetComponent<InteractionProviderComponent>().TargetInteractions = new[] { interaction };
            // The single slot is named ROUTING_SLOT_0 so that it matches the RoutingSlots of the
            // restore interactions built by Restore.
            go.GetComponent<SlotComponent>().Slots = new[] { new Slot { Name = SlotName.ROUTING_SLOT_0, Position = new Vector3(0f, 0f, 1.5f), Rotation = new Vector3(0f, 180f, 0f) } };
            // A one-unit cube raised by half its height, so it sits on the ground instead of half
            // buried. Obstacle sizes the NavMeshObstacle from these values.
            go.GetComponent<BoxCollider>().size = new Vector3(1f, 1f, 1f);
            go.GetComponent<BoxCollider>().center = new Vector3(0f, 0.5f, 0f);
            return Obstacle(go);
        }

        // An object that stands on the ground: a NavMeshObstacle keeps anything from being placed over it. A capsule as wide as its
        // collider's box, as the flower pot's: cats routing to it (RouteDestinationCacheComponent) stand in a ring around it.
        private static GameObject Obstacle(GameObject go)
        {
            // Reads the box already set on the object, so Provider must set the box size and
            // center before calling this.
            BoxCollider box = go.GetComponent<BoxCollider>();
            UnityEngine.AI.NavMeshObstacle obstacle = go.With(typeof(UnityEngine.AI.NavMeshObstacle)).GetComponent<UnityEngine.AI.NavMeshObstacle>();
            obstacle.center = box.center;
            // Radius is half of the wider horizontal side. For a 1×1×1 box: radius 0.5, height 1,
            // center (0, 0.5, 0).
            obstacle.radius = Mathf.Max(box.size.x, box.size.z) / 2f;
            obstacle.height = box.size.y;
            return go;
        }

        private static DecayWithBuffsMotiveDefinition MakeMotive(Motive motive, float decayPerHour)
        {
            // The asset is named after the motive's enum name, so Food, Energy and Relax each get
            // their own asset.
            DecayWithBuffsMotiveDefinition def = Unity.Asset<DecayWithBuffsMotiveDefinition>(motive.ToString());
            def.DesireType = motive;
            def.BaseIntensity = 10;
            def.MinValue = 0;
            def.MaxValue = 100;
            def.StartingValue = -1f;
            // A flat curve at 0.8 across 0 to 24.
            def.StartValueBasedOnTime = AnimationCurve.Constant(0f, 24f, 0.8f);
            def.DecayPerHour = decayPerHour;
            // A straight line from (0, 1) to (1, 0): intensity is 1 at input 0 and falls evenly to
            // 0 at input 1.
            def.IntensityCurve = AnimationCurve.Linear(0f, 1f, 1f, 0f);
            return def;
        }

        private static MoodTuning MakeMood()
        {
            MoodTuning mood = Unity.Asset<MoodTuning>("Mood");
            mood.MoodNameWrapper = L("{String}");
            List<MoodTuning.MoodBand> bands = new List<MoodTuning.MoodBand>();
            foreach (MoodTuning.MoodName band in new[] { MoodTuning.MoodName.ReallyBad, MoodTuning.MoodName.Bad, MoodTuning.MoodName.Unhappy, MoodTuning.MoodName.Neutral, MoodTuning.MoodName.Content, MoodTuning.MoodName.Good, MoodTuning.MoodName.ReallyGood })
            {
                // Threshold is the band's enum integer value divided by 100 using integer
                // division, so any remainder is dropped. The bands are added in the fixed order
                // written above, from ReallyBad to ReallyGood.
                bands.Add(new MoodTuning.MoodBand { MoodType = band, Name = L(band.ToString()), Description = L(band.ToString()), Threshold = (int)band / 100 });
            }
            mood.Thresholds = bands.ToArray();
            return mood;
        }

        private static RelationshipTuning MakeRelationships()
        {
            // Registered with only its name set; no fields are filled in here.
            RelationshipTuning rel = Unity.Asset<RelationshipTuning>("Relationships");
            return rel;
        }

        private static StatUIInfo[] MakeStatUi()
        {
            List<StatUIInfo> stats = new List<StatUIInfo>();
            // One entry for each StatType value, in enum order, each with IntTuning1 set to 10.
            foreach (StatType stat in System.Enum.GetValues(typeof(StatType)))
            {
                stats.Add(new StatUIInfo { Stat = stat, Name = L(stat.ToString()), Description = L(stat.ToString()), IntTuning1 = 10 });
            }
            return stats.ToArray();
        }

        // The citizen's description: who the cat is (name, stats, traits, profession, relationships).
        private static GameObject MakeCatDescription()
        {
            // The description prefab covers only who a cat is. Its world presence comes from
            // CatInstance, which it links to below.
            GameObject go = Unity.Prefab("CatDescription", typeof(CharacterDescriptionComponent), typeof(StatisticComponent), typeof(ProfessionComponent),
                typeof(TraitComponent), typeof(RelationshipComponent), typeof(AbilitiesComponent), typeof(EquipmentHolderComponent));
            go.GetComponent<ProfessionComponent>().DefaultProfession = Villager;
            // Both the minimum and the maximum number of random traits are 0.
            go.GetComponent<TraitComponent>().Set("MinNumRandomTraits", 0).Set("MaxNumRandomTraits", 0);
            go.GetComponent<RelationshipComponent>().NearFriendsBuff = sNearFriends;
            go.GetComponent<RelationshipComponent>().NearEnemiesBuff = sNearEnemies;
            // The faction is written into m_Faction by name. The same call chain then links the
            // description to the world prefab.
            go.GetComponent<CharacterDescriptionComponent>().Set("m_Faction", FactionType.PLAYER).InstanceCatalog = CatInstance;
            return go;
        }

        // The citizen in the world: needs, autonomy, the interaction queue, routing, postures, buffs, animation; a kinematic body, as
        // a character's, so that it sets off trigger zones.
        private static GameObject MakeCatInstance()
        {
            // The NavMeshAgent, Rigidbody and Animator are added as plain components; the lines
            // below then configure them.
            GameObject go = Unity.Prefab("Cat", typeof(CharacterInstanceComponent), typeof(AutonomyComponent), typeof(InteractionQueueComponent),
                typeof(RoutingComponent), typeof(UnityEngine.AI.NavMeshAgent), typeof(BuffComponent), typeof(PostureComponent), typeof(MotiveComponent),
                typeof(CharacterObjectivesComponent), typeof(MoodTrackerComponent), typeof(HistoryTrackerComponent), typeof(CooldownTrackerComponent),
                typeof(Animator), typeof(AnimatorHandler), typeof(FactionComponent), typeof(ObjectIdComponent), typeof(BoxCollider), typeof(Rigidbody), typeof(FoW.FogOfWarUnit));
            go.layer = Utils.Layers.Character;
            go.GetComponent<Rigidbody>().isKinematic = true;
            // The agent is added but left disabled on the prefab.
            go.GetComponent<UnityEngine.AI.NavMeshAgent>().enabled = false;
            go.GetComponent<CharacterInstanceComponent>().AgeSpecies = AgeSpeciesFlags.Adult_Cat;
            go.GetComponent<PostureComponent>().SupportedPostures = new[] { Standing };
            go.GetComponent<MotiveComponent>().InitialMotives = CatMotives;
            // The handler is given the Animator on the same object, together with a controller
            // built by Animation.MakeCatController.
            go.GetComponent<Animator>().runtimeAnimatorController = Animation.MakeCatController();
            go.GetComponent<AnimatorHandler>().TargetAnimator = go.GetComponent<Animator>();
            go.GetComponent<AnimatorHandler>().Owner = go;
            go.GetComponent<FactionComponent>().IsHumanoidMember = true;
            // Only the center is raised to half a unit; the collider keeps its default size.
            go.GetComponent<BoxCollider>().center = new Vector3(0f, 0.5f, 0f);
            // The fog-of-war radius is 12 units.
            go.GetComponent<FoW.FogOfWarUnit>().radius = 12f;
            return go;
        }

        /// <summary>
        /// These are partial methods with no return value, so they may be called before any body
        /// for them appears. Register calls each one once, in the order written there.
        /// </summary>
        static partial void RegisterCampaign(TuningService tuning);
        static partial void RegisterSaves(TuningService tuning);
        static partial void RegisterLife(TuningService tuning);
        static partial void RegisterControl(TuningService tuning);
        static partial void RegisterBuilding(TuningService tuning);
        static partial void RegisterEconomy(TuningService tuning);
        static partial void RegisterPeople(TuningService tuning);
        static partial void RegisterThreats(TuningService tuning);
        static partial void RegisterVisitors(TuningService tuning);
        static partial void RegisterHelp(TuningService tuning);
        static partial void RegisterScenarios(TuningService tuning);
    }
}
