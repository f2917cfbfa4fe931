// Threats' assets: the weather kinds and the cats' wetness and warmth, the shelter they seek from rain and snow; a rock out in the fog of
// war; fighting (health, lives, knock-out, death, the Knight and his Power Strike), the raiders with their club and the wild boars who
// come at night; the witch of the meadow and her request.
using Assets.Scripts.Animation;
using Assets.Scripts.Components;
using Assets.Scripts.Components.Abilities;
using Assets.Scripts.Components.Abilities.AssetDefinitions;
using Assets.Scripts.Components.Buff;
using Assets.Scripts.Components.Catalog;
using Assets.Scripts.Components.Combat;
using Assets.Scripts.Components.CharacterDescription;
using Assets.Scripts.Components.Equipment;
using Assets.Scripts.Components.HistoryTracker;
using Assets.Scripts.Components.Postures;
using Assets.Scripts.Components.Professions;
using Assets.Scripts.Components.Scenarios;
using Assets.Scripts.Components.Stats;
using Assets.Scripts.Components.Trait;
using Assets.Scripts.Components.Interactions;
using Assets.Scripts.Components.Motives;
using Assets.Scripts.Components.Tuning;
using Assets.Scripts.Interactions;
using Assets.Scripts.Interactions.AssetDefinitions;
using Assets.Scripts.LevelInitialization;
using Assets.Scripts.Service;
using Assets.Scripts.Service.Events;
using Assets.Scripts.Service.Objectives.Definitions;
using Assets.Scripts.Service.Persistence;
using Assets.Scripts.UI.Helpers;
using Assets.Scripts.UI.Widgets.Dialog;
using UnityEngine;
using UnityEngine.Headless;
using static Assets.Scripts.Service.FactionManager;

namespace Catizens.Host
{
    public static partial class Content
    {
        /// <summary>
        /// Builds the threat-related tuning assets once and keeps them in public static properties
        /// and private static fields for later hand-off. RegisterThreats sets up weather, the
        /// weather motives, the shelter and the sunny rock, then calls RegisterCombat, which calls
        /// RegisterRaids and then RegisterWitch. That order matters because each step reads what an
        /// earlier one stored: CombatReady needs Health, InCombat and KnockedOut; Hostile needs
        /// sHostileHealth and Marauder; RegisterRaids needs the raider and boar descriptions,
        /// CombatUnit and Knight. SetUpCombat and SetUpHostiles copy the results into a
        /// CombatManager and a CharacterManager, so SetUpCombat gives nulls if it runs before
        /// RegisterCombat.
        /// </summary>
        public static WeatherService.WeatherTuning[] Weathers { get; private set; }
        public static CatalogInfo Shelter { get; private set; }
        public static CatalogInfo SunnyRock { get; private set; }
        public static PostureAssetDefinition InCombat { get; private set; }
        public static PostureAssetDefinition KnockedOut { get; private set; }
        public static MotiveDefinition Health { get; private set; }
        public static ProfessionAssetDefinition Knight { get; private set; }
        public static BuffAssetDefinition CombatUnit { get; private set; }
        public static ProfessionAssetDefinition Marauder { get; private set; }
        public static CatalogInfo RaiderDescription { get; private set; }
        public static CatalogInfo BoarDescription { get; private set; }
        public static ScenarioDefinition Raid { get; private set; }
        public static ScenarioDefinition BoarHunt { get; private set; }
        public static CatalogInfo WitchHut { get; private set; }

