// The second level's night and day visitors (J43-J44): crows that come to the farm plots (a scarecrow keeps them away), the undead
// (one rises from its coffin, others from the graveyard), an abductor who carries knocked-out cats to its cage.
using Assets.Scripts.Animation;
using Assets.Scripts.Components;
using Assets.Scripts.Components.Buff;
using Assets.Scripts.Components.Building;
using Assets.Scripts.Components.Catalog;
using Assets.Scripts.Components.CharacterDescription;
using Assets.Scripts.Components.Farm;
using Assets.Scripts.Components.Grouping;
using Assets.Scripts.Components.Interactions;
using Assets.Scripts.Components.Motives;
using Assets.Scripts.Components.Postures;
using Assets.Scripts.Components.Professions;
using Assets.Scripts.Components.Scenarios;
using Assets.Scripts.Components.Stats;
using Assets.Scripts.Interactions;
using Assets.Scripts.Interactions.AssetDefinitions;
using Assets.Scripts.LevelInitialization;
using Assets.Scripts.Service;
using Assets.Scripts.Service.Persistence;
using Assets.Scripts.UI.StateMachine;
using UnityEngine;
using UnityEngine.Headless;
using static Assets.Scripts.Components.SlotComponent;
using static Assets.Scripts.Service.FactionManager;

namespace Catizens.Host
{
    public static partial class Content
    {
        /// <summary>
        /// Builds the second level's visitors as tuning assets: crows with a flying and a perched
        /// posture and a placeable scarecrow, undead who rise from a coffin or walk in from the
        /// graveyard, and an abductor who carries fallen cats to a cage it brings along.
        /// RegisterVisitors runs the three builders, and each stores its scenario in one of these
        /// properties. The builders change shared canonical prefabs (Tree, FarmPlot, Villager, the
        /// raider's description) and reuse Raid's pushed and end interactions, so those must
        /// already exist. SetUpVisitors adds the premade characters these scenarios spawn, and the
        /// abduction spawner asks for premade F1 by id.
        /// </summary>
        public static CatalogInfo Scarecrow { get; private set; }
        public static ScenarioDefinition Crows { get; private set; }
        public static ScenarioDefinition RisenUndead { get; private set; }
        public static ScenarioDefinition GraveyardUndead { get; private set; }
        public static ScenarioDefinition Abduction { get; private set; }

        /// <summary>
        /// Calls crows, undead and abductor in that order; the undead and abductor builders both
        /// read the raider's target interactions through OnHostiles.
        /// </summary>
        static partial void RegisterVisitors(TuningService tuning)
        {
            RegisterCrows(tuning);
            RegisterUndead();
            RegisterAbductor();
        }

        // The visitors' premade characters (the second level's).
        public static void SetUpVisitors(CharacterManager characters)
        {
            // Each premade is one newline-ended row; the crows go in FOREST_HOSTILE, which is the
            // same faction the crow description gets below.
            AddPremades(characters, FactionType.FOREST_HOSTILE, "D1,Crow,M,V,,,,,,,,,1,GenericCritter,,1,3,1,1,1\nD2,Crow,F,V,,,,,,,,,1,GenericCritter,,1,3,1,1,1\n" +
                "D3,Crow,M,V,,,,,,,,,1,GenericCritter,,1,3,1,1,1\n");
            // The risen undead are thieves (each rising one of them, picked by its profession); the abductor is one of its own.
            AddPremades(characters, FactionType.UNDEAD, "E1,Old Bones,M,V,,,,,,,,,1,EnemyThief,,3,2,2,1,3\nE2,Restless,F,V,,,,,,,,,1,EnemyThief,,3,2,2,1,3\n" +
                "E3,Hollow,M,V,,,,,,,,,1,EnemyThief,,3,2,2,1,3\nE4,Mossbone,F,V,,,,,,,,,1,EnemyThief,,3,2,2,1,3\nE5,Grim,M,V,,,,,,,,,1,EnemyThief,,3,2,2,1,3\n");
            // RegisterAbductor asks for this row by its id F1 through HexPreMadeIdOverride, so the
            // id must change in both places at once.
            AddPremades(characters, FactionType.UNDEAD, "F1,Grabber,M,V,,,,,,,,,1,,,3,3,2,1,3\n");
        }

