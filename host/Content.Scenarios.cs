// The story scenarios' assets (J45): a siege on the witch's hut (her end), the raiders' peace envoy and Catmas with its reveler.
using Assets.Scripts.Components;
using Assets.Scripts.Components.Abilities;
using Assets.Scripts.Components.Abilities.AssetDefinitions;
using Assets.Scripts.Components.Catalog;
using Assets.Scripts.Components.Headlines;
using Assets.Scripts.Components.Motives;
using Assets.Scripts.Components.Objectives.Definitions;
using Assets.Scripts.Components.PlaceableObject;
using Assets.Scripts.Components.Postures;
using Assets.Scripts.Components.Professions;
using Assets.Scripts.Components.Relationships;
using Assets.Scripts.Components.Scenarios;
using Assets.Scripts.Components.Stats;
using Assets.Scripts.Components.Tuning;
using Assets.Scripts.Interactions;
using Assets.Scripts.Interactions.AssetDefinitions;
using Assets.Scripts.LevelInitialization;
using Assets.Scripts.Service;
using Assets.Scripts.Service.Events;
using Assets.Scripts.Service.Objectives;
using Assets.Scripts.Service.Objectives.Definitions;
using Assets.Scripts.Service.Persistence;
using Assets.Scripts.UI.StateMachine;
using Assets.Scripts.UI.Widgets.Dialog;
using UnityEngine;
using static Assets.Scripts.Service.FactionManager;
using RelChange = Assets.Scripts.Components.Relationships.RelationshipTuning.RelChangeType;

namespace Catizens.Host
{
    public static partial class Content
    {
        /// <summary>
        /// The three registrations are independent of one another. The siege only changes the hut's
        /// prefab, while the peace and Catmas registrations take the tuning service so their spawns
        /// can be pushed its GoHere2 interaction.
        /// </summary>
        static partial void RegisterScenarios(TuningService tuning)
        {
            RegisterSiege();
            RegisterPeace(tuning);
            RegisterCatmas(tuning);
        }

        // Cats ordered to lay siege to the witch's hut batter it (its health) until it falls and drops its wood; then the witch
        // rises undead. Nothing advertises the siege, so no cat starts it on its own.
        private static void RegisterSiege()
        {
            // The siege interaction is stored under its tuning path and only allows the postures
            // that Fighting() returns, so it can only be run from those.
            SeigeObject siege = Add("Tuning/Interactions/LaySiege", Interaction<SeigeObject>("Lay Siege"));
            siege.AllowedPostures = Fighting();
            // The hut's health is made the same way as a character motive, from the HEALTH motive.
            // It is renamed so it is stored as its own HutHealth asset rather than sharing the
            // name MakeMotive gives it.
            DecayWithBuffsMotiveDefinition health = MakeMotive(Motive.HEALTH, 0f);
            health.name = "HutHealth";
            // The hut can take 20 points of battering. MaxValue and the starting value must be
            // changed together, or the hut would start damaged or overfull.
            health.MaxValue = 20;
            // Full to start with (a set value draws no random number, so the level's other draws stay as they were).
            health.StartingValue = 20f;
            // The canonical instance itself is changed, so every witch's hut made from it
            // afterwards carries the health, loot and siege offer.
            GameObject hut = WitchHut.CanonicalInstance;
            // The GetComponent calls below rely on With having given the hut a MotiveComponent and
            // a LootComponent. Without them those calls would find nothing.
            hut.With(typeof(MotiveComponent), typeof(LootComponent));
            hut.GetComponent<MotiveComponent>().InitialMotives = new MotiveDefinition[] { Add("Tuning/Motives/HutHealth", health) };
            // The loot table is built from Wood and 5. It is what the hut drops once its health is
            // gone.
            hut.GetComponent<LootComponent>().LootTable = Loot(Wood, 5);
            InteractionProviderComponent provider = hut.GetComponent<InteractionProviderComponent>();
            // Append keeps the hut's existing target interactions and adds the siege after them,
            // so its other offers stay in place.
            provider.TargetInteractions = Append(provider.TargetInteractions, siege);
        }

        // The witch risen undead is looked for among the undead's premades; the raiders' envoy and the Catmas
        // reveler are premades of the neutral side.
        public static void SetUpScenarios(CharacterManager characters)
        {
            // Each premade is one comma-separated row ended by a newline. The undead side gets one
            // row here and the neutral side gets two, one per row in the second string.
            AddPremades(characters, FactionType.UNDEAD, "C1,Morwen,F,,,,,,,,,,1,,,2,2,3,5,2\n");
            AddPremades(characters, FactionType.NEUTRAL, "6B0805B6,Parley,M,,,,,,,,,,1,,,2,3,2,3,2\n576CA27,Claws,M,,,,,,,,,,1,,,3,3,3,3,3\n");
        }

