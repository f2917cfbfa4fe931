/*
 * Sleep interactions for characters, where one definition decides when sleep may start, whether it
 * counts as a nap and how it scores for autonomy. The nested SleepInteraction reserves its target
 * and computes per-minute motive gains from that definition. It then loops for a set number of
 * minutes applying them, and ends with SUCCESS once every gained motive is full and more than 30
 * minutes have passed. SleepInBed adds ownership-based scoring, ownership assignment and resume on
 * load. SleepInHayPile routes to a slot and seats the actor on the ground instead of reserving the
 * target.
 */
using Assets.Scripts.Animation;
using Assets.Scripts.Components;
using Assets.Scripts.Components.Interactions;
using Assets.Scripts.Components.Motives;
using Assets.Scripts.Components.Trait;
using Assets.Scripts.Service;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Localization;
using Postures = Assets.Scripts.Components.Postures;

namespace Assets.Scripts.Interactions.AssetDefinitions
{
    public abstract class Sleep : InteractionAssetDefinition
    {
        /// <summary>
        /// SleepStartHour and SleepEndHour bound the nap window used by IsNap: hours strictly
        /// between 5 and 18 count as a nap. So 18:00 and 05:00 themselves are full sleep.
        /// </summary>
        public int SleepStartHour = 18;

        public int SleepEndHour = 5;

        /// <summary>
        /// Gains are per in-game hour and are divided by 60 in CalculateMotiveGains; a full 4-hour
        /// sleep at 4 per hour restores 16 energy.
        /// </summary>
        public int EnergyGainPerHourSleep = 4;

        public int EnergyGainPerHourNap = 2;

        public int MaxSleepHours = 4;

        public int MaxNapHours = 2;

        /// <summary>
        /// Compared with the gap between the actor's maximum energy and current energy, not with
        /// the raw energy value.
        /// </summary>
        public int MinEnergyDeficitBeforeAutonomousSleep = 10;

        public LocalizedString NapLocalizedName;

        /// <summary>
        /// Multiplied into the autonomy score by GetScoreMultiplier whenever IsNap is true.
        /// </summary>
        public float NapAutonomyScoreMultiplier = 0.5f;

        [Tooltip("Penalty to autonomy scoring when the bed height and tree/bush cat buffs don't match.")]
        public float BuffMismatchPenaltyMultiplier = 0.75f;

        /// <summary>
        /// For a Neurotic actor a 4-hour sleep becomes round(4 * 0.5) = 2 hours and energy gain
        /// becomes 4 / 60 * 1.5 = 0.1 per minute, so 12 energy in total instead of 16.
        /// </summary>
        [Header("Neurotic")]
        public float NeuroticSleepTimeMultiplier = 0.5f;

        public int MinEnergyDeficitBeforeAutonomousSleepNeurotic = 20;

        public float NeuroticEnergyGainMultiplier = 1.5f;

        /// <summary>
        /// Fails without a MotiveComponent or ENERGY motive data. The deficit and combat checks
        /// apply only to autonomous requests, so a directed sleep passes with any energy level.
        /// </summary>
        public override bool Test(GameObject actor, GameObject target, bool isAutonomous)
        {
            MotiveComponent motiveComp = actor.GetComponent<MotiveComponent>();
            if (motiveComp == null)
            {
                return false;
            }

            MotiveIntensityPair motive = motiveComp.GetMotiveData(Motive.ENERGY);
            if (motive == null)
            {
                return false;
            }

            if (isAutonomous)
            {
                int energyMin = MinEnergyDeficitBeforeAutonomousSleep;
                if (TraitComponent.HasTrait(actor, TraitType.Neurotic))
                {
                    energyMin = MinEnergyDeficitBeforeAutonomousSleepNeurotic;
                }

                // Example: max 100 and value 95 gives a deficit of 5, below 10, so autonomous
                // sleep is refused; a Neurotic actor needs a deficit of at least 20.
                if (motive.MaxValueWithOverride - motive.Value < energyMin)
                {
                    return false;
                }

                if (Services.Combat.IsInCombat(actor))
                {
                    return false;
                }
            }

            return true;
        }

        public override string GetLocalizedName(InteractionData data)
        {
            if (IsNap(data.Actor))
            {
                return Localization.LocalizeString(NapLocalizedName, data.Actor, data.Target);
            }
            return base.GetLocalizedName(data);
        }