        /// <summary>
        /// Weight and hour ranges go to WeatherService as they are. With weights 2, 1 and 1, sunny
        /// carries half the total weight. Sunny has no motive change, rain lowers DRYNESS by 25 and
        /// snow lowers TEMPERATURE by 20, through MotiveChangePerHour in Weather.
        /// </summary>
        static partial void RegisterThreats(TuningService tuning)
        {
            // The weather: sunny most of the time, rain that soaks the cats, snow that chills them.
            Weathers = new[]
            {
                new WeatherService.WeatherTuning { Def = Add("Tuning/Weather/Sunny", Weather(WeatherDefinition.WeatherTypes.Sunny, "Sunny")), Weight = 2, DurationHoursMin = 8f, DurationHoursMax = 14f },
                new WeatherService.WeatherTuning { Def = Add("Tuning/Weather/Rain", Weather(WeatherDefinition.WeatherTypes.Rain, "Rain", new MotiveFloatPair { Motive = Motive.DRYNESS, Value = -25f })), Weight = 1, DurationHoursMin = 4f, DurationHoursMax = 8f },
                new WeatherService.WeatherTuning { Def = Add("Tuning/Weather/Snow", Weather(WeatherDefinition.WeatherTypes.Snow, "Snow", new MotiveFloatPair { Motive = Motive.TEMPERATURE, Value = -20f })), Weight = 1, DurationHoursMin = 4f, DurationHoursMax = 8f },
            };
            // Index 2 is the snow entry only because of the array order above, so reordering the
            // weathers would put these snow rates on another weather. The night rate, 0.01, is
            // twice the day rate.
            Weathers[2].Def.SnowChangePerSecDay = 0.005f;
            Weathers[2].Def.SnowChangePerSecNight = 0.01f;
            // Both motives start at 0 and are registered as assets. They are kept in a local array
            // so they can be adjusted below and appended to the cat.
            MotiveDefinition[] weatherMotives =
            {
                Add("Tuning/Motives/Dryness", MakeMotive(Motive.DRYNESS, 0f)),
                Add("Tuning/Motives/Temperature", MakeMotive(Motive.TEMPERATURE, 0f)),
            };
            // The cast holds because MakeMotive yields a DecayWithBuffsMotiveDefinition, as its
            // direct use for health shows. The constant curve gives the same start value, 1, at
            // any hour from 0 to 24.
            foreach (MotiveDefinition motive in weatherMotives)
            {
                ((DecayWithBuffsMotiveDefinition)motive).StartValueBasedOnTime = AnimationCurve.Constant(0f, 24f, 1f);
            }

            // The shelter: the cats dry off and warm up under it.
            LoopingMotiveRestore shelter = Add("Tuning/Interactions/TakeShelter", Restore("Take Shelter", Motive.DRYNESS, 60f, LoopingAnimState.SleepOnGround));
            // This list replaces the one Restore built, adding TEMPERATURE at the same 60 as
            // DRYNESS, so one shelter serves both rain and snow.
            shelter.AdvertisedMotives = new[]
            {
                new MotiveAdvertisement { Motive = Motive.DRYNESS, AdvertisedValue = 60f, GrantedValue = 60f },
                new MotiveAdvertisement { Motive = Motive.TEMPERATURE, AdvertisedValue = 60f, GrantedValue = 60f },
            };
            // The catalog entry's interaction provider offers the shelter interaction, so a placed
            // Shelter decoration is where cats take shelter.
            Shelter = Add("Tuning/Catalog/Shelter", Catalog("Shelter", PersistableParentType.DECORATIONS, Provider("Shelter", shelter)));

            // A warm rock out in the meadow: the best place to relax, but the cats only go there on their own once they have seen it.
            LoopingMotiveRestore sunbathe = Add("Tuning/Interactions/Sunbathe", Restore("Sunbathe", Motive.RELAX, 90f, LoopingAnimState.SleepOnGround));
            // Restricts autonomous use of Sunbathe to when the rock is not completely in fog.
            // Until then a player must order it.
            sunbathe.AllowAutonomousSetting = AutonomousAllowance.OnlyIfNotInCompleteFog;
            SunnyRock = Add("Tuning/Catalog/SunnyRock", Catalog("Sunny Rock", PersistableParentType.DECORATIONS, Provider("SunnyRock", sunbathe)));

            // The weather motives go onto the canonical cat instance's initial motives, next to
            // whatever it already had, so cats built from it track dryness and temperature.
            MotiveComponent catMotives = CatInstance.CanonicalInstance.GetComponent<MotiveComponent>();
            catMotives.InitialMotives = Append(catMotives.InitialMotives, weatherMotives);
            RegisterCombat(tuning);
        }

