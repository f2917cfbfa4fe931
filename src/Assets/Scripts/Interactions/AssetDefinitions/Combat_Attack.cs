/*
 * Runs a melee or ranged attack from one character on another. Combat_Attack decides whether an
 * attack is allowed (Test, ComprehensiveTest) and how strongly autonomy should prefer it
 * (GetScoreMultiplier); the nested interaction carries out one attack. When the run starts,
 * OnStartRun records the target in the actor's attack history, caches the weapon tuning and melee
 * stop distance, and tries to enter combat posture. On arrival OnArrivedAtTarget rolls the outcome
 * and decides whether the target dies, is stunned or flees, animation events apply the damage, and
 * OnCombatActionEnd applies trait buffs and may push a run-away on the target. The history entry
 * written at start is what IsLastUserAttackTarget and the Pacifist check in Test read back.
 */
using Assets.Scripts.Animation;
using Assets.Scripts.Components;
using Assets.Scripts.Components.Combat;
using Assets.Scripts.Components.Equipment;
using Assets.Scripts.Components.Motives;
using Assets.Scripts.Components.Postures;
using static Assets.Scripts.Components.RoutingComponent;
using Assets.Scripts.Service;
using Assets.Scripts.UI.Helpers;
using UnityEngine;
using UnityEngine.Localization;
using Trait = Assets.Scripts.Components.Trait;
using CharacterDescription = Assets.Scripts.Components.CharacterDescription;
using HistoryTracker = Assets.Scripts.Components.HistoryTracker;
using Professions = Assets.Scripts.Components.Professions;

namespace Assets.Scripts.Interactions.AssetDefinitions
{
  public class Combat_Attack : CombatInteractionA
  {
    /// <summary>
    /// Multiplies the base score when the target is the one this actor attacked most recently, per
    /// the history entry written in OnStartRun; e.g. a base of 1.5 becomes 30.
    /// </summary>
    public float SameTargetScoreMultiplier = 20f;
    /// <summary>
    /// Applied when the target is currently running RunAwayInteraction; it is checked first, so it
    /// overrides the other two multipliers.
    /// </summary>
    public float TargetRunningAwayScoreMultiplier = 0.3f;
    /// <summary>
    /// Health fraction at or below which a fight-capable, non-Cowardly player character runs away
    /// instead of standing; compared in WillRunAway.
    /// </summary>
    public float WoundedHealthPercentage = 0.45f;
    /// <summary>
    /// Applied when actor and target already share the same nonzero combat situation id.
    /// </summary>
    public float InCombatWithTargetMultiplier = 4f;
    /// <summary>
    /// Added to an AnimalLover attacker whose attack on an animal landed, in OnCombatActionEnd.
    /// </summary>
    public Assets.Scripts.Components.Buff.BuffAssetDefinition AnimalLoverAttackAnimalDebuff;
    /// <summary>
    /// Pushed on the target as a continuation of its response when it is going to flee.
    /// </summary>
    public InteractionAssetDefinition RunAwayInteraction;

    /// <summary>
    /// Decides whether the given character flees when attacked. Only player-faction characters ever
    /// flee, and Brave ones never do. A character that cannot fight, or is Cowardly, always flees.
    /// Otherwise it flees only when its health percentage is at or below WoundedHealthPercentage:
    /// with 0.45, health at 0.5 stays, at 0.45 flees. A missing MotiveComponent or health data
    /// means it stays.
    /// </summary>
    public bool WillRunAway(GameObject actor)
    {
      if (Services.Factions.GetFaction(actor) != Assets.Scripts.Service.FactionManager.FactionType.PLAYER)
        return false;
      if (TraitComponent.HasTrait(actor, Trait.TraitType.Brave))
        return false;
      if (Utils.CanPerformActivity(actor, Professions.ProfessionActivity.Fight) && !TraitComponent.HasTrait(actor, Trait.TraitType.Cowardly))
      {
        MotiveComponent component = actor.GetComponent<MotiveComponent>();
        if ((Object) component == (Object) null)
          return false;
        MotiveIntensityPair motiveData = component.GetMotiveData(Motive.HEALTH);
        if (motiveData == null)
          return false;
        if ((double) motiveData.GetCurrentValuePercentage() > (double) this.WoundedHealthPercentage)
          return false;
      }
      return true;
    }