        /// <summary>
        /// Reads the current game hour each call, so the result can change between calls made at
        /// different times.
        /// </summary>
        public bool IsNap(GameObject actor)
        {
            float hour = Services.DateTime.GetHourOfDay();
            // Example: hour 12 gives 12 < 18 and 12 > 5, so a nap; hour 22 fails the first test,
            // so a full sleep.
            bool isSleepHour = hour < SleepStartHour && hour > SleepEndHour;

            // Nocturnal actors get the inverse: daytime is full sleep and night is a nap.
            if (TraitComponent.HasTrait(actor, TraitType.Nocturnal))
            {
                isSleepHour = !isSleepHour;
            }

            return isSleepHour;
        }

        /// <summary>
        /// An unparented object always counts as ground floor; a parented one counts only when its
        /// local height is at most 0.5.
        /// </summary>
        private static bool BedIsOnGroundFloor(GameObject bed)
        {
            if (bed.transform.parent != null && bed.transform.localPosition.y > 0.5f)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// True for a TreeCat on the ground floor or a BushCat above it; &amp;&amp; binds tighter
        /// than ||, so each trait is paired with its own height test.
        /// </summary>
        private static bool IsBedHeightMismatched(GameObject actor, GameObject target)
        {
            bool isGroundFloor = BedIsOnGroundFloor(target);

            if (TraitComponent.HasTrait(actor, TraitType.TreeCat) && isGroundFloor
                || TraitComponent.HasTrait(actor, TraitType.BushCat) && !isGroundFloor)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Penalties multiply together: base 1.0 with a mismatch and a nap gives 1.0 * 0.75 * 0.5 =
        /// 0.375.
        /// </summary>
        public override float GetScoreMultiplier(InteractionData data)
        {
            // Grab the base value from the tuning.
            float scoreMult = base.GetScoreMultiplier(data);

            if (IsBedHeightMismatched(data.Actor, data.Target))
            {
                scoreMult *= BuffMismatchPenaltyMultiplier;
            }

            if (IsNap(data.Actor))
            {
                scoreMult *= NapAutonomyScoreMultiplier;
            }

            return scoreMult;
        }

        /// <summary>
        /// Shared runtime for sleep. Subclasses pick the looping animation through LoopingAnimState
        /// and hook in through OnSleepStart and OnSleepFinished.
        /// </summary>
        public class SleepInteraction : Interaction
        {
            protected virtual LoopingAnimState LoopingAnimState => LoopingAnimState.None;

            /// <summary>
            /// Total minutes reported by the loop so far, used for the 30-minute minimum before
            /// success.
            /// </summary>
            private float mElapsedMinutes;

            private const float kMinSleepMinutes = 30f;

            /// <summary>
            /// Rebuilt by CalculateMotiveGains, which must run before the loop calls OnSleepLoop.
            /// </summary>
            private List<MotiveFloatPair> mMotiveGainsPerMinute;

            /// <summary>
            /// On a failed reservation it adds FAILED_TO_RESERVE and ends before any gains, buffs
            /// or mood changes happen.
            /// </summary>
            public override IEnumerator Run()
            {
                if (!ReserveTarget())
                {
                    AddExitReason(ExitReason.FAILED_TO_RESERVE);
                    yield break;
                }

                CalculateMotiveGains();

                Sleep sleepDefinition = Definition as Sleep;
                int hoursToSleep = sleepDefinition.IsNap(Actor) ? sleepDefinition.MaxNapHours : sleepDefinition.MaxSleepHours;
                if (mActorTraitComponent != null && mActorTraitComponent.HasTrait(TraitType.Neurotic))
                {
                    // Example: a full sleep of 4 hours becomes 2, and a 2-hour nap becomes 1.
                    hoursToSleep = Mathf.RoundToInt(hoursToSleep * sleepDefinition.NeuroticSleepTimeMultiplier);
                }

                if (mActorTraitComponent != null && mActorTraitComponent.HasTrait(TraitType.Fluffy))
                {
                    mActorBuffComponent.AddBuff(GlobalTraitTuning.sInstance.Buff_FluffyCat_Comfy);
                }

                int minutesToSleep = hoursToSleep * 60;
                mRunPriority = InteractionPriority.FULFILL_NEEDS;

                OnSleepStart();

                // SetSleeping(true) here is paired with SetSleeping(false) after the loop and the
                // finish hook.
                if (mActorMoodTrackerComponent != null)
                {
                    mActorMoodTrackerComponent.SetSleeping(true);
                }

                // The loop ends when the minutes run out or when OnSleepLoop adds SUCCESS.
                yield return DoLoop(minutesToSleep, ExitReason.DEFAULT, OnSleepLoop, LoopingAnimState, 10f);

                // The height buffs are granted only after the loop has finished.
                CheckForSleepHeightMismatchBuff(Actor, Target);

                OnSleepFinished();

                if (mActorMoodTrackerComponent != null)
                {
                    mActorMoodTrackerComponent.SetSleeping(false);
                }
            }

            protected virtual void OnSleepStart()
            {
                // optional
            }

            protected virtual void OnSleepFinished()
            {
                // optional
            }

            /// <summary>
            /// TreeCat is checked first, so an actor with both traits gets the TreeCat result.
            /// Sleeping at the preferred height gives the shared SleptWell buff.
            /// </summary>
            private void CheckForSleepHeightMismatchBuff(GameObject actor, GameObject target)
            {
                if (mActorTraitComponent != null)
                {                    
                    bool bedIsOnGroundFloor = BedIsOnGroundFloor(target);

                    if (mActorTraitComponent.HasTrait(TraitType.TreeCat))
                    {
                        mActorBuffComponent.AddBuff(bedIsOnGroundFloor ? GlobalTraitTuning.sInstance.Buff_TreeCat_SleptLow : GlobalTraitTuning.sInstance.Buff_BushTreeCat_SleptWell);
                    }
                    else if (mActorTraitComponent.HasTrait(TraitType.BushCat))
                    {
                        mActorBuffComponent.AddBuff(bedIsOnGroundFloor ? GlobalTraitTuning.sInstance.Buff_BushTreeCat_SleptWell : GlobalTraitTuning.sInstance.Buff_BushCat_SleptHigh);
                    }
                }
            }

            /// <summary>
            /// Per-minute rates: 4 energy per hour becomes about 0.067 per minute.
            /// </summary>
            protected void CalculateMotiveGains()
            {
                Sleep sleepDef = Definition as Sleep;
                int gain = sleepDef.IsNap(Actor) ? sleepDef.EnergyGainPerHourNap : sleepDef.EnergyGainPerHourSleep;
                float energyDelta = gain / 60f;

                if (mActorTraitComponent != null && mActorTraitComponent.HasTrait(TraitType.Neurotic))
                {
                    energyDelta *= sleepDef.NeuroticEnergyGainMultiplier;
                }

                mMotiveGainsPerMinute = new List<MotiveFloatPair>();
                // Non-energy advertised motives with a positive granted value are taken as
                // per-hour amounts; any advertised ENERGY entry is skipped.
                foreach (MotiveAdvertisement ad in sleepDef.AdvertisedMotives)
                {
                    if (ad.Motive != Motive.ENERGY && ad.GrantedValue > 0f)
                    {
                        MotiveFloatPair pair = new MotiveFloatPair();
                        pair.Motive = ad.Motive;
                        pair.Value = ad.GrantedValue / 60f;
                        mMotiveGainsPerMinute.Add(pair);
                    }
                }

                // Energy is always appended last with the value worked out above, so the list is
                // never empty.
                MotiveFloatPair energyPair = new MotiveFloatPair();
                energyPair.Motive = Motive.ENERGY;
                energyPair.Value = energyDelta;
                mMotiveGainsPerMinute.Add(energyPair);
            }

            /// <summary>
            /// Called by the loop with the minutes elapsed since the previous call. Each gain is
            /// scaled by that delta.
            /// </summary>
            protected void OnSleepLoop(float minutesDelta)
            {
                mElapsedMinutes += minutesDelta;

                bool isComplete = true;

                foreach (MotiveFloatPair pair in mMotiveGainsPerMinute)
                {
                    MotiveIntensityPair motive = mActorMotiveComponent.GetMotiveData(pair.Motive);
                    motive.ChangeValue(pair.Value * minutesDelta);

                    // One motive still below its maximum keeps the sleep going, so completion
                    // needs every gained motive full.
                    if (motive.Value < motive.MaxValueWithOverride)
                    {
                        isComplete = false;
                    }
                }

                // The test is strictly greater: energy full at minute 20 still sleeps on until
                // elapsed time passes 30 minutes.
                if (isComplete && mElapsedMinutes > kMinSleepMinutes)
                {
                    AddExitReason(ExitReason.SUCCESS);
                }
            }
        }
    }

    /// <summary>
    /// Bed sleeping, which can be restored from saved interaction data.
    /// </summary>
    public class SleepInBed : Sleep, IResumeOnLoadAction
    {
        public float MultiplierOwnedBed = 2f;

        public float MultiplierInOwnedHouse = 2f;

        /// <summary>
        /// Bonuses are added, not multiplied: a daytime nap at base 1.0 in the actor's own bed
        /// scores 0.5 + 2 = 2.5. Another owner's bed or house replaces the score with 0.01 whatever
        /// came before.
        /// </summary>
        public override float GetScoreMultiplier(InteractionData data)
        {
            float scoreMult = base.GetScoreMultiplier(data);

            GameObject bedGO = data.Target;
            GameObject actor = data.Actor;

            OwnableObjectComponent ownableObj = bedGO.GetComponent<OwnableObjectComponent>();
            if (ownableObj != null && ownableObj.HasOwner())
            {
                if (ownableObj.IsOwner(actor))
                {
                    scoreMult += MultiplierOwnedBed;
                }
                else
                {
                    scoreMult = 0.01f;
                }
            }
            else
            {
                // The bed's parent ownership is consulted only when the bed itself has no owner.
                var ownedParent = bedGO.transform.parent;

                if (ownedParent != null)
                {
                    OwnableObjectComponent roomOwnableObj = ownedParent.GetComponent<OwnableObjectComponent>();
                    if (roomOwnableObj != null && roomOwnableObj.HasOwner())
                    {
                        if (roomOwnableObj.IsOwner(actor))
                        {
                            scoreMult += MultiplierInOwnedHouse;
                        }
                        else
                        {
                            scoreMult = 0.01f;
                        }
                    }
                }
            }

            return scoreMult;
        }

        public override InteractionTestResult ComprehensiveTest(InteractionData data)
        {
            InteractionTestResult result = base.ComprehensiveTest(data);
            if (!result)
            {
                return result;
            }

            // A bed owned by someone else is refused for every priority except USER_DIRECTED.
            if (data.Priority != Interaction.InteractionPriority.USER_DIRECTED)
            {
                GameObject bed = data.Target;
                OwnableObjectComponent ownableObj = bed.GetComponent<OwnableObjectComponent>();
                if (ownableObj != null && ownableObj.HasOwner() && !ownableObj.IsOwner(data.Actor))
                {
                    return InteractionTestResult.sGenericFalse;
                }
            }

            // Returns the generic true result rather than the base result once all checks pass.
            return InteractionTestResult.sGenericTrue;
        }

        protected override Interaction CreateInteractionInstance()
        {
            return new SleepInBedInteraction();
        }

        /// <summary>
        /// Returns null when the saved target no longer exists, so nothing is resumed.
        /// </summary>
        public Interaction GetResumeOnLoadInteraction(GameObject actor, PersistedInteractionData persistedInteractionData)
        {
            GameObject target = persistedInteractionData.Target;
            if (target == null)
            {
                return null;
            }

            InteractionData data = new InteractionData(actor, target, Interaction.InteractionPriority.INTERACTION_LOAD_RESTORE, persistedInteractionData.ClickedPoint);
            return CreateAndSetupInstance(data);
        }

        public class SleepInBedInteraction : SleepInteraction
        {
            /// <summary>
            /// The stand-up transition is pushed only when the actor is parented to an object, such
            /// as the bed.
            /// </summary>
            protected override void OnSleepFinished()
            {
                PostureComponent postureComp = Actor.GetComponent<PostureComponent>();
                if (postureComp != null)
                {
                    var currentPosture = postureComp.CurrentPosture;
                    if (currentPosture is Postures.ParentedToObjectPosture)
                    {
                        // Exit reasons set during the loop, SUCCESS included, are cleared before
                        // the stand-up is pushed as a continuation.
                        ClearExitReasons();
                        TryPushAsContinuation(currentPosture.GetTransitionToStanding());
                    }
                }
            }

            protected override void OnSleepStart()
            {
                // Skipped when an exit reason is already present, so a failed start never changes
                // ownership.
                if (HasAnyExitReason) return;
                TrySetBedOwnerToActor(Priority == InteractionPriority.USER_DIRECTED);
            }

            /// <summary>
            /// Only acts on a bed parented directly to the house the actor owns.
            /// </summary>
            private void TrySetBedOwnerToActor(bool userDirected)
            {
                // While it makes sense to assign the bed ownership because that's the only assignable item it has while it can be an asset,
                // the primary reason we do this is so that people don't end up in a buggy exit. Since we exit if the bed has no owner and an npc is using it.
                Transform parentTransform = Target.transform.parent;
                if (parentTransform == null)
                {
                    return;
                }

                GameObject playersHouse = mActorCharacterInstance.GetOwnedItem(OwnableObjectComponent.OwnershipType.House);
                if (parentTransform.gameObject != playersHouse)
                {
                    return;
                }

                OwnableObjectComponent ownableObj = Target.GetComponent<OwnableObjectComponent>();
                if (ownableObj == null)
                {
                    return;
                }

                // Autonomously the actor claims only an unowned bed, and only when it owns no
                // other item of that ownership type.
                if (!userDirected && ownableObj.HasOwner())
                {
                    return;
                }

                CharacterInstanceComponent characterInstance = mActorCharacterInstance;
                GameObject ownedItem = characterInstance.GetOwnedItem(ownableObj.Ownership);

                // Kick anyone else out.
                if (!userDirected && ownedItem != null)
                {
                    return;
                }

                // A directed claim first releases the actor's ownership of its previous item of
                // the same type.
                if (ownedItem != null && ownedItem != Target)
                {
                    ownedItem.GetComponent<OwnableObjectComponent>().RemoveOwner(characterInstance.Description.GuidId);
                }

                // After this call the actor is the bed's only owner.
                ownableObj.ClearAllOwners();
                ownableObj.AddOwner(Actor);
            }
        }
    }

    /// <summary>
    /// RoutingSlots lists the slots the actor may route to on the hay pile.
    /// </summary>
    public class SleepInHayPile : Sleep
    {
        public SlotComponent.SlotName[] RoutingSlots;

        protected override Interaction CreateInteractionInstance()
        {
            return new SleepInHayPileInteraction();
        }

        private class SleepInHayPileInteraction : SleepInteraction
        {
            /// <summary>
            /// Unlike the base Run, this does not reserve the target, shorten Neurotic sleep, add
            /// the Fluffy buff, call the start or finish hooks, grant height buffs or update the
            /// mood tracker. The Neurotic energy multiplier still applies through
            /// CalculateMotiveGains.
            /// </summary>
            public override IEnumerator Run()
            {
                SleepInHayPile def = Definition as SleepInHayPile;
                yield return RouteToSlot(Target, def.RoutingSlots);
                // A failed route leaves an exit reason, and the interaction ends before any gains
                // are computed.
                if (HasAnyExitReason)
                {
                    yield break;
                }

                CalculateMotiveGains();

                int minutesToSleep = (def.IsNap(Actor) ? def.MaxNapHours : def.MaxSleepHours) * 60;

                // Cats sit when sleeping on the ground, but not before
                PostureComponent postureComponent = Actor.GetComponent<PostureComponent>();
                var idleSittingPostureDef = postureComponent.GetDefForPosture(Postures.PostureType.SITTING_ON_GROUND);
                bool isInNewPosture = false;
                if (idleSittingPostureDef != null)
                {
                    var idlePosture = new Postures.SimpleIdlePosture(idleSittingPostureDef, Actor, false);
                    postureComponent.SetPosture(idlePosture);
                    isInNewPosture = true;
                }

                // sleep
                yield return DoLoop(minutesToSleep, ExitReason.DEFAULT, OnSleepLoop, LoopingAnimState.None, 10f);

                // The stand-up is pushed only when this Run itself set the sitting posture.
                if (isInNewPosture)
                {
                    ClearExitReasons();
                    TryPushAsContinuation(postureComponent.CurrentPosture.GetTransitionToStanding());
                }
            }
        }
    }
}