        // Crows: a flock comes by day to a town with a farm plot, lands by the plots and eats the crop; a cat coming near scares them
        // up; at nightfall they fly off to the level's exit. Each scarecrow the town places makes them less likely to come.
        private static void RegisterCrows(TuningService tuning)
        {
            // One interaction serves twice: the crow buff pushes it and
            // tuning.CrowBeScaredInteraction stores it. Since it is never chosen autonomously, a
            // crow flies away only when something pushes it.
            CrowFlyAway flyAway = Add("Tuning/Interactions/CrowFlyAway", Interaction<CrowFlyAway>("Fly Away"));
            // A crow can start flying away from the ground, from the air or from a perch. The
            // perch is SITTING_IN_CHAIR, the posture type the Perched posture is given.
            flyAway.AllowedPostures = new[] { new AllowedPosture { PostureType = PostureType.STANDING }, new AllowedPosture { PostureType = PostureType.FLYING },
                new AllowedPosture { PostureType = PostureType.SITTING_IN_CHAIR } };
            flyAway.AllowAutonomousSetting = AutonomousAllowance.Never;
            tuning.CrowBeScaredInteraction = flyAway;
            flyAway.AllowedAgeSpecies = AgeSpeciesFlags.Critter_Crow;
            // Land leaves the flying or perched posture. Both postures name it as their
            // TransitionToStandingInteraction, so every crow's way back to standing goes through
            // it.
            ExitFlyingPosture land = Add("Tuning/Interactions/Land", Interaction<ExitFlyingPosture>("Land"));
            land.AllowedPostures = new[] { new AllowedPosture { PostureType = PostureType.FLYING }, new AllowedPosture { PostureType = PostureType.SITTING_IN_CHAIR } };
            land.LandOnGroundTuning = new LandingSlotComponent.LandingTuning();
            land.AllowedAgeSpecies = AgeSpeciesFlags.Critter_Crow;
            // AllowRouting lets a crow plan routes while in this posture; the crow also gets a
            // FlyerRoutingComponent in place of the cat's RoutingComponent.
            PostureAssetDefinition flying = Add("Tuning/Postures/Flying", Named(Unity.Asset<PostureAssetDefinition>("Flying"), p =>
            {
                p.PostureType = PostureType.FLYING;
                p.Name = L("Flying");
                p.AllowRouting = true;
                p.TransitionToStandingInteraction = land;
            }));
            // Scared-up crows settle in the trees' crowns (the trees are their landing spots) until hunger brings them down again.
            ObjectLinkedPostureAssetDefinition perched = Add("Tuning/Postures/Perched", Named(Unity.Asset<ObjectLinkedPostureAssetDefinition>("Perched"), p =>
            {
                // The perch reuses the SITTING_IN_CHAIR posture type, so any code that checks
                // posture types treats a perched crow as seated.
                p.PostureType = PostureType.SITTING_IN_CHAIR;
                p.Name = L("Perched");
                p.TransitionToStandingInteraction = land;
            }));
            GameObject tree = Tree.CanonicalInstance;
            SlotComponent treeSlots = tree.GetComponent<SlotComponent>();
            // Append keeps the tree's existing slots and adds a containment slot three units above
            // its base; this is the crown the crows land in.
            treeSlots.Slots = Append(treeSlots.Slots, new Slot { Name = SlotName.CONTAINMENT_SLOT_0, Position = new Vector3(0f, 3f, 0f) });
            // The new slot becomes the tree's only landing slot. The next line fetches that same
            // component again to give it default landing tuning.
            tree.AddComponent<LandingSlotComponent>().LandingSlots = new[] { SlotName.CONTAINMENT_SLOT_0 };
            tree.GetComponent<LandingSlotComponent>().Tuning = new LandingSlotComponent.LandingTuning();
            FlyToTownExit leave = Add("Tuning/Interactions/FlyToTownExit", Interaction<FlyToTownExit>("Fly Off"));
            // Takes the same array reference as flyAway rather than a copy, so a change to either
            // interaction's posture list changes both.
            leave.AllowedPostures = flyAway.AllowedPostures;
            leave.LandingTuning = new LandingSlotComponent.LandingTuning();
            leave.AllowedAgeSpecies = AgeSpeciesFlags.Critter_Crow;

            // The farm plot's beds feed crows (only crows).
            EatFromDirtPlots peck = Add("Tuning/Interactions/EatFromDirtPlots", Interaction<EatFromDirtPlots>("Peck at the Crop"));
            peck.AllowedAgeSpecies = AgeSpeciesFlags.Critter_Crow;
            // Crows choose to peck on their own: the crop advertises and grants 60 FOOD, which
            // draws them once their hunger motive drops.
            peck.AllowAutonomousSetting = AutonomousAllowance.Always;
            peck.AdvertisedMotives = new[] { new MotiveAdvertisement { Motive = Motive.FOOD, AdvertisedValue = 60f, GrantedValue = 60f } };
            // Passing true includes beds that are inactive in the farm plot prefab. Every bed must
            // carry an InteractionProviderComponent, because provider is used without a null
            // check.
            foreach (FarmDirtPlotComponent bed in FarmPlot.CanonicalInstance.GetComponentsInChildren<FarmDirtPlotComponent>(true))
            {
                InteractionProviderComponent provider = bed.GetComponent<InteractionProviderComponent>();
                provider.TargetInteractions = Append(provider.TargetInteractions, peck);
            }

            // The buff's behaviour comes from CrowBuffInstance, named by full type name. It pushes
            // flyAway at MOTIVE_DISTRESS priority, and the crow spawner gives the buff to each
            // crow it spawns.
            BuffAssetDefinition crowBuff = Add("Tuning/Buffs/Crow", Buff("Crow"));
            crowBuff.CustomBuffClass = typeof(CrowBuffInstance).FullName;
            crowBuff.InteractionPushed = flyAway;
            crowBuff.InteractionPushPriority = Assets.Scripts.Interactions.Interaction.InteractionPriority.MOTIVE_DISTRESS;

            // The crow begins as a cat instance and loses the cat's routing and mood tracking.
            // DestroyImmediate removes them at once, not at the end of the frame, so they are gone
            // before the crow is cataloged.
            GameObject crow = MakeCatInstance();
            crow.name = "Crow";
            Object.DestroyImmediate(crow.GetComponent<RoutingComponent>());
            Object.DestroyImmediate(crow.GetComponent<MoodTrackerComponent>());
            GameObject model = crow.Child("Model");
            FlockMemberComponent member = crow.AddComponent<FlockMemberComponent>().Set("m_Model", model);
            // The flock component starts disabled, and the crow's flight speed will lie between 4
            // and 8.
            member.enabled = false;
            member.MinFlightSpeed = 4f;
            member.MaxFlightSpeed = 8f;
            crow.AddComponent<FlyerRoutingComponent>();
            CharacterInstanceComponent crowInstance = crow.GetComponent<CharacterInstanceComponent>();
            crowInstance.AgeSpecies = AgeSpeciesFlags.Critter_Crow;
            crowInstance.PeriodicUpdateNearbyCharactersRadius = 4;
            crow.GetComponent<FactionComponent>().IsHumanoidMember = false;
            // The crow can only stand, fly or perch; these are the postures the interactions above
            // move it between.
            crow.GetComponent<PostureComponent>().SupportedPostures = new[] { Standing, flying, perched };
            DecayWithBuffsMotiveDefinition hunger = Add("Tuning/Motives/CrowFood", MakeMotive(Motive.FOOD, 10f));
            // The curve is flat at 0.3 across 0 to 24, so a crow's starting hunger does not depend
            // on the time it spawns.
            hunger.StartValueBasedOnTime = AnimationCurve.Constant(0f, 24f, 0.3f);
            // The crow has hunger plus the shared hostile health definition as its motives, and no
            // others.
            crow.GetComponent<MotiveComponent>().InitialMotives = new[] { hunger, sHostileHealth };
            RuntimeAnimatorController controller = crow.GetComponent<Animator>().runtimeAnimatorController;
            // The state names come from the animation enums' ToString, and the flyAway cowering
            // and the eating loop use these states.
            AnimatorStates.AddState(controller, OneShotAnimState.CowerInFear.ToString(), 0.5f);
            AnimatorStates.AddState(controller, LoopingAnimState.Eat.ToString(), 1f, true);
            // The spawned body is cataloged under NPC_CHARACTERS. Its description, built next, is
            // NEVER_IN_WORLD and points back to this catalog through InstanceCatalog.
            CatalogInfo crowInstanceCatalog = Add("Tuning/Catalog/CrowInstance", Catalog("Crow", PersistableParentType.NPC_CHARACTERS, crow));
            GameObject description = MakeCatDescription();
            description.name = "CrowDescription";
            // Crows are critters (no fight in them); their premades are the critters' of the forest, apart from its boars'.
            ProfessionAssetDefinition critter = Add("Tuning/Professions/Critter", Profession(ProfessionType.GenericCritter, "Critter", ProfessionActivity.None));
            description.GetComponent<ProfessionComponent>().DefaultProfession = critter;
            description.GetComponent<CharacterDescriptionComponent>().Set("m_Faction", FactionType.FOREST_HOSTILE).InstanceCatalog = crowInstanceCatalog;
            // Each crow has a single life.
            description.GetComponent<StatisticComponent>().InitialStats = new[] { new StatisticComponent.StatValuePair { Type = StatType.LIVES, BaseValue = 1 } };
            CatalogInfo crowDescription = Add("Tuning/Catalog/CrowDescription", Catalog("Crow Description", PersistableParentType.NEVER_IN_WORLD, description));

            // The crows are given no pushed interaction in the third argument; leave is passed
            // where the graveyard undead pass Raid.EndInteraction.
            Crows = Add("Tuning/Scenarios/Crows", Scenario("Crows", crowDescription, null, leave, 3));
            // The flags below switch off the fog spawn-point check, the route-to-town check, the
            // storage search and the blocking of other scenarios, so crows can come beside any
            // other visitor.
            Crows.RequireSpawnPointsInFog = false;
            Crows.RequireRouteToPlayerTown = false;
            Crows.FindClosestStorageLocation = false;
            Crows.BlocksOtherScenarios = false;
            Crows.Message = L("Crows are after the crop!");
            // The cast assumes Scenario put a CharacterSpawnPoint first in PossibleSpawners; if
            // not, this throws InvalidCastException.
            CharacterSpawnPoint crowSpawner = (CharacterSpawnPoint)Crows.PossibleSpawners[0];
            crowSpawner.Buffs = new[] { crowBuff };
            crowSpawner.ProfOverride = critter;

            // The scarecrow: a decoration the villagers can place.
            GameObject scarecrow = Unity.Prefab("Scarecrow", typeof(PlaceableObjectComponent), typeof(DecorationComponent), typeof(BoxCollider));
            scarecrow.layer = Utils.Layers.GameObject;
            // The 1×2×1 box has its centre at a height of 1, so it runs from the ground up to 2.
            // The placement blocker on the next line has the same extent, so nothing else can be
            // placed inside the scarecrow.
            scarecrow.GetComponent<BoxCollider>().size = new Vector3(1f, 2f, 1f);
            scarecrow.GetComponent<BoxCollider>().center = new Vector3(0f, 1f, 0f);
            scarecrow.GetComponent<PlaceableObjectComponent>().PlacementBlockers = new[] { new PlaceableObjectComponent.PlacementBox { Center = new Vector3(0f, 1f, 0f), Size = new Vector3(1f, 2f, 1f) } };
            scarecrow.GetComponent<DecorationComponent>().PopularityContribution = 1;
            Obstacle(scarecrow);
            Scarecrow = Add("Tuning/Catalog/Scarecrow", Catalog("Scarecrow", PersistableParentType.DECORATIONS, scarecrow));
            // Villagers gain a town ability to place the scarecrow as a small decoration; it costs
            // 5 gold.
            Villager.AddedTownAbilities = Append(Villager.AddedTownAbilities,
                Add("Tuning/Abilities/PlaceScarecrow", Place(Scarecrow, "Place a scarecrow to keep crows away", InBuildState.BuildCategory.Decoration, Assets.Scripts.Components.PlaceableObject.ObjectPlacer.PlacerType.Small_Decoration, Cost(InventoryItemType.GOLD, 5))));
        }

