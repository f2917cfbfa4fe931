// The campaign's assets: its two levels (the meadow, then the riverbank once the meadow is complete), each bringing the hero and two
// citizens the player picks; the hero's customization (fur pattern, fur and eye colours, stat points) and the plain traits a hero can have.
using Assets.Scripts.Components;
using Assets.Scripts.Components.CharacterDescription;
using Assets.Scripts.Components.Stats;
using Assets.Scripts.Components.Trait;
using Assets.Scripts.Components.Tuning;
using Assets.Scripts.HelperClasses;
using Assets.Scripts.LevelInitialization;
using Assets.Scripts.Service;
using UnityEngine;
using static Assets.Scripts.Components.CharacterDescription.SimpleCharacterDescription;

namespace Catizens.Host
{
    public static partial class Content
    {
        // The hero is the first game's heroine; the trait the hero starts with stays, the others the player chooses.
        public const CharacterSpawnPoint.KnownCharacterPremadeId Hero = CharacterSpawnPoint.KnownCharacterPremadeId.Leandra;
        public const TraitType HeroTrait = TraitType.Charming;

        public static LevelDefinition SecondLevel { get; private set; }
        public static CharacterCustomizationTuning Customization { get; private set; }

        static partial void RegisterCampaign(TuningService tuning)
        {
            // The player's citizens are kept in the game's data (CharactersSaveData), so they go with the player from scene to scene.
            CatDescription.CanonicalInstance.GetComponent<CharacterDescriptionComponent>().SaveDescriptionInGlobalData = true;

            // A level's slots: the hero, who comes to every level, and two citizens of the player's choice.
            CharacterSpawnPoint.KnownCharacterPremadeId[] slots = { Hero, CharacterSpawnPoint.KnownCharacterPremadeId.None, CharacterSpawnPoint.KnownCharacterPremadeId.None };
            Level.CharacterSlots = slots;
            SecondLevel = Add("Tuning/Levels/Riverbank", Named(Unity.Asset<LevelDefinition>("Riverbank"), l =>
            {
                l.SceneNameToLoad = Host.Level.SecondLevelName;
                l.LevelIndex = 1;
                l.Name = L("The Riverbank");
                l.Description = L("A town by the river");
                l.PrerequisiteLevels = new[] { Level };
                l.CharacterSlots = slots;
            }));

            Add("Tuning/Traits/Charming", Trait(TraitType.Charming, TraitAlignment.Positive, "Charming", "Makes friends easily."));
            Add("Tuning/Traits/Friendly", Trait(TraitType.Friendly, TraitAlignment.Positive, "Friendly", "Happy to help."));
            Add("Tuning/Traits/Playful", Trait(TraitType.Playful, TraitAlignment.Neutral, "Playful", "Turns chores into games."));
            Add("Tuning/Traits/LaidBack", Trait(TraitType.LaidBack, TraitAlignment.Neutral, "Laid-back", "Takes it easy."));
            Add("Tuning/Traits/Clumsy", Trait(TraitType.Clumsy, TraitAlignment.Negative, "Clumsy", "Trips over things."));

            Customization = Add("Tuning/Characters/Customization", Named(Unity.Asset<CharacterCustomizationTuning>("Customization"), c =>
            {
                c.PartValues = new[]
                {
                    Part(VariablePartType.BODY_PATTERN_TEXTURE, Named(Unity.Asset<TextureSet>("Patterns"), patterns =>
                    {
                        patterns.ValidTextures = System.Array.ConvertAll(new[] { "Plain", "Tabby", "Spotted" },
                            pattern => new TextureSet.TextureData { TextureFile = new Texture2D(4, 4) { name = pattern }, DisplayName = L(pattern) });
                    })),
                    Part(VariablePartType.BODY_BASE_COLOR, Colors("Fur", ("Ginger", new Color(0.9f, 0.5f, 0.2f)), ("Grey", Color.grey), ("Black", Color.black))),
                    Part(VariablePartType.EYE_COLOR, Colors("Eyes", ("Green", Color.green), ("Blue", Color.blue), ("Amber", new Color(1f, 0.75f, 0f)))),
                };
                c.RandomizedParts = new[] { VariablePartType.BODY_PATTERN_TEXTURE, VariablePartType.BODY_BASE_COLOR, VariablePartType.EYE_COLOR };
                c.RarityTunings = new[] { new CharacterCustomizationTuning.RarityTuning { RarityType = Rarity.Common, StatPoints = 14, Weight = 1f } };
                c.MinStats = System.Array.ConvertAll(new[] { StatType.STRENGTH, StatType.STAMINA, StatType.LUCK, StatType.INTELLECT, StatType.SPEED },
                    stat => new StatisticComponent.StatValuePair { Type = stat, BaseValue = 1 });
            }));
        }

        private static TraitDefinition Trait(TraitType type, TraitAlignment alignment, string name, string description)
        {
            TraitDefinition trait = Unity.Asset<TraitDefinition>(name);
            trait.Trait = type;
            trait.Alignment = alignment;
            trait.Name = L(name);
            trait.Description = L(description);
            trait.Icon = Art(name);
            return trait;
        }

        private static CharacterCustomizationTuning.PartToValidStrings Part(VariablePartType part, SetTuning values)
        {
            return new CharacterCustomizationTuning.PartToValidStrings { Part = part, Tuning = values };
        }

        private static ColorSetTuning Colors(string name, params (string name, Color color)[] colors)
        {
            ColorSetTuning set = Unity.Asset<ColorSetTuning>(name);
            set.ValidColors = System.Array.ConvertAll(colors, c => new ColorSetTuning.ColorData { ColorName = c.name, Color = c.color, DisplayName = L(c.name) });
            return set;
        }
    }
}