    /// <summary>
    /// Applies at most one multiplier, checked in order: target running away, target being the last
    /// one attacked, shared combat situation. E.g. base 2 against a fleeing target gives 0.6 even
    /// if it was also the last target.
    /// </summary>
    public override float GetScoreMultiplier(InteractionData data)
    {
      float scoreMultiplier = base.GetScoreMultiplier(data);
      AutonomyComponent component1 = data.Actor.GetComponent<AutonomyComponent>();
      InteractionQueueComponent component2 = data.Target.GetComponent<InteractionQueueComponent>();
      long objectId = Utils.GetObjectId(data.Target);
      if ((Object) component2 != (Object) null 
          && component2.CurrentVisibleInteraction != null 
          && component2.CurrentVisibleInteraction is RunAway.RunAwayInteraction)
        return scoreMultiplier * this.TargetRunningAwayScoreMultiplier;
      if (Combat_Attack.IsLastUserAttackTarget(data.Actor, data.Target))
        return scoreMultiplier * this.SameTargetScoreMultiplier;
      // An id of 0 means no combat situation, so two characters both outside combat don't count as
      // fighting each other.
      int combatSituation1 = Services.Combat.GetCombatSituation(data.Actor);
      int combatSituation2 = Services.Combat.GetCombatSituation(data.Target);
      return combatSituation1 != 0 && combatSituation1 == combatSituation2 ? scoreMultiplier * this.InCombatWithTargetMultiplier : scoreMultiplier;
    }

    protected override Interaction CreateInteractionInstance() => (Interaction) new Combat_Attack.Combat_AttackInteraction();

    /// <summary>
    /// A target is valid when it is not friendly to the actor and has a MotiveComponent with health
    /// above zero; no MotiveComponent means invalid. The nested interaction reuses this for
    /// IsTargetStillValid.
    /// </summary>
    protected static bool IsAttackTargetStillValid(GameObject actor, GameObject target)
    {
      if (Services.Factions.GetFactionReaction(actor, target) == Assets.Scripts.Service.FactionManager.FactionReaction.FRIENDLY)
        return false;
      MotiveComponent component = target.GetComponent<MotiveComponent>();
      return !((Object) component == (Object) null) && (double) component.GetMotiveValue(Motive.HEALTH, 0.0f) > 0.0;
    }

    /// <summary>
    /// Compares the target's object id with the TargetId of the actor's most recent Attack_Target
    /// history entry; false without a history tracker or entry.
    /// </summary>
    protected static bool IsLastUserAttackTarget(GameObject actor, GameObject target)
    {
      HistoryTrackerComponent component = actor.GetComponent<HistoryTrackerComponent>();
      if ((Object) component != (Object) null)
      {
        long objectId = Utils.GetObjectId(target);
        HistoryTracker.HistoryEntry latestEntry = component.GetLatestEntry(HistoryTracker.HistoryType.Attack_Target);
        if (latestEntry != null && latestEntry.TargetId == objectId)
          return true;
      }
      return false;
    }

    /// <summary>
    /// Only when the base test passes, an actor that cannot perform Fight fails, with
    /// FailTooltipIfUnknownActivity as the tooltip if it is set and the generic false result
    /// otherwise.
    /// </summary>
    public override InteractionTestResult ComprehensiveTest(InteractionData data)
    {
      InteractionTestResult interactionTestResult = base.ComprehensiveTest(data);
      if (interactionTestResult)
      {
        if (!Utils.CanPerformActivity(data.Actor, Professions.ProfessionActivity.Fight))
        {
          return !this.FailTooltipIfUnknownActivity.IsEmpty
            ? new InteractionTestResult((InteractionAssetDefinition) this, data, false, this.FailTooltipIfUnknownActivity)
            : InteractionTestResult.sGenericFalse;
        }
      }
      return interactionTestResult;
    }