        // Fighting: health and what happens when it runs out, the fighting posture, attacks and their responses, the Knight who
        // fights for the town, and the hostile faction's raiders and wild boars.
        private static void RegisterCombat(TuningService tuning)
        {
            // Stand Down is the interaction that InCombat uses to return to standing. It does not
            // wait for an animation callback to finish.
            GenericPopPosture standDown = Add("Tuning/Interactions/StandDown", Interaction<GenericPopPosture>("Stand Down"));
            standDown.WaitForAnimCallback = false;
            // Named applies the lambda to the new posture asset before Add registers it.
            InCombat = Add("Tuning/Postures/InCombat", Named(Unity.Asset<PostureAssetDefinition>("In Combat"), p =>
            {
                p.PostureType = PostureType.IN_COMBAT;
                p.Name = L("In Combat");
                p.AllowRouting = true;
                // Routing is allowed, so a character can move while in the fighting posture.
                p.TransitionToStandingInteraction = standDown;
            }));
            KnockedOut = Add("Tuning/Postures/KnockedOut", Named(Unity.Asset<PostureAssetDefinition>("Knocked Out"), p =>
            {
                // Knocked Out reuses the DYING_ON_GROUND posture type. AddCombatStates keys its
                // lie-down transition on this same value, so changing it here breaks the fall
                // animation.
                p.PostureType = PostureType.DYING_ON_GROUND;
                p.Name = L("Knocked Out");
            }));

            // Death: a player's cat leaves a tombstone and a message; the main character's death ends the game.
            Die die = Add("Tuning/Interactions/Die", Interaction<Die>("Die"));
            // Die may start while standing, in combat or already lying on the ground. After it
            // runs, the body lies for 30 minutes.
            die.AllowedPostures = Fallen();
            die.LieOnFloorMinutes = 30;
            // "{0.Name}" is filled with the dying character. The game-over text is used when the
            // death ends the game.
            die.PlayerCharacterDeathMessage = L("{0.Name} has died");
            die.GameOverDeathMessage = L("{0.Name} has died. The town cannot go on without them.");
            tuning.GameOver = L("Game Over");
            tuning.GameOverRestartButton = L("Restart the level");
            tuning.GameOverReturnToMainMenu = L("Main menu");
            die.DeathOfFriendBuff = Add("Tuning/Buffs/DeathOfFriend", Buff("Lost a Friend"));
            die.DeathOfBestFriendBuff = Add("Tuning/Buffs/DeathOfBestFriend", Buff("Lost a Best Friend"));
            die.DeathOfEnemyBuff = Add("Tuning/Buffs/DeathOfEnemy", Buff("Enemy Gone"));
            // Two prefabs are built here: the death effect, and the tombstone left behind. The
            // tombstone is named, ownable, blocks movement through Obstacle and sits on the
            // GameObject layer.
            die.DeathPoofEffect = Unity.Prefab("DeathPoof", typeof(ParticleSystem));
            GameObject tombstone = Unity.Prefab("Tombstone", typeof(NameComponent), typeof(OwnableObjectComponent), typeof(BoxCollider));
            tombstone.layer = Utils.Layers.GameObject;
            Obstacle(tombstone);
            die.TombstoneCatalog = Add("Tuning/Catalog/Tombstone", Catalog("Tombstone", PersistableParentType.DECORATIONS, tombstone));

            // Knocked out at no health: a cat lies there until revived, losing a life; out of lives (or not a player's cat) it dies.
            BeKnockedOut knockedOut = Add("Tuning/Interactions/KnockedOut", Interaction<BeKnockedOut>("Knocked Out"));
            knockedOut.AllowedPostures = Fallen();
            knockedOut.DeathInteraction = die;
            knockedOut.LivesBuff = Add("Tuning/Buffs/LostALife", Buff("Lost a Life"));
            // With cats starting at 2 lives and hostiles at 1, this -1 is what counts a cat down
            // toward death.
            knockedOut.LivesBuff.AppliedStats = new[] { new StatisticComponent.StatValuePair { Type = StatType.LIVES, BaseValue = -1 } };
            ReviveKnockedOut revive = Add("Tuning/Interactions/Revive", Interaction<ReviveKnockedOut>("Revive"));
            // Revive is only ever chosen by a player, and no trait triggers it on its own. It
            // takes 30 minutes and leaves the revived character at 10 health, a third of a cat's
            // maximum of 30.
            revive.AllowAutonomousSetting = AutonomousAllowance.Never;
            revive.ReviveTimeInMinutes = 30;
            revive.HealthAddedAfterRevive = 10f;
            revive.AutonomousReviveTraits = new TraitType[0];

            // Health starts at 0 and is capped at 30, with the same constant start curve as the
            // weather motives. When it is in distress, the knocked-out interaction is pushed.
            DecayWithBuffsMotiveDefinition health = MakeMotive(Motive.HEALTH, 0f);
            health.MaxValue = 30;
            health.StartValueBasedOnTime = AnimationCurve.Constant(0f, 24f, 1f);
            health.DistressInteractionDef = knockedOut;
            Health = Add("Tuning/Motives/Health", health);
            // The hostile copy is instantiated from the cat's health after the distress
            // interaction is set, so it keeps that link. Only its name and the lower cap of 15
            // differ.
            DecayWithBuffsMotiveDefinition hostileHealth = Object.Instantiate(health);
            hostileHealth.name = "HostileHealth";
            hostileHealth.MaxValue = 15;
            // Kept in a private field rather than a property. Hostile reads it to replace a
            // hostile's motives.
            sHostileHealth = Add("Tuning/Motives/HostileHealth", hostileHealth);
            // A fight motive with a constant intensity of 1 over 0–1. The Knight and the Marauder
            // get it, and Attack advertises it.
            DecayWithBuffsMotiveDefinition fight = MakeMotive(Motive.FIGHT, 0f);
            fight.IntensityCurve = AnimationCurve.Constant(0f, 1f, 1f);
            MotiveDefinition fightMotive = Add("Tuning/Motives/Fight", fight);

            // Attacks: the attacker's swing, the target's dodge or flinch, running away for those who don't fight.
            CombatInteractionB beAttacked = Add("Tuning/Interactions/BeAttacked", Interaction<CombatInteractionB>("Defend"));
            beAttacked.AllowedPostures = Fighting();
            RunAway runAway = Add("Tuning/Interactions/RunAway", Interaction<RunAway>("Run Away"));
            Combat_Attack attack = Add("Tuning/Interactions/Attack", Interaction<Combat_Attack>("Attack"));
            attack.AllowedPostures = Fighting();
            attack.CombatBDefinition = beAttacked;
            attack.RunAwayInteraction = runAway;
            // Attack advertises 50 of the FIGHT motive, so characters carrying that motive are
            // drawn to it.
            attack.AdvertisedMotives = new[] { new MotiveAdvertisement { Motive = Motive.FIGHT, AdvertisedValue = 50f } };
            attack.AnimalLoverAttackAnimalDebuff = Add("Tuning/Buffs/HurtAnAnimal", Buff("Hurt an Animal"));

            // A fighter reacts to a fight nearby or a hostile coming close: it looks for the enemy and attacks.
            CheckForEnemies check = Add("Tuning/Interactions/CheckForEnemies", Interaction<CheckForEnemies>("Check For Enemies"));
            check.AllowedPostures = Fighting();
            // The buff class is named by full type name string, so renaming CombatUnitBuffInstance
            // must keep this in step. While the buff is active, Check For Enemies is pushed at
            // COMBAT_NONCRITICAL priority.
            CombatUnit = Add("Tuning/Buffs/CombatUnit", Buff("Combat Unit"));
            CombatUnit.CustomBuffClass = typeof(CombatUnitBuffInstance).FullName;
            CombatUnit.InteractionPushed = check;
            CombatUnit.InteractionPushPriority = Assets.Scripts.Interactions.Interaction.InteractionPriority.COMBAT_NONCRITICAL;

            // What CombatManager makes and shows: the fight itself, the "recently in combat" buff, the damage numbers.
            CombatSituation situation = Unity.Prefab("CombatSituation", typeof(CombatSituation)).GetComponent<CombatSituation>();
            situation.CombatStartMessage = L("{0.Name} is in a fight!");
            sCombatSituation = Add("Tuning/Catalog/CombatSituation", Catalog("Combat", PersistableParentType.NEVER_IN_WORLD, situation.gameObject));
            sRecentlyInCombat = Add("Tuning/Buffs/RecentlyInCombat", Buff("Recently in Combat"));
            sDamageHeadline = Unity.Prefab("DamageHeadline", typeof(RectTransform), typeof(DamageAnimator));
            // The DamageAnimator is wired to the text component on the headline's child named
            // "Damage".
            sDamageHeadline.GetComponent<DamageAnimator>().DamageText = sDamageHeadline.Child("Damage", typeof(RectTransform), typeof(TMPro.TextMeshProUGUI)).GetComponent<TMPro.TextMeshProUGUI>();

            // The Knight fights for the town; the marauders (raiders and wild animals) fight and steal for themselves.
            // The Knight does what a villager does, and fights.
            Knight = Add("Tuning/Professions/Knight", Profession(ProfessionType.Knight, "Knight", Villager.KnownActivities | ProfessionActivity.Fight,
                Append(Villager.AddedMotives, fightMotive)));
            // The Knight's special attack on the enemy last attacked: a heavy blow that often lands a critical hit.
            Combat_SpecialAttack strike = Add("Tuning/Interactions/PowerStrike", Interaction<Combat_SpecialAttack>("Power Strike"));
            // Power Strike reuses Defend as the target's side. Its queued attack uses a 50 base
            // crit chance; the club's is 10.
            strike.AllowedPostures = Fighting();
            strike.CombatBDefinition = beAttacked;
            CombatSpecialAbility powerStrike = Add("Tuning/Abilities/PowerStrike", Unity.Asset<CombatSpecialAbility>("Power Strike"));
            powerStrike.Name = L("Power Strike");
            powerStrike.Description = L("A heavy blow at the enemy last attacked");
            powerStrike.Icon = Art("Power Strike");
            powerStrike.InteractionToQueue = strike;
            powerStrike.CooldownInHours = 2f;
            // The ability rechecks its availability repeatedly and has a 2-hour cooldown.
            powerStrike.RepeatedlyUpdateAvailability = true;
            powerStrike.AttackWeaponTuning = new WeaponComponent.WeaponTuning { BaseCritChance = 50f };
            // This assignment replaces the abilities list. RegisterRaids later appends Guard to
            // it, so this line must run first or Guard would be lost.
            Knight.DefaultAbilities = new AbilityAssetDefinition[] { powerStrike };
            // Marauders fight and steal and carry only the fight motive. Hostile gives every
            // hostile description this profession.
            Marauder = Add("Tuning/Professions/Marauder", Profession(ProfessionType.GenericEnemy, "Marauder", ProfessionActivity.Fight | ProfessionActivity.Steal, fightMotive));

            // Every character can be attacked, and revived where it lies; cats have health, lives and fighting postures.
            GameObject cat = CatInstance.CanonicalInstance;
            // Cats get Health, the two postures, attack-target history and the combat animator
            // states. Attack and Revive become interactions others can run on them.
            CombatReady(cat, attack, revive);
            // Cat descriptions start with 2 lives, one more than each hostile's 1.
            CatDescription.CanonicalInstance.GetComponent<StatisticComponent>().InitialStats = Append(CatDescription.CanonicalInstance.GetComponent<StatisticComponent>().InitialStats,
                new StatisticComponent.StatValuePair { Type = StatType.LIVES, BaseValue = 2 });

            // Raiders are goblins and the only humanoid faction members here. Boars belong to the
            // forest's hostile faction.
            RaiderDescription = Add("Tuning/Catalog/RaiderDescription", Hostile("Raider", FactionType.GOBLINS, AgeSpeciesFlags.Adult_Goblin, attack, revive));
            BoarDescription = Add("Tuning/Catalog/BoarDescription", Hostile("Wild Boar", FactionType.FOREST_HOSTILE, AgeSpeciesFlags.Adult_Boar, attack, revive));
            RegisterRaids();
            // Only Revive is passed, so the witch's instance gets Revive as a target interaction
            // but not Attack.
            RegisterWitch(revive);
        }