        // The undead: one lies by day in its coffin (it cannot be attacked there) and rises at night to raid the town's storage; others
        // come out of the graveyard at night once the first two days are over.
        private static void RegisterUndead()
        {
            // Getting into the coffin is neither autonomous nor user-directed, so it happens only
            // when RisenUndead pushes it. The undead routes to the coffin's ROUTING_SLOT_0 first.
            GetInCoffin getIn = Add("Tuning/Interactions/GetInCoffin", Interaction<GetInCoffin>("Get In Coffin"));
            getIn.AllowedAgeSpecies = AgeSpeciesFlags.Adult_Undead;
            getIn.AllowAutonomousSetting = AutonomousAllowance.Never;
            getIn.AllowUserDirected = false;
            getIn.RoutingSlots = new[] { SlotName.ROUTING_SLOT_0 };
            // Being in the coffin counts as LYING_IN_BED, with the coffin as the posture's target.
            // That is why the undead instance has LyingInBed added to its postures below.
            getIn.ProvidedPosture = new AllowedPosture { PostureType = PostureType.LYING_IN_BED, Stipulation = PostureStipulation.IS_TARGET };
            CatalogInfo undead = Add("Tuning/Catalog/UndeadDescription", Hostile("Undead", FactionType.UNDEAD, AgeSpeciesFlags.Adult_Undead,
                OnHostiles()));
            // The description prefab leads to the spawned body through its InstanceCatalog, and
            // postures and animations have to be set on that body.
            GameObject undeadInstance = undead.CanonicalInstance.GetComponent<CharacterDescriptionComponent>().InstanceCatalog.CanonicalInstance;
            PostureComponent postures = undeadInstance.GetComponent<PostureComponent>();
            postures.SupportedPostures = Append(postures.SupportedPostures, LyingInBed);
            LifeAnimations(undeadInstance.GetComponent<Animator>().runtimeAnimatorController);
            // The undead steal and fight back, but do not go looking for a fight: by day they stay in the coffin.
            ProfessionAssetDefinition thief = Add("Tuning/Professions/Undead", Profession(ProfessionType.EnemyThief, "Undead", ProfessionActivity.Steal));
            undead.CanonicalInstance.GetComponent<ProfessionComponent>().DefaultProfession = thief;

            // The steal interaction is the raid's own pushed interaction. Both undead scenarios
            // share it with Raid, so a change to it also changes raids.
            InteractionAssetDefinition steal = Raid.PushedInteraction;
            // Here getIn is pushed first and steal follows. With the Scheduler as the interaction
            // target, the coffin and the raid are timed by the scheduler and not aimed at the
            // town.
            RisenUndead = Add("Tuning/Scenarios/RisenUndead", Scenario("RisenUndead", undead, getIn, steal, 1));
            RisenUndead.InteractionTarget = ScenarioDefinition.PushedInteractionTarget.Scheduler;
            RisenUndead.FindClosestStorageLocation = false;
            RisenUndead.RequireSpawnPointsInFog = false;
            RisenUndead.RequireRouteToPlayerTown = false;
            RisenUndead.BlocksOtherScenarios = false;
            ((CharacterSpawnPoint)RisenUndead.PossibleSpawners[0]).ProfOverride = thief;
            ((CharacterSpawnPoint)RisenUndead.PossibleSpawners[0]).Buffs = new BuffAssetDefinition[0];

            // The graveyard undead go straight to stealing and finish with the raid's end
            // interaction. The town gets a message as soon as they spawn.
            GraveyardUndead = Add("Tuning/Scenarios/GraveyardUndead", Scenario("GraveyardUndead", undead, steal, Raid.EndInteraction, 1));
            GraveyardUndead.BlocksOtherScenarios = false;
            GraveyardUndead.Message = L("The dead walk toward the town!");
            GraveyardUndead.ShowMessageOnSpawn = true;
            ((CharacterSpawnPoint)GraveyardUndead.PossibleSpawners[0]).ProfOverride = thief;
        }

