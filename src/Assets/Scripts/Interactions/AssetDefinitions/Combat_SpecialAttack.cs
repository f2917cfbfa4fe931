/*
 * Runs a special-ability melee attack as an interaction between an attacker and a target. The
 * definition's Test rejects the attack if the target is friendly or has no health left, if the two
 * characters are not in the same nonzero combat situation, or if the target is too far away or too
 * far above or below. When the nested interaction starts, it records the attack in the actor's
 * history, notes whether the target is an animal, and caches the stop distance and weapon tuning
 * that the range and animation methods depend on. On arrival, it rolls the attack outcome and
 * decides whether the target will die or be stunned. Animation events then subtract the damage: at
 * the attack-start event for a killing blow, otherwise at the hit event. When the combat action
 * ends, trait and ability buffs are applied to the actor.
 */
namespace Assets.Scripts.Interactions.AssetDefinitions
{
    using System;
    using Animation;
    using Assets.Scripts.Components;
    using Assets.Scripts.Components.Abilities.AssetDefinitions;
    using Assets.Scripts.Components.Buff;
    using Assets.Scripts.Components.CharacterDescription;
    using Assets.Scripts.Components.Combat;
    using Assets.Scripts.Components.Equipment;
    using Assets.Scripts.Components.Motives;
    using Assets.Scripts.Components.Postures;
    using Assets.Scripts.Components.Professions;
    using Assets.Scripts.Service;
    using Assets.Scripts.UI.Helpers;
    using UnityEngine;
    using Object = UnityEngine.Object;
    using HistoryTracker = Assets.Scripts.Components.HistoryTracker;
    using Trait = Assets.Scripts.Components.Trait;

    [Serializable]
    public class Combat_SpecialAttack : CombatInteractionA
    {
        /// <summary>
        /// OnCombatActionEnd reads this through the interaction's Definition and adds it to an
        /// actor with the AnimalLover trait after a landed attack on an animal.
        /// </summary>
        public BuffAssetDefinition AnimalLoverAttackAnimalDebuff;

        protected override Interaction CreateInteractionInstance()
        {
            return new Combat_SpecialAttackInteraction();
        }

        /// <summary>
        /// Shared by Test and the interaction's IsTargetStillValid, so the same rules are applied
        /// before the attack and while it runs. A target with no MotiveComponent, or with health at
        /// or below zero, is rejected.
        /// </summary>
        protected static bool IsAttackTargetStillValid(GameObject actor, GameObject target)
        {
            // Can't attack if he isn't an enemy
            if (Services.Factions.GetFactionReaction(actor, target) == FactionManager.FactionReaction.FRIENDLY)
            {
                return false;
            }

            // Can't attack if he is dead
            MotiveComponent motiveComponent = target.GetComponent<MotiveComponent>();
            if (motiveComponent == null || motiveComponent.GetMotiveValue(Motive.HEALTH, 0f) <= 0f)
            {
                return false;
            }

            return true;
        }

        // Called to see if an interaction is currently valid to perform
        // between two objects, either for inspection or autonomy purposes
        public override bool Test(GameObject actor, GameObject target, bool isAutonomous)
        {
            // if we are the same character, return false
            if (actor == target)
            {
                return false;
            }

            if (!IsAttackTargetStillValid(actor, target))
            {
                return false;
            }

            // Both characters must report the same combat situation, and it must not be 0. Two
            // characters who both report 0 are therefore rejected.
            int actorCombatSituation = Services.Combat.GetCombatSituation(actor);
            int targetCombatSituation = Services.Combat.GetCombatSituation(target);
            if (actorCombatSituation == 0 || actorCombatSituation != targetCombatSituation)
            {
                return false;
            }

            Vector3 targetPos = target.transform.position;
            Vector3 actorPos = actor.transform.position;

            if (Vector3.Distance(targetPos, actor.transform.position) > AutonomyDistanceLimit)
            {
                return false;
            }

            // The vertical limit applies only when the actor is not on an Indoor navmesh area.
            // Indoors, a target beyond AutonomyYDifferenceLimit can still pass.
            if (Mathf.Abs(targetPos.y - actorPos.y) > AutonomyYDifferenceLimit &&
                TerrainService.GetNavMeshAreaTypeAtPos(actorPos) != Utils.NavMeshAreas.Indoor)
            {
                return false;
            }

            return true;
        }