        // The witch of the meadow: her hut starts her story when the level loads; the player talks to her (right-click on the hut),
        // she asks for wood for her fire and pays in gold.
        private static void RegisterWitch(params InteractionAssetDefinition[] onHer)
        {
            CatalogInfo witch = Add("Tuning/Catalog/WitchDescription", Hostile("Witch", FactionType.NEUTRAL, AgeSpeciesFlags.Adult_Cat, onHer));
            TalkToScenarioMember talk = Add("Tuning/Interactions/TalkToWitch", Unity.Asset<TalkToScenarioMember>("Talk to the Witch"));
            talk.Name = L("Talk to the Witch");
            // The objective counts 25 of the Wood catalog item and updates whenever a gatherable
            // changes in inventory. "{0.Number}" shows that count.
            InventoryCountObjective wood = Add("Tuning/Objectives/WoodForTheWitch", Unity.Asset<InventoryCountObjective>("Wood for the Witch"));
            wood.Name = L("Bring the witch {0.Number} wood");
            wood.Description = L("The witch of the meadow needs {0.Number} wood for her fire.");
            wood.Catalog = Wood;
            wood.Count = 25;
            wood.UpdateOnEvent = GlobalEventType.kGatherableChangedInInventory;

            // The hut is on the Building layer and tagged "Building". Its 3-unit collider box is
            // centred 1.5 up, so it spans from ground level to 3 high, and right-clicking it
            // offers only Talk to the Witch.
            GameObject go = Unity.Prefab("WitchHut", typeof(WitchHutController), typeof(InteractionProviderComponent), typeof(BoxCollider));
            go.layer = Utils.Layers.Building;
            go.tag = "Building";
            go.GetComponent<InteractionProviderComponent>().TargetInteractions = new InteractionAssetDefinition[] { talk };
            go.GetComponent<BoxCollider>().size = new Vector3(3f, 3f, 3f);
            go.GetComponent<BoxCollider>().center = new Vector3(0f, 1.5f, 0f);
            Obstacle(go);
            WitchHutController hut = go.GetComponent<WitchHutController>();
            // The spawner's premade id override "C1" matches the neutral premade row added in
            // SetUpHostiles. Changing one without the other breaks the link.
            CharacterSpawnPoint spawner = Unity.Prefab("WitchSpawner", typeof(CharacterSpawnPoint)).GetComponent<CharacterSpawnPoint>();
            spawner.DescriptionCatalog = witch;
            spawner.PremadeId = CharacterSpawnPoint.KnownCharacterPremadeId.None;
            spawner.HexPreMadeIdOverride = "C1";
            hut.WitchSpawner = spawner;
            hut.WitchThumbnail = Art("Witch");
            hut.CollectionObjective = wood;
            hut.RewardCatalog = Gold;
            // The reward is 50 of the Gold catalog item.
            hut.RewardCount = 50;
            hut.IntroductionSpeech = Speech("Welcome, little cats. I am the witch of this meadow.", "Hello!", "Goodbye");
            hut.TalkAboutSelfSpeech = Speech("I brew potions from what the meadow gives. I could use some help.", "How can we help?", "Not now");
            // The speech text repeats the number 25 as plain text. It does not follow wood.Count,
            // so changing the count means editing these lines too.
            hut.ObjectiveRequestSpeech = Speech("Bring me 25 wood for my cauldron's fire, and I will pay you well.", "We'll do it", "Not now");
            // A null cancel text becomes an empty localized string in Speech.
            hut.WaitingForObjectiveComplete = Speech("Is the wood ready? I need 25.", "Soon", null);
            hut.ObjectiveTimedOut = Speech("Too slow! Never mind the wood.", "Sorry", null);
            hut.ObjectiveComplete = Speech("You have the wood! Will you give it to me?", "Here it is", "Keep it");
            hut.ObjectiveItemsWithheld = Speech("Keep your wood, then.", "Goodbye", null);
            hut.GiveReward = Speech("Thank you! Take this gold for your trouble.", "Thank you", null);
            hut.Killed = Speech("You will regret this!", "...", null);
            hut.AfterRewardGiven = Speech("Come back any time, little cats.", "Goodbye", null);
            WitchHut = Add("Tuning/Catalog/WitchHut", Catalog("Witch Hut", PersistableParentType.BUILDINGS, go));
        }

