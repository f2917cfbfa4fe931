// The story scenarios' assets (J45): a siege on the witch's hut (her end), the raiders' peace envoy and Catmas with its reveler.
using Assets.Scripts.Components;
using Assets.Scripts.Components.Abilities.AssetDefinitions;
using Assets.Scripts.Components.Postures;
using Assets.Scripts.Components.Scenarios;
using Assets.Scripts.LevelInitialization;
using Assets.Scripts.Service.Events;
using Assets.Scripts.Service.Objectives;
using Assets.Scripts.Service.Objectives.Definitions;
using Assets.Scripts.UI.Widgets.Dialog;
using Assets.Scripts.Components.Catalog;
using Assets.Scripts.Components.Motives;
using Assets.Scripts.Components.Tuning;
using Assets.Scripts.Interactions;
using Assets.Scripts.Interactions.AssetDefinitions;
using Assets.Scripts.Service;
using UnityEngine;
using RelChange = Assets.Scripts.Components.Relationships.RelationshipTuning.RelChangeType;
using static Assets.Scripts.Service.FactionManager;

namespace Catizens.Host
{
    public static partial class Content
    {
        static partial void RegisterScenarios(TuningService tuning)
        {
            RegisterSiege();
            RegisterPeace(tuning);
        }

        // Cats ordered to lay siege to the witch's hut batter it (its health) until it falls and drops its wood; then the witch
        // rises undead. Nothing advertises the siege, so no cat starts it on its own.
        private static void RegisterSiege()
        {
            SeigeObject siege = Add("Tuning/Interactions/LaySiege", Interaction<SeigeObject>("Lay Siege"));
            siege.AllowedPostures = Fighting();
            DecayWithBuffsMotiveDefinition health = (DecayWithBuffsMotiveDefinition)MakeMotive(Motive.HEALTH, 0f);
            health.name = "HutHealth";
            health.MaxValue = 20;
            health.StartValueBasedOnTime = AnimationCurve.Constant(0f, 24f, 1f);
            GameObject hut = WitchHut.CanonicalInstance;
            hut.With(typeof(MotiveComponent), typeof(LootComponent));
            hut.GetComponent<MotiveComponent>().InitialMotives = new MotiveDefinition[] { Add("Tuning/Motives/HutHealth", health) };
            hut.GetComponent<LootComponent>().LootTable = Loot(Wood, 5);
            InteractionProviderComponent provider = hut.GetComponent<InteractionProviderComponent>();
            provider.TargetInteractions = Append(provider.TargetInteractions, siege);
        }

        // The witch risen undead is looked for among the undead's premades; the raiders' envoy is a premade of the neutral side.
        public static void SetUpScenarios(CharacterManager characters)
        {
            AddPremades(characters, FactionType.UNDEAD, "C1,Morwen,F,,,,,,,,,,1,,,2,2,3,5,2\n");
            AddPremades(characters, FactionType.NEUTRAL, "6B0805B6,Parley,M,,,,,,,,,,1,,,2,3,2,3,2\n");
        }

        public static PeaceNegotiatorScenario PeaceEnvoy { get; private set; }
        private static CharacterSpeechDialog.Tuning[] sPeaceSpeeches;
        private static ObjectiveAssetDefinition sPeaceObjective;
        private static InteractionAssetDefinition sNegotiate;