        /// <summary>
        /// Set by RegisterPeace; it stays null until that has run.
        /// </summary>
        public static PeaceNegotiatorScenario PeaceEnvoy { get; private set; }
        /// <summary>
        /// Filled by RegisterPeace and read by index in SetUpPeace. If SetUpPeace runs first, this
        /// array is still null and indexing it throws.
        /// </summary>
        private static CharacterSpeechDialog.Tuning[] sPeaceSpeeches;
        /// <summary>
        /// The wood objective, kept between RegisterPeace and SetUpPeace.
        /// </summary>
        private static ObjectiveAssetDefinition sPeaceObjective;
        /// <summary>
        /// The negotiation interaction, kept so SetUpPeace can hand it to the controller.
        /// </summary>
        private static InteractionAssetDefinition sNegotiate;

        // The raiders' peace envoy: on a raid's night, once the town has a house, a raider comes unarmed to talk instead. The player
        // right-clicks him and picks a cat to negotiate; agreed, he asks for wood, and once it is in the raids end.
        private static void RegisterPeace(TuningService tuning)
        {
            Social_NegotiatePeace negotiate = Add("Tuning/Interactions/NegotiatePeace", Social<Social_NegotiatePeace>("Negotiate Peace", RelChange.PositiveSmall));
            // Never autonomous: a negotiation only happens when the player picks a cat for it.
            negotiate.AllowAutonomousSetting = AutonomousAllowance.Never;
            // Most talks end in a truce; one in four the envoy refuses and the raids go on.
            negotiate.Outcomes = new[]
            {
                new SocialA.SocialOutcomeWeightPair { Outcome = Add("Tuning/SocialOutcomes/Truce", Named(Unity.Asset<SocialOutcome>("Truce"), o => o.IsSuccess = true)), Weight = 3 },
                new SocialA.SocialOutcomeWeightPair { Outcome = Add("Tuning/SocialOutcomes/NoTruce", Unity.Asset<SocialOutcome>("NoTruce")), Weight = 1 },
            };
            // Stored as the base interaction type, so the peace controller takes it as its
            // NegotiateInteraction.
            sNegotiate = negotiate;
            TalkToPeaceNegotiator talk = Add("Tuning/Interactions/TalkToEnvoy", Unity.Asset<TalkToPeaceNegotiator>("Talk to the Envoy"));
            talk.Name = L("Talk to the Envoy");
            // The envoy is a raider who is not hostile: the raiders' body, which also talks as the cats do.
            GameObject raider = RaiderDescription.CanonicalInstance.GetComponent<CharacterDescriptionComponent>().InstanceCatalog.CanonicalInstance;
            // The talk interaction goes on the raider body reached through RaiderDescription's
            // instance catalog. Every raider body made from it offers the talk, not just the
            // envoy.
            InteractionProviderComponent provider = raider.GetComponent<InteractionProviderComponent>();
            provider.TargetInteractions = Append(provider.TargetInteractions, talk);
            PostureComponent postures = raider.GetComponent<PostureComponent>();
            // Array.Find returns the cat's first supported posture of type SOCIALIZING, or null if
            // the cat has none. That result is appended to the raider's postures.
            postures.SupportedPostures = Append(postures.SupportedPostures,
                System.Array.Find(CatInstance.CanonicalInstance.GetComponent<PostureComponent>().SupportedPostures, p => p.PostureType == PostureType.SOCIALIZING));

            // The objective is re-checked whenever a gatherable changes in an inventory, and is
            // met once 25 Wood is held.
            InventoryCountObjective wood = Add("Tuning/Objectives/WoodForPeace", Unity.Asset<InventoryCountObjective>("Wood for Peace"));
            wood.Name = L("Bring the envoy {0.Number} wood");
            wood.Description = L("The raiders will keep the peace for {0.Number} wood.");
            wood.Catalog = Wood;
            // The third peace speech below also says 25 in its text. If Count changes, that text
            // must be changed to match.
            wood.Count = 25;
            wood.UpdateOnEvent = GlobalEventType.kGatherableChangedInInventory;
            sPeaceObjective = wood;

            // The scenario is stored under its tuning path. Its TrackerName identifies it by the
            // string "PeaceEnvoy".
            PeaceNegotiatorScenario envoy = Add("Tuning/Scenarios/PeaceEnvoy", Unity.Asset<PeaceNegotiatorScenario>("PeaceEnvoy"));
            envoy.TrackerName = "PeaceEnvoy";
            // The spawner is its own prefab. It spawns the raider description as the envoy
            // premade, with the faction overridden to NEUTRAL so the envoy is not hostile.
            CharacterSpawnPoint spawner = Unity.Prefab("EnvoySpawner", typeof(CharacterSpawnPoint)).GetComponent<CharacterSpawnPoint>();
            spawner.DescriptionCatalog = RaiderDescription;
            spawner.PremadeId = CharacterSpawnPoint.KnownCharacterPremadeId.RatlingPeaceEnvoy;
            spawner.OverrideFaction = FactionType.NEUTRAL;
            envoy.PossibleSpawners = new BaseSpawnPoint[] { spawner };
            // A spawn point is only used if it lies in the fog and has a route to the player's
            // town.
            envoy.RequireSpawnPointsInFog = true;
            envoy.RequireRouteToPlayerTown = true;
            // Each spawned envoy is pushed the GoHere2 interaction from the tuning service.
            envoy.PushedInteraction = tuning.GoHere2;
            // He talks as the cats do, so he has their need to.
            envoy.AddedMotives = new[] { System.Array.Find(CatInstance.CanonicalInstance.GetComponent<MotiveComponent>().InitialMotives, m => m.DesireType == Motive.SOCIALIZE) };
            envoy.ShowMessageOnSpawn = true;
            envoy.Message = L("{0.Name}, an envoy of the raiders, has come to talk");
            envoy.TownMessageType = TownManager.TownMessage.MessageType.Neutral;
            // The scenario never ends by itself; it only ends when triggered. Ending pushes the
            // raid's end interaction on every character it spawned.
            envoy.EndCondition = ScenarioDefinition.EndConditionType.ManuallyTriggered;
            envoy.EndBehavior = ScenarioDefinition.EndBehaviorType.PushEndInteractionOnAllSpawns;
            envoy.EndInteraction = Raid.EndInteraction;
            // Minimum and maximum are both 1, so exactly one envoy spawns.
            envoy.MinNumToSpawn = 1;
            envoy.MaxNumToSpawn = 1;
            // The scenario needs a House in the town before it can start.
            envoy.RequiredBuildings = new[] { House };
            PeaceEnvoy = envoy;

            // SetUpPeace reads these speeches by position: 0 success, 1 failure, 2 objective
            // explanation, 3 complete, 4 fail, 5 killed. Reordering them hands the wrong dialog to
            // each moment. The third argument of every entry is null.
            sPeaceSpeeches = new[]
            {
                Speech("We will talk. Our chief agrees to a truce.", "Good", null),
                Speech("You have nothing to say to us? Then the raids go on.", "...", null),
                Speech("For the peace, bring us 25 wood for the winter.", "We'll do it", null),
                Speech("The wood is ours, the peace is yours. No more raids.", "Farewell", null),
                Speech("Then there is no peace.", "...", null),
                Speech("You attacked an envoy! There will be no peace.", "...", null),
            };
        }