        /// <summary>
        /// The speech and accept texts are always localized. The cancel text is localized only when
        /// given.
        /// </summary>
        private static CharacterSpeechDialog.Tuning Speech(string speech, string accept, string cancel)
        {
            return new CharacterSpeechDialog.Tuning { Speech = L(speech), AcceptText = L(accept), CancelText = cancel != null ? L(cancel) : new UnityEngine.Localization.LocalizedString() };
        }

        // The night's visitors: raiders come out of the fog, steal from the town's storage and run home with it; a wild boar
        // comes to guard a spot near the town and attacks cats who come close. At dawn whoever is left goes home.
        private static void RegisterRaids()
        {
            // Going home is also allowed while carrying an object, so a raider can leave with
            // stolen goods in its paws.
            NPCGoHome goHome = Add("Tuning/Interactions/RaiderGoHome", Interaction<NPCGoHome>("Go Home"));
            goHome.AllowedPostures = Append(Fighting(), new AllowedPosture { PostureType = PostureType.CARRYING_OBJECT });
            // The raiders' weapon: a club that hits harder than bare paws.
            GameObject club = Unity.Prefab("Club", typeof(EquipmentComponent), typeof(WeaponComponent));
            club.GetComponent<EquipmentComponent>().Slot = EquipmentSlot.MAIN_HAND;
            club.GetComponent<EquipmentComponent>().VisualSlot = EquipmentVisualSlot.RightHand;
            club.GetComponent<EquipmentComponent>().AppliedStats = new[] { new StatisticComponent.StatValuePair { Type = StatType.PHYSICAL_DAMAGE_BONUS, BaseValue = 2 } };
            club.GetComponent<WeaponComponent>().Tuning = new WeaponComponent.WeaponTuning { BaseCritChance = 10f };
            // The club's catalog is NEVER_IN_WORLD and points at the club prefab as its instance.
            // The raid spawner lists it as equipment.
            EquipmentCatalogInfo clubCatalog = Add("Tuning/Catalog/Club", Unity.Asset<EquipmentCatalogInfo>("Club"));
            clubCatalog.Name = L("Club");
            clubCatalog.Description = L("A raider's club");
            clubCatalog.DefaultParentType = PersistableParentType.NEVER_IN_WORLD;
            clubCatalog.CanonicalInstance = club;

            // Stealing goes on to Go Home. It tries food first, then wood, then stone.
            StealFromClosestStorage steal = Add("Tuning/Interactions/Steal", Interaction<StealFromClosestStorage>("Steal"));
            steal.Continuation = goHome;
            steal.PriorityOfStealing = new[] { InventoryItemType.FOOD, InventoryItemType.WOOD, InventoryItemType.STONE };
            // Scenario builds exactly one CharacterSpawnPoint, which the next line casts to give
            // raiders clubs. A count of 2 means 2 raiders each time.
            Raid = Add("Tuning/Scenarios/Raid", Scenario("Raid", RaiderDescription, steal, goHome, 2));
            ((CharacterSpawnPoint)Raid.PossibleSpawners[0]).Equipment = new[] { clubCatalog };
            Raid.Message = L("{0.Name} and the raiders are stealing from the town's storage!");
            // The raid does not block other scenarios, so it can run alongside the boar.
            Raid.BlocksOtherScenarios = false;

            // Guard watches a line of sight of 30 and loops the idle-breathe animation.
            DefendLocation guard = Add("Tuning/Interactions/GuardSpot", Interaction<DefendLocation>("Guard"));
            guard.LineOfSight = 30;
            guard.DefendLoopAnims = new[] { OneShotAnimState.Idle_Breathe };
            // The Knight's Guard order: the player picks a spot on the ground, he stands there and fights what comes near.
            DefendLocation guardHere = Add("Tuning/Interactions/GuardHere", Interaction<DefendLocation>("Guard"));
            // Guard Here shares the very same animation array as Guard rather than a copy.
            guardHere.DefendLoopAnims = guard.DefendLoopAnims;
            // A target-selection ability that queues Guard Here on the spot the player picks.
            QueueInteractionWithTargetSelectionAbility guardAbility = Add("Tuning/Abilities/Guard", Ability<QueueInteractionWithTargetSelectionAbility>("Guard", "Guard a spot", 4));
            guardAbility.InteractionToQueue = guardHere;
            Knight.DefaultAbilities = Append(Knight.DefaultAbilities, guardAbility);
            // One boar spawns and runs Guard. It is not sent to the nearest storage, and its
            // message is shown on spawn.
            BoarHunt = Add("Tuning/Scenarios/Boar", Scenario("Boar", BoarDescription, guard, goHome, 1));
            BoarHunt.FindClosestStorageLocation = false;
            BoarHunt.Message = L("A wild boar has come near the town!");
            BoarHunt.ShowMessageOnSpawn = true;
            BoarHunt.BlocksOtherScenarios = false;
        }

