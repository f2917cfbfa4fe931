/*
 * Tracks one buff on one character. It links a tuning definition to the actor, turns the
 * definition's applied stats into additive stat modifiers scaled by the stack count, and grants
 * immunities, social topics, particles and one-time motive changes. It also keeps an expiry alarm.
 * A new buff goes through OnCreate and then OnAdd. A loaded one keeps only its persisted
 * reference, expiry and stacks, and OnRestore rebuilds the unsaved state without repeating
 * one-time effects. OnReAdd changes stacks and expiry when the same buff is applied again;
 * OnRemove undoes modifiers, immunities, particles, alarm and town message. CompareTo orders buffs
 * by alignment and then by expiry.
 */
using Assets.Scripts.Components.Character;
using Assets.Scripts.Components.Interactions;
using Assets.Scripts.Components.Motives;
using Assets.Scripts.Components.Postures;
using Assets.Scripts.Components.Professions;
using Assets.Scripts.Components.Socialization;
using Assets.Scripts.Components.Stats;
using Assets.Scripts.Components.Tuning;
using Assets.Scripts.Interactions;
using Assets.Scripts.Service;
using Assets.Scripts.Service.Persistence;
using static Assets.Scripts.Service.TownManager;
using ModelShark;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Scripts.Components.Buff
{
    [PersistedClass]
    public class BuffInstance : IComparable
    {
        /// <summary>
        /// Class derived in CalculateAlignment. Mood levels come from the size of a MOOD modifier:
        /// level 1 below 2, level 2 from 2 up to below 3, level 3 from 3 up. Other values come from
        /// a fixed alignment in the definition.
        /// </summary>
        public enum CalculatedAlignment
        {
            NotYetCalculated,
            Mood_Positive_1,
            Mood_Positive_2,
            Mood_Positive_3,
            Mood_Negative_1,
            Mood_Negative_2,
            Mood_Negative_3,
            Other_Positive,
            Other_Negative,
            Other_Neutral
        }

        /// <summary>
        /// Persisted link to the tuning asset; Definition resolves it on each read.
        /// </summary>
        private TuningDefinitionRef mDefinition;
        protected GameObjectRef mActorRef;
        /// <summary>
        /// Absolute trigger time on the alarm service's clock; it is persisted so OnRestore can
        /// re-arm the alarm for the same moment.
        /// </summary>
        private long mExpireTime;
        /// <summary>
        /// Alarm handle from the alarm service; 0 means no alarm is pending. It is not saved, so
        /// OnRestore arms a new one.
        /// </summary>
        [NotPersisted]
        private int mTimerHandle;
        /// <summary>
        /// Modifiers this buff currently holds on the actor's stats, or null when none are applied.
        /// They are kept so they can be removed before a rebuild or when the buff goes.
        /// </summary>
        [NotPersisted]
        private List<StatModifier> mStatModifications;
        /// <summary>
        /// Recomputed at the end of every ApplyStatModifiers.
        /// </summary>
        [NotPersisted]
        private CalculatedAlignment mAlignment = CalculatedAlignment.NotYetCalculated;
        /// <summary>
        /// Sort key from CalculateAlignment: plus or minus 10000, 20000 or 30000 for levels 1 to 3.
        /// It stays 0 until a non-neutral alignment sets it.
        /// </summary>
        [NotPersisted]
        private int mCompareBaseVal;
        /// <summary>
        /// Spawned effect object; while it is non-null, AttachParticles does not spawn a second
        /// one.
        /// </summary>
        [NotPersisted]
        private GameObject mParticleInstance;
        /// <summary>
        /// Set when this instance added the definition's immunities, so they are added once and
        /// removed only if this instance added them.
        /// </summary>
        [NotPersisted]
        private bool mGrantedImmunities;

        //stacks
        protected int mStacks = 1;

        //town messages
        protected int mTownMessageId = -1;

        /// <summary>
        /// True only when a definition reference exists and reports itself valid after loading.
        /// </summary>
        public bool HasValidDefinition
        {
            get { return mDefinition != null && mDefinition.IsValidOnLoad(); }
        }

        public BuffAssetDefinition Definition
        {
            get { return mDefinition.GetTuning<BuffAssetDefinition>(); }
        }

        public GameObject Actor
        {
            get { return mActorRef.Get(); }
        }

        public long ExpireTime
        {
            get { return mExpireTime; }
        }

        public int Stacks { get { return mStacks; } }
        /// <summary>
        /// Virtual so a subclass can replace the definition's cap, as CatnipBuffInstance does.
        /// </summary>
        public virtual int MaxStacks { get { return Definition.MaxStacks; } }
        public virtual bool IsHidden { get { return Definition.IsHiddenInUI; } }
        public CalculatedAlignment Alignment { get { return mAlignment; } }

        // Initialization
        public void OnCreate(GameObject actor, BuffAssetDefinition definition)
        {
            // Binds this instance to its definition and actor. Call it before OnAdd, since every
            // later method reads them through Definition and Actor.
            mDefinition = new TuningDefinitionRef(definition);
            mActorRef = new GameObjectRef(actor);

            // A non-positive duration arms no alarm, so the buff stays until it is removed.
            // Otherwise the first expiry is the current time plus the full duration; for example,
            // 2 hours adds 7,200,000.
            if (definition.ExpireTimeInHours > 0)
            {
                long currTime = Services.AlarmService.LastUpdateTimeTicks;
                UpdateExpireTimer(currTime + GetExpireTimeInMilliseconds());
            }
        }

        /// <summary>
        /// Takes over the expiry and stack count of an existing instance, then runs the restore
        /// path. Modifiers are rebuilt at the copied stack count and the alarm is armed for the
        /// copied expiry.
        /// </summary>
        public virtual void OnRestoreFromOtherInstance(BuffInstance other)
        {
            mExpireTime = other.ExpireTime;
            mStacks = other.Stacks;
            OnRestore();
        }

        /// <summary>
        /// Converts tuning hours to a duration: hours × 3,600,000, truncated to a whole number, so
        /// 0.5 hours gives 1,800,000. Subclasses can override it, as ClumsyBuffInstance does.
        /// </summary>
        protected virtual long GetExpireTimeInMilliseconds()
        {
            return (long)(Definition.ExpireTimeInHours * 3600000f);
        }

        /// <summary>
        /// Alarm callback. The handle is cleared first because this alarm has already fired, so an
        /// UpdateExpireTimer call from a subclass hook does not try to cancel it.
        /// </summary>
        private void OnTimerExpired()
        {
            mTimerHandle = 0;
            // Subclasses can return false to keep the buff and handle expiry themselves.
            if (ShouldRemoveFromTimerExpired() == true)
            {
                GameObject actor = Actor;
                if (actor != null)
                {
                    BuffComponent buffComp = actor.GetComponent<BuffComponent>();
                    BuffAssetDefinition def = Definition;
                    // The exclusive buff is added before this one is removed. Definition and actor
                    // were read into locals beforehand, so the interaction push below still has
                    // them after removal.
                    if (def.ExclusiveWith != null && def.AddExclusiveBuffOnExpire == true)
                    {
                        buffComp.AddBuff(def.ExclusiveWith);
                    }
                    buffComp.RemoveBuff(mDefinition.AssetPath);
                    // The expiry interaction is queued from the actor onto itself, after removal.
                    if (def.InteractionPushType == BuffInteractionPushType.ON_BUFF_EXPIRE)
                    {
                        def.InteractionPushed.Queue(new InteractionData(actor, actor, def.InteractionPushPriority), true);
                    }
                }
            }
        }

        protected virtual bool ShouldRemoveFromTimerExpired()
        {
            return true;
        }

        /// <summary>
        /// Tries to get the actor to satisfy the definition's MotiveToSolve through its
        /// AutonomyComponent. Autonomous attempts (userDirected false) do nothing while the
        /// autonomy scheduler isn't running.
        /// </summary>
        public void TryToSolve(bool userDirected)
        {
            if (userDirected == false && Services.AutonomyScheduler.Running == false)
            {
                return;
            }

            GameObject actor = Actor;
            BuffAssetDefinition def = Definition;

            // Nothing happens when the buff names no motive (UNKNOWN) or the current interaction
            // already satisfies it.
            if (def.MotiveToSolve != Motive.UNKNOWN && Utils.CurrentInteractionSatisfiesMotive(actor, def.MotiveToSolve) == false)
            {
                // Only autonomous attempts defer to a visible interaction above FULFILL_NEEDS;
                // user-directed ones go ahead.
                if (userDirected == false)
                {
                    InteractionQueueComponent queue = actor.GetComponent<InteractionQueueComponent>();
                    if (queue != null &&
                        queue.CurrentVisibleInteraction != null &&
                        queue.CurrentVisibleInteraction.Priority > Interaction.InteractionPriority.FULFILL_NEEDS)
                    {
                        return; //don't interrupt important things to solve a buff
                    }
                }

                AutonomyComponent autonomy = actor.GetComponent<AutonomyComponent>();
                if (autonomy != null)
                {
                    // User-directed requests get USER_DIRECTED priority; autonomous ones get
                    // FULFILL_NEEDS.
                    Interaction.InteractionPriority priority = userDirected ? Interaction.InteractionPriority.USER_DIRECTED : Interaction.InteractionPriority.FULFILL_NEEDS;
                    autonomy.TrySolveForMotive(def.MotiveToSolve, priority);
                }
            }
        }

        /// <summary>
        /// The per-stat amount scales linearly with stacks: base -1 with 3 stacks gives -3.
        /// Subclasses can change the formula.
        /// </summary>
        protected virtual float GetModifierValue(StatisticComponent.StatValuePair statChange)
        {
            return statChange.BaseValue * mStacks;
        }

        /// <summary>
        /// Builds a fresh modifier list, so any existing one must be removed first;
        /// UpdateStatModifiers does this.
        /// </summary>
        protected virtual void ApplyStatModifiers()
        {
            BuffAssetDefinition def = Definition;
            CharacterInstanceComponent charComp = Actor.GetComponent<CharacterInstanceComponent>();
            // Stats come from the character component's Stats when there is one, otherwise from a
            // StatisticComponent on the actor itself.
            StatisticComponent statComp = charComp != null ? charComp.Stats : Actor.GetComponent<StatisticComponent>();

            if (statComp != null && def.AppliedStats != null && def.AppliedStats.Length > 0)
            {
                // Each modifier is created without being applied and set to ADD with the
                // stack-scaled value. All of them are applied together by ApplyModifiers after the
                // loop. Stats the owner lacks are logged and skipped.
                mStatModifications = new List<StatModifier>();
                foreach (StatisticComponent.StatValuePair pair in def.AppliedStats)
                {
                    StatModifier mod = statComp.CreateModifierNoApply(pair.Type, def.AssetPath);
                    if (mod != null)
                    {
                        mod.ModType = StatModifier.ModificationType.ADD;
                        mod.ModifierValue = GetModifierValue(pair);
                        mStatModifications.Add(mod);
                    }
                    else
                    {
                        Debug.Log("Could not apply stat " + pair.Type + " because owner doesn't have that stat", Actor);
                    }
                }
                statComp.ApplyModifiers();
            }

            // The flag stops re-applications from UpdateStatModifiers from granting the immunities
            // again.
            if (def.Addedmmunities != null && def.Addedmmunities.Length > 0 && mGrantedImmunities == false)
            {
                mGrantedImmunities = true;
                BuffComponent buffComp = Actor.GetComponent<BuffComponent>();
                foreach (BuffGrantedImmunities it in def.Addedmmunities)
                {
                    buffComp.AddImmunity(it);
                }
            }

            // Runs after the modifiers are built, so AUTO_CALCULATE sees the current, stack-scaled
            // MOOD value.
            CalculateAlignment();
        }

        /// <summary>
        /// Turns the definition's alignment into a CalculatedAlignment and a sort key. Fixed
        /// alignments map straight to Other values. AUTO_CALCULATE starts neutral and lets each
        /// MOOD modifier set a level by its sign and size, with the last one winning. Example: a
        /// MOOD base of 1 at 2 stacks gives 2, so Mood_Positive_2 and key 20000; -0.5 gives
        /// Mood_Negative_1 and -10000; 0 counts as Mood_Positive_1.
        /// </summary>
        private void CalculateAlignment()
        {
            switch (Definition.Alignment)
            {
                case BuffAlignment.NEGATIVE:
                    mAlignment = CalculatedAlignment.Other_Negative;
                    break;

                case BuffAlignment.NEUTRAL:
                    mAlignment = CalculatedAlignment.Other_Neutral;
                    break;

                case BuffAlignment.POSITIVE:
                    mAlignment = CalculatedAlignment.Other_Positive;
                    break;

                case BuffAlignment.AUTO_CALCULATE:
                    mAlignment = CalculatedAlignment.Other_Neutral; //presume Neutral - then try to catch Mood changes
                    if (mStatModifications != null)
                    {
                        foreach (StatModifier modifier in mStatModifications)
                        {
                            if (modifier.Stat == StatType.MOOD)
                            {
                                float modVal = modifier.ModifierValue;
                                if (modVal < 0)
                                {
                                    if (modVal <= -3)
                                    {
                                        mAlignment = CalculatedAlignment.Mood_Negative_3;
                                    }
                                    else if (modVal <= -2)
                                    {
                                        mAlignment = CalculatedAlignment.Mood_Negative_2;
                                    }
                                    else
                                    {
                                        mAlignment = CalculatedAlignment.Mood_Negative_1;
                                    }
                                }
                                else if (modVal >= 3)
                                {
                                    mAlignment = CalculatedAlignment.Mood_Positive_3;
                                }
                                else if (modVal >= 2)
                                {
                                    mAlignment = CalculatedAlignment.Mood_Positive_2;
                                }
                                else
                                {
                                    mAlignment = CalculatedAlignment.Mood_Positive_1;
                                }
                            }
                        }
                    }
                    break;

                default:
                    break;
            }

            // Neutral and NotYetCalculated fall to default and leave mCompareBaseVal as it was,
            // which is 0 on a new instance.
            switch (mAlignment)
            {
                case CalculatedAlignment.Mood_Positive_1:
                case CalculatedAlignment.Other_Positive:
                    mCompareBaseVal = 10000;
                    break;

                case CalculatedAlignment.Mood_Positive_2:
                    mCompareBaseVal = 20000;
                    break;

                case CalculatedAlignment.Mood_Positive_3:
                    mCompareBaseVal = 30000;
                    break;

                case CalculatedAlignment.Mood_Negative_1:
                case CalculatedAlignment.Other_Negative:
                    mCompareBaseVal = -10000;
                    break;

                case CalculatedAlignment.Mood_Negative_2:
                    mCompareBaseVal = -20000;
                    break;

                case CalculatedAlignment.Mood_Negative_3:
                    mCompareBaseVal = -30000;
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Removes the current modifiers from their owner and rebuilds them; used when stacks
        /// change. Immunities are not added again because the granted flag stays set.
        /// </summary>
        protected void UpdateStatModifiers()
        {
            if (mStatModifications != null)
            {
                foreach (StatModifier modifier in mStatModifications)
                {
                    modifier.RemoveFromOwner();
                }
                mStatModifications = null;
            }
            ApplyStatModifiers();
        }

        /// <summary>
        /// Undoes everything ApplyStatModifiers added. Modifiers are removed one by one, then the
        /// stats are recalculated once.
        /// </summary>
        protected void RemoveStatModifiers()
        {
            if (mStatModifications != null)
            {
                foreach (StatModifier modifier in mStatModifications)
                {
                    modifier.RemoveFromOwner();
                }
                mStatModifications = null;

                CharacterInstanceComponent charComp = Actor.GetComponent<CharacterInstanceComponent>();
                // The recalculation runs when the actor has no character component, or has one
                // with a Description.
                if (charComp == null || charComp.Description != null)
                {
                    StatisticComponent statComp = charComp != null ? charComp.Stats : Actor.GetComponent<StatisticComponent>();
                    if (statComp != null)
                    {
                        statComp.ApplyModifiers();
                    }
                }
            }

            // Immunities are removed only when this instance granted them. The flag is then
            // cleared so a later apply can grant them again.
            if (mGrantedImmunities == true)
            {
                BuffAssetDefinition def = Definition;
                if (def.Addedmmunities != null && def.Addedmmunities.Length > 0)
                {
                    BuffComponent buffComp = Actor.GetComponent<BuffComponent>();
                    foreach (BuffGrantedImmunities it in def.Addedmmunities)
                    {
                        buffComp.RemoveImmunity(it);
                    }
                }
                mGrantedImmunities = false;
            }
        }

        /// <summary>
        /// Load path that rebuilds unsaved state (modifiers, immunities, particles, social topics,
        /// alarm) from the persisted fields. Motive changes, auto-solve and the town message are
        /// left out, so loading does not repeat them; an ON_BUFF_ADDED interaction is queued again.
        /// </summary>
        public virtual void OnRestore()
        {
            ApplyStatModifiers();
            AttachParticles();
            AddSocialTopics();

            BuffAssetDefinition def = Definition;
            if (def.ExpireTimeInHours > 0)
            {
                // Re-arms the alarm at the saved expiry; UpdateExpireTimer moves a time already
                // past to one tick ahead.
                UpdateExpireTimer(mExpireTime);
                // If the alarm service returned 0 as the handle, Unity's Invoke asks the actor's
                // BuffComponent to run its method named OnTimerExpired 0.1 seconds later.
                if (mTimerHandle == 0)
                {
                    Actor.GetComponent<BuffComponent>().Invoke("OnTimerExpired", 0.1f);
                }
            }
            if (def.InteractionPushType == BuffInteractionPushType.ON_BUFF_ADDED)
            {
                GameObject actor = Actor;
                def.InteractionPushed.Queue(new InteractionData(actor, actor, def.InteractionPushPriority), true);
            }
        }

        /// <summary>
        /// First application of the buff. Stats are applied first so Alignment is known before the
        /// town message chooses its tone.
        /// </summary>
        public virtual void OnAdd()
        {
            BuffAssetDefinition def = Definition;

            ApplyStatModifiers();
            AttachParticles();
            ApplyMotiveChanges();
            AddSocialTopics();

            GameObject actor = Actor;

            // ALWAYS tries to solve at once. OUT_OF_COMBAT tries only outside combat.
            // IN_COMBAT_IF_NOT_FIGHTER tries outside combat, or in combat when the actor can't
            // fight. All of them go through TryToSolve as autonomous attempts.
            switch (def.AutoSolveOnApplyType)
            {
                case AutoSolveType.AUTO_SOLVE_ALWAYS:
                {
                    TryToSolve(false);
                    break;
                }
                case AutoSolveType.AUTO_SOLVE_OUT_OF_COMBAT:
                {
                    if (Services.Combat.IsInCombat(actor) == false)
                    {
                        TryToSolve(false);
                    }
                    break;
                }
                case AutoSolveType.AUTO_SOLVE_IN_COMBAT_IF_NOT_FIGHTER:
                {
                    if (Services.Combat.IsInCombat(actor) == false || Utils.CanPerformActivity(actor, ProfessionActivity.Fight) == false)
                    {
                        TryToSolve(false);
                    }
                    break;
                }
                case AutoSolveType.NONE:
                {
                    //no special logic to solve buff
                    break;
                }
                default:
                {
                    Debug.LogWarning("Unsupported autosolve type for buff " + def.AssetPath + ": " + def.AutoSolveOnApplyType);
                    break;
                }
            }

            if (def.InteractionPushType == BuffInteractionPushType.ON_BUFF_ADDED)
            {
                def.InteractionPushed.Queue(new InteractionData(actor, actor, def.InteractionPushPriority), true);
            }

            long charRef = mActorRef.RefId;
            // A town message is posted only when the message text is non-empty, the character is
            // player-controllable and no load is in progress. Its id is kept so OnRemove can
            // dismiss it.
            if (def.TownMessageOnApply.IsEmpty == false && Services.CharacterManager.IsPlayerControllableCharacter(charRef) && Services.Persistence.IsLoading == false)
            {
                // Negative alignments give a Negative message and positive ones a Positive
                // message; neutral or uncalculated alignments stay Neutral.
                TownMessage.MessageType messageType = TownMessage.MessageType.Neutral;
                switch (Alignment)
                {
                    case CalculatedAlignment.Mood_Negative_1:
                    case CalculatedAlignment.Mood_Negative_2:
                    case CalculatedAlignment.Mood_Negative_3:
                    case CalculatedAlignment.Other_Negative:
                        messageType = TownMessage.MessageType.Negative;
                        break;
                    case CalculatedAlignment.Mood_Positive_1:
                    case CalculatedAlignment.Mood_Positive_2:
                    case CalculatedAlignment.Mood_Positive_3:
                    case CalculatedAlignment.Other_Positive:
                        messageType = TownMessage.MessageType.Positive;
                        break;
                    default:
                        break;
                }
                string msg = Assets.Scripts.Service.Localization.LocalizeString(def.TownMessageOnApply, new object[] { actor });
                mTownMessageId = Services.Town.AddMessage(new TownMessage(msg, charRef, messageType), def.HasMessageTimeOut);
            }
        }

        protected void RemoveExistingBuffsIfImmune()
        {
            BuffAssetDefinition def = Definition;
        }

        /// <summary>
        /// Adds each configured motive delta through MotiveComponent. It runs from OnAdd and from a
        /// REFRESH_TIME re-add, not from OnRestore, so loading does not apply it again.
        /// </summary>
        protected void ApplyMotiveChanges()
        {
            BuffAssetDefinition def = Definition;
            if (def != null && def.MotiveChangeOnAdd != null && def.MotiveChangeOnAdd.Length > 0)
            {
                MotiveComponent motives = Actor.GetComponent<MotiveComponent>();
                if (motives != null)
                {
                    foreach (MotiveFloatPair it in def.MotiveChangeOnAdd)
                    {
                        motives.ModifyMotive(it.Motive, it.Value);
                    }
                }
            }
        }

        /// <summary>
        /// Hands each of the definition's social topics to the actor's SocializationComponent, when
        /// the actor has one.
        /// </summary>
        protected virtual void AddSocialTopics()
        {
            BuffAssetDefinition def = Definition;
            if (def != null && def.AddedSocialTopics != null && def.AddedSocialTopics.Length > 0)
            {
                SocializationComponent soc = Actor.GetComponent<SocializationComponent>();
                if (soc != null)
                {
                    foreach(SocialTopicDefinition topic in def.AddedSocialTopics)
                    {
                        soc.AddTopic(topic);
                    }
                }
            }
        }

        /// <summary>
        /// Handles the same buff being applied again. Only buffs with a positive duration react;
        /// the rest ignore the re-add.
        /// </summary>
        public virtual void OnReAdd()
        {
            BuffAssetDefinition def = Definition;
            if (def.ExpireTimeInHours > 0)
            {
                switch (def.ReAddAction)
                {
                    // Adds a full duration to the current expiry and one stack, up to MaxStacks;
                    // at the cap nothing changes. Example: a buff expiring in 1 hour with a 4-hour
                    // duration then expires in 5 hours, and stacks go from 2 to 3.
                    case ReAddActionType.EXTEND_TIME:
                        if (mStacks < MaxStacks)
                        {
                            UpdateExpireTimer(mExpireTime + GetExpireTimeInMilliseconds());
                            ++mStacks;
                            UpdateStatModifiers();
                        }
                        break;

                    // Restarts the full duration from now and adds a stack while below the cap.
                    // Modifiers and motive changes are re-applied even at the cap.
                    case ReAddActionType.REFRESH_TIME:
                        UpdateExpireTimer(Services.AlarmService.LastUpdateTimeTicks + GetExpireTimeInMilliseconds());
                        if (mStacks < MaxStacks)
                        {
                            ++mStacks;
                        }
                        UpdateStatModifiers();
                        ApplyMotiveChanges();
                        break;

                    // Drops one stack, floored at 0, rebuilds modifiers at the lower count and
                    // restarts the duration from now.
                    case ReAddActionType.REDUCE_STACKS:
                        if (mStacks > 0)
                        {
                            --mStacks;
                        }
                        UpdateStatModifiers();
                        UpdateExpireTimer(Services.AlarmService.LastUpdateTimeTicks + GetExpireTimeInMilliseconds());
                        break;

                    default:
                        //Unknown ReAddActionType
                        break;
                }
            }
        }

        #region Expire Timer
        /// <summary>
        /// Replaces any pending alarm with one at newExpireTime that calls OnTimerExpired.
        /// </summary>
        protected void UpdateExpireTimer(long newExpireTime)
        {
            if (mTimerHandle != 0)
            {
                Services.AlarmService.CancelAlarm(mTimerHandle);
                mTimerHandle = 0;
            }

            mExpireTime = newExpireTime; //set this after cancelling the alarm or it would tell the alarm service we're updating the timer again despite the old one being canceled

            GameObject actor = Actor;
            long now = Services.AlarmService.LastUpdateTimeTicks;

            // A past time is moved to now + 1 so the alarm still gets a future trigger time.
            if (mExpireTime < Services.AlarmService.LastUpdateTimeTicks)
            {
                Debug.Log("Trying to set new expire time of " + mDefinition.AssetPath + " on " + actor.name + " to a time in the past. setting expire time to 1 tick in the future");
                mExpireTime = now + 1;
            }

            mTimerHandle = Services.AlarmService.AddAlarmForExactTriggerTime(actor, "Buff " + mDefinition.AssetPath + " for actor " + actor.name.ToString(), mExpireTime, OnTimerExpired);
        }
        #endregion

        /// <summary>
        /// Undoes the effects of OnAdd and OnRestore: modifiers and immunities, particles, the
        /// pending alarm, and the town message when one was posted.
        /// </summary>
        public virtual void OnRemove()
        {
            RemoveStatModifiers();
            DetachParticles();

            if (mTimerHandle != 0)
            {
                Services.AlarmService.CancelAlarm(mTimerHandle);
                mTimerHandle = 0;
            }

            if (mTownMessageId > 0)
            {
                Services.Town.DismissMessage(mTownMessageId);
            }
        }

        /// <summary>
        /// Fills at most three tooltip stat rows (Stat1 to Stat3) from the non-zero modifiers, in
        /// list order. StatsSection is turned off first and back on at the first row shown, and
        /// unused rows are turned off. With no modifier list, only StatsSection is turned off.
        /// </summary>
        public void SetTooltipStats(TooltipTrigger tooltip)
        {
            tooltip.TurnSectionOff("StatsSection");
            if (mStatModifications != null)
            {
                int numVisibleStats = 0;
                foreach (StatModifier stat in mStatModifications)
                {
                    if (numVisibleStats >= 3)
                    {
                        break;
                    }

                    if (stat.ModifierValue != 0)
                    {
                        // Sign and magnitude are shown separately: -2 gives '-' and 2.
                        char sign = stat.ModifierValue < 0 ? '-' : '+';
                        StatUIInfo info = GlobalGameData.Tuning.GetStatUIInfo(stat.Stat);
                        if (numVisibleStats == 0)
                        {
                            tooltip.TurnSectionOn("StatsSection");
                        }
                        string sectionName = "Stat" + (numVisibleStats + 1);
                        // Without UI info, the row shows the plain sign and number and no icon.
                        if (info == null)
                        {
                            Debug.LogWarning("No stat info for stat " + stat.Stat + " even though it's modified in a buff");
                            tooltip.TurnSectionOn(sectionName);
                            tooltip.SetText(sectionName, sign + Math.Abs(stat.ModifierValue).ToString());
                        }
                        else
                        {
                            string text = Assets.Scripts.Service.Localization.LocalizeString(info.ModiferAmount, new object[] { sign, Math.Abs(stat.ModifierValue) });
                            tooltip.TurnSectionOn(sectionName);
                            tooltip.SetText(sectionName, text);
                            tooltip.SetImage(sectionName + "Icon", info.Icon);
                        }
                        numVisibleStats++;
                    }
                }

                for (int i = numVisibleStats; i < 3; ++i)
                {
                    tooltip.TurnSectionOff("Stat" + (i + 1));
                }
            }
        }

        /// <summary>
        /// Spawns the definition's particle prefab as a child of the actor at the tuned local
        /// offset, once per instance.
        /// </summary>
        protected void AttachParticles()
        {
            BuffAssetDefinition def = Definition;
            if (def.AttachedParticles != null && mParticleInstance == null)
            {
                mParticleInstance = UnityEngine.Object.Instantiate(def.AttachedParticles, mActorRef.Get().transform);
                mParticleInstance.transform.localPosition = def.AttachmentOffset;
            }
        }

        protected void DetachParticles()
        {
            if (mParticleInstance != null)
            {
                Utils.DestroyObjectSafe(mParticleInstance);
                mParticleInstance = null;
            }
        }

        /// <summary>
        /// Puts higher keys first (positive mood 3 before neutral before negative). On ties it puts
        /// the earlier expiry first, so buffs with the same key keep a steady order.
        /// </summary>
        public int CompareTo(object obj)
        {
            if (obj is BuffInstance other)
            {
                if (other.mCompareBaseVal != mCompareBaseVal)
                {
                    return other.mCompareBaseVal.CompareTo(mCompareBaseVal);
                }
                else //same mCompareBaseVal
                {
                    return mExpireTime.CompareTo(other.mExpireTime); //comparing expire time prevents shuffling.  Newly added buffs will expire later.
                }
            }
            return mExpireTime.CompareTo(obj);
        }
    }
}