        // The raiders' scheduler with the envoy among its scenarios and the controller that plays his story.
        public static void SetUpPeace(PeaceScenarioController peace)
        {
            // A UI-blocking dialog: the player must answer Negotiate or Not now before doing
            // anything else.
            peace.IntroductionConfirmDialog = new ConfirmDialog.Tuning
            {
                Title = L("A raider's envoy"),
                Description = L("An envoy of the raiders has come to talk peace. Send a cat to negotiate?"),
                AcceptText = L("Negotiate"),
                CancelText = L("Not now"),
                IsUIBlocking = true,
            };
            // Shown while the player picks the negotiating cat.
            peace.SelectNegotiatorInstructionDesc = L("Choose a cat to negotiate with the envoy");
            peace.NegotiateInteraction = sNegotiate;
            peace.NegotiationSuccess = sPeaceSpeeches[0];
            peace.NegotiationFailure = sPeaceSpeeches[1];
            peace.ObjectiveExplanationDialog = sPeaceSpeeches[2];
            peace.Objective = sPeaceObjective;
            peace.CompleteDialog = sPeaceSpeeches[3];
            peace.FailDialog = sPeaceSpeeches[4];
            peace.KilledDialog = sPeaceSpeeches[5];
            // On success, the reaction between PLAYER and GOBLINS is set to FRIENDLY.
            peace.SuccessFactionA = FactionType.PLAYER;
            peace.SuccessFactionB = FactionType.GOBLINS;
            peace.SuccessFactionReaction = FactionReaction.FRIENDLY;
        }

