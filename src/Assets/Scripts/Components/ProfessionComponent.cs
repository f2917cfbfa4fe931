/*
 * Keeps a character's current profession as a persisted ProfessionInstanceData, together with
 * experience, a desired apprentice, a history of left professions, stat modifiers and extra
 * activity flags. Initialize or OnRestore must set the current profession first, because most
 * members dereference it without a null check. RequestChangeToProfession reuses a matching history
 * entry or builds a new one, then SetProfession leaves the old one, joins the new one, resets
 * experience and modifiers and raises events. Experience comes in through GainExperience
 * (intellect-scaled) or PeriodicUpdate (hourly apprentice gain) and ends in AddFlatExperience,
 * which banks a level-up or caps. Instance callbacks set the id that gates change events.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.Components.Abilities;
using Assets.Scripts.Components.Character;
using Assets.Scripts.Components.Professions;
using Assets.Scripts.Components.Stats;
using Assets.Scripts.Components.Tuning;
using Assets.Scripts.HelperClasses;
using Assets.Scripts.Interactions;
using static Assets.Scripts.Interactions.AssetDefinitions.ChangeProfession;
using Assets.Scripts.Service;
using Assets.Scripts.Service.Events;
using Assets.Scripts.Service.Persistence;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Components;
using UnityEngine.Localization.Settings;
using UnityEngine.Serialization;

namespace Assets.Scripts.Components
{
    [DisallowMultipleComponent]
    public class ProfessionComponent : MonoBehaviour, IPersistable, CharacterInstanceComponent.ICharacterInstanceListener
    {
        /// <summary>
        /// Unity loads data serialized under the name InitialProfDef into this field, while the
        /// same-named property below is not serialized by Unity; Initialize falls back to this
        /// field when that property is null.
        /// </summary>
        [FormerlySerializedAs("InitialProfDef")]
        public ProfessionAssetDefinition DefaultProfession;
        public ProfessionAssetDefinition InitialProfDef { get; set; }
        /// <summary>
        /// Read from the master's component during an apprentice's PeriodicUpdate, so it scales how
        /// fast this character's apprentices gain experience.
        /// </summary>
        public float ApprenticeExpMultiplier { get; set; } = 1.0f;
        /// <summary>
        /// When not empty, GetLocalizedCharacterDescription formats this string with the profession
        /// name and Level instead of using the tuning default.
        /// </summary>
        public LocalizedString ProfessionDescriptionOverride { get; set; } = new();
        
        
        /// <summary>
        /// Null until Initialize or OnRestore sets it, and null again after OnDestroy; nearly every
        /// property and method below dereferences it directly.
        /// </summary>
        [PersistedField]
        private ProfessionInstanceData mCurrentProfession;

        public ProfessionAssetDefinition CurrentProfessionTuning
        {
            get { return mCurrentProfession.Tuning; }
        }

        public ProfessionType CurrentProfessionType
        {
            get { return mCurrentProfession.Tuning.ProfType; }
        }

        public float HoursSpentInCurrentProfession
        {
            get { return mCurrentProfession.HoursSpentInProfession; }
        }

        public int MaxNumApprentices
        {
            get { return mCurrentProfession.MaxNumApprentices; }
        }

        /// <summary>
        /// The number of levels in the current profession
        /// </summary>
        public int Level
        {
            get { return mCurrentProfession.Level; }
        }

        /// <summary>
        /// The level, regardless of how much experience they have, that the char is working to.
        /// The same as Level, with one exception: if the profession is a promotable apprenticeship,
        /// then this may be greater than 1, indicating a level towards mastery.
        /// </summary>
        public int AspiredLevel
        {
            get { return mCurrentProfession.AspiredLevel; }
        }

        public bool IsUpgradeAvailable
        {
            get { return mCurrentProfession.HasTalentPointsAvailable || mCurrentProfession.HasLevelUpsAvailable; }
        }

        public bool HasLevelUpsAvailable
        {
            get { return mCurrentProfession.HasLevelUpsAvailable; }
        }

        public Guid MasterId => mCurrentProfession.MasterId;
        /// <summary>
        /// Stored as a float so fractional gains accumulate between updates; CurrentExperience
        /// truncates, so 12.9 reads as 12.
        /// </summary>
        [SerializeField]
        [ReadOnly][PersistedField] private float m_CurrentExperience;

        public int CurrentExperience
        {
            get { return (int)m_CurrentExperience; }
        }

        /// <summary>
        /// An apprentice chosen but not yet added; Guid.Empty means none. AddApprentice,
        /// RemoveApprentice and leaving a profession all clear it.
        /// </summary>
        [PersistedField]
        private System.Guid mDesiredApprentice = System.Guid.Empty;

        public Guid DesiredApprentice
        {
            get { return mDesiredApprentice; }
        }

        /// <summary>
        /// Nonzero only between OnInstanceStart and OnInstanceStop; TriggerProfessionChangedEvent
        /// raises nothing while it is zero.
        /// </summary>
        private int mInstancedId;
        private StatData mIntellectStat;
        private MoodTrackerComponent mMoodTracker;
        /// <summary>
        /// Bits granted through AddActivityFlags on top of the tuning's own activities;
        /// SetProfession resets them to None on every call.
        /// </summary>
        private ProfessionActivity mAddedFlags;
        /// <summary>
        /// Only read by OnRestore, which copies its values into mProfessionHistory and then sets it
        /// to null.
        /// </summary>
        [PersistedField]
        private Dictionary<string, ProfessionInstanceData> mPastProfessionData;
        /// <summary>
        /// Professions this character has left, searched by asset path so that returning to one
        /// reuses the same data object; entries can repeat, and lookup returns the first match.
        /// </summary>
        [PersistedField]
        private List<ProfessionInstanceData> mProfessionHistory;

        /// <summary>
        /// Modifiers registered through SaveStatModifier; not persisted, and removed from their
        /// owners whenever SetProfession runs.
        /// </summary>
        private List<StatModifier> mStatModifiers;

        public void Initialize()
        {
            //Make sure we're initialized with the desired profession
            ProfessionInstanceData currentProf;
            if (mCurrentProfession != null)
            {
                currentProf = mCurrentProfession;
                // Cleared so SetProfession finds no previous profession and only runs the join
                // path on the restored data.
                mCurrentProfession = null;
            }
            else
            {
                // InitialProfDef wins when set; otherwise the serialized DefaultProfession is
                // used.
                currentProf = new ProfessionInstanceData(InitialProfDef ?? DefaultProfession);
            }
            SetProfession(currentProf);

            // Cached for GainExperience; without a StatisticComponent the intellect multiplier
            // stays at 1.
            StatisticComponent statComp = GetComponent<StatisticComponent>();
            if (statComp != null)
            {
                mIntellectStat = statComp.GetStatData(StatType.INTELLECT);
            }
        }

        /// <summary>
        /// Picks the override string when present, then the tuning's level-formatted string for
        /// professions that allow level-ups, and otherwise returns just the localized profession
        /// name.
        /// </summary>
        public string GetLocalizedCharacterDescription()
        {
            var def = CurrentProfessionTuning;
            var profName = Localization.LocalizeString(def.Name, gameObject);
            if (ProfessionDescriptionOverride is {IsEmpty: false})
            {
                return Localization.LocalizeString(ProfessionDescriptionOverride, profName, Level);
            }

            if (def.AllowLevelUps)
            {
                return Localization.LocalizeString(GlobalGameData.Tuning.DefaultProfessionString, profName, Level);
            }

            return profName;
        }

        private void OnRestore()
        {
            // Unlike Initialize, this fallback uses InitialProfDef only and does not consult
            // DefaultProfession.
            if (mCurrentProfession == null)
            {
                Debug.Log(name + "'s current profession did not restore. resetting to default profession, but this is probably a bad sign", gameObject);
                SetProfession(new ProfessionInstanceData(InitialProfDef));
            }
            
            //new professions system catch
            //convert existing PastProfessionData to ProfessionHistory (list), so we can
            //have references to the SAME Profession instance in 2 places
            if (mProfessionHistory == null)
            {
                // Runs only when no history was restored, so saves that already carry a history
                // list leave any dictionary untouched.
                mProfessionHistory = new List<ProfessionInstanceData>();
                if (mPastProfessionData != null)
                {
                    mProfessionHistory.AddRange(mPastProfessionData.Values);
                    mPastProfessionData = null;
                }
            }
            
            // Must run after the null fallback above, since it dereferences the current
            // profession.
            mCurrentProfession.OnRestore(this);
            
            StatisticComponent statComp = GetComponent<StatisticComponent>();
            if (statComp != null)
            {
                mIntellectStat = statComp.GetStatData(StatType.INTELLECT);
            }
        }


        private void OnDestroy()
        {
            // Skipped while services shut down; otherwise the profession is left and cleared so
            // later calls cannot leave it a second time.
            if (!Services.IsShuttingDown && mCurrentProfession != null)
            {
                mCurrentProfession.OnLeaveProfession(this);
                mCurrentProfession = null;
            }
        }

        private void SetProfession(ProfessionInstanceData newProfession)
        {
            // Leave and history steps run only when a different instance replaces an existing one;
            // re-setting the same object skips them.
            if (!ReferenceEquals(mCurrentProfession, newProfession) && mCurrentProfession != null)
            {
                mCurrentProfession.OnLeaveProfession(this);

                if (mProfessionHistory == null)
                {
                    mProfessionHistory = new List<ProfessionInstanceData>();
                }

                mProfessionHistory.Add(mCurrentProfession);
                mDesiredApprentice = Guid.Empty; //making sure we clear this out so the person doesn't migrate to another profession
            }

            // Experience is kept on this component rather than per profession, so it restarts at
            // zero on every call, even when returning to a past profession.
            m_CurrentExperience = 0.0f;

            if (mStatModifiers != null)
            {
                foreach (StatModifier mod in mStatModifiers)
                {
                    // Each modifier is detached from its owner before the list is cleared, so
                    // bonuses from the old profession do not remain on stats.
                    mod.RemoveFromOwner();
                }

                mStatModifiers.Clear();
            }

            mAddedFlags = ProfessionActivity.None;
            mCurrentProfession = newProfession;
            // Joined after assignment, so anything the join reads through this component already
            // sees the new profession.
            mCurrentProfession.OnJoinProfession(this);

            TriggerProfessionChangedEvent();
            if (Services.EventsManager != null)
            {
                Services.EventsManager.TriggerDelayedEvent(GlobalEventType.kProfLevelOrTalentsChanged, 0);
            }
        }

        public void RequestChangeToProfession(ProfessionAssetDefinition newProfession)
        {
            // A past profession with the same asset path is reused, keeping its levels and
            // talents; otherwise a fresh instance is built from the definition.
            string path = newProfession.AssetPath;
            ProfessionInstanceData data = GetPastProfessionData(path);
            if (data == null)
            {
                data = new ProfessionInstanceData(newProfession);
            }

            SetProfession(data);
        }

        private ProfessionInstanceData GetPastProfessionData(string tuningPath)
        {
            if (mProfessionHistory != null)
            {
                foreach (ProfessionInstanceData data in mProfessionHistory)
                {
                    // Compared by asset path with ordinal string equality; the first matching
                    // history entry is returned.
                    if (data.Tuning.AssetPath.Equals(tuningPath))
                    {
                        return data;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Gain some number of 'experience points', applying the modifying stats etc.
        /// to convert them to 'actual experience'. When the professionExperience crosses
        /// the limit, trigger a 'level up' event (which the player sees as being able to talent, but
        /// really we level up when we spend a point)
        /// </summary>
        public void GainExperience(float experience)
        {
            // Nothing is gained when the current profession refuses experience, including any flat
            // amount that would follow.
            if (!mCurrentProfession.CanEarnExperience(this))
            {
                return;
            }

            //Stat bonus to exp
            float expStatBonus = 1;
            if (mIntellectStat != null)
            {
                // The multiplier is intellect times the tuning factor, not one plus it: intellect
                // 5 with factor 0.2 gives 1.0, so 10 raw points add 10; intellect 0 adds nothing.
                expStatBonus = mIntellectStat.Value *
                               GlobalGameData.Tuning.ExperienceIncreasePerInt;
            }

            // Negative stat values would otherwise subtract experience, so the multiplier is
            // floored at zero.
            if (expStatBonus < 0)
            {
                expStatBonus = 0;
            }

            float modExp = experience * expStatBonus;

            AddFlatExperience(modExp);
        }

        public void AddFlatExperience(float addedExperience)
        {
            // Captured before adding so the apprentice promotion message is sent only on the call
            // that first reaches the cap.
            bool startedExpMaxed = IsMaxedOutInExperience();

            m_CurrentExperience += addedExperience;
            // Indexed directly by Level, so Level must be below the table length here, unlike
            // GetExperienceTillNextLevel which checks it.
            int expTillNextLevel = GlobalGameData.Tuning.ExperienceTillNextLevel[mCurrentProfession.Level];
            if (m_CurrentExperience >= expTillNextLevel)
            {
                if (mCurrentProfession.Tuning.AllowLevelUps)
                {
                    // With threshold 100, holding 90 and adding 30 leaves 20 and banks one
                    // level-up; only one level-up is banked per call, even if the surplus exceeds
                    // a second threshold.
                    m_CurrentExperience -= expTillNextLevel;
                    mCurrentProfession.AddLevelUpAvailable(this);
                    TrySendProfessionTownMessage(GlobalGameData.Tuning.LevelUpAvailableMessage);
                }
                else
                {
                    // Professions without level-ups cap at the threshold, so 90 plus 30 with
                    // threshold 100 stores 100 and the surplus is lost.
                    m_CurrentExperience = expTillNextLevel;
                    if (!startedExpMaxed && CurrentProfessionTuning.IsApprenticeProfession)
                    {
                        TrySendProfessionTownMessage(GlobalGameData.Tuning.ApprenticeCanPromoteMessage);
                    }
                }
            }

            TriggerProfessionChangedEvent();
        }

        public void TrySendProfessionTownMessage(LocalizedString locKey)
        {
            if (Services.Town != null)
            {
                // Messages go out only when a town service exists and the character has an
                // instantiated body to attach the message to.
                CharacterDescriptionComponent descComp = GetComponent<CharacterDescriptionComponent>();
                if (descComp.Instantiated != null)
                {
                    var go = descComp.Instantiated.gameObject;
                    long objId = Utils.GetObjectId(go);
                    string txt = Localization.LocalizeString(locKey, go);
                    Services.Town.AddMessage(new TownManager.TownMessage(txt, objId, TownManager.TownMessage.MessageType.VeryPositive), true);
                }
            }
        }

        public int GetExperienceTillNextLevel()
        {
            int level = mCurrentProfession.Level;
            // Returns -1 once Level reaches the end of the tuning table, signalling that no
            // further level exists.
            if (level >= GlobalGameData.Tuning.ExperienceTillNextLevel.Length)
            {
                //Can't level up!
                return -1;
            }

            return GlobalGameData.Tuning.ExperienceTillNextLevel[level];
        }

        public static GameObject GetMaster(GameObject actor)
        {
            ProfessionComponent professionComp = actor.GetComponent<CharacterInstanceComponent>().Profession;
            // Returns a master only for apprentice professions, looked up by the stored MasterId;
            // other characters get null.
            if (professionComp != null &&
                professionComp.mCurrentProfession.Tuning.IsApprenticeProfession)
            {
                return Services.CharacterManager.GetCharacter(professionComp.mCurrentProfession.MasterId);
            }

            return null;
        }

        public void OnInstanceStart(GameObject instanceObj)
        {
            mInstancedId = instanceObj.GetInstanceID();
            mMoodTracker = instanceObj.GetComponent<MoodTrackerComponent>();
            
            mCurrentProfession.CheckIfInstanced(this);
            // An apprentice entering the world without a master queues an interaction to leave the
            // profession.
            if (mCurrentProfession.MasterId == Guid.Empty && CurrentProfessionTuning.IsApprenticeProfession)
            {
                PushLeaveProfession();
            }
        }

        public void OnInstanceStop()
        {
            mInstancedId = 0;
            mMoodTracker = null;
        }

        public void OnFirstTimeInstancedInLevel(GameObject instanceObj)
        {
            // Reset before CheckIfInstanced runs on the first instancing in a level.
            mCurrentProfession.HasAppliedMotives = false;
            mCurrentProfession.CheckIfInstanced(this);
        }

        public void TriggerProfessionChangedEvent()
        {
            if (mInstancedId != 0)
            {
                Services.EventsManager.TriggerEvent(GlobalEventType.kProfessionInfoChanged, null, mInstancedId);
            }
        }

        public void PeriodicUpdate(PeriodicUpdateData updateData)
        {
            mCurrentProfession.PeriodicUpdate(this, updateData.HoursElapsed);

            // Apprentices gain experience over time until they hit the cap; other professions only
            // run the instance data's own update.
            if (CurrentProfessionTuning.IsApprenticeProfession && !IsMaxedOutInExperience())
            {
                float expElapsed = updateData.HoursElapsed;
                GameObject master = Services.CharacterManager.GetCharacter(mCurrentProfession.MasterId);
                if (master != null)
                {
                    ProfessionComponent masterProfComp = master.GetComponent<CharacterInstanceComponent>().Profession;
                    if (masterProfComp != null)
                    {
                        expElapsed *= masterProfComp.ApprenticeExpMultiplier;
                    }
                }

                // Two hours with a master multiplier of 1.5 and a tuning multiplier of 10 pass 30
                // to GainExperience, which then applies the intellect multiplier.
                GainExperience(expElapsed * GlobalGameData.Tuning.ApprenticeHourlyExperienceMultiplier);
            }
        }

        public void DebugForceLevelUp(bool autoLevel)
        {
            // Banks a level-up without experience; with autoLevel true it is applied immediately.
            mCurrentProfession.AddLevelUpAvailable(this);
            if (autoLevel)
            {
                mCurrentProfession.ApplyLevelUps(this);
            }
        }

        public void RemoveApprentice(Guid id, bool setMasterOnApprentice)
        {
            mCurrentProfession.RemoveApprentice(id, setMasterOnApprentice);
            // Any pending choice is dropped along with the removed apprentice.
            mDesiredApprentice = Guid.Empty; //clear out desired
            if (Services.EventsManager != null)
            {
                Services.EventsManager.TriggerDelayedEvent(GlobalEventType.kApprenticeshipChanged, mInstancedId);
            }
        }

        public void AddApprentice(Guid id, bool force = false) 
        {
            mDesiredApprentice = Guid.Empty;
            
            mCurrentProfession.AddApprentice(id, force);
            // Forced adds skip the change event.
            if (!force)
            {
                TriggerProfessionChangedEvent();
            }
        }

        public Guid GetApprentice(bool allowDesiredApprentice = true)
        {
            // A pending choice takes precedence over apprentices already held, unless the caller
            // opts out.
            if (allowDesiredApprentice && mDesiredApprentice != Guid.Empty)
            {
                return mDesiredApprentice;
            }

            return mCurrentProfession.FirstApprentice;
        }

        public bool CanAddApprentice(Guid id)
        {
            // The desired apprentice is accepted without asking the profession data.
            if (mDesiredApprentice == id)
            {
                return true;
            }

            return mCurrentProfession.CanAddApprentice(id);
        }

        public bool HasNoApprentice()
        {
            // True only when no apprentice is pending and at least one apprentice slot remains.
            return mDesiredApprentice == Guid.Empty && mCurrentProfession.NumApprenticePositionsAvailable() > 0;
        }

        public void SetDesiredApprentice(Guid id)
        {
            mDesiredApprentice = id;
            if (Services.EventsManager != null)
            {
                Services.EventsManager.TriggerDelayedEvent(GlobalEventType.kApprenticeshipChanged, mInstancedId);
            }
        }

        public void SetMaster(Guid id)
        {
            mCurrentProfession.SetMaster(this, id);
            // Clearing the master of an instantiated apprentice queues the same leave-profession
            // interaction used in OnInstanceStart.
            if (id == Guid.Empty && CurrentProfessionTuning.IsApprenticeProfession && mInstancedId != 0)
            {
                PushLeaveProfession();
            }
            if (Services.EventsManager != null)
            {
                Services.EventsManager.TriggerDelayedEvent(GlobalEventType.kApprenticeshipChanged, mInstancedId);
            }
        }

        private void PushLeaveProfession()
        {
            // Does nothing while the character has no instantiated body.
            CharacterInstanceComponent cic = GetComponent<CharacterDescriptionComponent>().Instantiated;
            if (cic != null)
            {
                GameObject obj = cic.gameObject;

                InteractionAssetDefinition def = GlobalGameData.Tuning.ChangeProfession2;
                var data = new InteractionData(obj, obj, Interaction.InteractionPriority.USER_DIRECTED);
                ChangeProfessionInteraction instance = def.CreateAndSetupInstance(data) as ChangeProfessionInteraction;

                // The interaction is queued with no target definition and an empty master, at
                // user-directed priority.
                instance.DesiredDefinition = null;
                instance.MasterId = Guid.Empty;

                obj.GetComponent<InteractionQueueComponent>().Add(instance, true);
            }
        }

        public IEnumerable<Guid> GetApprenticeGuids()
        {
            return mCurrentProfession.GetApprenticeGuids();
        }

        public void AddActivityFlags(ProfessionActivity flag)
        {
            // Flags accumulate with bitwise OR; CanPerformActivity accepts an activity sharing any
            // bit with them before consulting the tuning.
            mAddedFlags |= flag;
        }

        public bool CanPerformActivity(ProfessionActivity activity)
        {
            if ((mAddedFlags & activity) != 0)
            {
                return true;
            }
            return mCurrentProfession.Tuning.CanPerformActivity(activity);
        }

        public bool CanEarnExperience()
        {
            return mCurrentProfession.CanEarnExperience(this);
        }

        public bool IsMaxedOutInExperience()
        {
            // True when stored experience is at or above the current level's threshold;
            // PeriodicUpdate stops apprentice gains at this point.
            return m_CurrentExperience >= GlobalGameData.Tuning.ExperienceTillNextLevel[mCurrentProfession.Level];
        }

        public bool ApplyLevelUps()
        {
            return mCurrentProfession.ApplyLevelUps(this);
        }
        
        public int GetTalentRank(string talentAssetPath)
        {
            return mCurrentProfession.GetTalentRank(talentAssetPath);
        }

        public int GetTalentRank(TalentDefinition talentDef)
        {
            if (talentDef == null)
            {
                return 0;
            }
            return GetTalentRank(talentDef.AssetPath);
        }

        public void SetTalentRank(string talentName, int value)
        {
            // Raises the instance change event and the delayed global level-or-talent event, as
            // SetProfession does.
            mCurrentProfession.SetTalentRank(talentName, value);
            TriggerProfessionChangedEvent();
            if (Services.EventsManager != null)
            {
                Services.EventsManager.TriggerDelayedEvent(GlobalEventType.kProfLevelOrTalentsChanged, 0);
            }
        }

        /// <summary>
        /// Total is how many levels we've invested into talents, 'spent'.
        /// Different from 'Level' which is how many levels we have someone working on.
        /// So as we talent, our 'Total' goes up, until it's the same as our 'Level'
        /// </summary>
        public int GetTotalTalentRanks()
        {
            return mCurrentProfession.GetTotalTalentRanks();
        }

        /// <summary>
        /// If there are more 'levels' (available talent spaces) than actual
        /// invested talent ranks, then we must be able to talent!
        /// </summary>
        public bool HasTalentPointsAvailable()
        {
            return (mCurrentProfession.GetTotalTalentRanks() < mCurrentProfession.AspiredLevel);
        }

        public StatModifier GetStatModifierIfExists(string modName)
        {
            if (mStatModifiers != null)
            {
                foreach (StatModifier mod in mStatModifiers)
                {
                    // Matched by name, returning the first modifier found, or null when none was
                    // saved.
                    if (modName.Equals(mod.Name))
                    {
                        return mod;
                    }
                }
            }
            return null;
        }

        public void SaveStatModifier(StatModifier mod)
        {
            if (mStatModifiers == null)
            {
                mStatModifiers = new List<StatModifier>();
            }

            // Contains keeps the same modifier from being listed twice, so SetProfession removes
            // each one once.
            if (!mStatModifiers.Contains(mod))
            {
                mStatModifiers.Add(mod);
            }
        }
    }
}
