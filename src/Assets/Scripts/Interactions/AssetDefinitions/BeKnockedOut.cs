/*
 * Knocks a character down and then resolves the knockout in one of two ways. The character either
 * dies, through a pushed death interaction, or gets back up. On entry it adds a lives buff,
 * switches to the dying-on-ground posture, leaves combat and broadcasts the knockout. A
 * player-controllable character then waits in a loop whose callback watches health and lives. Any
 * other character succeeds at once and goes straight to death. On recovery the buff is removed,
 * the lives stat is restored to its value from before the removal, and the animator is driven out
 * of the posture.
 */
using System.Collections;
using Assets.Scripts.Animation;
using Assets.Scripts.Components;
using Assets.Scripts.Components.Buff;
using Assets.Scripts.Components.Combat;
using Assets.Scripts.Components.Motives;
using Assets.Scripts.Components.Postures;
using Assets.Scripts.Components.Stats;
using Assets.Scripts.Service;
using Assets.Scripts.Service.Events;
using UnityEngine;

namespace Assets.Scripts.Interactions.AssetDefinitions
{
    public class BeKnockedOut : InteractionAssetDefinition
    {
        /// <summary>
        /// Cached in Run and read by OnLoop on each tick, so the loop can read the current values
        /// without looking them up again.
        /// </summary>
        private class BeKnockedOutInteraction : Interaction, IPreventAggroInteraction
        {
            private StatData mLivesStat;
            private MotiveIntensityPair mHealthMotive;

            public override void Setup(InteractionAssetDefinition definition, InteractionData data)
            {
                base.Setup(definition, data);
                // Cannot be cancelled. The loop can only be left through the exit reasons given to
                // DoLoop.
                IsCancellable = false;
            }

            public override IEnumerator Run()
            {
                PostureComponent postureComp = Actor.GetComponent<PostureComponent>();
                mLivesStat = mActorStatComponent.GetStatData(StatType.LIVES);
                mHealthMotive = mActorMotiveComponent.GetMotiveData(Motive.HEALTH);

                BeKnockedOut def = Definition as BeKnockedOut;

                // If the actor is already lying in the dying posture, the buff and enter animation
                // are skipped. The rest of the knockout still runs.
                if (postureComp.CurrentPostureType != PostureType.DYING_ON_GROUND)
                {
                    mActorBuffComponent.AddBuff(def.LivesBuff);

                    PostureAssetDefinition posture = postureComp.GetDefForPosture(PostureType.DYING_ON_GROUND);
                    if (posture == null)
                    {
                        // Without the posture tuning the knockout fails before the actor leaves
                        // combat or anything is broadcast.
                        Debug.LogError(Actor + " is running BeKnockedOut but does not have dying on ground posture tuning!");
                        AddExitReason(ExitReason.GENERIC_FAILURE);
                        yield break;
                    }
                    DyingOnGroundPosture newPosture = new DyingOnGroundPosture(posture, Actor);
                    postureComp.SetPosture(newPosture);
                    yield return PlayAnimation(OneShotAnimState.Posture_EnterFromStanding);
                }
                Services.Combat.RemoveFromCombat(Actor);
                // The knockout itself uses its own configurable radius, 40 by default. The general
                // misfortune event uses the component's default radius.
                BroadcastReceiverComponent.BroadcastEvent(BroadcastEventType.GotKnockedOut, Actor, def.KnockedOutBroadcastRadius);
                BroadcastReceiverComponent.BroadcastEvent(BroadcastEventType.HadMisfortune, Actor, BroadcastReceiverComponent.kDefaultBroadcastRadius);

                if (Services.CharacterManager.IsPlayerControllableCharacter(Actor))
                {
                    // Only player-controllable characters wait here. OnLoop ends the wait with
                    // SUCCESS when lives run out or with GENERIC_FAILURE when health recovers.
                    yield return DoLoop(-1, ExitReason.SUCCESS | ExitReason.HIGHER_PRIORITY_NEXT | ExitReason.GENERIC_FAILURE, OnLoop, LoopingAnimState.None, 5f);
                }
                else
                {
                    // Other characters skip the wait and are treated as dead immediately.
                    AddExitReason(ExitReason.SUCCESS);
                }

                if (IsSuccess)
                {
                    // Death is queued at MAX_DEATH priority with the actor as its own target.
                    InteractionData interactionData = new InteractionData(Actor, Actor, InteractionPriority.MAX_DEATH);
                    Interaction newInteraction = def.DeathInteraction.CreateAndSetupInstance(interactionData);
                    TryPushAsContinuation(newInteraction);
                }
                else
                {
                    // Stores the lives value from before the buff is removed, not a count of lives
                    // lost.
                    int actualLivesLost = mLivesStat.Value;

                    mActorBuffComponent.RemoveBuff(def.LivesBuff);
                    // Force recover a single life (we may have actually lost more at this point if we've been taking lethal health damage)
                    int livesLost = mLivesStat.Value - actualLivesLost;
                    // Cancels whatever change the buff removal made. If lives were 2 before
                    // removal and 3 after, livesLost is 1 and the -1 change brings the stat back
                    // to 2.
                    mLivesStat.AddStaticChange(-livesLost);

                    // The posture is popped only when the exit animation fires its event. The
                    // animator parameters below start that transition.
                    AddAnimationCallback(AnimationEventId.POSTURE_GENERIC_EXIT, ExitDyingPosture);
                    mAnimator.SetInteger("Posture", 1);
                    mAnimator.SetBool("IsDead", false);
                    yield return WaitForAnimCallback(AnimationEventId.UNKNOWN);
                }
            }

            private void ExitDyingPosture(AnimationEventId eventId)
            {
                Actor.GetComponent<PostureComponent>().PopPosture();
            }

            private void OnLoop(float elapsedTime)
            {
                // Health above 1 means the character has recovered. This check comes first, so
                // recovery wins even if lives reached zero on the same tick.
                if (mHealthMotive.Value > 1.0f)
                {
                    AddExitReason(ExitReason.GENERIC_FAILURE);
                    return;
                }

                if (mLivesStat.Value <= 0)
                {
                    AddExitReason(ExitReason.SUCCESS);
                }
            }
        }

        protected override Interaction CreateInteractionInstance()
        {
            return new BeKnockedOutInteraction();
        }

        public override bool Test(GameObject actor, GameObject target, bool isAutonomous)
        {
            return true;
        }

        public InteractionAssetDefinition DeathInteraction;
        public BuffAssetDefinition LivesBuff;
        /// <summary>
        /// Radius of the GotKnockedOut broadcast.
        /// </summary>
        public int KnockedOutBroadcastRadius = 40;
    }
}
