/*
 * Holds game-wide references and tuning values that are assigned in the Unity inspector, plus a
 * few values that are derived at runtime. Init reads the run-in-background and autosave settings
 * from PlayerPrefs, builds the route-fail thought balloon from the inspector icon, and derives
 * ExperienceIncreasePerInt from the INTELLECT entry in StatUIData. Init must run before callers
 * read ShouldAutoSave, ExperienceIncreasePerInt or RouteFailThoughtBalloon. The Difficulty
 * property fetches its definition lazily from the current save's metadata and caches it. The
 * remaining methods are lookups over the inspector arrays and a factory for the failed-to-save
 * dialog.
 */
using Assets.Scripts.Components;
using Assets.Scripts.Components.Buff;
using Assets.Scripts.Components.CharacterDescription;
using Assets.Scripts.Components.Relationships;
using Assets.Scripts.Components.Stats;
using Assets.Scripts.Components.Tuning;
using Assets.Scripts.Interactions;
using Assets.Scripts.Interactions.AssetDefinitions;
using Assets.Scripts.Service.Objectives;
using Assets.Scripts.UI.Widgets.Dialog;
using System;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.Localization;

namespace Assets.Scripts.Service
{
    /// <summary>
    /// Place to store game wide constants for designer tweaking or debugging.
    /// </summary>
	[DisallowMultipleComponent]
	public class TuningService : MonoBehaviour
    {
        /// <summary>
        /// Keys into PlayerPrefs, read by Init. A missing key falls back to 0 (off) for running in
        /// background and to 1 (on) for autosave.
        /// </summary>
        public const string kGameplayPrefRunInBackground = "RunInBackground";
        public const string kGameplayPrefAutoSave = "AutoSaveEnabled";

        //Inspector fields
        [Header("Interactions")]
        public InteractionAssetDefinition GenericSocialBDef;
        public InteractionAssetDefinition PickUpInteraction2;
        public InteractionAssetDefinition GatherItemInteraction2;
        public InteractionAssetDefinition GoHere2;
        public InteractionAssetDefinition ChangeProfession2;
        public InteractionAssetDefinition ChangeToProfessionalDef;
        public InteractionAssetDefinition ChaseTargetInteraction2;
        public InteractionAssetDefinition GoToTownInteraction2;
        public InteractionAssetDefinition TeleportHereInteraction2;
        public InteractionAssetDefinition PackingBagsInteraction;
        public InteractionAssetDefinition ChangeTraitsInteraction;
        public InteractionAssetDefinition BecomePlayableCharacterInteraction;
        public UnequipItem UnequipInteraction;
        public PlayIdle PlayIdleInteraction;
        public InteractionAssetDefinition CrowBeScaredInteraction;
        public InteractionAssetDefinition OfferApprenticeshipInteraction;
        public InteractionAssetDefinition PickupItemFromStorageInteraction;
        public ImmediateInteractionDefinition[] GlobalDebugInteractions;
        [Tooltip("Mapping of autonomy wait after interaction speed type to actual minutes of wait. 0 = immediate, 1=short, 2=medium, 3=long, 4 = really long")]
        public float[] AutonomyWaitMinsAfterInteraction;
        [Header("Buffs")]
        public BuffAssetDefinition CarryingItemBuff;
        public BuffAssetDefinition LevelUpAvailableBuff;
        public BuffAssetDefinition FleasBuff;
        public BuffAssetDefinition InitialTravelToLevelBuff;
        public BuffAssetDefinition BoringDietBuff;
        public BuffAssetDefinition RequestFulfilledBuff;
        public BuffAssetDefinition PermanentResidentBuff;
        public BuffAssetDefinition HasObjectiveBuff;
        public Color[] BuffInstanceAlignmentColors;
        /// <summary>
        /// Default tuning values here only apply until the inspector overrides them on the scene
        /// object.
        /// </summary>
        public float FleasBuffTransmitChance01 = 0.25f;
        public float HoursBetweenBuffInterruption = 4f;
        public int MinEatSameBeforeBoringDiet = 2;
        [Header("Buff Background Colors")]
        public Color NeutralColor = Color.white;
        public Color PositiveColor = Color.green;
        public Color NegativeColor = Color.red;
        public Color WarningColor = Color.yellow;

        [Header("Faction Reaction Colors")]
        public Color NeutralFactionColor = Color.white;
        public Color FriendlyFactionColor = Color.green;
        public Color HostileFactionColor = Color.red;

