/*
 * Defines a fight social between two characters. Its score multiplier rises when they share an
 * unpleasant or awful conversation and shifts with their relationship type. When the social
 * starts, a negative town message is posted and a dust effect is spawned between the pair, and
 * OnComplete destroys that effect. On success both sides get the recently-fought buff, and
 * pacifists get an extra buff. Each side then rolls an attack on the other with the default weapon
 * tuning; landed hits reduce health, and a hunter who brings the other to zero gets a killing-blow
 * buff.
 */
using Assets.Scripts.Components;
using Assets.Scripts.Components.Buff;
using Assets.Scripts.Components.Equipment;
using Assets.Scripts.Components.Motives;
using Assets.Scripts.Components.Postures;
using Assets.Scripts.Components.Relationships;
using Assets.Scripts.Components.Routing;
using Assets.Scripts.Components.Trait;
using Assets.Scripts.Service;
using static Assets.Scripts.Service.TownManager;
using UnityEngine;
using UnityEngine.Localization;

namespace Assets.Scripts.Interactions.AssetDefinitions {
  public class Social_Fight : BasicSocial {
    public BuffAssetDefinition RecentlyFoughtBuff;
    public LocalizedString FightStartedMessage;
    public GameObject FightDustParticles;
    public float DustYOffset = 1.0f;
    public float MultiplierAddUnpleasantConvo = 0.25f;
    public float MultiplierAddAwfulConvo = 0.5f;
    public float RelationshipValueMultiplier = -0.1f;

    /// <summary>
    /// Tuned values are added to the base multiplier rather than multiplied into it. Example: base
    /// 1.0, an Awful shared conversation adds 0.5, and a relationship type whose integer value is 2
    /// adds -0.1 * 2 = -0.2, giving 1.3.
    /// </summary>
    public override float GetScoreMultiplier(InteractionData data) {
      float multiplier = base.GetScoreMultiplier(data);
      GameObject actor = data.Actor;
      GameObject target = data.Target;

      // Only a conversation both characters are in counts, and statuses other than Unpleasant and
      // Awful add nothing.
      SocializingPosture socialPosture = SocialA.GetSocializingPostureIfInSameConvo(actor, target);
      if (socialPosture != null) {
        if (socialPosture.Status == SocializingPosture.ConversationStatus.Unpleasant) {
          multiplier += MultiplierAddUnpleasantConvo;
        } else if (socialPosture.Status == SocializingPosture.ConversationStatus.Awful) {
          multiplier += MultiplierAddAwfulConvo;
        }
      }

      RelationshipTuning.RelationshipType relationShip = RelationshipComponent.GetRelationshipType(actor, target);
      // The enum's integer value is used directly, so this term depends on the order of values in
      // RelationshipTuning.RelationshipType.
      multiplier += RelationshipValueMultiplier * (int)relationShip;

      return multiplier;
    }

    protected override Interaction CreateInteractionInstance() {
      return new Social_FightInteraction();
    }

    private class Social_FightInteraction : BasicSocialInteraction {
      /// <summary>
      /// Created in OnSocialStart and destroyed in OnComplete; it is null when no effect is alive.
      /// </summary>
      protected GameObject mDustParticles;

      protected override void OnSocialStart() {
        Social_Fight def = Definition as Social_Fight;

        Services.Town.AddMessage(new TownMessage(Localization.LocalizeString(def.FightStartedMessage, Actor, Target), Actor.GetObjectId(), TownMessage.MessageType.Negative));

        // The effect sits at the midpoint between the two characters, but its height is
        // DustYOffset above the actor, not above the midpoint.
        Vector3 dustPos = (Actor.transform.position + Target.transform.position) / 2;
        dustPos.y = Actor.transform.position.y + def.DustYOffset;
        mDustParticles = Object.Instantiate(def.FightDustParticles, dustPos, Quaternion.identity);
      }

      protected override void OnComplete() {
        // The effect is removed before base.OnComplete so it does not outlive the interaction, and
        // the field is nulled so a second call does nothing.
        if (mDustParticles != null) {
          mDustParticles.DestroyObjectSafe();
          mDustParticles = null;
        }

        base.OnComplete();
      }

      protected override void OnSocialSuccessful() {
        AddFightBuffs(Actor);
        AddFightBuffs(Target);

        // Both directions are rolled before any damage is applied, so the target's counter-hit
        // still lands even if the actor's hit takes the target to zero health.
        WeaponComponent.AttackOutcome outcome = WeaponComponent.GetAttackOutcome(WeaponComponent.sDefaultWeaponTuning, Actor, Target);
        WeaponComponent.AttackOutcome outcomeOppposite = WeaponComponent.GetAttackOutcome(WeaponComponent.sDefaultWeaponTuning, Target, Actor);

        if (outcome.AttackLanded) {
          MotiveIntensityPair healthMotivPair = Target.GetComponent<MotiveComponent>().GetMotiveData(Motive.HEALTH);

          healthMotivPair.ChangeValue(-outcome.DamageDone);

          // The killing-blow buff goes to the attacker whose hit left the victim at or below zero,
          // and only if that attacker has the Hunter trait.
          if (healthMotivPair.Value <= 0f && mActorTraitComponent.HasTrait(TraitType.Hunter)) {
            mActorBuffComponent.AddBuff(GlobalTraitTuning.sInstance.Buff_Hunter_KillingBlow);
          }
        }

        if (outcomeOppposite.AttackLanded) {
          MotiveIntensityPair motivePair = mActorMotiveComponent.GetMotiveData(Motive.HEALTH);

          motivePair.ChangeValue(-outcomeOppposite.DamageDone);

          if (motivePair.Value <= 0f && Target.HasTrait(TraitType.Hunter)) {
            Target.GetComponent<BuffComponent>().AddBuff(GlobalTraitTuning.sInstance.Buff_Hunter_KillingBlow);
          }
        }
      }

      protected override bool CheckDistanceCorrect() {
        float distance = Vector3.Distance(Actor.transform.position, Target.transform.position);
        Social_Fight def = Definition as Social_Fight;
        // Only a one-unit band just inside StopDistance passes. With StopDistance 3, distances
        // from 2 to 3 are accepted; anything closer or farther fails.
        return distance >= def.StopDistance - 1f && distance <= def.StopDistance;
      }

      /// <summary>
      /// Called once for each participant. The buff always records the actor as instigator and the
      /// target as receiver, whichever side owns it.
      /// </summary>
      private void AddFightBuffs(GameObject buffOwner) {
        RecentlyFoughtBuffInstance buff = (Definition as Social_Fight).RecentlyFoughtBuff.CreateInstance(buffOwner) as RecentlyFoughtBuffInstance;
        buff.InstigatorId = Actor.GetObjectId();
        buff.ReceiverId = Target.GetObjectId();
        BuffComponent buffComponent = buffOwner.GetComponent<BuffComponent>();
        buffComponent.AddBuffInstance(buff);
        if (buffOwner.HasTrait(TraitType.Pacifist)) {
          buffComponent.AddBuff(GlobalTraitTuning.sInstance.Buff_Pacifist_EngagedInViolence);
        }
      }

      /// <summary>
      /// The interaction stays valid only while whatever the target is running has a priority no
      /// higher than this interaction's.
      /// </summary>
      public override bool IsTargetStillValid(GameObject actor, GameObject target) {
        return target.GetRunningInteractionPriority() <= Priority;
      }
    }
  }
}