        // Interaction-driven combat
        [Serializable]
        public class Combat_SpecialAttackInteraction : CombatInteractionAInteraction
        {
            /// <summary>
            /// Supplies the name, icon, weapon tuning, buff chances and response animation
            /// override. Most of the methods below dereference it, so it must be set before the
            /// interaction is used.
            /// </summary>
            public CombatSpecialAbility UsedAbility;

            protected WeaponComponent.AttackOutcome mAttackOutcome;
            protected float mMeleeStopDistance;
            protected WeaponComponent.WeaponTuning mWeaponTuning;
            /// <summary>
            /// Set in OnArrivedAtTarget. It moves damage to the attack-start event, suppresses the
            /// target's response animation, and makes WillTargetRespond return true whatever the
            /// target's current priority.
            /// </summary>
            protected bool mTargetWillDie;
            protected bool mTargetWillBeStunned;

            // Target related
            private bool mTargetIsAnimal;

            // called by image button to get the name of the interaction
            public override string GetLocalizedName()
            {
                // The name is localized once against the Actor and Target present at the first
                // call. Later calls return the cached string even if the target changes.
                if (mCachedInteractionName == null)
                {
                    mCachedInteractionName = Localization.LocalizeString(UsedAbility.Name, this.Actor, this.Target);
                }
                return mCachedInteractionName;
            }

            // called by image button to get the icon of the interaction
            public override Sprite GetIcon()
            {
                return UsedAbility.Icon;
            }

            // minimum stop distance from which the interaction can be performed
            protected override float GetMinRange()
            {
                // Both range bounds are offset by the melee stop distance, which OnStartRun
                // computes for this actor and target pair.
                return mMeleeStopDistance + mWeaponTuning.MinRange;
            }

            // maximum stop distance from which the interaction can be performed
            protected override float GetMaxRange()
            {
                return mMeleeStopDistance + mWeaponTuning.MaxRange;
            }

            // Called when the interaction has been started
            protected override void OnStartRun()
            {
                PostureComponent postureComponent = mActorCharacterInstance.GetComponent<PostureComponent>();
                // The actor runs to the target unless its current posture implements
                // IPreventAggroPosture. Having no PostureComponent also means running.
                if (postureComponent == null || postureComponent.CurrentPosture is IPreventAggroPosture == false)
                {
                    RequestWalkStyle(RoutingComponent.WalkStyle.Run);
                }

                // Record combat history
                HistoryTrackerComponent historyTracker = Actor.GetComponent<HistoryTrackerComponent>();
                if (historyTracker != null)
                {
                    HistoryTracker.HistoryEntry historyEntry = new HistoryTracker.HistoryEntry();
                    historyEntry.AssetPath = Definition.AssetPath;
                    historyEntry.TargetId = Utils.GetObjectId(Target);
                    // The entry is stamped in game ticks, keyed by this definition's asset path,
                    // and tied to the target's object id.
                    historyEntry.TimeStamp = Services.DateTime.GameTicksElapsed;

                    historyTracker.AddEntry(HistoryTracker.HistoryType.Attack_Target, historyEntry);
                }

                CharacterInstanceComponent targetInstance = Target.GetComponent<CharacterInstanceComponent>();
                if (targetInstance != null && targetInstance.HasFlag(SimpleCharacterDescription.CharacterFlags.ANIMAL))
                {
                    mTargetIsAnimal = true;
                }

                // These cached values feed GetMinRange, GetMaxRange, GetBStopDistance and the
                // animation event ids. Each of those depends on OnStartRun having run first.
                mMeleeStopDistance = CombatInteractionA.GetMeleeStopDistance(Actor, Target);
                mWeaponTuning = UsedAbility.AttackWeaponTuning;
                mAllowBump = mWeaponTuning.AllowBump();

                // With false, only a STANDING actor switches to the combat posture; a STALKING
                // actor keeps its posture.
                TryEnterCombatPosture(false);
            }

            /// <summary>
            /// Returns true only when a new CombatPosture was actually set. That requires the Fight
            /// activity to be allowed, a qualifying current posture, and an IN_COMBAT definition on
            /// the actor's PostureComponent.
            /// </summary>
            protected bool TryEnterCombatPosture(bool checkForStalking)
            {
                if (Utils.CanPerformActivity(Actor, ProfessionActivity.Fight))
                {
                    PostureComponent postureComponent = Actor.GetComponent<PostureComponent>();
                    PostureType posture = postureComponent.CurrentPostureType;
                    if (posture == PostureType.STANDING || (checkForStalking && posture == PostureType.STALKING))
                    {
                        PostureAssetDefinition postureDefinition = postureComponent.GetDefForPosture(PostureType.IN_COMBAT);
                        if (postureDefinition != null)
                        {
                            CombatPosture combatPosture = new CombatPosture(postureDefinition, Actor);
                            postureComponent.SetPosture(combatPosture);
                            return true;
                        }
                    }
                }

                return false;
            }