        // The other factions' premade characters: the witch, raiders and wild boars.
        public static void SetUpHostiles(CharacterManager characters)
        {
            AddPremades(characters, FactionType.GOBLINS, "A1,Grub,M,V,,,,,,,,,1,,,3,2,2,1,3\nA2,Snag,F,V,,,,,,,,,1,,,2,2,3,1,3\nA3,Mott,M,V,,,,,,,,,1,,,3,3,1,1,2\n" +
                "A4,Nib,F,V,,,,,,,,,1,,,2,3,2,1,3\nA5,Rook,M,V,,,,,,,,,1,,,3,2,2,2,2\nA6,Scab,M,V,,,,,,,,,1,,,3,3,2,1,2\n");
            AddPremades(characters, FactionType.NEUTRAL, "C1,Morwen,F,,,,,,,,,,1,,,2,2,3,5,2\n");
            AddPremades(characters, FactionType.FOREST_HOSTILE, "B1,Wild Boar,M,V,,,,,,,,,1,,,8,3,1,1,2\nB2,Old Tusk,M,V,,,,,,,,,1,,,8,3,1,1,2\n");
        }

        /// <summary>
        /// The plain ScenarioDefinition form of the generic builder below.
        /// </summary>
        private static ScenarioDefinition Scenario(string name, CatalogInfo who, InteractionAssetDefinition pushed, InteractionAssetDefinition leave, int count)
        {
            return Scenario<ScenarioDefinition>(name, who, pushed, leave, count);
        }

        /// <summary>
        /// Every scenario gets a new spawner prefab named after it, whose spawns carry the
        /// CombatUnit buff. They must spawn in fog with a route to the player's town, and run the
        /// pushed interaction. At the next day/night transition, every spawn gets the leave
        /// interaction pushed. Min and max both equal count, so the number spawned is exact.
        /// </summary>
        private static T Scenario<T>(string name, CatalogInfo who, InteractionAssetDefinition pushed, InteractionAssetDefinition leave, int count) where T : ScenarioDefinition
        {
            T scenario = Unity.Asset<T>(name);
            scenario.TrackerName = name;
            CharacterSpawnPoint spawner = Unity.Prefab(name + "Spawner", typeof(CharacterSpawnPoint)).GetComponent<CharacterSpawnPoint>();
            spawner.DescriptionCatalog = who;
            spawner.PremadeId = CharacterSpawnPoint.KnownCharacterPremadeId.None;
            spawner.HexPreMadeIdOverride = "0";
            spawner.Buffs = new[] { CombatUnit };
            scenario.PossibleSpawners = new BaseSpawnPoint[] { spawner };
            scenario.RequireSpawnPointsInFog = true;
            scenario.RequireRouteToPlayerTown = true;
            scenario.PushedInteraction = pushed;
            scenario.AddedMotives = new MotiveDefinition[0];
            scenario.TownMessageType = TownManager.TownMessage.MessageType.Negative;
            scenario.EndCondition = ScenarioDefinition.EndConditionType.OnDayNightTransition;
            scenario.EndBehavior = ScenarioDefinition.EndBehaviorType.PushEndInteractionOnAllSpawns;
            scenario.EndInteraction = leave;
            scenario.MinNumToSpawn = count;
            scenario.MaxNumToSpawn = count;
            return scenario;
        }

