// The player's controls' content: the citizens' abilities (a solo one with a cooldown, one with a target, a buff), the town sign
// with the name-town ability, a toy that offers two interactions, and the play need the town directive changes.
using System.Linq;
using Assets.Scripts.Animation;
using Assets.Scripts.Components;
using Assets.Scripts.Components.Abilities;
using Assets.Scripts.Components.Abilities.AssetDefinitions;
using Assets.Scripts.Components.Buff;
using Assets.Scripts.Components.Catalog;
using Assets.Scripts.Components.Motives;
using Assets.Scripts.Components.Relationships;
using Assets.Scripts.Interactions;
using Assets.Scripts.Interactions.AssetDefinitions;
using Assets.Scripts.Service;
using Assets.Scripts.Service.Persistence;
using UnityEngine;

namespace Catizens.Host
{
    public static partial class Content
    {
        public static CatalogInfo Toy { get; private set; }
        public static CatalogInfo TownSign { get; private set; }
        public static PlayReaction BePet { get; private set; }
        public static ToggleBuildingViewAbility WallsUpDown { get; private set; }

        static partial void RegisterControl(TuningService tuning)
        {
            // Play: a steady want the town directive scales (none by default, much when the town relaxes).
            DirectiveModifiedMotiveDefinition play = Add("Tuning/Motives/Play", Unity.Asset<DirectiveModifiedMotiveDefinition>("PLAY"));
            play.DesireType = Motive.PLAY;
            play.BaseIntensity = 10;
            play.IntensityMultiplierDefault = 0f;
            play.IntensityMultiplierWorkHard = 0f;
            play.IntensityMultiplierTakeShelter = 0f;
            play.IntensityMultiplierRelax = 1f;
            MotiveComponent motives = CatInstance.CanonicalInstance.GetComponent<MotiveComponent>();
            motives.InitialMotives = motives.InitialMotives.Append(play).ToArray();

            // The toy: batting at it answers play; a cat can nap by it too, so a right click on it offers both.
            LoopingMotiveRestore bat = Add("Tuning/Interactions/BatAtToy", Restore("Bat At Toy", Motive.PLAY, 20f, LoopingAnimState.GroomSelf));
            InteractionAssetDefinition nap = NapSpot.CanonicalInstance.GetComponent<InteractionProviderComponent>().TargetInteractions[0];
            Toy = Add("Tuning/Catalog/Toy", Catalog("Toy", PersistableParentType.DECORATIONS, Provider("Toy", bat)));
            Toy.CanonicalInstance.GetComponent<InteractionProviderComponent>().TargetInteractions = new[] { bat, nap };

            // The citizens' abilities.
            PlayReaction lookAround = Add("Tuning/Interactions/LookAround", Interaction<PlayReaction>("Look Around"));
            lookAround.ReactionAnimState = OneShotAnimState.LookAround;
            QueueSoloInteractionAbility lookAbility = Add("Tuning/Abilities/LookAround", Ability<QueueSoloInteractionAbility>("Look Around", "Look around for a while", 1));
            lookAbility.InteractionToQueue = lookAround;
            lookAbility.CooldownInHours = 2f;
            lookAbility.AvailableInGroup = true;
            lookAbility.GroupQueue = true;
            tuning.CooldownRemaining = L("Ready again in {0.String}");

            GoHere dash = Add("Tuning/Interactions/Dash", Interaction<GoHere>("Dash"));
            QueueInteractionWithTargetSelectionAbility dashAbility = Add("Tuning/Abilities/Dash", Ability<QueueInteractionWithTargetSelectionAbility>("Dash", "Dash to a spot", 2));
            dashAbility.InteractionToQueue = dash;
            dashAbility.AvailableInGroup = true;

            BuffAssetDefinition fired = Add("Tuning/Buffs/FiredUp", Buff("Fired Up"));
            fired.IsHiddenInUI = false;
            fired.ExpireTimeInHours = 2f;
            fired.Alignment = BuffAlignment.POSITIVE;
            fired.TownMessageOnApply = L("{0.Name} is fired up!");
            ToggleBuffAbility fireUp = Add("Tuning/Abilities/FireUp", Ability<ToggleBuffAbility>("Fire Up", "Get fired up for two hours", 3));
            fireUp.BuffToAdd = fired;

            CatDescription.CanonicalInstance.GetComponent<AbilitiesComponent>().Abilities = new AbilityAssetDefinition[] { lookAbility, dashAbility, fireUp };

            // The town sign: the town's own object whose ability names the town.
            NameTownAbility nameTown = Add("Tuning/Abilities/NameTown", Ability<NameTownAbility>("Name Town", "Give the town a name", 1));
            nameTown.InputDialogTitle = "Name your town";
            nameTown.InputDialogDescription = "What is the town called?";
            GameObject sign = Unity.Prefab("TownSign", typeof(FactionComponent), typeof(AbilitiesComponent), typeof(BoxCollider));
            sign.layer = Utils.Layers.GameObject;
            sign.GetComponent<AbilitiesComponent>().Abilities = new AbilityAssetDefinition[] { nameTown };
            sign.GetComponent<BoxCollider>().size = new Vector3(1f, 2f, 1f);
            sign.GetComponent<BoxCollider>().center = new Vector3(0f, 1f, 0f);
            Obstacle(sign);
            TownSign = Add("Tuning/Catalog/TownSign", Catalog("Town Sign", PersistableParentType.DECORATIONS, sign));

            // Walls up/down, for a building's abilities.
            WallsUpDown = Add("Tuning/Abilities/WallsUpDown", Ability<ToggleBuildingViewAbility>("Walls Up/Down", "Show or hide the walls", 10));

            // What a citizen does when the player clicks it again soon after selecting it.
            BePet = Add("Tuning/Interactions/BePet", Interaction<PlayReaction>("Be Pet"));
            BePet.ReactionAnimState = OneShotAnimState.BePetByPlayer;
        }

        private static T Ability<T>(string name, string description, int ordinal) where T : AbilityAssetDefinition
        {
            T ability = Unity.Asset<T>(name);
            ability.Name = L(name);
            ability.Description = L(description);
            ability.Icon = Art(name);
            ability.Ordinal = ordinal;
            return ability;
        }
    }
}
