// The campaign's other level scenes: the character customizer (the hero on the stage, with two cats who set out with the hero, and
// the customizer's canvas; the first is a knight), the tutorial (its steps in Level.Tutorial.cs) and the second level, built as the meadow is.
using Assets.Scripts.Components.Tuning;
using Assets.Scripts.LevelInitialization;
using Assets.Scripts.Service.Persistence;
using Assets.Scripts.UI.Widgets;
using UnityEngine;

namespace Catizens.Host
{
    public static partial class Level
    {
        public const string CustomizerSceneName = TitleScreen.kCustomizeCharacterLevelName;
        public const string TutorialSceneName = TitleScreen.kTutorialLevelName;
        public const string SecondLevelName = "Riverbank";

        public static void BuildCustomizer()
        {
            BuildServices(out GameObject services);
            sNextStaticId = -2;
            Transform citizens = Parent(PersistableParentType.PLAYER_CHARACTERS);
            SpawnPoint(citizens, "Hero", Content.Hero, Vector3.zero).Traits = new[] { Content.HeroTrait };
            SpawnPoint(citizens, "Companion1", CharacterSpawnPoint.KnownCharacterPremadeId.Tommath, new Vector3(-3f, 0f, 4f)).ProfOverride = Content.Knight;
            SpawnPoint(citizens, "Companion2", CharacterSpawnPoint.KnownCharacterPremadeId.None, new Vector3(3f, 0f, 4f)).HexPreMadeIdOverride = "3";
            Ui.Customizer(Content.Hero);
        }

        public static void BuildTutorial()
        {
            LevelSpecificTuning tuning = BuildServices(out GameObject services);
            sNextStaticId = -2;
            BuildTutorialSteps(services, tuning);
        }
    }
}
