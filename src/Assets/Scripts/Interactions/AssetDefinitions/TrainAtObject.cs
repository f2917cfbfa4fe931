/*
 * Lets an actor practise attacks on a training object. Training stops once the actor's profession
 * aspired level reaches MaxLevelToGetExperience, the object's durability runs out, or the actor
 * exits. Each round waits a haste-adjusted MinutesBetweenAttacks and rolls an attack outcome with
 * the equipped weapon's tuning or the default tuning. It then plays the attack animation, applies
 * motives, grants experience and removes one durability. A landed hit, reported through the
 * animation event, triggers the weapon's success handling and a damage headline for the selected
 * character. A worn-out object is destroyed.
 */
using UnityEngine;
using System.Collections;
using Assets.Scripts.Components;
using Assets.Scripts.Components.Equipment;
using Assets.Scripts.Components.Postures;
using Assets.Scripts.Components.Stats;
using Assets.Scripts.Service;
using Assets.Scripts.UI;
using Assets.Scripts.UI.Helpers;
using Assets.Scripts.Animation;

namespace Assets.Scripts.Interactions.AssetDefinitions
{
  public class TrainAtObject : InteractionAssetDefinition, IResumableAction
  {
    /// <summary>
    /// Training is refused, and ends, once AspiredLevel reaches this value; with the default of 2,
    /// only levels below 2 can train.
    /// </summary>
    public int MaxLevelToGetExperience = 2;
    public int MinutesBetweenAttacks = 5;

    protected override Interaction CreateInteractionInstance()
    {
      return (Interaction) new TrainAtObject.TrainAtObjectObjectInteraction();
    }

    public override bool Test(UnityEngine.GameObject actor, UnityEngine.GameObject target, bool isAutonomous = false)
    {
      CharacterInstanceComponent component = actor.GetComponent<CharacterInstanceComponent>();
      // Actors without a CharacterInstanceComponent always pass.
      return !((UnityEngine.Object) component != (UnityEngine.Object) null) || component.Profession.AspiredLevel < this.MaxLevelToGetExperience;
    }

    public Interaction GetResumeInteraction(UnityEngine.GameObject actor, PersistedInteractionData persistedInteractionData)
    {
      AutonomyComponent component = actor.GetComponent<AutonomyComponent>();
      return this.CreateAndSetupInstance(new InteractionData(actor, persistedInteractionData.Target, Interaction.InteractionPriority.AUTONOMOUS_CONTINUATION, persistedInteractionData.ClickedPoint));
    }

    /// <summary>
    /// Resumes only if the target still exists, passes the non-autonomous Test, and its
    /// ReferenceListComponent can reserve RoutingReserve for the actor. That component is added if
    /// missing.
    /// </summary>
    public bool ShouldResume(UnityEngine.GameObject actor, PersistedInteractionData persistedInteractionData)
    {
      UnityEngine.GameObject target = persistedInteractionData.Target;
      if ((UnityEngine.Object) target == (UnityEngine.Object) null)
        return false;
      bool isAutonomous = false;
      if (!this.Test(actor, target, isAutonomous))
        return false;
      return Utils.GetOrAddComponent<ReferenceListComponent>(target).CanReserve(this.RoutingReserve, actor);
    }

    private class TrainAtObjectObjectInteraction : Interaction
    {
      /// <summary>
      /// Outcome of the current swing, set before the attack animation so that OnSwingEvent and
      /// TryShowHeadlines read the roll for that same swing.
      /// </summary>
      protected WeaponComponent.AttackOutcome mAttackOutcome;

