/*
 * Implements a melee attack on any target that is not friendly and has a MotiveComponent. Test
 * rejects self-targeting and invalid targets, and for autonomous use it also rejects targets in
 * complete fog, beyond AutonomyDistanceLimit, or outside the actor's leash. ComprehensiveTest then
 * blocks non-user-directed attacks on hostile targets unless the actor's last queued user-directed
 * interaction was this definition on that same target. GetScoreMultiplier favours the target of
 * the actor's last run interaction. The nested interaction runs to the target and faces it, plays
 * the weapon's attack animation, subtracts damage from the target's HEALTH motive on the hit
 * event, and destroys the target with loot and a global event once health reaches zero.
 */
using Assets.Scripts.Animation;
using Assets.Scripts.Components;
using Assets.Scripts.Components.Equipment;
using Assets.Scripts.Components.Motives;
using Assets.Scripts.Components.Stats;
using Assets.Scripts.Service;
using Assets.Scripts.Service.Events;
using System;
using System.Collections;
using UnityEngine;

namespace Assets.Scripts.Interactions.AssetDefinitions
{
    public class SeigeObject : InteractionAssetDefinition
    {
        /// <summary>
        /// Applied when the target equals the target of the actor's last run interaction, e.g. a
        /// base score of 1.5 becomes 30.
        /// </summary>
        public float SameTargetScoreMultiplier = 20;

        /// <summary>
        /// Maximum world distance from actor to target for autonomous picks.
        /// </summary>
        public float AutonomyDistanceLimit = 25;

        public ParticleSystem DestroyedEffect;

        protected override Interaction CreateInteractionInstance()
        {
            return new SeigeObjectObjectInteraction();
        }

        public bool IsTargetValid(GameObject actor, GameObject target)
        {
            if (Services.Factions.GetFactionReaction(actor, target) == FactionManager.FactionReaction.FRIENDLY)
            {
                return false;
            }

            MotiveComponent motive = target.GetComponent<MotiveComponent>();
            if (motive == null)
            {
                return false;
            }

            // A target at zero health or below is rejected while its ReferenceListComponent
            // reports it in use; without that component, or when it is not in use, the target
            // stays valid.
            if (motive.GetMotiveValue(Motive.HEALTH, 0f) <= 0f)
            {
                ReferenceListComponent reflistComp = target.GetComponent<ReferenceListComponent>();
                if (reflistComp != null && reflistComp.IsInUse())
                {
                    return false;
                }
            }
            return true;
        }

        public override float GetScoreMultiplier(InteractionData data)
        {
            float val = base.GetScoreMultiplier(data);
            AutonomyComponent autonomyComponent = data.Actor.GetComponent<AutonomyComponent>();
            if (autonomyComponent != null && autonomyComponent.LastRunInteraction.Target == data.Target)
            {
                return val * SameTargetScoreMultiplier;
            }
            return val;
        }

        public override InteractionTestResult ComprehensiveTest(InteractionData data)
        {
            InteractionTestResult result = base.ComprehensiveTest(data);
            // A failed base result is passed back unchanged; on success this method returns the
            // generic true result rather than the base result.
            if (!result)
            {
                return result;
            }

            // User-directed attacks skip this check.
            if (data.Priority != Interaction.InteractionPriority.USER_DIRECTED)
            {
                GameObject actor = data.Actor;
                GameObject target = data.Target;
                FactionManager.FactionReaction reaction = Services.Factions.GetFactionReaction(actor, target);
                if (reaction == FactionManager.FactionReaction.HOSTILE)
                {
                    AutonomyComponent autonomyComponent = actor.GetComponent<AutonomyComponent>();
                    PersistedInteractionData queuedInteraction = autonomyComponent.LastQueuedUserDirectedInteraction;
                    // Hostile targets are attacked without a user command only when the last
                    // queued user-directed interaction was this definition on this target; neutral
                    // targets pass this check.
                    if (queuedInteraction == null || queuedInteraction.Definition != this || queuedInteraction.Target != target)
                    {
                        return InteractionTestResult.sGenericFalse;
                    }
                }
            }

            return InteractionTestResult.sGenericTrue;
        }

        public override bool Test(GameObject actor, GameObject target, bool isAutonomous)
        {
            if (actor == target)
            {
                return false;
            }

            if (!IsTargetValid(actor, target))
            {
                return false;
            }

            if (isAutonomous)
            {
                // Autonomous-only checks: fog, then distance, then leash.
                Vector3 targetPosition = target.transform.position;
                if (Service.Services.FogOfWar.IsInCompleteFog(targetPosition))
                {
                    return false;
                }

                if (Vector3.Distance(targetPosition, actor.transform.position) > AutonomyDistanceLimit)
                {
                    return false;
                }

                LeashComponent leashComponent = actor.GetComponent<LeashComponent>();
                if (leashComponent != null && !leashComponent.IsPointWithinLeash(targetPosition))
                {
                    return false;
                }
            }
            return true;
        }