    /// <summary>
    /// Self-targeting and invalid targets are rejected for every caller; all remaining checks apply
    /// only to autonomous picks.
    /// </summary>
    public override bool Test(GameObject actor, GameObject target, bool isAutonomous)
    {
      if ((Object) actor == (Object) target || !Combat_Attack.IsAttackTargetStillValid(actor, target))
        return false;
      if (isAutonomous)
      {
        Vector3 position;
        // A Pacifist with a history tracker may only autonomously attack the character it attacked
        // last, so it keeps fighting back but never starts a new fight; without a tracker this
        // check is skipped.
        if (TraitComponent.HasTrait(actor, Trait.TraitType.Pacifist))
        {
          HistoryTrackerComponent history = actor.GetComponent<HistoryTrackerComponent>();
          if ((Object) history != (Object) null)
          {
            HistoryTracker.HistoryEntry latestEntry = history.GetLatestEntry(HistoryTracker.HistoryType.Attack_Target);
            if (latestEntry == null || latestEntry.TargetId != Utils.GetObjectId(target))
              return false;
          }
        }
        
        FactionManager.FactionType faction = Services.Factions.GetFaction(actor);
        FactionManager.FactionType factionType = Services.Factions.GetFaction(target);
        
        // Against a neutral target the actor only joins in when the target is already in a combat
        // situation that involves the actor's faction.
        if (Services.Factions.GetFactionReaction(faction, factionType) == FactionManager.FactionReaction.NEUTRAL)
        {
          int situationId;
          CombatSituation situationObject;
          
          situationId = Services.Combat.GetCombatSituation(target);
          if (situationId == 0)
            return false;
            
          situationObject = Services.Combat.GetCombatSituationFromId(situationId);
          if ((Object) situationObject == (Object) null || !situationObject.IsFactionInvolved(faction))
            return false;
        }
        // An actor flagged ANIMAL never autonomously attacks a target with the AnimalLover trait.
        if (TraitComponent.HasTrait(target, Trait.TraitType.AnimalLover))
        {
          CharacterInstanceComponent component = actor.GetComponent<CharacterInstanceComponent>();
          if ((Object) component != (Object) null 
              && component.HasFlag(CharacterDescription.SimpleCharacterDescription.CharacterFlags.ANIMAL))
            return false;
        }

        // The target position is cached for the distance, height and leash checks below.
        position = target.transform.position;
        if ((double) Vector3.Distance(position, actor.transform.position) > (double) this.AutonomyDistanceLimit)
          return false;
        // Past the height difference limit the attack is still allowed only with a weapon that has
        // a ranged attack distance, or when the actor stands on Indoor navmesh.
        if ((double) Mathf.Abs(position.y - actor.transform.position.y) > (double) this.AutonomyYDifferenceLimit)
        {
          WeaponComponent weapon = EquipmentRendererComponent.GetWeapon(actor);
          if (((Object) weapon == (Object) null || !weapon.Tuning.HasRangedAttackDistance())
              && TerrainService.GetNavMeshAreaTypeAtPos(actor.transform.position) != Utils.NavMeshAreas.Indoor)
            return false;
        }
        // With a leash, targets already in the actor's combat situation are judged by
        // IsTooFarFromLeash; any other target's position must lie within the leash.
        LeashComponent component1 = actor.GetComponent<LeashComponent>();
        if ((Object) component1 != (Object) null)
        {
          int combatSituation1 = Services.Combat.GetCombatSituation(actor);
          int combatSituation2 = Services.Combat.GetCombatSituation(target);
          if (combatSituation1 != 0 && combatSituation1 == combatSituation2 
              ? component1.IsTooFarFromLeash(position) 
              : !component1.IsPointWithinLeash(position))
            return false;
        }
        // Targets whose current visible interaction or posture implements the prevent-aggro
        // interfaces are never picked autonomously.
        InteractionQueueComponent component2 = target.GetComponent<InteractionQueueComponent>();
        if ((Object) component2 != (Object) null 
            && component2.CurrentVisibleInteraction is IPreventAggroInteraction)
          return false;
        PostureComponent component3 = target.GetComponent<PostureComponent>();
        if ((Object) component3 != (Object) null 
            && component3.CurrentPosture is IPreventAggroPosture)
          return false;
      }
      return true;
    }