        /// <summary>
        /// These four are filled by RegisterCombat and read by Hostile and SetUpCombat. They hold
        /// null until RegisterCombat has run.
        /// </summary>
        private static MotiveDefinition sHostileHealth;
        private static CatalogInfo sCombatSituation;
        private static BuffAssetDefinition sRecentlyInCombat;
        private static GameObject sDamageHeadline;

        /// <summary>
        /// Hands the combat catalog, the recently-in-combat buff and the damage headline prefab to
        /// the CombatManager.
        /// </summary>
        public static void SetUpCombat(CombatManager combat)
        {
            combat.CombatSituationCatalog = sCombatSituation;
            combat.RecentlyInCombatBuff = sRecentlyInCombat;
            combat.DamageHeadlinePrefab = sDamageHeadline;
        }

        // What makes a character fight and fall: health, the fighting and knocked-out postures, the memory of whom it attacked last,
        // the interactions others have on it (attack it, revive it), the attack and fall animations.
        private static void CombatReady(GameObject instance, params InteractionAssetDefinition[] onIt)
        {
            MotiveComponent motives = instance.GetComponent<MotiveComponent>();
            motives.InitialMotives = Append(motives.InitialMotives, Health);
            PostureComponent postures = instance.GetComponent<PostureComponent>();
            postures.SupportedPostures = Append(postures.SupportedPostures, InCombat, KnockedOut);
            HistoryTrackerComponent history = instance.GetComponent<HistoryTrackerComponent>();
            // TrackedHistories and MaxEntriesTracked are appended together so their entries stay
            // at the same index. A limit of 1 keeps only the last attack target, the one Power
            // Strike aims at.
            history.TrackedHistories = Append(history.TrackedHistories, HistoryType.Attack_Target);
            history.MaxEntriesTracked = Append(history.MaxEntriesTracked, 1);
            InteractionProviderComponent provider = instance.With(typeof(InteractionProviderComponent)).GetComponent<InteractionProviderComponent>();
            provider.TargetInteractions = Append(provider.TargetInteractions, onIt);
            // Adds the attack, fall, lie, death and get-up states to the instance's animator
            // controller.
            AddCombatStates(instance.GetComponent<Animator>().runtimeAnimatorController);
        }

        // A hostile character: its description (faction, stats, lives) and its instance, which fights but has no town needs or moods.
        private static CatalogInfo Hostile(string name, FactionType faction, AgeSpeciesFlags species, params InteractionAssetDefinition[] onIt)
        {
            // Starts from a fresh cat instance, renamed. The mood tracker is removed so the
            // hostile has no moods.
            GameObject instance = MakeCatInstance();
            instance.name = name;
            instance.GetComponent<CharacterInstanceComponent>().AgeSpecies = species;
            instance.GetComponent<FactionComponent>().IsHumanoidMember = species == AgeSpeciesFlags.Adult_Goblin;
            Object.DestroyImmediate(instance.GetComponent<MoodTrackerComponent>());
            CombatReady(instance, onIt);
            // This runs after CombatReady, so it drops the Health that CombatReady appended, along
            // with any other motive. Hostiles are left with only the 15-cap hostile health.
            instance.GetComponent<MotiveComponent>().InitialMotives = new[] { sHostileHealth };
            // Raiders carry off what they steal as the cats carry things.
            PostureComponent postures = instance.GetComponent<PostureComponent>();
            postures.SupportedPostures = Append(postures.SupportedPostures, Carrying);
            // The carry bone is placed 0.6 up and 0.4 forward. The equipment renderer's main-hand
            // slot is the Bone_MainHand child, so a club shows there.
            instance.Child("Bone_Carry").transform.localPosition = new Vector3(0f, 0.6f, 0.4f);
            instance.AddComponent<EquipmentRendererComponent>().MainHandSlot = instance.Child("Bone_MainHand").transform;
            // Spaces are removed from the asset path, so "Wild Boar" registers as
            // "Tuning/Catalog/WildBoarInstance".
            CatalogInfo instanceCatalog = Add("Tuning/Catalog/" + name.Replace(" ", "") + "Instance", Catalog(name, PersistableParentType.NPC_CHARACTERS, instance));

            GameObject description = MakeCatDescription();
            description.name = name + "Description";
            description.GetComponent<ProfessionComponent>().DefaultProfession = Marauder;
            // Sets the faction through the field named m_Faction, then links the instance catalog.
            description.GetComponent<CharacterDescriptionComponent>().Set("m_Faction", faction).InstanceCatalog = instanceCatalog;
            // The stats are replaced, not appended: 1 life and a physical damage bonus of 0.
            description.GetComponent<StatisticComponent>().InitialStats = new[]
            {
                new StatisticComponent.StatValuePair { Type = StatType.LIVES, BaseValue = 1 },
                new StatisticComponent.StatValuePair { Type = StatType.PHYSICAL_DAMAGE_BONUS, BaseValue = 0 },
            };
            // The description catalog is returned without Add. Callers such as RegisterCombat
            // register it under their own path.
            return Catalog(name + " Description", PersistableParentType.NEVER_IN_WORLD, description);
        }