        // The raiders' peace envoy: on a raid's night, once the town has a house, a raider comes unarmed to talk instead. The player
        // right-clicks him and picks a cat to negotiate; agreed, he asks for wood, and once it is in the raids end.
        private static void RegisterPeace(TuningService tuning)
        {
            Social_NegotiatePeace negotiate = Add("Tuning/Interactions/NegotiatePeace", Social<Social_NegotiatePeace>("Negotiate Peace", RelChange.PositiveSmall));
            negotiate.AllowAutonomousSetting = AutonomousAllowance.Never;
            sNegotiate = negotiate;
            TalkToPeaceNegotiator talk = Add("Tuning/Interactions/TalkToEnvoy", Unity.Asset<TalkToPeaceNegotiator>("Talk to the Envoy"));
            talk.Name = L("Talk to the Envoy");
            // The envoy is a raider who is not hostile: the raiders' body, which also talks as the cats do.
            GameObject raider = ((CharacterDescriptionComponent)RaiderDescription.CanonicalInstance.GetComponent<CharacterDescriptionComponent>()).InstanceCatalog.CanonicalInstance;
            InteractionProviderComponent provider = raider.GetComponent<InteractionProviderComponent>();
            provider.TargetInteractions = Append(provider.TargetInteractions, talk);
            PostureComponent postures = raider.GetComponent<PostureComponent>();
            postures.SupportedPostures = Append(postures.SupportedPostures,
                System.Array.Find(CatInstance.CanonicalInstance.GetComponent<PostureComponent>().SupportedPostures, p => p.PostureType == PostureType.SOCIALIZING));

            InventoryCountObjective wood = Add("Tuning/Objectives/WoodForPeace", Unity.Asset<InventoryCountObjective>("Wood for Peace"));
            wood.Name = L("Bring the envoy {0.Number} wood");
            wood.Description = L("The raiders will keep the peace for {0.Number} wood.");
            wood.Catalog = Wood;
            wood.Count = 25;
            wood.UpdateOnEvent = GlobalEventType.kGatherableChangedInInventory;
            sPeaceObjective = wood;

            PeaceNegotiatorScenario envoy = Add("Tuning/Scenarios/PeaceEnvoy", Unity.Asset<PeaceNegotiatorScenario>("PeaceEnvoy"));
            envoy.TrackerName = "PeaceEnvoy";
            CharacterSpawnPoint spawner = Unity.Prefab("EnvoySpawner", typeof(CharacterSpawnPoint)).GetComponent<CharacterSpawnPoint>();
            spawner.DescriptionCatalog = RaiderDescription;
            spawner.PremadeId = CharacterSpawnPoint.KnownCharacterPremadeId.RatlingPeaceEnvoy;
            spawner.OverrideFaction = FactionType.NEUTRAL;
            envoy.PossibleSpawners = new BaseSpawnPoint[] { spawner };
            envoy.RequireSpawnPointsInFog = true;
            envoy.RequireRouteToPlayerTown = true;
            envoy.PushedInteraction = tuning.GoHere2;
            // He talks as the cats do, so he has their need to.
            envoy.AddedMotives = new[] { System.Array.Find(CatInstance.CanonicalInstance.GetComponent<MotiveComponent>().InitialMotives, m => m.DesireType == Motive.SOCIALIZE) };
            envoy.ShowMessageOnSpawn = true;
            envoy.Message = L("{0.Name}, an envoy of the raiders, has come to talk");
            envoy.TownMessageType = TownManager.TownMessage.MessageType.Neutral;
            envoy.EndCondition = ScenarioDefinition.EndConditionType.ManuallyTriggered;
            envoy.EndBehavior = ScenarioDefinition.EndBehaviorType.PushEndInteractionOnAllSpawns;
            envoy.EndInteraction = Raid.EndInteraction;
            envoy.MinNumToSpawn = 1;
            envoy.MaxNumToSpawn = 1;
            envoy.RequiredBuildings = new[] { House };
            PeaceEnvoy = envoy;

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
            peace.IntroductionConfirmDialog = new ConfirmDialog.Tuning
            {
                Title = L("A raider's envoy"),
                Description = L("An envoy of the raiders has come to talk peace. Send a cat to negotiate?"),
                AcceptText = L("Negotiate"),
                CancelText = L("Not now"),
                IsUIBlocking = true,
            };
            peace.SelectNegotiatorInstructionDesc = L("Choose a cat to negotiate with the envoy");
            peace.NegotiateInteraction = sNegotiate;
            peace.NegotiationSuccess = sPeaceSpeeches[0];
            peace.NegotiationFailure = sPeaceSpeeches[1];
            peace.ObjectiveExplanationDialog = sPeaceSpeeches[2];
            peace.Objective = sPeaceObjective;
            peace.CompleteDialog = sPeaceSpeeches[3];
            peace.FailDialog = sPeaceSpeeches[4];
            peace.KilledDialog = sPeaceSpeeches[5];
            peace.AddedTownAbilities = new UserlessAbility[0];
            peace.SuccessFactionA = FactionType.PLAYER;
            peace.SuccessFactionB = FactionType.GOBLINS;
            peace.SuccessFactionReaction = FactionReaction.FRIENDLY;
        }
    }
}