        [Header("Materials")]
        public Material BeingPlaced;
        public Material NotYetBuilt;
        public Material UIGrayscaleMaterial;

        [Header("Build Colors")]
        public Color ValidPlacementColor = Color.white;
        public Color InvalidPlacementColor = Color.red;
        public Color HalfTransparentColor = Color.white;

        [Header("Motives")]
        public float RelaxPercent01NotIdleThreshold = 0.5f;
        public float IndoorWhileShelteringMultiplier = 2f;

        [Header("Mood")]
        public MoodTuning MoodData;

        [Header("Relationship")]
        public RelationshipTuning RelationshipData;

        [Header("Statistics")]
        public StatUIInfo[] StatUIData;

        [Header("Objectives")]
        public ObjectiveAssetDefinition[] DefaultCharacterObjectives;

        [Header("Socials")]
        public float DistanceBeforeSocialBAutonomous = 10f;
        public float DistanceBeforeSocialBUserDirected = 20f;

        public float ShelteringDistanceMax = 5f;

        [Header("Sound")]
        public AudioMixerGroup SFXMixerGroup;
        public AudioMixer MasterMixer;
        public AudioClip ShopSuccessSound;
        public float DefaultMin3DSoundDistance = 5f;
        public float DefaultMax3DSoundDistance = 25f;
        [Header("Cat Character Variation")]
        public Shader BodyShader;
        public Shader EyeShader;
        public Shader MouthShader;

        [Header("Professions")]
        public int[] ExperienceTillNextLevel;
        public float ApprenticeHourlyExperienceMultiplier = 2f;
        public float MasterTeacherApprenticeExperienceMultiplier = 2f;
        public LocalizedString LevelUpAvailableMessage;
        public LocalizedString ApprenticeCanPromoteMessage;

        [Header("Rarity Colors")]
        public Color[] RarityColors;

        [Header("Routing")]
        public float RouteChaseRecalculateChance = 0.25f;
        public Sprite RouteFailIcon;
        public BuffAssetDefinition OnRoadBuff;

        [Header("Shaders")]
        public Shader UIGrayscaleShader;
        [Tooltip("Unity is dumb and doesn't include shaders unless they are referenced sometimes")]
        public Shader[] OtherIncludedShaders;

        [Header("Strings")]
        public LocalizedString GameOver;
        public LocalizedString GameOverRestartButton;
        public LocalizedString GameOverReturnToMainMenu;
        public LocalizedString CooldownRemaining;
        public LocalizedString BuildInstructionObjectPlacer;
        public LocalizedString BuildInstructionRoad;
        public LocalizedString BuildInstructionStairs;
        public LocalizedString PlaceInstruction;
        public LocalizedString FailedToSaveTitle;
        public LocalizedString FailedToSaveDesc;
        public LocalizedString FailedToSaveAccept;
        public LocalizedString DefaultProfessionString;
        public LocalizedString ProfReq;
        public LocalizedString ProfLevelReq;
        public LocalizedString ProfLevelMet;
        public LocalizedString ProfMet;
        public LocalizedString TalentReq;
        public LocalizedString TraitReq;
        public LocalizedString NotEnoughResources;
        public LocalizedString MaxPopReached;
        public LocalizedString ProfessionActivityFail;
        public LocalizedString UnlocksDecoration;


        /// <summary>
        /// Marked Serializable so Unity can store and edit instances of it in the inspector as a
        /// name pair.
        /// </summary>
        [Serializable]
        public struct StringPair
        {
            public string OriginalResourceDBName;
            public string NewResourceDBName;
        }

        /// <summary>
        /// Declared public, so Unity serializes it, but Init replaces it with a new instance, so
        /// any value set in the inspector is discarded.
        /// </summary>
        public ThoughtBalloonComponent.ThoughtBalloonDefinition RouteFailThoughtBalloon;

        /// <summary>
        /// Initialized in Init from PlayerPrefs and defaults to true when no preference has been
        /// saved.
        /// </summary>
        public bool ShouldAutoSave { get; set; }

        private GameDifficultyDefinition mCurrentDifficultyTuning;
        /// <summary>
        /// Set only in Init, as the INTELLECT stat's IntTuning1 divided by 100. For example, 5
        /// becomes 0.05.
        /// </summary>
        public float ExperienceIncreasePerInt { get; private set; }

