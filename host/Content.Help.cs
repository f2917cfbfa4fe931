// Help and tools content: the tips (MiniTutorial assets named as the game triggers them), the cheat (debug) interactions the
// tuning, the citizens and the terrain offer, and the quality script the graphics settings read.
using Assets.Scripts.Components;
using Assets.Scripts.Components.Buff;
using Assets.Scripts.Components.InteractionProvider;
using Assets.Scripts.Components.Relationships;
using Assets.Scripts.Interactions;
using Assets.Scripts.Interactions.DebugDefinitions;
using Assets.Scripts.LevelInitialization;
using Assets.Scripts.Service;
using Assets.Scripts.UI.Tutorial;
using UnityEngine;

namespace Catizens.Host
{
    public static partial class Content
    {
        // The buff the Add Buff cheat gives.
        public static BuffAssetDefinition CheeredUp { get; private set; }

        // What a cheat's Ctrl + right click on the ground offers.
        public static ImmediateInteractionDefinition[] TerrainDebugInteractions { get; private set; }

        static partial void RegisterHelp(TuningService tuning)
        {
            // Each extra string passed to MiniTip becomes one more page, so the groups tip gets
            // two pages and the other two tips get one each. The first argument is both the asset
            // name and the key for its art.
            MiniTip("Tip_Groups", "Groups", "Hold Ctrl and click citizens to select several at once.", "Press Ctrl and a number to keep a group; the number alone selects it again.");
            MiniTip("Tip_LevelUps", "Level ups", "A citizen with a star can level up: click the star to raise its stats.");
            MiniTip("Tip_SolvingDebuffs", "Bad moods", "Right click a buff to see how to solve it.");

            // Assigned before the cheat list, because the Add Buff entry's setter reads it while
            // that array is built.
            CheeredUp = Add("Tuning/Buffs/CheeredUp", Buff("Cheered Up"));
            // The list replaces whatever GlobalDebugInteractions held. Each entry is added under
            // Tuning/Interactions/Debug, and only Add Buff needs extra setup.
            tuning.GlobalDebugInteractions = new ImmediateInteractionDefinition[]
            {
                Add("Tuning/Interactions/Debug/LevelUp", Interaction<Debug_LevelUp>("Level Up")),
                Add("Tuning/Interactions/Debug/AddExperience", Interaction<Debug_AddExperience>("Add Experience")),
                Named(Add("Tuning/Interactions/Debug/AddBuff", Interaction<Debug_AddBuff>("Add Buff")), d => d.BuffToAdd = CheeredUp),
                Add("Tuning/Interactions/Debug/AddTrait", Interaction<Debug_AddTrait>("Add Trait")),
                Add("Tuning/Interactions/Debug/RemoveTrait", Interaction<Debug_RemoveTrait>("Remove Trait")),
                Add("Tuning/Interactions/Debug/Kill", Interaction<Debug_Kill>("Kill")),
                Add("Tuning/Interactions/Debug/FinishConstruction", Interaction<Debug_FinishConstruction>("Finish Construction")),
                Add("Tuning/Interactions/Debug/Tend", Interaction<Debug_Tend>("Tend")),
                Add("Tuning/Interactions/Debug/DamageFarmPlot", Interaction<Debug_DamageFarmPlot>("Damage Farm Plot")),
                Add("Tuning/Interactions/Debug/CompleteObjective", Interaction<Debug_CompleteObjective>("Complete Objective")),
                Add("Tuning/Interactions/Debug/Destroy", Interaction<Debug_Destroy>("Destroy")),
                Add("Tuning/Interactions/Debug/MoveAnywhere", Interaction<Debug_MoveAnywhere>("Move Anywhere")),
            };

            // The Spawn Character cheat gets this spawn point as its only choice; it builds from
            // CatDescription and picks a premade id by the ChooseRandomValid setting.
            GameObject spawner = Unity.Prefab("CitizenSpawner", typeof(CharacterSpawnPoint));
            spawner.GetComponent<CharacterSpawnPoint>().DescriptionCatalog = CatDescription;
            spawner.GetComponent<CharacterSpawnPoint>().PremadeId = CharacterSpawnPoint.KnownCharacterPremadeId.ChooseRandomValid;
            // A prefab with only a FogOfWarUnit on it; the Reveal Fog cheat below gets it as its
            // prefab.
            GameObject seer = Unity.Prefab("FogRevealer", typeof(FoW.FogOfWarUnit));
            TerrainDebugInteractions = new ImmediateInteractionDefinition[]
            {
                Add("Tuning/Interactions/Debug/TeleportHere", Interaction<Debug_TeleportHere>("Teleport Here")),
                Named(Add("Tuning/Interactions/Debug/SpawnCharacter", Interaction<Debug_SpawnCharacter>("Spawn Character")), d =>
                {
                    // Spawners and name overrides are kept in the same order and length: the
                    // override at index 0 goes with the spawner at index 0, so a new spawner needs
                    // a name at its index.
                    d.AvailableSpawners = new[] { spawner.GetComponent<CharacterSpawnPoint>() };
                    d.SpawnerNameOverrides = new[] { "A new citizen" };
                }),
                Named(Add("Tuning/Interactions/Debug/RevealFog", Interaction<Debug_RevealFog>("Reveal Fog")), d => d.FogOfWarUnitPrefab = seer),
                Add("Tuning/Interactions/Debug/StartScenario", Interaction<Debug_StartScenario>("Start Scenario")),
            };

            // A citizen offers the interactions others have on it, the cheats' among them.
            GameObject cat = CatInstance.CanonicalInstance;
            // A provider is added only when none exists, so one already on the cat is kept. The
            // lookup below then needs the added component to be found as an
            // InteractionProviderComponent.
            if (cat.GetComponent<InteractionProviderComponent>() == null)
            {
                cat.AddComponent<CharacterInteractionProviderComponent>();
            }
            // This replaces any debug interactions the cat had rather than appending to them.
            cat.GetComponent<InteractionProviderComponent>().DebugInteractions = new ImmediateInteractionDefinition[]
            {
                Named(Add("Tuning/Interactions/Debug/SetRelationship", Interaction<Debug_SetRelationship>("Make Best Friends")), d => d.NewRelType = RelationshipTuning.RelationshipType.Best_Friend),
            };

            // AutoQuality and the DeviceRating component both go on the tuning object itself, and
            // GlobalGameData keeps the AutoQuality reference.
            GlobalGameData globalData = tuning.GetComponent<GlobalGameData>();
            globalData.AutoQualityScript = tuning.gameObject.With(typeof(AutoQuality), typeof(eageramoeba.DeviceRating.DeviceRating)).GetComponent<AutoQuality>();
        }

        private static void MiniTip(string name, string title, params string[] pages)
        {
            Add("Tuning/Tips/" + name, Named(Unity.Asset<MiniTutorial>(name), tip =>
            {
                tip.Name = L(title);
                // Every page of a tip has the same title, as a plain unlocalised string, and the
                // same picture keyed by the asset name; only the page text differs. For example,
                // Tip_Groups gives two pages, both headed Groups.
                tip.DialogPages = System.Array.ConvertAll(pages, text => new MiniTutorial.TipPage { Name = title, Image = Art(name), Description = L(text) });
            }));
        }
    }
}