      public override IEnumerator Run()
      {
        this.RequestWalkStyle(RoutingComponent.WalkStyle.Run);
        WeaponComponent weapon = EquipmentRendererComponent.GetWeapon(this.Actor);
        WeaponComponent.WeaponTuning targetTuning = ((UnityEngine.Object) weapon != (UnityEngine.Object) null ? weapon.Tuning : WeaponComponent.sDefaultWeaponTuning);
        // Captured before routing so that only stress arising during training adds a stress exit;
        // an actor already stressed at the start keeps training.
        bool startedInStressExit = this.ShouldStressExit();
        yield return (object) this.RouteTurnToFace(this.Target);
        if (!this.HasAnyExitReason)
        {
          PostureComponent postureComponent = this.Actor.GetComponent<PostureComponent>();
          // Switches into combat posture when needed, and leaves the posture unchanged if no
          // combat posture definition exists.
          if (postureComponent.CurrentPostureType != PostureType.IN_COMBAT)
          {
            PostureAssetDefinition defForPosture = postureComponent.GetDefForPosture(PostureType.IN_COMBAT);
            if (defForPosture != null)
            {
              CombatPosture postureData = new CombatPosture(defForPosture, this.Actor);
              postureComponent.SetPosture(postureData);
            }
          }
          TrainAtObject def = this.Definition as TrainAtObject;
          DurabilityComponent durabilityComp = this.Target.GetComponent<DurabilityComponent>();
          while (!this.HasAnyExitReason && this.mActorProfessionComponent.AspiredLevel < def.MaxLevelToGetExperience && durabilityComp.Durability > 0f)
          {
            int minutes = MoodTrackerComponent.GetMinutesModifiedByHaste(this.Actor, def.MinutesBetweenAttacks);
            yield return (object) this.DoLoop(minutes, Interaction.ExitReason.DEFAULT, null, LoopingAnimState.None, 10f);
            if (!this.HasAnyExitReason)
            {
              this.mAttackOutcome = WeaponComponent.GetAttackOutcome(targetTuning, this.Actor, this.Target);
              this.AddAnimationCallback(targetTuning.AttackHitAnimationEventId, new AnimationEventCallback(this.OnSwingEvent));
              yield return (object) this.PlayAnimation(targetTuning.AttackAnimationName);
              this.ApplyMotiveChanges();
              this.GrantActorExperience(1f);
              // Removes one durability per swing, so durability 3 allows three rounds before the
              // loop stops and the object is destroyed.
              durabilityComp.ChangeDurability(-1f);
            }
            if (!startedInStressExit && this.ShouldStressExit())
              this.AddExitReason(Interaction.ExitReason.MOTIVE_STRESS_EXIT);
          }
          if (durabilityComp.Durability <= 0f)
          {
            // Keeps a reference and unlinks first, so the interaction no longer points at the
            // object being destroyed.
            UnityEngine.GameObject trainingTarget = this.Target;
            this.UnlinkTarget();
            Utils.DestroyObjectSafe(trainingTarget);
          }
        }
      }

            private void TryShowHeadlines()
            {
                if (Services.CharacterManager.IsSelected(Utils.GetObjectId(this.Actor)))
                {
                    UnityEngine.GameObject headline = Services.UI.GetHeadline(Services.Combat.DamageHeadlinePrefab);
                    headline.GetComponent<DamageAnimator>().ShowDamageHeadline(this.Target, this.mAttackOutcome,
                        false);
                }
            }

            /// <summary>
            /// Acts only when the rolled attack landed and the target still exists. The headline is
            /// further limited to the selected actor.
            /// </summary>
            private void OnSwingEvent(AnimationEventId eventId)
            {
                if (this.mAttackOutcome != null && this.mAttackOutcome.AttackLanded &&
                    (UnityEngine.Object) this.Target != (UnityEngine.Object) null)
                {
                    WeaponComponent component = EquipmentRendererComponent.GetWeapon(this.Actor);
                    if ((UnityEngine.Object) component != (UnityEngine.Object) null)
                        component.OnAttackSuccess(this.Actor, this.Target);
                    this.TryShowHeadlines();
                }
            }

            private int CalculateHealthDamage()
            {
                float statValue = this.mActorStatComponent.GetStatValue(StatType.STRENGTH);
                float IntTuning1 = Assets.Scripts.Service.GlobalGameData.Tuning.GetStatUIInfo(StatType.LUCK).IntTuning1;
                float num1 = this.mActorStatComponent.GetStatValue(StatType.LUCK) * IntTuning1;
                float num2 = statValue;
                if ((double) num2 < 0.0)
                    num2 = 0.0f;
                if ((double) UnityEngine.Random.Range(0.0f, 100f) < (double) num1)
                    num2 *= 2f;
                if ((double) num2 < 1.0)
                    num2 = (float) UnityEngine.Random.Range(0, 1);
                return (int) num2;
            }
        }
    }
}