            protected override void OnAnimationEvent(AnimationEventId eventId)
            {
                // For a killing blow, damage is applied at the attack start rather than the hit
                // event. The pushed target interaction is unlinked, so the target does not play
                // its response. A stun also unlinks the response, but no damage is applied here in
                // that case.
                if (eventId == mWeaponTuning.AttackStartAnimationEventId)
                {
                    // Notify the weapons that we are attacking with to play sounds
                    WeaponComponent weapon = EquipmentRendererComponent.GetWeapon(Actor);
                    if (weapon != null)
                    {
                        weapon.OnAttackStart(Actor, Target);
                    }

                    if (mTargetWillDie)
                    {
                        MotiveComponent targetMotive = Target.GetComponent<MotiveComponent>();
                        MotiveIntensityPair health = targetMotive.GetMotiveData(Motive.HEALTH);
                        // OnArrivedAtTarget has already checked that DamageDone is at least the
                        // current health, so this subtraction takes health to zero or below.
                        health.ChangeValue(-mAttackOutcome.DamageDone);
                        TryShowHeadlines();

                        if (mActorTraitComponent != null && mActorTraitComponent.HasTrait(Trait.TraitType.Hunter))
                        {
                            mActorBuffComponent.AddBuff(Trait.GlobalTraitTuning.sInstance.Buff_Hunter_KillingBlow);
                        }

                        if (mPushedInteractionB != null)
                        {
                            mPushedInteractionB.DeLink();
                            mPushedInteractionB = null;
                        }
                    }
                    else if (mTargetWillBeStunned && mPushedInteractionB != null)
                    {
                        mPushedInteractionB.DeLink();
                        mPushedInteractionB = null;
                    }
                }
                else if (eventId == mWeaponTuning.AttackHitAnimationEventId && !mTargetWillDie)
                {
                    // if attacked target is still valid, make it take damage
                    if (mAttackOutcome != null && mAttackOutcome.AttackLanded && Target != null)
                    {
                        WeaponComponent weapon = EquipmentRendererComponent.GetWeapon(Actor);

                        MotiveComponent targetMotive = Target.GetComponent<MotiveComponent>();
                        MotiveIntensityPair health = targetMotive.GetMotiveData(Motive.HEALTH);
                        health.ChangeValue(-mAttackOutcome.DamageDone);
                        TryShowHeadlines();

                        if (weapon != null)
                        {
                            weapon.OnAttackSuccess(Actor, Target);
                        }
                    }
                }
            }

            private void TryShowHeadlines()
            {
                // The damage headline appears only when the actor or the target is selected.
                // Whether the target is selected is passed through to the animator.
                bool isActorSelected = Services.CharacterManager.IsSelected(Utils.GetObjectId(Actor));
                bool isTargetSelected = Services.CharacterManager.IsSelected(Utils.GetObjectId(Target));

                if (isActorSelected || isTargetSelected)
                {
                    DamageAnimator btnDamage =
                        Services.UI.GetHeadline(Services.Combat.DamageHeadlinePrefab).GetComponent<DamageAnimator>();
                    btnDamage.ShowDamageHeadline(Target, mAttackOutcome, isTargetSelected);
                }
            }

            protected override void OnArrivedAtTarget()
            {
                // The outcome is rolled once, on arrival. For example, a DamageDone of 30 against
                // health of 25 marks the target to die. A DamageDone of 10 against 25 instead
                // rolls the ability's target buff chance, and the result of that roll becomes the
                // stun flag.
                mAttackOutcome = WeaponComponent.GetAttackOutcome(mWeaponTuning, Actor, Target);
                if (mAttackOutcome != null)
                {
                    if (mAttackOutcome.AttackLanded)
                    {
                        if (Target != null) // have to check here because certain characters may respond instantly, killing this character before we make it to the target location
                        {
                            MotiveComponent targetMotive = Target.GetComponent<MotiveComponent>();
                            float targetHealth = targetMotive.GetMotiveData(Motive.HEALTH).Value;
                            if (mAttackOutcome.DamageDone >= targetHealth)
                            {
                                mTargetWillDie = true;
                            }
                            else
                            {
                                mTargetWillBeStunned = Target.GetComponent<BuffComponent>().AddBuffWithChance(UsedAbility.TargetBuffChance);
                            }
                        }
                    }
                }

                // The combat situation is joined or started whatever the outcome, including a miss
                // or a null outcome.
                Services.Combat.GetOrStartCombatSituation(this.Actor, this.Target);
            }

