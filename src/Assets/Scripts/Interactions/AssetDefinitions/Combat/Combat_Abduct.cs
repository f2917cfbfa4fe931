/*
 * Combat action in which an actor takes a hostile target that is dying on the ground, using an
 * item it owns. Test requires hostility, the dying posture, an owned Object item, and that the
 * item's ReferenceListComponent, if any, is not in use. The interaction follows
 * CombatInteractionA's flow with a running approach to melee range, no combat posture and no
 * target response. Each call to OnAnimationEvent, including the base Run's attack start and end
 * calls, rechecks the target and the item. When both still hold, it adds health to the target,
 * queues BeAbductedInteraction on the target aimed at the item, and posts a negative town message.
 */
using System.Collections;
using Assets.Scripts.Animation;
using Assets.Scripts.Components;
using Assets.Scripts.Components.Interactions;
using Assets.Scripts.Components.Motives;
using Assets.Scripts.Components.Routing;
using Assets.Scripts.Service;
using UnityEngine;
using UnityEngine.Localization;

namespace Assets.Scripts.Interactions.AssetDefinitions
{
    public class Combat_Abduct : CombatInteractionA
    {
        /// <summary>
        /// Attacker one-shot animation that GetAAnimationState returns. It defaults to
        /// Spell_Heal_Melee.
        /// </summary>
        public OneShotAnimState AnimState = OneShotAnimState.Spell_Heal_Melee;

        /// <summary>
        /// Registered by the base Run as OnAnimationEvent callbacks, and may be null, in which case
        /// no callbacks are added.
        /// </summary>
        public AnimationEventId[] AnimTriggers;

        /// <summary>
        /// Queued on the victim with the owned item as its target, at BeAbductedPushPriority.
        /// </summary>
        public InteractionAssetDefinition BeAbductedInteraction;
        public Interaction.InteractionPriority BeAbductedPushPriority;
        public LocalizedString AbductTownMessage;

        /// <summary>
        /// Amount of health added to the target's HEALTH motive each time the abduction step runs.
        /// </summary>
        public float HealthAddition = 10f;

        /// <summary>
        /// Requires both a HOSTILE faction reaction and the DYING_ON_GROUND posture. Test,
        /// IsTargetStillValid and ShouldKeepChasingTarget all share this rule.
        /// </summary>
        protected static bool IsAbductTargetValid(GameObject actor, GameObject target)
        {
            if (Services.Factions.GetFactionReaction(actor, target) != FactionManager.FactionReaction.HOSTILE)
                return false;

            if (target.GetComponent<PostureComponent>().CurrentPostureType != Components.Postures.PostureType.DYING_ON_GROUND)
                return false;

            return true;
        }

        protected override Interaction CreateInteractionInstance()
        {
            return new Combat_AbductInteraction();
        }

        public override bool Test(GameObject actor, GameObject target, bool isAutonomous)
        {
            if (!IsAbductTargetValid(actor, target))
            {
                return false;
            }

            // The item is the actor's owned Object. OnAnimationEvent looks it up again at the
            // moment of abduction.
            GameObject abductionDevice = actor.GetComponent<CharacterInstanceComponent>().GetOwnedItem(OwnableObjectComponent.OwnershipType.Object);
            if (abductionDevice == null)
            {
                return false;
            }

            ReferenceListComponent list = abductionDevice.GetComponent<ReferenceListComponent>();
            // An item whose reference list reports it in use fails Test, while an item with no
            // ReferenceListComponent passes.
            if (list != null && list.IsInUse())
            {
                return false;
            }

            return true;
        }

        private class Combat_AbductInteraction : CombatInteractionAInteraction
        {
            /// <summary>
            /// Set in OnStartRun. It gives a range of [d, d + 1]; for example, 2.5 yields [2.5,
            /// 3.5] and a reaction stop distance of 2.5.
            /// </summary>
            protected float mMeleeStopDistance;

            protected override void OnAnimationEvent(AnimationEventId eventId)
            {
                // Rechecked because the target can leave the dying posture between Test and the
                // animation event. In that case nothing happens.
                if (Target.GetComponent<PostureComponent>().CurrentPostureType != Components.Postures.PostureType.DYING_ON_GROUND)
                {
                    return;
                }

                GameObject abductionDevice = mActorCharacterInstance.GetOwnedItem(OwnableObjectComponent.OwnershipType.Object);
                if (abductionDevice == null)
                {
                    return;
                }

                Combat_Abduct def = Definition as Combat_Abduct;

                // Health is added before the abduction is queued.
                Target.GetComponent<MotiveComponent>().ModifyMotive(Motive.HEALTH, def.HealthAddition);

                InteractionData data = new InteractionData(Target, abductionDevice, def.BeAbductedPushPriority);
                def.BeAbductedInteraction.Queue(data, true);

                // The message text is localized against the target and carries the target's object
                // id.
                Services.Town.AddMessage(
                    new TownManager.TownMessage(
                        Localization.LocalizeString(
                            def.AbductTownMessage,
                            Target),
                            Utils.GetObjectId(Target),
                            TownManager.TownMessage.MessageType.Negative),
                        true
                    );
            }

            protected override void OnArrivedAtTarget()
            {
            }

            /// <summary>
            /// Returning false means the base never pushes a reaction, so the attack plays without
            /// waiting on the target.
            /// </summary>
            protected override bool CanTargetRespond()
            {
                return false;
            }

            protected override void OnCombatActionEnd()
            {
            }

            protected override OneShotAnimState GetAAnimationState()
            {
                return (Definition as Combat_Abduct).AnimState;
            }

            protected override OneShotAnimState GetBAnimationState()
            {
                return OneShotAnimState.Social_Listen;
            }

            protected override void OnStartRun()
            {
                // Requested before the base computes ranges and starts routing, so the approach
                // uses the run style.
                RequestWalkStyle(RoutingComponent.WalkStyle.Run);

                mMeleeStopDistance = CombatInteractionA.GetMeleeStopDistance(Actor, Target);
            }

            protected override float GetMinRange()
            {
                return mMeleeStopDistance;
            }

            protected override float GetMaxRange()
            {
                return mMeleeStopDistance + 1f;
            }

            protected override float GetBStopDistance()
            {
                return mMeleeStopDistance;
            }

            protected override AnimationEventId[] GetAnimTriggers()
            {
                return (Definition as Combat_Abduct).AnimTriggers;
            }

            public override bool IsTargetStillValid(GameObject actor, GameObject target)
            {
                return IsAbductTargetValid(actor, target);
            }

            /// <summary>
            /// Replaces the base leash and start-distance limits entirely, so the chase continues
            /// as long as the target stays valid.
            /// </summary>
            protected override bool ShouldKeepChasingTarget(GameObject actor, GameObject target)
            {
                return IsAbductTargetValid(actor, target);
            }

            protected override bool ShouldEnterCombatPosture(GameObject character, bool countStalkingAsCombat)
            {
                // Returning false makes the base skip its extra tick wait at the start of Run.
                return false;
            }
        }
    }
}