        /// <summary>
        /// Lazily resolves the difficulty definition for the currently loaded save, using the save
        /// metadata's Difficulty value as the key into GameDifficultyDefinition.sAllDefs.
        /// </summary>
        public GameDifficultyDefinition Difficulty
        {
            get
            {
                // Re-fetches when nothing is cached yet or when the cached definition's type
                // differs from the save's. Loading a save with another difficulty therefore picks
                // up the matching definition without a manual reset.
                if (mCurrentDifficultyTuning == null
                    || mCurrentDifficultyTuning.DifficultyType != GlobalGameData.Instance.CurrentSaveMetaData.Difficulty)
                {
                    mCurrentDifficultyTuning = GameDifficultyDefinition.sAllDefs[GlobalGameData.Instance.CurrentSaveMetaData.Difficulty];
                }

                return mCurrentDifficultyTuning;
            }
        }

        /// <summary>
        /// Call once at startup, before any reader of the derived values above. Init expects
        /// StatUIData to contain an INTELLECT entry, because it reads IntTuning1 from the lookup
        /// result.
        /// </summary>
        public void Init()
        {
            AudioManager.SetupMainMixer();

            // PlayerPrefs has no bool type, so these flags are stored as ints, and any nonzero
            // value counts as true.
            Application.runInBackground = PlayerPrefs.GetInt(kGameplayPrefRunInBackground, 0) != 0;
            ShouldAutoSave = PlayerPrefs.GetInt(kGameplayPrefAutoSave, 1) != 0;

            // RouteFailThoughtBalloon
            RouteFailThoughtBalloon = new ThoughtBalloonComponent.ThoughtBalloonDefinition();
            // RouteFailIcon is read here, so it must be assigned in the inspector before Init
            // runs. Changing the icon later does not update this balloon.
            RouteFailThoughtBalloon.Icon = RouteFailIcon;
            RouteFailThoughtBalloon.BackgroundColor = Color.white;
            RouteFailThoughtBalloon.HasOverlaySymbol = true;
            // Uses floating-point division, so small tuning values keep their fraction. For
            // example, 3 gives 0.03, not 0.
            ExperienceIncreasePerInt = GetStatUIInfo(StatType.INTELLECT).IntTuning1 / 100.0f;
        }

        /// <summary>
        /// Scans StatUIData linearly and returns the first entry whose Stat matches. If several
        /// entries share a stat, the earliest one wins. Returns null when no entry matches.
        /// </summary>
        public StatUIInfo GetStatUIInfo(StatType stat)
        {
            for (int i = 0; i < StatUIData.Length; ++i)
            {
                if (StatUIData[i].Stat == stat)
                {
                    return StatUIData[i];
                }
            }
            return null;
        }

        public void SetLWRPBasedOnQuality()
        {
        }

        /// <summary>
        /// Maps the five rarity values to fixed indices 0 through 4 of RarityColors, so the
        /// inspector array needs at least five entries in that order. For example, Rare reads
        /// RarityColors[2].
        /// </summary>
        public Color GetRarityColor(SimpleCharacterDescription.Rarity rarity)
        {
            switch (rarity)
            {
                case SimpleCharacterDescription.Rarity.Common:
                    return RarityColors[0];
                case SimpleCharacterDescription.Rarity.Uncommon:
                    return RarityColors[1];
                case SimpleCharacterDescription.Rarity.Rare:
                    return RarityColors[2];
                case SimpleCharacterDescription.Rarity.Epic:
                    return RarityColors[3];
                case SimpleCharacterDescription.Rarity.Legendary:
                    return RarityColors[4];
            }

            // Any rarity value outside the five cases above falls through to black instead of
            // indexing the array.
            return Color.black;
        }

        /// <summary>
        /// Builds a confirm dialog owned by this service's gameObject, with the localized
        /// failed-to-save title and description. The cancel text is cleared, and an accept label is
        /// added only when the caller passes a callback. With a null callback, the dialog therefore
        /// carries only the title and description.
        /// </summary>
        public GenericConfirmDialogController CreateFailedToSaveDialogController(GenericConfirmDialogController.OnConfirm callback)
        {
            GenericConfirmDialogController dialog = new GenericConfirmDialogController(gameObject,
                Localization.LocalizeString(FailedToSaveTitle),
                Localization.LocalizeString(FailedToSaveDesc),
                callback);

            // generically force no cancel because there is only one option that is user responsible for.
            dialog.OverrideCancelText(null);

            // override accept text
            if (callback != null) //Dont need to show ok button if there is no callback
            {
                dialog.OverrideAcceptText(Localization.LocalizeString(FailedToSaveAccept));
            }

            return dialog;
        }
    }
}