    /// <summary>
    /// Runs one attack. Flags set in OnArrivedAtTarget (mTargetWillDie, mTargetWillBeStunned,
    /// mTargetWillRun) drive the animation choice, the target's response and when damage lands in
    /// the later callbacks.
    /// </summary>
    private class Combat_AttackInteraction : 
      CombatInteractionA.CombatInteractionAInteraction
    {
      /// <summary>
      /// Rolled in OnArrivedAtTarget; null before then.
      /// </summary>
      protected WeaponComponent.AttackOutcome mAttackOutcome;
      protected bool mTargetWillRun;
      /// <summary>
      /// Cached in OnStartRun and added to every range below.
      /// </summary>
      protected float mMeleeStopDistance;
      protected WeaponComponent.WeaponTuning mWeaponTuning;
      protected bool mTargetWillDie;
      protected bool mTargetWillBeStunned;
      /// <summary>
      /// Set when a stalking attack stuns the target, so OnCombatActionEnd leaves the stalking
      /// posture afterwards.
      /// </summary>
      private bool mWasInStalkingPosture;
      private bool mTargetIsAnimal;

      /// <summary>
      /// Adds the weapon's range to the cached melee stop distance; e.g. a stop distance of 0.8 and
      /// MinRange 0.5 gives 1.3.
      /// </summary>
      protected override float GetMinRange()
      {
        return this.mMeleeStopDistance + this.mWeaponTuning.MinRange;
      }

      protected override float GetMaxRange()
      {
        return this.mMeleeStopDistance + this.mWeaponTuning.MaxRange;
      }

      /// <summary>
      /// The actor runs unless its posture prevents aggro. The attack is logged in history, the
      /// target is checked for the ANIMAL flag, stop distance and tuning are cached (default tuning
      /// when no weapon is equipped), and then combat posture is attempted, only from standing.
      /// </summary>
      protected override void OnStartRun()
      {
        PostureComponent component = this.mActorCharacterInstance.GetComponent<PostureComponent>();
        if ((Object) component == (Object) null 
            || !(component.CurrentPosture is IPreventAggroPosture))
          this.RequestWalkStyle(WalkStyle.Run);
        HistoryTrackerComponent component1 = this.Actor.GetComponent<HistoryTrackerComponent>();
        if ((Object) component1 != (Object) null)
        {
          HistoryTracker.HistoryEntry entry = new HistoryTracker.HistoryEntry();
          entry.AssetPath = this.Definition.AssetPath;
          entry.TargetId = Utils.GetObjectId(this.Target);
          entry.TimeStamp = Services.DateTime.GameTicksElapsed;
          component1.AddEntry(HistoryTracker.HistoryType.Attack_Target, entry);
        }
        CharacterInstanceComponent component2 = this.Target.GetComponent<CharacterInstanceComponent>();
        if ((Object) component2 != (Object) null 
            && component2.HasFlag(CharacterDescription.SimpleCharacterDescription.CharacterFlags.ANIMAL))
          this.mTargetIsAnimal = true;
        this.mMeleeStopDistance = CombatInteractionA.
          GetMeleeStopDistance(this.Actor, this.Target);
        WeaponComponent weapon = EquipmentRendererComponent.GetWeapon(this.Actor);
        this.mWeaponTuning = (Object) weapon != (Object) null
            ? weapon.Tuning 
            : WeaponComponent.sDefaultWeaponTuning;
        this.mAllowBump = this.mWeaponTuning.AllowBump();
        this.TryEnterCombatPosture();
      }

      /// <summary>
      /// True only for characters that can fight, are standing (or stalking when
      /// countStalkingAsCombat is set) and have an IN_COMBAT posture definition.
      /// </summary>
      protected override bool ShouldEnterCombatPosture(GameObject character, bool countStalkingAsCombat)
      {
        if (Utils.CanPerformActivity(character, Professions.ProfessionActivity.Fight))
        {
          PostureComponent component = 
              character.GetComponent<PostureComponent>();
          PostureType currentPostureType = component.CurrentPostureType;
          if ((currentPostureType == PostureType.STANDING 
               || countStalkingAsCombat && currentPostureType == PostureType.STALKING)
              && component.GetDefForPosture(PostureType.IN_COMBAT) != null)
            return true;
        }
        return false;
      }

      /// <summary>
      /// Same conditions as ShouldEnterCombatPosture, applied to the actor, but it also switches to
      /// a new CombatPosture and reports whether it did; passing true lets it replace stalking
      /// after a stalking stun.
      /// </summary>
      protected bool TryEnterCombatPosture(bool checkForStalking = false)
      {
        if (Utils.CanPerformActivity(this.Actor, Professions.ProfessionActivity.Fight))
        {
          PostureComponent component = 
              this.Actor.GetComponent<PostureComponent>();
          PostureType currentPostureType = component.CurrentPostureType;
          PostureAssetDefinition forPosture;
          if ((currentPostureType == PostureType.STANDING 
               || checkForStalking && currentPostureType == PostureType.STALKING) 
              && component.GetDefForPosture(PostureType.IN_COMBAT) != null)
          {
            forPosture = component.GetDefForPosture(PostureType.IN_COMBAT);
            component.SetPosture(new CombatPosture(forPosture, this.Actor));
            return true;
          }
        }
        return false;
      }

      /// <summary>
      /// On the start event the weapon is notified. A killing blow takes its damage right then,
      /// shows headlines, grants the Hunter killing-blow buff and drops the target's pushed
      /// response. A stalking stun adds the stun buff to the target and drops the response too. On
      /// the hit event, non-lethal landed attacks take their damage.
      /// </summary>
      protected override void OnAnimationEvent(AnimationEventId eventId)
      {
        if (eventId == this.mWeaponTuning.AttackStartAnimationEventId)
        {
          WeaponComponent weapon = EquipmentRendererComponent.GetWeapon(this.Actor);
          if ((bool)(Object) weapon)
            weapon.OnAttackStart(this.Actor, this.Target);
          
          if (this.mTargetWillDie)
          {
            MotiveIntensityPair motiveData = 
                this.Target.GetComponent<MotiveComponent>().GetMotiveData(Motive.HEALTH);
            float num = motiveData.Value;
            motiveData.ChangeValue(-this.mAttackOutcome.DamageDone);
            this.TryShowHeadlines();
            if ((Object) this.mActorTraitComponent != (Object) null 
                && this.mActorTraitComponent.HasTrait(Trait.TraitType.Hunter))
              this.mActorBuffComponent.AddBuff(Trait.GlobalTraitTuning.sInstance.Buff_Hunter_KillingBlow);
            if (this.mPushedInteractionB == null)
              return;
            this.mPushedInteractionB.DeLink();
            this.mPushedInteractionB = (CombatInteractionB.CombatInteractionBInteraction) null;
            return;
          }
          if (this.mTargetWillBeStunned 
              && this.Actor.GetComponent<PostureComponent>().CurrentPostureType == PostureType.STALKING)
          {
            this.mWasInStalkingPosture = true;
            this.Target.GetComponent<BuffComponent>().AddBuff(
                Trait.GlobalTraitTuning.sInstance.Buff_StalkingTargetStunned);
            if (this.mPushedInteractionB == null)
              return;
            this.mPushedInteractionB.DeLink();
            this.mPushedInteractionB = (CombatInteractionB.CombatInteractionBInteraction) null;
          }
        }
        else 
        {
          // Any event other than the tuning's start and hit ids is ignored.
          if (eventId != this.mWeaponTuning.AttackHitAnimationEventId)
            return;
          if (!this.mTargetWillDie 
              && this.mAttackOutcome != null 
              && this.mAttackOutcome.AttackLanded 
              && (Object) this.Target != (Object) null)
          {
            WeaponComponent weapon = EquipmentRendererComponent.GetWeapon(this.Actor);
            MotiveIntensityPair motiveData = 
                this.Target.GetComponent<MotiveComponent>().GetMotiveData(Motive.HEALTH);
            float num = motiveData.Value;
            motiveData.ChangeValue(-this.mAttackOutcome.DamageDone);
            this.TryShowHeadlines();
            if ((bool)(Object) weapon)
              weapon.OnAttackSuccess(this.Actor, this.Target);
          }
        }
      }

      /// <summary>
      /// Shows a damage headline only when the actor or the target is selected; the last argument
      /// tells whether the target is the selected one.
      /// </summary>
      private void TryShowHeadlines()
      {
        bool flag1 = Services.CharacterManager.IsSelected(
            Utils.GetObjectId(this.Actor));
        bool flag2 = Services.CharacterManager.IsSelected(
            Utils.GetObjectId(this.Target));
        if (!(flag1 | flag2))
          return;
        Services.UI.GetHeadline(Services.Combat.DamageHeadlinePrefab).GetComponent<DamageAnimator>().ShowDamageHeadline(this.Target, this.mAttackOutcome, flag2);
      }

      /// <summary>
      /// The outcome is fixed here, before any animation. A landed attack whose damage is at least
      /// the target's current health is lethal (30 damage against 30 health kills); otherwise a
      /// stalking actor stuns. Only non-lethal attacks start or join a combat situation between the
      /// two.
      /// </summary>
      protected override void OnArrivedAtTarget()
      {
        // Fleeing is decided for the target, using the target's own traits and health.
        this.mTargetWillRun = ((Combat_Attack) this.Definition).WillRunAway(this.Target);
        this.mAttackOutcome = WeaponComponent.GetAttackOutcome(this.mWeaponTuning, this.Actor, this.Target);
        if (this.mAttackOutcome != null && this.mAttackOutcome.AttackLanded && (Object) this.Target != (Object) null)
        {
          float num = this.Target.GetComponent<MotiveComponent>().GetMotiveData(Motive.HEALTH).Value;
          if ((double) this.mAttackOutcome.DamageDone >= (double) num)
            this.mTargetWillDie = true;
          else if (this.Actor.GetComponent<PostureComponent>().CurrentPostureType == PostureType.STALKING)
            this.mTargetWillBeStunned = true;
        }
        if (this.mTargetWillDie)
          return;
        Services.Combat.GetOrStartCombatSituation(this.Actor, this.Target);
      }

      /// <summary>
      /// After a stalking stun the actor tries combat posture and otherwise pops the stalking
      /// posture. Trait buffs follow: the Animal Lover debuff for a landed hit on an animal, and
      /// the Pacifist buff for any rolled attack. If the target's response still exists with no
      /// exit reason, a fleeing target gets RunAwayInteraction pushed at COMBAT_CRITICAL, while a
      /// target that can fight gets IMMEDIATE autonomy speed to answer quickly.
      /// </summary>
      protected override void OnCombatActionEnd()
      {
        if (this.mWasInStalkingPosture && !this.TryEnterCombatPosture(true))
          this.Actor.GetComponent<PostureComponent>().PopPosture();
        
        Combat_Attack combatDef = this.Definition as Combat_Attack;
        if (this.mAttackOutcome != null && (Object) this.mActorTraitComponent != (Object) null)
        {
          if (this.mTargetIsAnimal 
              && this.mAttackOutcome.AttackLanded 
              && this.mActorTraitComponent.HasTrait(Trait.TraitType.AnimalLover))
            this.mActorBuffComponent.AddBuff(combatDef.AnimalLoverAttackAnimalDebuff);
          if (this.mActorTraitComponent.HasTrait(Trait.TraitType.Pacifist))
            this.mActorBuffComponent.AddBuff(Trait.GlobalTraitTuning.sInstance.Buff_Pacifist_EngagedInViolence);
        }
        // The response was dropped on a kill or stun in OnAnimationEvent, so those attacks return
        // here.
        if (this.mPushedInteractionB == null 
            || this.mPushedInteractionB.HasAnyExitReason)
          return;
        if (this.mTargetWillRun 
            && (Object) this.Target != (Object) null)
        {
          InteractionAssetDefinition 
              runAwayInteraction = combatDef.RunAwayInteraction;
          Interaction.InteractionPriority combatCritical = Interaction.InteractionPriority.COMBAT_CRITICAL;
          this.mPushedInteractionB.TryPushAsContinuation(runAwayInteraction, this.Target, combatCritical);
        }
        else if (Utils.CanPerformActivity(this.Target, Professions.ProfessionActivity.Fight) 
            && this.mPushedInteractionB is CombatInteractionB.CombatInteractionBInteraction)
          (this.mPushedInteractionB as CombatInteractionB.CombatInteractionBInteraction).AutonomySpeedOverride = AutonomySpeedType.IMMEDIATE;
      }

      /// <summary>
      /// Same priority pair that WillTargetRespond compares against: FORCED for a fleeing target,
      /// COMBAT_NONCRITICAL otherwise.
      /// </summary>
      protected override Interaction.InteractionPriority GetCombatBPriority()
      {
        if (!this.mTargetWillRun)
          return Interaction.InteractionPriority.COMBAT_NONCRITICAL;
        return Interaction.InteractionPriority.FORCED;
      }

      /// <summary>
      /// A dying or stunned target plays no reaction; otherwise a miss plays the dodge and a hit
      /// the struck animation.
      /// </summary>
      protected override OneShotAnimState GetBAnimationState()
      {
        if (this.mTargetWillDie || this.mTargetWillBeStunned)
          return OneShotAnimState.None;
        return !this.mAttackOutcome.AttackLanded ? OneShotAnimState.BeAttacked_Dodge : OneShotAnimState.BeAttacked_OneShot;
      }

      protected override OneShotAnimState GetAAnimationState()
      {
        return this.mWeaponTuning.AttackAnimationName;
      }

      /// <summary>
      /// A doomed target always counts as able to respond, and a fleeing one does even when the
      /// base class says no.
      /// </summary>
      protected override bool CanTargetRespond()
      {
        if (this.mTargetWillDie)
          return true;
        return base.CanTargetRespond() || this.mTargetWillRun;
      }

      /// <summary>
      /// The target ignores the attack when its current visible interaction already has at least
      /// the response priority or is a RunAway. Otherwise it responds when fleeing or when the
      /// weapon is melee, so a ranged hit on a target that stays gets no response; a lethal attack
      /// always gets one.
      /// </summary>
      protected override bool WillTargetRespond()
      {
        if (this.mTargetWillDie)
          return true;
        Interaction.InteractionPriority interactionPriority = this.mTargetWillRun ? Interaction.InteractionPriority.FORCED : Interaction.InteractionPriority.COMBAT_NONCRITICAL;
        if ((Object) this.mTargetInteractionQueue != (Object) null 
            && this.mTargetInteractionQueue.CurrentVisibleInteraction != null)
        {
          if (this.mTargetInteractionQueue.CurrentVisibleInteraction.Priority >= interactionPriority)
            return false;
          if (this.mTargetInteractionQueue.CurrentVisibleInteraction.Definition is RunAway)
            return false;
        }
        return this.mTargetWillRun 
            || this.mWeaponTuning.RangeType == WeaponComponent.WeaponRangeType.MELEE;
      }

      /// <summary>
      /// The target stops at the weapon's maximum reach plus the melee stop distance.
      /// </summary>
      protected override float GetBStopDistance()
      {
        return this.mMeleeStopDistance + this.mWeaponTuning.MaxRange;
      }

      /// <summary>
      /// The two ids that OnAnimationEvent acts on, both taken from the cached tuning.
      /// </summary>
      protected override AnimationEventId[] GetAnimTriggers()
      {
        return new AnimationEventId[2]
        {
          this.mWeaponTuning.AttackStartAnimationEventId,
          this.mWeaponTuning.AttackHitAnimationEventId
        };
      }

      public override bool IsTargetStillValid(GameObject actor, GameObject target)
      {
        return Combat_Attack.IsAttackTargetStillValid(actor, target);
      }
    }
  }
}
