// The story scenarios' assets (J45): a siege on the witch's hut (her end), the raiders' peace envoy and Catmas with its reveler.
using Assets.Scripts.Components;
using Assets.Scripts.Components.Catalog;
using Assets.Scripts.Components.Motives;
using Assets.Scripts.Components.Tuning;
using Assets.Scripts.Interactions;
using Assets.Scripts.Interactions.AssetDefinitions;
using Assets.Scripts.Service;
using UnityEngine;
using static Assets.Scripts.Service.FactionManager;

namespace Catizens.Host
{
    public static partial class Content
    {
        static partial void RegisterScenarios(TuningService tuning)
        {
            RegisterSiege();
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

        // The witch risen undead is looked for among the undead's premades.
        public static void SetUpScenarios(CharacterManager characters)
        {
            AddPremades(characters, FactionType.UNDEAD, "C1,Morwen,F,,,,,,,,,,1,,,2,2,3,5,2\n");
        }
    }
}
