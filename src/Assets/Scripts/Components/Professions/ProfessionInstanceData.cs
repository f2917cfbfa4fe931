/*
 * Holds one character's persisted state in a single profession: the tuning reference, current and
 * aspired level, talent ranks, hours spent, the master id and the apprentice ids. The owning
 * ProfessionComponent drives it. OnJoinProfession or OnRestore equip gear, add default abilities
 * and reapply talents. CheckIfInstanced adds motives, town abilities, self interactions and a
 * title once a character instance exists, and OnLeaveProfession removes motives, interactions, the
 * title, equipment and default abilities. Levelling takes two steps: AddLevelUpAvailable raises
 * the aspired level, and ApplyLevelUps later copies it into Level.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Components.Abilities;
using Assets.Scripts.Service;
using Assets.Scripts.Components.Buff;
using Assets.Scripts.Components.Stats;
using Assets.Scripts.Interactions;
using Assets.Scripts.HelperClasses;
using Assets.Scripts.Service.Persistence;
using Assets.Scripts.Service.Events;
using Assets.Scripts.Components.Catalog;
using static Assets.Scripts.Service.FactionManager;

namespace Assets.Scripts.Components.Professions
{
    [PersistedClass]
    public class ProfessionInstanceData
    {
        /// <summary>
        /// Only a reference is stored; the Tuning property resolves it to the asset on each access.
        /// </summary>
        private TuningDefinitionRef mTuning;
        public ProfessionAssetDefinition Tuning
        {
            get { return mTuning.GetTuning<ProfessionAssetDefinition>(); }
        }

        /// <summary>
        /// The level the character has earned. Level trails it until ApplyLevelUps copies it
        /// across, and HasLevelUpsAvailable stays true while the aspired level is ahead.
        /// </summary>
        private int mAspiredLevel = 0;
        public int AspiredLevel
        {
            get { return mAspiredLevel; }
        }

        private int mLevel = 0;
        public int Level
        {
            get { return mLevel; }
        }

        public bool HasLevelUpsAvailable
        {
            get { return mAspiredLevel > mLevel; }
        }

        private Guid mMasterId = Guid.Empty;
        /// <summary>
        /// Created by the constructor or OnRestore for non-apprentice professions with a linked
        /// profession, or lazily by AddApprentice. Otherwise it stays null, which the apprentice
        /// queries treat as having no apprentices.
        /// </summary>
        private List<Guid> mApprenticeIds;
        /// <summary>
        /// Set once CheckIfInstanced has added the profession motives, so later calls do not add
        /// them again.
        /// </summary>
        public bool HasAppliedMotives = false;
        private float mHoursSpentInProfession;

        public bool HasTalentPointsAvailable { get; private set; }
        /// <summary>
        /// One rank per talent, keyed by the talent's asset path; null until the first
        /// SetTalentRank.
        /// </summary>
        private List<StringIntPair> mTalentRanks;

        /// <summary>
        /// Fixed at one, so CanAddApprentice refuses a second apprentice unless AddApprentice is
        /// forced.
        /// </summary>
        public int MaxNumApprentices
        {
            get { return 1; }
        }

        public Guid MasterId
        {
            get { return mMasterId; }
        }

        public float HoursSpentInProfession
        {
            get { return mHoursSpentInProfession; }
        }

        public Guid FirstApprentice
        {
            get
            {
                // GetNumApprentices prunes vanished characters first, so index 0 refers to a
                // character that still exists.
                if (GetNumApprentices() > 0)
                    return mApprenticeIds[0];
                return Guid.Empty;
            }
        }

        public ProfessionInstanceData(ProfessionAssetDefinition definition)
        {
            mTuning = new TuningDefinitionRef(definition);
            // Only a master profession with a linked profession gets an apprentice list.
            // Apprentice professions track a master id instead.
            if (!Tuning.IsApprenticeProfession && Tuning.LinkedProfession != null)
            {
                mApprenticeIds = new List<Guid>();
            }
            // Starting at level 0 with aspired level 1 leaves one level-up pending, so
            // HasLevelUpsAvailable is true right away.
            if (definition.AllowLevelUps)
            {
                mLevel = 0;
                mAspiredLevel = 1;
            }
        }

        /// <summary>
        /// With requireNothingInSlot true, only slots that are currently empty get their initial
        /// item. With false, every catalog entry is equipped whatever the slot holds. Nothing
        /// happens without an EquipmentHolderComponent or catalog list.
        /// </summary>
        private void EquipWithInitialEquipment(ProfessionComponent profComp, bool requireNothingInSlot)
        {
            EquipmentHolderComponent equipHolder = profComp.GetComponent<EquipmentHolderComponent>();
            EquipmentCatalogInfo[] catalogs = Tuning.InitialEquipmentCatalogs;
            if (equipHolder != null && catalogs != null)
            {
                foreach (EquipmentCatalogInfo equipment in catalogs)
                {
                    bool emptySlot = equipHolder.IsEmptySlot(equipment.Slot);
                    if ((requireNothingInSlot && emptySlot) || !requireNothingInSlot)
                    {
                        GameObject item;
                        equipHolder.EquipItem(equipment, out item);
                    }
                }
            }
        }

        private void OnJoinOrRestoreProfession(ProfessionComponent profComp, bool isRestore)
        {
            // On restore, gear only fills empty slots, so items already equipped in the save are
            // kept.
            EquipWithInitialEquipment(profComp, isRestore);

            var abilityHolder = profComp.GetComponent<AbilitiesComponent>();
            if (abilityHolder != null)
            {
                abilityHolder.AddAbilitiesList(Tuning.DefaultAbilities);
            }

            ApplyChosenTalents(profComp);
        }

        public void OnRestore(ProfessionComponent profComp)
        {
            // A loaded save can carry a null apprentice list; it is recreated under the same rule
            // as in the constructor.
            if (!Tuning.IsApprenticeProfession && Tuning.LinkedProfession != null && mApprenticeIds == null)
                mApprenticeIds = new List<Guid>();
            OnJoinOrRestoreProfession(profComp, true);
            // Recomputed here because talent ranks and the aspired level have just been loaded.
            UpdateHasTalentPointsAvailable();
        }

        public void OnJoinProfession(ProfessionComponent profComp)
        {
            OnJoinOrRestoreProfession(profComp, false);
            CheckIfInstanced(profComp);
        }

        /// <summary>
        /// Applies the parts that need a live character instance and does nothing while the
        /// description has none. This lets it be called again once the character is instantiated.
        /// </summary>
        public void CheckIfInstanced(ProfessionComponent profComp)
        {
            CharacterDescriptionComponent description = profComp.GetComponent<CharacterDescriptionComponent>();
            CharacterInstanceComponent instance = description.Instantiated;
            if (instance != null)
            {
                ProfessionAssetDefinition profTuning = Tuning;
                if (!HasAppliedMotives)
                {
                    profTuning.AddProfessionMotives(instance);
                    HasAppliedMotives = true;
                }

                // Talents are applied again here so that their instance-only effects, such as
                // buffs and town registration, take hold now that an instance exists.
                ApplyChosenTalents(profComp);

                // Town abilities are only granted to characters in the player faction.
                if (description.Faction == FactionType.PLAYER && profTuning.AddedTownAbilities != null && profTuning.AddedTownAbilities.Length > 0)
                {
                    foreach (var abilityDef in profTuning.AddedTownAbilities)
                    {
                        Services.Town.AddAbility(abilityDef);
                    }
                }

                if (profTuning.AddedInteractionsOnSelf != null && profTuning.AddedInteractionsOnSelf.Length > 0)
                {
                    InteractionProviderComponent provider = instance.GetComponent<InteractionProviderComponent>();
                    foreach (InteractionAssetDefinition interactionDef in profTuning.AddedInteractionsOnSelf)
                    {
                        provider.AddInteraction(interactionDef);
                    }
                }

                var name = instance.GetComponent<NameComponent>();
                // The profession title replaces the name wrapper only when the tuning defines one.
                if (name != null && !profTuning.Title.IsEmpty)
                    name.NameWrapper = profTuning.Title;
            }
        }

        public void OnLeaveProfession(ProfessionComponent profComp)
        {
            ProfessionAssetDefinition profTuning = Tuning;
            if (mApprenticeIds != null)
            {
                // Iterates over a copy because RemoveApprentice removes entries from
                // mApprenticeIds. Passing true also clears each apprentice's master.
                var ids = mApprenticeIds.ToArray();
                for (int i = 0; i < ids.Length; ++i)
                {
                    RemoveApprentice(ids[i], true);
                }
            }
            else if (profTuning.IsApprenticeProfession && mMasterId != Guid.Empty)
            {
                // On the apprentice side, the master is asked to drop this character. Passing
                // false keeps the master from writing back to this character's master id.
                CharacterDescriptionComponent masterDescription = Services.CharacterManager.GetCharacterDescription(mMasterId);
                if (masterDescription != null)
                {
                    ProfessionComponent masterComp = masterDescription.GetComponent<ProfessionComponent>();
                    CharacterDescriptionComponent apprenticeDescription = profComp.GetComponent<CharacterDescriptionComponent>();
                    masterComp.RemoveApprentice(apprenticeDescription.GuidId, false);
                }
            }

            CharacterInstanceComponent instance = profComp.GetComponent<CharacterDescriptionComponent>().Instantiated;
            if (instance != null)
            {
                profTuning.RemoveProfessionMotives(instance);

                if (profTuning.AddedInteractionsOnSelf != null && profTuning.AddedInteractionsOnSelf.Length > 0)
                {
                    InteractionProviderComponent provider = instance.GetComponent<InteractionProviderComponent>();
                    foreach (InteractionAssetDefinition interactionDef in profTuning.AddedInteractionsOnSelf)
                    {
                        provider.RemoveInteraction(interactionDef);
                    }
                }

                var name = instance.GetComponent<NameComponent>();
                // Resets the title set in CheckIfInstanced to an empty localized string.
                if (name != null && !name.NameWrapper.IsEmpty)
                    name.NameWrapper = new UnityEngine.Localization.LocalizedString();
            }

            EquipmentHolderComponent equipmentComp = profComp.GetComponent<EquipmentHolderComponent>();
            if (equipmentComp != null)
            {
                equipmentComp.UnequipAll();
            }

            var abilityHolder = profComp.GetComponent<AbilitiesComponent>();
            if (abilityHolder != null)
            {
                abilityHolder.RemoveAbilitiesList(profTuning.DefaultAbilities);
            }

            // Clears any description override that a talent set through Apply.
            profComp.ProfessionDescriptionOverride.Clear();
        }

        public void SetMaster(ProfessionComponent profComp, Guid masterId)
        {
            if (masterId != mMasterId)
            {
                mMasterId = masterId;
            }
        }

        private void ApplyChosenTalents(ProfessionComponent profComp)
        {
            ProfessionAssetDefinition profTuning = Tuning;
            if (profTuning.TalentTree != null)
            {
                profTuning.TalentTree.ApplyTalents(profComp);
            }
        }

        /// <summary>
        /// Example: aspired level 3 with talent ranks summing to 2 gives true, meaning one talent
        /// point is unspent.
        /// </summary>
        private void UpdateHasTalentPointsAvailable()
        {
            int totalRanks = GetTotalTalentRanks();
            HasTalentPointsAvailable = totalRanks < mAspiredLevel;
        }

        /// <summary>
        /// Linear search by name. Returns 0 when the talent has no entry or no ranks exist yet.
        /// </summary>
        public int GetTalentRank(string talentName)
        {
            if (mTalentRanks != null)
            {
                foreach (StringIntPair pair in mTalentRanks)
                {
                    if (talentName.Equals(pair.Name))
                        return pair.Value;
                }
            }
            return 0;
        }

        public int GetTotalTalentRanks()
        {
            if (mTalentRanks == null)
                return 0;
            int total = 0;
            foreach (StringIntPair stringIntPair in mTalentRanks)
                total += stringIntPair.Value;
            return total;
        }

        public void SetTalentRank(string talentName, int value)
        {
            if (mTalentRanks == null)
                mTalentRanks = new List<StringIntPair>();
            bool found = false;
            // Each pair is updated in place, which changes the stored entry. A new pair is
            // appended only when no name matched.
            foreach (StringIntPair pair in mTalentRanks)
            {
                if (talentName.Equals(pair.Name))
                {
                    found = true;
                    pair.Value = value;
                }
            }
            if (!found)
            {
                mTalentRanks.Add(new StringIntPair(talentName, value));
            }
            UpdateHasTalentPointsAvailable();
        }

        public void AddApprentice(Guid apprenticeId, bool force)
        {
            // force skips the duplicate and capacity checks in CanAddApprentice. Even so, the id
            // is added only if the character manager has a description for it.
            if (force || CanAddApprentice(apprenticeId))
            {
                if (Services.CharacterManager.GetCharacterDescription(apprenticeId) != null)
                {
                    if (mApprenticeIds == null)
                        mApprenticeIds = new List<Guid>();
                    mApprenticeIds.Add(apprenticeId);
                }
            }
        }

        /// <summary>
        /// setMasterOnApprentice also resets the apprentice's master to Guid.Empty. A master-side
        /// caller that already deals with the apprentice passes false.
        /// </summary>
        public void RemoveApprentice(Guid apprenticeId, bool setMasterOnApprentice)
        {
            mApprenticeIds.Remove(apprenticeId);
            if (setMasterOnApprentice)
            {
                CharacterDescriptionComponent apprenticeDesc = Services.CharacterManager.GetCharacterDescription(apprenticeId);
                if (apprenticeDesc != null)
                {
                    ProfessionComponent apprenticeProf = apprenticeDesc.GetComponent<ProfessionComponent>();
                    if (apprenticeProf != null)
                    {
                        apprenticeProf.SetMaster(Guid.Empty);
                    }
                }
            }
        }

        public bool IsApprentice(Guid apprenticeId)
        {
            if (mApprenticeIds == null)
                return false;
            ValidateApprentices();
            return mApprenticeIds.Contains(apprenticeId);
        }

        public int NumApprenticePositionsAvailable()
        {
            if (mApprenticeIds == null)
                return 0;
            // Example: with a maximum of 1 and one apprentice, 1 - 1 = 0 positions remain. The
            // clamp keeps the result between 0 and 100.
            return Mathf.Clamp(MaxNumApprentices - mApprenticeIds.Count, 0, 100);
        }

        public bool CanAddApprentice(Guid apprenticeId)
        {
            if (mApprenticeIds == null)
                return false;
            ValidateApprentices();
            if (mApprenticeIds.Contains(apprenticeId))
                return false;
            // A duplicate id or a full list both refuse; pruning first frees slots held by
            // characters that no longer exist.
            if (mApprenticeIds.Count >= MaxNumApprentices)
                return false;
            return true;
        }

        public int GetNumApprentices()
        {
            if (mApprenticeIds == null)
                return 0;
            ValidateApprentices();
            return mApprenticeIds.Count();
        }

        /// <summary>
        /// Removes ids for which the character manager returns no character. It loops over a copy
        /// because the list shrinks during the loop.
        /// </summary>
        private void ValidateApprentices()
        {
            // make sure it's an actual character
            Guid[] apprenticesList = mApprenticeIds.ToArray();
            for (int i = 0; i < apprenticesList.Length; ++i)
            {
                if (Services.CharacterManager.GetCharacter(apprenticesList[i]) == null)
                {
                    mApprenticeIds.Remove(apprenticesList[i]);
                }
            }
        }

        /// <summary>
        /// Returns the live list rather than a copy, or null when the profession keeps no list.
        /// </summary>
        public IEnumerable<Guid> GetApprenticeGuids()
        {
            if (mApprenticeIds == null)
                return null;
            ValidateApprentices();
            return mApprenticeIds;
        }

        public bool CanEarnExperience(ProfessionComponent profComp)
        {
            // Example: if the global ExperienceTillNextLevel table has 5 entries, aspired level 5
            // stops further experience even when the profession's MaxLevel is higher.
            if (AspiredLevel >= Tuning.MaxLevel)
            {
                // Player is level maxxed for current profession, don't earn more experience
                return false;
            }
            if (AspiredLevel >= GlobalGameData.Tuning.ExperienceTillNextLevel.Length)
            {
                // Player is trying to level-up beyond the cap defined by the total levels being kept track of for the current town
                return false;
            }

            return true;
        }

        public void AddLevelUpAvailable(ProfessionComponent profComp)
        {
            if (!CanEarnExperience(profComp))
                return;

            if (!Tuning.AllowLevelUps)
                return;
            // The aspired level can rise several times before ApplyLevelUps runs, for example from
            // 1 to 3 while Level stays at 1.
            mAspiredLevel += 1;
            UpdateHasTalentPointsAvailable();

            var desc = profComp.GetComponent<CharacterDescriptionComponent>();
            if (desc.Instantiated != null)
            {
                desc.Instantiated.GetComponent<BuffComponent>().AddBuff(GlobalGameData.Tuning.LevelUpAvailableBuff);
            }

            if (Services.Tips != null)
            {
                Services.Tips.TryTriggerTip("Tip_LevelUps");

                // The apprentices tip fires once the aspired level reaches 2 or more.
                if (mAspiredLevel >= 2)
                {
                    Services.Tips.TryTriggerTip("Tip_Apprentices");
                }
            }
        }

        /// <summary>
        /// Moves Level straight to AspiredLevel, applying all pending levels at once, for example
        /// from 1 to 3.
        /// </summary>
        public bool ApplyLevelUps(ProfessionComponent profComp)
        {
            if (!HasLevelUpsAvailable)
                return false;

            bool newLevel = mLevel < mAspiredLevel;
            mLevel = mAspiredLevel;

            var desc = profComp.GetComponent<CharacterDescriptionComponent>();
            if (desc.Instantiated != null)
            {
                BuffComponent buffComp = desc.Instantiated.GetComponent<BuffComponent>();
                buffComp.RemoveBuff(GlobalGameData.Tuning.LevelUpAvailableBuff);
            }

            if (Services.EventsManager != null)
            {
                // Announces the change through a delayed global event with delay 0, then through
                // the component's own profession-changed event.
                Services.EventsManager.TriggerDelayedEvent(GlobalEventType.kProfLevelOrTalentsChanged, 0);
            }

            profComp.TriggerProfessionChangedEvent();

            return newLevel;
        }

        public void PeriodicUpdate(ProfessionComponent profComp, float hours)
        {
            // Accumulates in-game hours reported by the owner's periodic update.
            mHoursSpentInProfession += hours;
        }
    }
}
