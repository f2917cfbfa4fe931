/*
 * Defines a buff as a Unity asset, created from the editor's Create menu, that holds display text,
 * applied stats, motive changes, expiry, linked buffs, linked interactions and idle data. At
 * runtime CreateInstance builds a BuffInstance, or the subclass named in CustomBuffClass, and
 * passes this definition to it through OnCreate. CanAdd checks a BuffComponent against this buff's
 * exclusion rules. IsNegative sorts the buff as good or bad from Alignment, and falls back to the
 * sum of AppliedStats when Alignment is AUTO_CALCULATE.
 */
using Assets.Scripts.Animation;
using Assets.Scripts.Components.Interactions;
using Assets.Scripts.Components.Trait;
using Assets.Scripts.Components.Tuning;
using Assets.Scripts.Components.Socialization;
using Assets.Scripts.HelperClasses;
using Assets.Scripts.Interactions;
using System;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.Localization;

namespace Assets.Scripts.Components.Buff
{ 
    [CreateAssetMenu(fileName = "BuffNameHere", menuName = "Catadel/Buff", order = 1)]
    public class BuffAssetDefinition : AssetTuningDefinition
    {
        public LocalizedString Name;
        public LocalizedString Description;

        public Sprite Icon;

        public bool HasMessageTimeOut = true;

        public bool IsHiddenInUI;
        public float ThoughtBalloonWeight;
        public int MaxStacks = 1;
        public BuffAlignment Alignment = BuffAlignment.AUTO_CALCULATE;

        /// <summary>
        /// The BaseValue of each entry is summed by GetNetAppliedStats to classify buffs whose
        /// Alignment is AUTO_CALCULATE.
        /// </summary>
        public StatisticComponent.StatValuePair[] AppliedStats;
        public MotiveFloatPair[] MotiveChangeOnAdd;
        public BuffGrantedImmunities[] Addedmmunities;

        public LocalizedString TownMessageOnApply;

        [Header("Effects")]
        public GameObject AttachedParticles;
        public Vector3 AttachmentOffset;

        [Header("Auto Solve")]
        public Motives.Motive MotiveToSolve;
        public AutoSolveType AutoSolveOnApplyType;

        [Header("Expire Time")]
        [Tooltip("If <=0, will not expire through time")]
        public float ExpireTimeInHours; // If <=0, will not expire through time
        public ReAddActionType ReAddAction;
        public bool Persisted = false;
        /// <summary>
        /// A type name for Type.GetType, matched case-insensitively; empty means the plain
        /// BuffInstance is used.
        /// </summary>
        public string CustomBuffClass;

        [Header("Linked Buffs")]
        public BuffAssetDefinition ExclusiveWith;
        public bool AddExclusiveBuffOnExpire;
        public BuffGrantedImmunities ExclusiveWithImmunity;

        [Header("Linked Interactions")]
        public BuffInteractionPushType InteractionPushType;
        [FormerlySerializedAs("InteractionPushedOnExpire")]
        public InteractionAssetDefinition InteractionPushed;
        public Interaction.InteractionPriority InteractionPushPriority = Interaction.InteractionPriority.FORCED;

        [Header("Idles")]
        [RestrictedEnum(typeof(OneShotAnimState), 5000, 5999, null, true)]
        public OneShotAnimState IdleAnim;
        public LocalizedString IdleActionName;
        public float IdleWeight = 100;

        [Header("Related Traits")]
        public TraitType[] ExclusiveTraits;

        public SocialTopicDefinition[] AddedSocialTopics;

        private Type mInstanceType;

        /// <summary>
        /// Resolves CustomBuffClass when it is set; a name that cannot be resolved logs an error
        /// and falls back to BuffInstance instead of throwing to the caller.
        /// </summary>
        public Type GetBuffInstanceType()
        {
            if (mInstanceType != null)
                return mInstanceType;
            else if (!string.IsNullOrEmpty(CustomBuffClass))
            {
                try
                {
                    return Type.GetType(CustomBuffClass, throwOnError: true, ignoreCase: true);
                }
                catch (Exception e)
                {
                    Debug.LogError("Unable to convert CustomBuffClass: " + CustomBuffClass + " to an actual type. Exception: " + e);
                }
            }

            return typeof(BuffInstance);
        }

        /// <summary>
        /// The resolved type must derive from BuffInstance and have a public parameterless
        /// constructor, because Activator.CreateInstance is called without arguments.
        /// </summary>
        public BuffInstance CreateInstance(GameObject actor)
        {
            BuffInstance result = Activator.CreateInstance(GetBuffInstanceType()) as BuffInstance;
            result.OnCreate(actor, this);
            return result;
        }

        /// <summary>
        /// Returns false at the first exclusion that matches, in this order: the ExclusiveWith buff
        /// is present, the owner has any of ExclusiveTraits, or the owner has
        /// ExclusiveWithImmunity; with none of these configured the buff can always be added.
        /// </summary>
        public bool CanAdd(BuffComponent owner)
        {
            if (ExclusiveWith != null)
            {
                if (owner.HasBuff(ExclusiveWith))
                {
                    return false;
                }
            }

            if (ExclusiveTraits != null && ExclusiveTraits.Length > 0)
            {
                if (TraitComponent.HasAnyTrait(owner.gameObject, ExclusiveTraits))
                {
                    return false;
                }
            }

            if (ExclusiveWithImmunity != BuffGrantedImmunities.NONE)
            {
                if (owner.HasImmunity(ExclusiveWithImmunity))
                {
                    return false;
                }
            }

            return true;
        }

        public bool IsNegative()
        {
            // WARNING counts as negative along with NEGATIVE; any other explicit alignment is
            // treated as not negative.
            switch (Alignment)
            {
                case BuffAlignment.NEGATIVE:
                case BuffAlignment.WARNING:
                    return true;
                case BuffAlignment.AUTO_CALCULATE:
                    // For example, stats of +3 and -5 give -2, so the buff is negative; a net of
                    // exactly 0 is not.
                    int netStatValue = GetNetAppliedStats();
                    return netStatValue < 0;
            }

            return false;
        }

        /// <summary>
        /// Returns 0 when AppliedStats is null or empty.
        /// </summary>
        public int GetNetAppliedStats()
        {
            int netStats = 0;
            if (AppliedStats != null)
            {
                foreach (StatisticComponent.StatValuePair statValue in AppliedStats)
                {
                    netStats += statValue.BaseValue;
                }
            }

            return netStats;
        }
    }
}