            protected override void OnCombatActionEnd()
            {
                // The definition is cast to reach AnimalLoverAttackAnimalDebuff, which lives on
                // the definition rather than on this instance.
                var combatDef = Definition as Combat_SpecialAttack;
                if (mAttackOutcome != null)
                {
                    // An actor without a trait component gets none of these buffs, including the
                    // ability's actor buff chance.
                    if (mActorTraitComponent != null)
                    {
                        if (mTargetIsAnimal && mAttackOutcome.AttackLanded
                            && mActorTraitComponent.HasTrait(Trait.TraitType.AnimalLover))
                        {
                            mActorBuffComponent.AddBuff(combatDef.AnimalLoverAttackAnimalDebuff);
                        }

                        // The Pacifist buff does not depend on AttackLanded, so a missed attack
                        // also triggers it.
                        if (mActorTraitComponent.HasTrait(Trait.TraitType.Pacifist))
                        {
                            mActorBuffComponent.AddBuff(Trait.GlobalTraitTuning.sInstance.Buff_Pacifist_EngagedInViolence);
                        }

                        mActorBuffComponent.AddBuffWithChance(UsedAbility.ActorBuffChance);
                    }
                }
            }

            protected override InteractionPriority GetCombatBPriority()
            {
                return InteractionPriority.FORCED;
            }

            /// <summary>
            /// The checks run in order. A killing blow gives no response animation, then the
            /// ability's override wins, then a miss plays a dodge, and a landed hit plays the hit
            /// reaction.
            /// </summary>
            protected override OneShotAnimState GetBAnimationState()
            {
                if (mTargetWillDie)
                {
                    return OneShotAnimState.None;
                }
                if (UsedAbility.ResponseAnimOverride != OneShotAnimState.None)
                {
                    return UsedAbility.ResponseAnimOverride;
                }
                if (!mAttackOutcome.AttackLanded)
                {
                    return OneShotAnimState.BeAttacked_Dodge;
                }
                return OneShotAnimState.BeAttacked_OneShot;
            }

            protected override OneShotAnimState GetAAnimationState()
            {
                return mWeaponTuning.AttackAnimationName;
            }

            protected override bool CanTargetRespond()
            {
                return true;
            }

            /// <summary>
            /// Unless the blow will kill, the target does not respond while its visible interaction
            /// has FORCED priority or higher.
            /// </summary>
            protected override bool WillTargetRespond()
            {
                if (!mTargetWillDie)
                {
                    InteractionPriority forceRunType = InteractionPriority.FORCED;
                    if (mTargetInteractionQueue != null
                        && mTargetInteractionQueue.CurrentVisibleInteraction != null // use current visible instead of current, because as child objects, we don't want to consider push interactions
                        && mTargetInteractionQueue.CurrentVisibleInteraction.Priority >= forceRunType)
                    {
                        return false; // don't let the target respond if their current interaction is above the respond interaction
                    }
                }

                return true;
            }

            protected override float GetBStopDistance()
            {
                // the distance that the B character wants to stop from A will always be the A's maximum melee distance for this attack
                return mMeleeStopDistance + mWeaponTuning.MaxRange;
            }

            /// <summary>
            /// These are the two events that OnAnimationEvent distinguishes: the attack start and
            /// the hit.
            /// </summary>
            protected override AnimationEventId[] GetAnimTriggers()
            {
                return new[]
                {
                    mWeaponTuning.AttackStartAnimationEventId,
                    mWeaponTuning.AttackHitAnimationEventId
                };
            }

            public override bool IsTargetStillValid(GameObject actor, GameObject target)
            {
                return IsAttackTargetStillValid(actor, target);
            }

            /// <summary>
            /// Returns true for any character, regardless of the stalking flag.
            /// </summary>
            protected override bool ShouldEnterCombatPosture(GameObject character, bool countStalkingAsCombat)
            {
                return true;
            }
        }
    }
}