        // What others can do to a hostile (attack it, revive it): as to the raiders.
        private static InteractionAssetDefinition[] OnHostiles()
        {
            // Returns the raider body's TargetInteractions array itself, not a copy made here.
            // Both hostiles are given what players can do to a raider.
            return RaiderDescription.CanonicalInstance.GetComponent<CharacterDescriptionComponent>().InstanceCatalog.CanonicalInstance.GetComponent<InteractionProviderComponent>().TargetInteractions;
        }

        // The abductor: a hostile cat (one of the undead) who comes at night with its cage; when a cat is knocked out near it, it carries the cat off to
        // the cage.
        private static void RegisterAbductor()
        {
            BuffAssetDefinition caged = Add("Tuning/Buffs/Caged", Buff("Caged"));
            // A fallen cat is teleported to the cage's ROUTING_SLOT_0, held in its
            // CONTAINMENT_SLOT_0 and made to lie there with the Caged buff. These two slot names
            // must match the cage's slots below.
            BecomeAbducted beAbducted = Add("Tuning/Interactions/BecomeAbducted", Interaction<BecomeAbducted>("Abducted"));
            beAbducted.AllowedPostures = Fallen();
            beAbducted.AllowAutonomousSetting = AutonomousAllowance.Never;
            beAbducted.TeleportSlot = SlotName.ROUTING_SLOT_0;
            beAbducted.ContainmentSlot = SlotName.CONTAINMENT_SLOT_0;
            beAbducted.ProvidedPosture = new AllowedPosture { PostureType = PostureType.LYING_IN_BED };
            beAbducted.AddedBuff = caged;
            // The abduct interaction runs from a fighting posture. On the melee-hit animation
            // event it pushes beAbducted onto the victim at MAX_DEATH priority, sends the town
            // message with the victim's name filled into {0.Name}, and uses HealthAddition 10.
            Combat_Abduct abduct = Add("Tuning/Interactions/Abduct", Interaction<Combat_Abduct>("Abduct"));
            abduct.AllowedPostures = Fighting();
            abduct.AllowAutonomousSetting = AutonomousAllowance.Never;
            abduct.AnimState = OneShotAnimState.Attack_OneShot;
            abduct.AnimTriggers = new[] { AnimationEventId.WEAPON_MELEE_ATTACK_HIT };
            abduct.BeAbductedInteraction = beAbducted;
            abduct.BeAbductedPushPriority = Assets.Scripts.Interactions.Interaction.InteractionPriority.MAX_DEATH;
            abduct.AbductTownMessage = L("{0.Name} has been carried off to a cage!");
            abduct.HealthAddition = 10f;
            // This loads an asset already registered at this Resources path; if the path is
            // missing, Resources.Load returns null.
            abduct.CombatBDefinition = Resources.Load<CombatInteractionB>("Tuning/Interactions/BeAttacked");
            // AbductorTrackingBuffInstance drives the tracking buff, which pushes abduct at
            // COMBAT_CRITICAL. The abduction spawner hands the abductor this buff together with
            // CombatUnit.
            BuffAssetDefinition tracking = Add("Tuning/Buffs/AbductorTracking", Buff("Abductor"));
            tracking.CustomBuffClass = typeof(AbductorTrackingBuffInstance).FullName;
            tracking.InteractionPushed = abduct;
            tracking.InteractionPushPriority = Assets.Scripts.Interactions.Interaction.InteractionPriority.COMBAT_CRITICAL;

            GameObject cage = Unity.Prefab("Cage", typeof(OwnableObjectComponent), typeof(SlotComponent), typeof(BoxCollider));
            cage.layer = Utils.Layers.GameObject;
            // The cage is ownable as an object; the abduction scenario gives it to the abductor
            // that spawns with it.
            cage.GetComponent<OwnableObjectComponent>().Ownership = OwnableObjectComponent.OwnershipType.Object;
            // The routing slot sits 1.5 in front of the cage, where a captive is teleported to;
            // the containment slot at the centre holds it.
            cage.GetComponent<SlotComponent>().Slots = new[]
            {
                new Slot { Name = SlotName.ROUTING_SLOT_0, Position = new Vector3(0f, 0f, 1.5f) },
                new Slot { Name = SlotName.CONTAINMENT_SLOT_0, Position = Vector3.zero },
            };
            // A 1.5 cube centred at a height of 0.75, so the collider sits on the ground.
            cage.GetComponent<BoxCollider>().size = new Vector3(1.5f, 1.5f, 1.5f);
            cage.GetComponent<BoxCollider>().center = new Vector3(0f, 0.75f, 0f);
            CatalogInfo cageCatalog = Add("Tuning/Catalog/Cage", Catalog("Cage", PersistableParentType.DECORATIONS, cage));

            // The abductor belongs to the UNDEAD faction but uses the Adult_Cat age species, so
            // the undead-only coffin interaction does not apply to it.
            CatalogInfo abductor = Add("Tuning/Catalog/AbductorDescription", Hostile("Abductor", FactionType.UNDEAD, AgeSpeciesFlags.Adult_Cat,
                OnHostiles()));
            // The abductor's scenario spawns the cage beside it, owned by it.
            SpawnItemScenario scenario = Add("Tuning/Scenarios/Abduction", Scenario<SpawnItemScenario>("Abduction", abductor, Raid.PushedInteraction, Raid.EndInteraction, 1));
            Abduction = scenario;
            // The scenario spawns the cage catalog with the abductor. Since the abductor is not
            // leashed to the cage, it may wander off while raiding.
            scenario.ItemToSpawn = cageCatalog;
            scenario.LeashSpawnedCharToItem = false;
            // The first spawner takes its abductor from premade F1, which SetUpVisitors adds to
            // the UNDEAD faction.
            scenario.BlocksOtherScenarios = false;
            ((CharacterSpawnPoint)scenario.PossibleSpawners[0]).Buffs = new[] { CombatUnit, tracking };
            ((CharacterSpawnPoint)scenario.PossibleSpawners[0]).HexPreMadeIdOverride = "F1";
        }
    }
}
