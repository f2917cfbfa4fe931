// The tutorial's assets: the teleport the tutorial uses to bring its cats to the next lesson, what the wild boar drops when it dies
// (it dies as a beast does) and the leash that keeps it where it is led, and the tutorial level's objective (lead a cat out of the valley).
using Assets.Scripts.Components;
using Assets.Scripts.Components.Motives;
using Assets.Scripts.Interactions.AssetDefinitions;
using Assets.Scripts.Service;
using Assets.Scripts.Service.Events;
using Assets.Scripts.Service.Objectives;
using Assets.Scripts.Service.Objectives.Definitions;
using UnityEngine;

namespace Catizens.Host
{
    public static partial class Content
    {
        public const string ValleyExitZone = "ValleyExit";

        public static ObjectiveAssetDefinition[] TutorialObjectives { get; private set; }

        private static void RegisterTutorial(TuningService tuning)
        {
            tuning.TeleportHereInteraction2 = Add("Tuning/Interactions/Teleport", Interaction<TeleportHere>("Teleport"));

            GameObject boar = BoarDescription.CanonicalInstance.GetComponent<CharacterDescriptionComponent>().InstanceCatalog.CanonicalInstance;
            LootComponent loot = boar.AddComponent<LootComponent>();
            loot.LootTable.LootSets.Add(new LootDropsSet { LootEntries = { new LootDropEntry { DroppedCatalog = Berries, MinCount = 2, MaxCount = 3 } } });
            boar.AddComponent<LeashComponent>();
            // Fallen, a beast dies where it lies (BasicDeath), and its loot drops.
            MotiveComponent motives = boar.GetComponent<MotiveComponent>();
            DecayWithBuffsMotiveDefinition health = (DecayWithBuffsMotiveDefinition)Object.Instantiate(motives.InitialMotives[0]);
            health.name = "BoarHealth";
            BeKnockedOut fall = Add("Tuning/Interactions/BeastKnockedOut", Object.Instantiate((BeKnockedOut)health.DistressInteractionDef));
            fall.DeathInteraction = Add("Tuning/Interactions/BeastDeath", Interaction<BasicDeath>("Die"));
            fall.DeathInteraction.AllowedPostures = Fallen();
            health.DistressInteractionDef = fall;
            motives.InitialMotives = new[] { Add("Tuning/Motives/BoarHealth", health) };

            TutorialObjectives = new ObjectiveAssetDefinition[]
            {
                Add("Tuning/Objectives/TutorialLeaveTheValley", Named(Unity.Asset<EnterZoneObjective>("TutorialLeaveTheValley"), o =>
                {
                    o.Name = L("Lead a cat out of the valley");
                    o.Description = L("Send a citizen to the road out of the valley");
                    o.ZoneName = ValleyExitZone;
                    o.UseHasEverBeenMet = true;
                    o.UpdateOnEvent = GlobalEventType.kZoneTriggered;
                })),
            };
        }
    }
}