        private class SeigeObjectObjectInteraction : Interaction
        {
            public override IEnumerator Run()
            {
                RequestWalkStyle(RoutingComponent.WalkStyle.Run);

                WeaponComponent weaponComp = EquipmentRendererComponent.GetWeapon(Actor);
                // Actors without a weapon fall back to the default weapon tuning.
                WeaponComponent.WeaponTuning weaponTuning = weaponComp != null ? weaponComp.Tuning : WeaponComponent.sDefaultWeaponTuning;

                yield return RouteTurnToFace(Target);

                if (HasAnyExitReason)
                {
                    yield break;
                }

                // Callbacks are registered before the animation starts so its start and hit events
                // reach them.
                AddAnimationCallback(weaponTuning.AttackStartAnimationEventId, OnAttackStart);
                AddAnimationCallback(weaponTuning.AttackHitAnimationEventId, OnSwingEvent);
                yield return PlayAnimation(weaponTuning.AttackAnimationName);
                // Checks again once the animation ends; this returns early if Target is already
                // gone.
                DestroyTargetIfDead();
            }

            private void OnAttackStart(AnimationEventId eventId)
            {
                WeaponComponent weaponComp = EquipmentRendererComponent.GetWeapon(Actor);
                if (weaponComp != null)
                {
                    weaponComp.OnAttackStart(Actor, Target);
                }
            }

            private void OnSwingEvent(AnimationEventId eventId)
            {
                // Damage is rolled before the null check, so a random roll is used even when the
                // target is gone.
                int totalDamage = CalculateHealthDamage();
                if (Target != null)
                {
                    WeaponComponent weaponComp = EquipmentRendererComponent.GetWeapon(Actor);
                    if (weaponComp != null)
                    {
                        weaponComp.OnAttackSuccess(Actor, Target);
                    }
                    // Relies on the target having a MotiveComponent with HEALTH data, which
                    // IsTargetValid required at test time.
                    Target.GetComponent<MotiveComponent>().GetMotiveData(Motive.HEALTH).ChangeValue(-totalDamage);
                    DestroyTargetIfDead();
                }
            }

            private void DestroyTargetIfDead()
            {
                GameObject target = Target;
                if (target == null)
                {
                    return;
                }

                MotiveComponent targetMotive = target.GetComponent<MotiveComponent>();
                if (targetMotive.GetMotiveValue(Motive.HEALTH, 0f) <= 0f)
                {
                    // Position is taken before unlinking and destroying so the loot can spawn
                    // where the target stood.
                    Vector3 pos = target.transform.position;

                    UnlinkTarget();

                    LootComponent loot = target.GetComponent<LootComponent>();
                    if (loot != null)
                    {
                        loot.RollAndInstantiateLoot(pos, 1f);
                    }

                    // Fired before the destroy call, keyed by the target's instance id.
                    Services.EventsManager.TriggerEvent(GlobalEventType.kSeigedObjectDestroyed, new GameObjectEventData(target), target.GetInstanceID());
                    Utils.DestroyObjectSafe(target);
                }
            }

            /// <summary>
            /// Damage equals strength clamped at zero, doubled when a roll in [0,100) falls below
            /// LUCK times the luck tuning value, then truncated to an int. Example: strength 5,
            /// luck 4 and tuning 5 give a crit chance of 20; a roll of 13 yields 10 damage. Any
            /// result below 1 goes through the int overload of Random.Range(0, 1), which excludes
            /// its maximum and so always returns 0; strength 0.6 therefore deals 0.
            /// </summary>
            private int CalculateHealthDamage()
            {
                float strength = mActorStatComponent.GetStatValue(StatType.STRENGTH);
                float luckMultiplier = GlobalGameData.Tuning.GetStatUIInfo(StatType.LUCK).IntTuning1;
                float critChance = mActorStatComponent.GetStatValue(StatType.LUCK) * luckMultiplier;

                float baseDamage = strength;
                if (baseDamage < 0f)
                {
                    baseDamage = 0f;
                }

                float roll = UnityEngine.Random.Range(0f, 100f);
                if (roll < critChance)
                {
                    baseDamage *= 2f;
                }

                if (baseDamage < 1f)
                {
                    baseDamage = UnityEngine.Random.Range(0, 1);
                }

                return (int)baseDamage;
            }
        }
    }
}