        /// <summary>
        /// Set at the end of RegisterCatmas. SetUpSeason reads it, so that call needs registration
        /// to have run first.
        /// </summary>
        public static CatmasScenarioController Catmas { get; private set; }
        public static CatalogInfo FestiveTree { get; private set; }

        // Catmas: at two in the afternoon, once the town has a house, a reveler comes to the house's door. Talked to, he gives the
        // town the festive tree to build; built, the cats decorate it; then snow falls.
        private static void RegisterCatmas(TuningService tuning)
        {
            // The decorate ability's SaveKey "Ornaments" is the single key that links three
            // things: the tree's renovation Name, and the decorate objective's SpecificUpgradeKey.
            // It also supplies the renovation's 30 minutes. It costs 10 gold and raises stamina by
            // 5.
            UpgradeBuildingAbility decorate = Add("Tuning/Abilities/DecorateTree", Named(Unity.Asset<UpgradeBuildingAbility>("DecorateTree"), a =>
            {
                a.Name = L("Decorate the tree");
                a.Ordinal = 40;
                a.Description = L("Villagers hang ornaments on the festive tree");
                a.Icon = Art("ornaments");
                a.SaveKey = "Ornaments";
                a.UpgradeMinutes = 30;
                a.StamIncrease = 5;
                a.Cost = Cost(InventoryItemType.GOLD, 10);
                a.ConstructionRoutingSlots = new[] { SlotComponent.SlotName.ROUTING_SLOT_0, SlotComponent.SlotName.ROUTING_SLOT_1 };
            }));
            // The decorate ability is created before the tree because MakeFestiveTree wires that
            // same ability into the tree's abilities, upgrades and renovation.
            FestiveTree = Add("Tuning/Catalog/FestiveTree", Catalog("Festive Tree", PersistableParentType.BUILDINGS, MakeFestiveTree(decorate)));
            // The festive tree is placed with the building placer, in the Building build category,
            // for 5 wood.
            UserlessPlaceObjectAbility placeTree = Add("Tuning/Abilities/PlaceFestiveTree", Place(FestiveTree, "Put up a festive tree",
                InBuildState.BuildCategory.Building, ObjectPlacer.PlacerType.Building, Cost(InventoryItemType.WOOD, 5)));
            // The reveler profession is of type CatmasRep with no activity. Its added town ability
            // is the tree placement, which is how the town gets the tree to build.
            ProfessionAssetDefinition reveler = Add("Tuning/Professions/Reveler", Profession(ProfessionType.CatmasRep, "Reveler", ProfessionActivity.None));
            reveler.AddedTownAbilities = new UserlessAbility[] { placeTree };

            // The reveler is a cat of the neutral side: Talk to the Reveler is on every cat's body, offered on the one Catmas has come with.
            TalkToCatmasReveler talk = Add("Tuning/Interactions/TalkToReveler", Unity.Asset<TalkToCatmasReveler>("Talk to the Reveler"));
            talk.Name = L("Talk to the Reveler");
            InteractionProviderComponent provider = CatInstance.CanonicalInstance.GetComponent<InteractionProviderComponent>();
            provider.TargetInteractions = Append(provider.TargetInteractions, talk);
            // The Catmas prefab holds the controller, an ownership of Role_Scheduler and a
            // reference back to its own catalog.
            GameObject go = Unity.Prefab("Catmas", typeof(CatmasScenarioController), typeof(OwnableObjectComponent), typeof(CatalogReferenceComponent));
            go.GetComponent<OwnableObjectComponent>().Ownership = OwnableObjectComponent.OwnershipType.Role_Scheduler;
            Transform road = go.Child("Road").transform;
            // The Road child sits 12 m back along the prefab's local z axis. It is the scenario's
            // only spawn point.
            road.localPosition = new Vector3(0f, 0f, -12f);
            // The spawner is a child of the Catmas prefab. It spawns the cat description as the
            // Claws premade on the neutral side, with the reveler profession and no master
            // premade.
            CharacterSpawnPoint spawner = go.Child("RevelerSpawner", typeof(CharacterSpawnPoint)).GetComponent<CharacterSpawnPoint>();
            spawner.DescriptionCatalog = CatDescription;
            spawner.PremadeId = CharacterSpawnPoint.KnownCharacterPremadeId.Claws;
            spawner.OverrideFaction = FactionType.NEUTRAL;
            spawner.ProfOverride = reveler;
            spawner.MasterPremadeId = CharacterSpawnPoint.KnownCharacterPremadeId.None;

            // Met when one Festive Tree is owned. It is checked each time a building is added.
            HaveBuildingObjective build = Add("Tuning/Objectives/BuildFestiveTree", Unity.Asset<HaveBuildingObjective>("Build a Festive Tree"));
            build.Name = L("Put up a {0.String}");
            build.Description = L("{0.String}");
            build.Building = FestiveTree;
            build.Count = 1;
            build.UpdateOnEvent = GlobalEventType.kBuildingAdded;
            // Met once one Festive Tree has the upgrade keyed by decorate.SaveKey. It is checked
            // on each object-upgraded event.
            UpgradeNewBuildingObjective ornaments = Add("Tuning/Objectives/DecorateFestiveTree", Unity.Asset<UpgradeNewBuildingObjective>("Decorate the Festive Tree"));
            ornaments.Name = L("Decorate the festive tree");
            ornaments.Description = L("Hang ornaments on the festive tree");
            ornaments.BuildingCatalog = FestiveTree;
            ornaments.SpecificUpgradeKey = decorate.SaveKey;
            ornaments.Count = 1;
            ornaments.UpdateOnEvent = GlobalEventType.kObjectUpgraded;
            // With this false, the upgrade event counts even though it comes from the tree rather
            // than from a character.
            ornaments.ListenToEventOnCharacterOnly = false;

            Catmas = go.GetComponent<CatmasScenarioController>();
            // StartHour 14 is two in the afternoon. With zero minimum days, Catmas can trigger on
            // the first day.
            Catmas.StartHour = 14f;
            Catmas.MinDaysBeforeTrigger = 0f;
            // A single spawner and a single road point, with exactly one spawn. Routability of the
            // spawn point is not required, and the nearest storage location is not looked up.
            Catmas.MainScenario = new Assets.Scripts.Components.Combat.Scenario
            {
                Name = "Catmas",
                PossibleSpawners = new[] { spawner },
                SpawnPoints = new[] { road },
                MinNumToSpawn = 1,
                MaxNumToSpawn = 1,
                RequireSpawnPointsRoutable = false,
                Weight = 1f,
                PushedInteraction = tuning.GoHere2,
                FindClosestStorageLocation = false,
                Message = L("{0.Name} has come to celebrate Catmas"),
                TownMessageType = TownManager.TownMessage.MessageType.Positive,
            };
            // The setup is tied to a House's ROUTING_SLOT_0.
            Catmas.SetupBuildings = new[] { House };
            Catmas.SetupSlotNames = new[] { SlotComponent.SlotName.ROUTING_SLOT_0 };
            Catmas.IntroductionDialog = Speech("Merry Catmas! Every town should have a festive tree.", "Tell us more", "Not now");
            // The two quest-start speeches go with the two objectives in order: first build, then
            // decorate.
            Catmas.QuestStartDialogs = new[]
            {
                Speech("Put up a festive tree in the town. You can build one now.", "We will", null),
                Speech("A fine tree! Now hang ornaments on it.", "We will", null),
            };
            Catmas.BuildTreeObjective = build;
            Catmas.DecorateTreeObjective = ornaments;
            Catmas.CompleteDialog = Speech("What a festive town! Let it snow.", "Merry Catmas", null);
            Catmas.SnowWeight = 30;
            // The catalog is made from the finished prefab as a DECORATIONS entry. It is then set
            // on the prefab's own CatalogReferenceComponent, so the prefab points to the catalog
            // that wraps it.
            go.GetComponent<CatalogReferenceComponent>().CatalogInfo = Add("Tuning/Catalog/Catmas", Catalog("Catmas", PersistableParentType.DECORATIONS, go));
        }