        // The clips a fight plays: the swing (its start and hit events), falling down and lying there, getting up, dying.
        private static void AddCombatStates(RuntimeAnimatorController controller)
        {
            // The attack swing fires its start event at 0.2 and its hit event at 0.5, so the hit
            // always comes after the start.
            AnimatorStates.AddState(controller, OneShotAnimState.Attack_OneShot.ToString(), 1f);
            AnimatorStates.AddBehaviour(controller, OneShotAnimState.Attack_OneShot.ToString(), AnimEvent(AnimationEventId.WEAPON_MELEE_ATTACK_START, 0.2f));
            AnimatorStates.AddBehaviour(controller, OneShotAnimState.Attack_OneShot.ToString(), AnimEvent(AnimationEventId.WEAPON_MELEE_ATTACK_HIT, 0.5f));
            const string fall = nameof(OneShotAnimState.Posture_EnterFromStanding), lie = "KnockedOut", dead = "Dead", getUp = "GetUp";
            AnimatorStates.AddState(controller, fall, 1f);
            AnimatorStates.AddState(controller, lie, 1f, true);
            AnimatorStates.AddState(controller, dead, 1f, true);
            AnimatorStates.AddState(controller, getUp, 1f);
            AnimatorStates.AddBehaviour(controller, lie, AnimEvent(AnimationEventId.POSTURE_ENTER_DYING_ON_GROUND, 0f));
            AnimatorStates.AddBehaviour(controller, dead, AnimEvent(AnimationEventId.POSTURE_EXIT_DYING_ON_GROUND, 0f));
            AnimatorStates.AddBehaviour(controller, getUp, AnimEvent(AnimationEventId.POSTURE_GENERIC_EXIT, 0.5f));
            // Falling leads to lying once Posture equals DYING_ON_GROUND. A transition with no
            // source state also reaches lying on that condition, and dying on the IsDead flag.
            // Lying returns to standing through GetUp.
            AnimatorCondition dying = new AnimatorCondition("Posture", AnimatorConditionMode.Equals, (int)PostureType.DYING_ON_GROUND);
            AnimatorStates.AddTransition(controller, fall, lie, true, dying);
            AnimatorStates.AddTransition(controller, null, lie, false, dying);
            AnimatorStates.AddTransition(controller, null, dead, false, new AnimatorCondition("IsDead", AnimatorConditionMode.If));
            AnimatorStates.AddTransition(controller, lie, getUp, false, new AnimatorCondition("Posture", AnimatorConditionMode.Equals, (int)PostureType.STANDING));
        }

        /// <summary>
        /// Makes a new event trigger asset on each call, so no trigger is shared between states.
        /// </summary>
        private static AnimEventTrigger AnimEvent(AnimationEventId id, float time)
        {
            AnimEventTrigger trigger = ScriptableObject.CreateInstance<AnimEventTrigger>();
            trigger.EnumEventId = id;
            trigger.PlaybackTimeToTriggerEvent = time;
            return trigger;
        }

        /// <summary>
        /// Fallen and Fighting build new arrays on each call, so Append on one result leaves the
        /// others unchanged. Fallen adds DYING_ON_GROUND to Fighting's two postures.
        /// </summary>
        private static AllowedPosture[] Fallen()
        {
            return new[] { new AllowedPosture { PostureType = PostureType.STANDING }, new AllowedPosture { PostureType = PostureType.IN_COMBAT }, new AllowedPosture { PostureType = PostureType.DYING_ON_GROUND } };
        }

        private static AllowedPosture[] Fighting()
        {
            return new[] { new AllowedPosture { PostureType = PostureType.STANDING }, new AllowedPosture { PostureType = PostureType.IN_COMBAT } };
        }

        /// <summary>
        /// Every profession gets a maximum level of 10, plus derived texts. For "Knight", the
        /// indefinite name is "a Knight" and the description "A knight".
        /// </summary>
        private static ProfessionAssetDefinition Profession(ProfessionType type, string name, ProfessionActivity activities, params MotiveDefinition[] motives)
        {
            ProfessionAssetDefinition p = Unity.Asset<ProfessionAssetDefinition>(name);
            p.ProfType = type;
            p.Name = L(name);
            p.IndefiniteArticleName = L("a " + name);
            p.Description = L("A " + name.ToLowerInvariant());
            p.Title = L(name);
            p.MaxLevel = 10;
            p.KnownActivities = activities;
            p.AddedMotives = motives;
            return p;
        }

        /// <summary>
        /// The light gradients are new, default Gradient objects. With no per-hour pairs given, as
        /// for Sunny, MotiveChangePerHour is an empty array.
        /// </summary>
        private static WeatherDefinition Weather(WeatherDefinition.WeatherTypes type, string name, params MotiveFloatPair[] perHour)
        {
            WeatherDefinition def = Unity.Asset<WeatherDefinition>(name);
            def.WeatherType = type;
            def.Name = L(name);
            def.SunLightColorCurve = new Gradient();
            def.AmbientLightColorCurve = new Gradient();
            def.MotiveChangePerHour = perHour;
            return def;
        }
    }
}
