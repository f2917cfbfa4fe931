/*
 * Describes one character trait as a tuning asset and keeps a static registry of every loaded
 * trait, keyed by TraitType. When the resource database loads an asset, OnLoadedByResourceDB
 * registers it and checks its town-ability rewards. ApplyToCharacterInstance and
 * RemoveFromCharacter add or remove the trait's mood, motive, buff, ability, interaction and
 * social-topic additions on a character's components. Random rolls use weighted selectors built
 * once from the registry on the first AddRandomValidTraits call. Traits must therefore be loaded
 * before that call, and GetRandomTrait returns null until it has happened.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Assets.Scripts.Components.Abilities;
using Assets.Scripts.Components.Stats;
using Assets.Scripts.Components.Tuning;
using Assets.Scripts.HelperClasses;
using Assets.Scripts.Interactions;
using Assets.Scripts.Service;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Serialization;

namespace Assets.Scripts.Components.Trait
{
    [CreateAssetMenu(fileName = "TraitNameHere", menuName = "Catadel/Trait", order = 1)]
    public class TraitDefinition : AssetTuningDefinition
    {
        public TraitType Trait;
        public TraitAlignment Alignment;

        public LocalizedString Name;
		public LocalizedString Description;
		public Sprite Icon = null;

		public TraitType[] Exclusives;
        public TraitUnlockRequirement Availability;
		/// <summary>
		/// Relative weight in random rolls. Zero or less keeps the trait out of every random
		/// selector, but it can still appear in GetTraitsValidForSelection.
		/// </summary>
		public int RandomWeight = 100;

        public LocalizedString MessageOnAcquire;

        [Header("Effects")]
		public MoodTuning.MoodBand[] MoodOverrides;
        public Motives.MotiveDefinition[] MotiveOverrides;
        /// <summary>
        /// FormerlySerializedAs lets data serialized under the field name Buffs load into
        /// AlwaysOnBuffs. The attribute on InteractionsOnOthers does the same for SocialsOnOthers.
        /// </summary>
        [FormerlySerializedAs("Buffs")]
        public Buff.BuffAssetDefinition[] AlwaysOnBuffs;

        [Header("Interactions")]
        [Tooltip("List of socials this trait can perform on other people")]
        [FormerlySerializedAs("SocialsOnOthers")]
        public InteractionAssetDefinition[] InteractionsOnOthers;

        public InteractionAssetDefinition[] AddedInteractionsOnSelf;
        public Components.Socialization.SocialTopicDefinition[] AddedSocialTopics;
        
		[Header("Abilities")]
		public AbilityAssetDefinition[] AddedAbilities;
        /// <summary>
        /// RemoveFromCharacter does not remove these. ApplyToCharacterInstance adds them to the
        /// town only for player-faction characters.
        /// </summary>
        public Abilities.AssetDefinitions.UserlessPlaceObjectAbility[] AddedTownAbilities;

        [Header("Objectives")]
		public Assets.Scripts.Service.Objectives.ObjectiveAssetDefinition[] AddedObjectives;

        #region Static data methods
        /// <summary>
        /// Filled by OnLoadedByResourceDB. A later-loaded asset with the same TraitType replaces
        /// the earlier entry.
        /// </summary>
        private static Dictionary<TraitType, TraitDefinition> sTraitMap = new Dictionary<TraitType, TraitDefinition>();
        /// <summary>
        /// All four selectors stay null until InitializeRandomTraitsSelector runs and are never
        /// rebuilt afterwards, so traits registered later are never rolled.
        /// </summary>
        private static HelperClasses.WeightedRandomSelector sRandomTraitSelector = null;
        private static HelperClasses.WeightedRandomSelector sPositiveTraitsSelector = null;
        private static HelperClasses.WeightedRandomSelector sNeutralTraitsSelector = null;
        private static HelperClasses.WeightedRandomSelector sNegativeTraitsSelector = null;

        public override void OnLoadedByResourceDB()
        {
            sTraitMap[this.Trait] = this;

			// Checks reward wiring. A town ability that names a reward trait must name this trait,
			// and a trait owning such a reward is expected to add at least one objective.
			// Mismatches only log warnings; loading continues.
			foreach (AbilityAssetDefinition ability in AddedTownAbilities)
			{
			    var placeObjectAbility = (Abilities.AssetDefinitions.UserlessPlaceObjectAbility) ability;
                if (placeObjectAbility.TraitRequestReward != TraitType.Unknown)
				{
                    if (placeObjectAbility.TraitRequestReward != Trait)
                    {
                        Debug.LogWarning(Trait + " def has trait request reward " + ability.name + " that is marked as a reward from " + placeObjectAbility.TraitRequestReward);
                    }
                    else if (AddedObjectives.Length == 0)
                    {
                        Debug.LogWarning(Trait + " def has a trait request reward but no added objectives");
                    }
                }
			}
        }

        public void RemoveFromCharacter(GameObject instance)
        {
            // Each block here mirrors the matching block in ApplyToCharacterInstance. Motives and
            // buffs are removed by passing back the same asset that was added.
            if (MoodOverrides != null && MoodOverrides.Length > 0)
            {
                MoodTrackerComponent moodTracker = instance.GetComponent<MoodTrackerComponent>();

                foreach(var moodOverride in MoodOverrides)
                {
                    moodTracker.RemoveMoodOverride(moodOverride.MoodType);
                }
            }
            if (MotiveOverrides != null && MotiveOverrides.Length > 0)
            {
                MotiveComponent motives = instance.GetComponent<MotiveComponent>();

                foreach(var motiveOverride in MotiveOverrides)
                {
                    motives.RemoveMotiveOverride(motiveOverride);
                }
            }
            if (AlwaysOnBuffs != null && AlwaysOnBuffs.Length > 0)
            {
                BuffComponent buffComponent = instance.GetComponent<BuffComponent>();

                foreach (var buff in AlwaysOnBuffs)
                {
                    buffComponent.RemoveBuff(buff);
                }
            }

            // Abilities are removed as one list through the character's AbilitiesComponent.
            // AddedAbilities is passed as is, without an empty check.
            AbilitiesComponent abilities = instance.GetComponent<CharacterInstanceComponent>().Abilities;
            if (abilities != null)
            {
                abilities.RemoveAbilitiesList(AddedAbilities);
            }

            InteractionProviderComponent provider = instance.GetComponent<InteractionProviderComponent>();
            if (provider != null && AddedInteractionsOnSelf != null && AddedInteractionsOnSelf.Length > 0)
            {
                foreach (var interaction in AddedInteractionsOnSelf)
                {
                    provider.RemoveInteraction(interaction);
                }
            }

            // Topics are skipped silently when the character has no SocializationComponent.
            if (AddedSocialTopics != null && AddedSocialTopics.Length > 0)
            {
                SocializationComponent socialComp = instance.GetComponent<SocializationComponent>();
                if (socialComp != null)
                {
                    foreach (var socialTopic in AddedSocialTopics)
                    {
                        socialComp.RemoveTopic(socialTopic);
                    }
                }
            }
        }

        /// <summary>
        /// Builds multi-line text: the localized description, then one line per town ability,
        /// formatted with the UnlocksDecoration string and that ability's name. With two town
        /// abilities the result has three lines, each ending in a line break.
        /// </summary>
        public string GetDetailedDescription(GameObject owner)
        {
            StringBuilder builder = new StringBuilder();

            builder.AppendLine(Localization.LocalizeString(Description, owner));
            
            if (AddedTownAbilities != null)
            {
                foreach (var ability in AddedTownAbilities)
                {
                    builder.AppendLine(Localization.LocalizeString(GlobalGameData.Tuning.UnlocksDecoration, 
                            ability.GetLocalizedName(null)));
                }
            }

            return builder.ToString();
        }

        public void ApplyToCharacterInstance(GameObject instance)
        {
            if (MoodOverrides != null && MoodOverrides.Length > 0)
            {
                MoodTrackerComponent moodTracker = instance.GetComponent<MoodTrackerComponent>();
				
                foreach(var moodOverride in MoodOverrides)
                {
                    moodTracker.AddMoodOverride(moodOverride);
                }
            }
            if (MotiveOverrides != null && MotiveOverrides.Length > 0)
            {
                MotiveComponent motives = instance.GetComponent<MotiveComponent>();
				
                foreach(var motiveOverride in MotiveOverrides)
                {
                    motives.AddMotiveOverride(motiveOverride);
                }
            }
            if (AlwaysOnBuffs != null && AlwaysOnBuffs.Length > 0)
            {
                BuffComponent buffComponent = instance.GetComponent<BuffComponent>();
				
                foreach (var buff in AlwaysOnBuffs)
                {
                    buffComponent.AddBuff(buff);
                }
            }
			
            AbilitiesComponent abilities = instance.GetComponent<CharacterInstanceComponent>().Abilities;
            if (abilities != null)
            {
                abilities.AddAbilitiesList(AddedAbilities);
            }

            InteractionProviderComponent provider = instance.GetComponent<InteractionProviderComponent>();
            if (provider != null && AddedInteractionsOnSelf != null && AddedInteractionsOnSelf.Length > 0)
            {
                foreach (InteractionAssetDefinition interaction in AddedInteractionsOnSelf)
                {
                    provider.AddInteraction(interaction);
                }
            }

            // Town abilities go to the shared town only for player-faction characters. Their
            // assets are unlocked in CharactersData only when the character is the main character.
            CharacterInstanceComponent charComp = instance.GetComponent<CharacterInstanceComponent>();
            if (charComp != null && charComp.Description.Faction == Assets.Scripts.Service.FactionManager.FactionType.PLAYER)
            {
                ForceAddTownAbilities(charComp.Description.IsMainCharacter());
            }

            if (AddedSocialTopics != null && AddedSocialTopics.Length > 0)
            {
                SocializationComponent socialComp = instance.GetComponent<SocializationComponent>();
                if (socialComp != null)
                {
                    foreach (var socialTopic in AddedSocialTopics)
                    {
                        socialComp.AddTopic(socialTopic);
                    }
                }
            }
        }

        /// <summary>
        /// Adds every town ability to Services.Town. When unlock is true, each ability's AssetPath
        /// is unlocked in CharactersData before it is added.
        /// </summary>
        public void ForceAddTownAbilities(bool unlock)
        {
            if (AddedTownAbilities != null && AddedTownAbilities.Length > 0)
            {
                foreach (var ability in AddedTownAbilities)
                {
                    if (unlock)
                    {
                        GlobalGameData.Instance.CharactersData.UnlockAsset(((Abilities.AssetDefinitions.UserlessPlaceObjectAbility) ability).AssetPath);
                    }
                    
                    Services.Town.AddAbility((Abilities.AssetDefinitions.UserlessPlaceObjectAbility)ability);
                }
            }
        }

        /// <summary>
        /// Looks up the registered definition. A missing entry logs an error and returns null, so
        /// callers must handle null.
        /// </summary>
        public static TraitDefinition GetTraitDefinition(TraitType traitType)
        {
            TraitDefinition traitDef = null;
            if (sTraitMap.TryGetValue(traitType, out traitDef))
            {
                return traitDef;
            }

            Debug.LogError("Trying to add initial trait " + traitType + " but there was no trait def in resources");
            return null;
        }

        private static void InitializeRandomTraitsSelector()
        {
            // The early return makes the build happen only once. The registry's contents at that
            // moment decide every later roll.
            if (sRandomTraitSelector != null)
            {
                return;
            }

            sPositiveTraitsSelector = new HelperClasses.WeightedRandomSelector();
            sNeutralTraitsSelector = new HelperClasses.WeightedRandomSelector();
            sNegativeTraitsSelector = new HelperClasses.WeightedRandomSelector();
			sRandomTraitSelector = new HelperClasses.WeightedRandomSelector();

            foreach (TraitDefinition traitDef in sTraitMap.Values)
            {
                int weight = traitDef.RandomWeight;
                
                // Only traits with positive weight and AlwaysAvailable are rolled. Each one goes
                // into the overall selector and into at most one alignment selector, matching its
                // Alignment.
                if (weight > 0 && traitDef.Availability == TraitUnlockRequirement.AlwaysAvailable)
                {
                    sRandomTraitSelector.AddWeightedOption(traitDef, weight);
                    switch (traitDef.Alignment)
                    {
                        case TraitAlignment.Negative:
                            sNegativeTraitsSelector.AddWeightedOption(traitDef, weight);
                            break;
                        case TraitAlignment.Neutral:
                            sNeutralTraitsSelector.AddWeightedOption(traitDef, weight);
                            break;
                        case TraitAlignment.Positive:
                            sPositiveTraitsSelector.AddWeightedOption(traitDef, weight);
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Picks from the selector for the given alignment. Returns null for an alignment without a
        /// case here, or before the selectors have been built.
        /// </summary>
        public static TraitDefinition GetRandomTrait(TraitAlignment alignment)
        {
            HelperClasses.WeightedRandomSelector selector = null;
            switch(alignment)
            {
                case TraitAlignment.Negative:
                    selector = sNegativeTraitsSelector;
                break;
                case TraitAlignment.Neutral:
                    selector = sNeutralTraitsSelector;
                break;
                case TraitAlignment.Positive:
                selector = sPositiveTraitsSelector;
                break;
            }
            if (selector != null)
            {
                return selector.ChooseWeightedRandom() as TraitDefinition;
            }

            return null;
        }
        
        /// <summary>
        /// Rolls from all random-eligible traits and adds those the TraitComponent accepts. The
        /// failsafe counts every draw, accepted or not, capping work at 10 draws. Asking for 3
        /// traits with 2 rejected draws uses 5 draws, while 8 rejections plus 2 successes stop at
        /// 10 with one trait still missing.
        /// </summary>
        public static void AddRandomValidTraits(TraitComponent traitComp, int numTraitsToAdd)
        {
            InitializeRandomTraitsSelector();

            int failsafe = 0;

            while (numTraitsToAdd > 0 && failsafe < 10)
            {
                TraitDefinition traitDef = sRandomTraitSelector.ChooseWeightedRandom() as TraitDefinition;
                if (traitDef != null && traitComp.CanAddTrait(traitDef.Trait))
                {
					traitComp.AddTrait(traitDef.Trait);
					numTraitsToAdd--;
                }
                failsafe++;
            }

            if (failsafe >= 10)
            {
                Debug.Log("Failed to add random valid traits because ran out of tries");
            }
        }

        /// <summary>
        /// Fills one trait per entry of alignmentRequirements from startingIndex on, appending to
        /// existingTraits in place. A slot advances only when its roll is accepted, so a rejected
        /// roll retries the same alignment. For example, requirements Positive then Negative from
        /// index 0 add a positive trait, then a negative one, within the shared 10-draw cap.
        /// </summary>
        public static void AddRandomValidTraits(List<TraitType> existingTraits, TraitAlignment[] alignmentRequirements, int startingIndex = 0)
        {
            InitializeRandomTraitsSelector();

            int failsafe = 0;

            int curAlignIndex = startingIndex;
            while (curAlignIndex < alignmentRequirements.Length && failsafe < 10)
            {
                TraitDefinition traitDef = GetRandomTrait(alignmentRequirements[curAlignIndex]);
                if (traitDef != null && TraitComponent.CanAddTrait(existingTraits, traitDef.Trait))
                {
                    existingTraits.Add(traitDef.Trait);
                    curAlignIndex++;
                }
                failsafe++;
            }

            if (failsafe >= 10)
            {
                Debug.Log("Failed to add random valid traits because ran out of tries");
            }
        }
        
        /// <summary>
        /// Lists AlwaysAvailable traits, including those with zero weight, sorted by localized name
        /// with string.CompareTo, which is culture-sensitive. Returns a new list on every call.
        /// </summary>
        public static IEnumerable<TraitDefinition> GetTraitsValidForSelection()
        {
            List<TraitDefinition> traitList = new List<TraitDefinition>();
            foreach (var trait in sTraitMap.Values)
            {
                if (trait.Availability == TraitUnlockRequirement.AlwaysAvailable)
                {
                    traitList.Add(trait);
                }
            }
            
            traitList.Sort((x, y) => Localization.LocalizeString(x.Name).CompareTo(Localization.LocalizeString(y.Name)));
            return traitList;
        }
        
        /// <summary>
        /// Returns the registry's live value collection, not a copy. It grows as more traits load,
        /// and enumerating it while an asset registers would throw.
        /// </summary>
        public static IEnumerable<TraitDefinition> GetAllTraits()
        {
            return sTraitMap.Values;
        }

        #endregion Static data methods
    }
}