        // The festive tree: a site the villagers build up, with the ornaments they hang on it as its upgrade.
        private static GameObject MakeFestiveTree(UpgradeBuildingAbility decorate)
        {
            // The house prefab is the source of the tree's build and repair interactions and of
            // its initial motives.
            GameObject house = House.CanonicalInstance;
            GameObject go = Unity.Prefab("FestiveTree", typeof(PlaceableObjectComponent), typeof(BuildingComponent), typeof(SlotComponent), typeof(InteractionProviderComponent),
                typeof(StatisticComponent), typeof(MotiveComponent), typeof(BoxCollider), typeof(AbilitiesComponent), typeof(UpgradeableComponent));
            go.layer = Utils.Layers.Building;
            // With height 4, the placement box centred at y 2 spans from 0 to 4, so it sits on the
            // ground like the 2 m × 4 m × 2 m box set by Box.
            Box(go, new Vector3(2f, 4f, 2f));
            go.GetComponent<PlaceableObjectComponent>().PlacementBlockers = new[] { new PlaceableObjectComponent.PlacementBox { Center = new Vector3(0f, 2f, 0f), Size = new Vector3(2f, 4f, 2f) } };
            // The two routing slots stand 2 m either side of the tree on the x axis. Their 90° and
            // 270° turns about y face each one back toward the tree's centre.
            go.GetComponent<SlotComponent>().Slots = new[]
            {
                new SlotComponent.Slot { Name = SlotComponent.SlotName.ROUTING_SLOT_0, Position = new Vector3(-2f, 0f, 0f), Rotation = new Vector3(0f, 90f, 0f) },
                new SlotComponent.Slot { Name = SlotComponent.SlotName.ROUTING_SLOT_1, Position = new Vector3(2f, 0f, 0f), Rotation = new Vector3(0f, 270f, 0f) },
            };
            // Built and repaired as a house is; hanging the ornaments is worked as a repair.
            go.GetComponent<InteractionProviderComponent>().TargetInteractions = new[] { house.GetComponent<InteractionProviderComponent>().TargetInteractions[0], house.GetComponent<InteractionProviderComponent>().TargetInteractions[1] };
            // The tree starts with a base stamina of 10. AutoInit is switched on.
            go.GetComponent<StatisticComponent>().InitialStats = new[] { new StatisticComponent.StatValuePair { Type = StatType.STAMINA, BaseValue = 10 } };
            go.GetComponent<StatisticComponent>().AutoInit = true;
            go.GetComponent<MotiveComponent>().InitialMotives = house.GetComponent<MotiveComponent>().InitialMotives;
            // A headline manager is added with the prefab returned by Headline().
            go.AddComponent<HeadlineManagerComponent>().HeadlinePrefab = Headline();
            BuildingComponent building = go.GetComponent<BuildingComponent>();
            // Building takes 30 minutes and adds 5 to popularity. Builders use the same two slots
            // as the decorate ability, and slot 0 is the entrance.
            building.MinutesToComplete = 30;
            building.PopularityContribution = 5;
            building.ConstructionRoutingSlots = new[] { SlotComponent.SlotName.ROUTING_SLOT_0, SlotComponent.SlotName.ROUTING_SLOT_1 };
            building.MainEntranceSlot = SlotComponent.SlotName.ROUTING_SLOT_0;
            // Construction builds up the Tree mesh child.
            building.BuildOrder = new System.Collections.Generic.List<GameObject> { go.Child("Tree", typeof(MeshRenderer)) };
            GameObject ornaments = go.Child("Ornaments", typeof(MeshRenderer));
            // The ornaments start hidden. The renovation's replacement is what brings them in once
            // the decoration is done.
            ornaments.SetActive(false);
            building.Renovations = new[]
            {
                new BuildingComponent.Renovation
                {
                    // The renovation's Name must equal the ability's SaveKey for the upgrade and
                    // the decorate objective to find it. Its minutes come from the ability, so
                    // both stay at 30.
                    Name = decorate.SaveKey,
                    MinutesToComplete = decorate.UpgradeMinutes,
                    ConstructionChanges = new[] { new GameObjectReplacement { Replacement = ornaments } },
                    FurnitureChanges = new CatalogReplacement[0],
                },
            };
            // The same decorate asset is listed both as an ability and as the upgrade ability.
            go.GetComponent<AbilitiesComponent>().Abilities = new AbilityAssetDefinition[] { decorate };
            go.GetComponent<UpgradeableComponent>().UpgradeAbilities = new UpgradeObjectAbility[] { decorate };
            return go;
        }

        // The riverbank's season: Catmas.
        public static void SetUpSeason(SeasonalEventManager seasons)
        {
            // This assigns whatever Catmas holds, which is still null if RegisterCatmas has not
            // run.
            seasons.CurrentEventPrefab = Catmas;
        }
    }
}
