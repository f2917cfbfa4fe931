/*
 * Drives a two-sided social. The initiator's SocialAInteraction chases the target and pushes a
 * responder SocialB interaction onto the target's queue. It waits for the responder to be ready,
 * then picks an outcome, puts both characters into socializing postures and plays paired
 * animations. The outcome (relationship change, headline effects, success hooks, flea
 * transmission) runs from an animation event or, if none fired, after the animation ends.
 * mTimeOutTime doubles as a flag: zero means no push was attempted, and afterwards it holds the
 * tick deadline for the response.
 */
using Assets.Scripts.Animation;
using Assets.Scripts.Components;
using Assets.Scripts.Components.Buff;
using Assets.Scripts.Components.Headlines;
using Assets.Scripts.Components.Interactions;
using Assets.Scripts.Components.Motives;
using Assets.Scripts.Components.Postures;
using Assets.Scripts.Components.Relationships;
using Assets.Scripts.Components.Routing;
using Assets.Scripts.Components.Tuning;
using Assets.Scripts.HelperClasses;
using Assets.Scripts.Service;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Localization;
using Trait = Assets.Scripts.Components.Trait;

namespace Assets.Scripts.Interactions.AssetDefinitions
{
  public class SocialA : InteractionAssetDefinition
  {
    private const int kWaitForResponseTimeOutMinutes = 20;
    public SocialB CustomSocialBDefinition;
    public Interaction.InteractionPriority SocialBPushPriority = Interaction.InteractionPriority.SOCIAL_RESPONSE;
    public Interaction.InteractionPriority SocialBPushPriorityUserDirected = Interaction.InteractionPriority.USER_DIRECTED;
    /// <summary>
    /// When true, Run fails with LINKED_INTERACTION_FAILED if no responder was pushed, or if it is
    /// not ready or out of position after the wait.
    /// </summary>
    public bool RequireTargetToRespond = true;
    /// <summary>
    /// Whether Run puts both sides into a SocializingPosture before animating.
    /// </summary>
    public bool ForceEnterSocialPosture = true;
    [Header("Default Outcome")]
    public RelationshipTuning.RelChangeType DefaultRelChange = RelationshipTuning.RelChangeType.PositiveSmall;
    public bool DefaultIsSuccess = true;
    [RestrictedEnum(typeof (OneShotAnimState), 2000, 2999, "ForceEnterSocialPosture", true)]
    public OneShotAnimState DefaultAnimStateA = OneShotAnimState.Social_Chat;
    [RestrictedEnum(typeof (OneShotAnimState), 2000, 2999, "ForceEnterSocialPosture", true)]
    public OneShotAnimState DefaultAnimStateB = OneShotAnimState.Social_Listen;
    /// <summary>
    /// Also sets the responder's route stopping distance, as StopDistance + 1.
    /// </summary>
    public float StopDistance = 3f;
    [Tooltip("Between 0 and 100")]
    public float ChanceToLearnNewTrait = 2f;
    public LocalizedString SocialBName;
    /// <summary>
    /// Candidates for ChooseOutcome; only entries whose Outcome matches the actor, target and
    /// definition take part, weighted by Weight.
    /// </summary>
    public SocialA.SocialOutcomeWeightPair[] Outcomes;

    protected override Interaction CreateInteractionInstance()
    {
      return (Interaction) new SocialA.SocialAInteraction();
    }

    public override float GetScoreMultiplier(InteractionData data)
    {
      float scoreMultiplier = base.GetScoreMultiplier(data);
      GameObject actor = data.Actor;
      // Trait factors stack: a character who is both Loner and Socialite gets 0.25 × 2 = 0.5.
      if (TraitComponent.HasTrait(actor, Trait.TraitType.Loner))
        scoreMultiplier *= 0.25f;
      if (TraitComponent.HasTrait(actor, Trait.TraitType.Socialite))
        scoreMultiplier *= 2f;
      GameObject target = data.Target;
      SocializingPosture socializingPostureIfInSameConvo = SocialA.GetSocializingPostureIfInSameConvo(actor, target);
      // Already talking to each other: ×4 when the conversation wants to continue, otherwise ×0.5.
      if (socializingPostureIfInSameConvo != null)
      {
        if (socializingPostureIfInSameConvo.WantsToContinueSocializing())
          scoreMultiplier *= 4f;
        else
          scoreMultiplier *= 0.5f;
      }
      // While the town directive is TakeShelter, the score drops to zero unless the target stands
      // on indoor navmesh within ShelteringDistanceMax of the actor.
      if (Services.Town.CurrentWorkDirective == TownManager.WorkDirective.TakeShelter)
      {
        if (TerrainService.GetNavMeshAreaTypeAtPos(target.transform.position) != Utils.NavMeshAreas.Indoor)
          scoreMultiplier *= 0.0f;
        else if ((double) Vector3.Distance(actor.transform.position, target.transform.position) > (double) GlobalGameData.Tuning.ShelteringDistanceMax)
          scoreMultiplier *= 0.0f;
      }
      return scoreMultiplier;
    }

    public override bool Test(GameObject actor, GameObject target, bool isAutonomous)
    {
      // Only self-targeting is rejected here; the broader checks live in SharedSocialTests.
      return (UnityEngine.Object) actor != (UnityEngine.Object) target;
    }

    public static bool SharedSocialTests(GameObject actor, GameObject target)
    {
      // Rejects self, any faction reaction other than friendly, and an actor lacking a
      // relationship component; the target's current posture must then exist and allow socials.
      if ((UnityEngine.Object) target == (UnityEngine.Object) actor || Services.Factions.GetFactionReaction(actor, target) != FactionManager.FactionReaction.FRIENDLY || (UnityEngine.Object) actor.GetComponent<CharacterInstanceComponent>().Relationships == (UnityEngine.Object) null)
        return false;
      Posture currentPosture = PostureComponent.GetCurrentPosture(target);
      return currentPosture != null && currentPosture.AllowSocials;
    }

    public static SocializingPosture GetSocializingPostureIfInSameConvo(
      GameObject actor,
      GameObject target)
    {
      // Both characters must be in a SocializingPosture, each linked to the other; the actor's
      // posture is returned, or null if any check fails.
      return (actor.GetComponent<PostureComponent>().CurrentPosture is SocializingPosture currentPosture1 && target.GetComponent<PostureComponent>().CurrentPosture is SocializingPosture currentPosture && (UnityEngine.Object) currentPosture.GetLinkedObject() == (UnityEngine.Object) actor && (UnityEngine.Object) currentPosture1.GetLinkedObject() == (UnityEngine.Object) target) ? currentPosture1 : (SocializingPosture) null;
    }

    [Serializable]
    public class SocialOutcomeWeightPair
    {
      public SocialOutcome Outcome;
      public float Weight;
    }

    public class SocialAInteraction : Interaction
    {
      protected InteractionQueueComponent mTargetInteractionQueue;
      protected SocialB.SocialBInteraction mPushedInteractionB;
      protected long mTimeOutTime;
      protected SocialOutcome mChosenOutcome;
      protected bool mSocialOutcomeExecuted;
      protected SocializingPosture mActorSocializingPosture;
      protected SocializingPosture mTargetSocializingPosture;

      public bool SocialSuccessful { get; private set; }

      /// <summary>
      /// Priorities compare by order, so anything at or above USER_DIRECTED counts as
      /// user-directed.
      /// </summary>
      protected bool IsUserDirected => Priority >= Interaction.InteractionPriority.USER_DIRECTED;

      public override IEnumerator Run()
      {
        SocialA definition = (SocialA) Definition;
        float stopDistance = definition.StopDistance;
        RouteToMovingDestinationPlanner routeToPlanner = new RouteToMovingDestinationPlanner();
        // With the default StopDistance of 3 the chase uses 2, 3 and 2.5; IsTargetStillValid can
        // end it, and OnRouteUpdate may push the responder while still routing.
        routeToPlanner.ChaseDestination(Target, stopDistance - 1f, stopDistance, stopDistance - 0.5f, new RouteToMovingDestinationPlanner.IsDestinationStillValid(this.IsTargetStillValid), new RouteToMovingDestinationPlanner.PeriodicCallback(this.OnRouteUpdate));
        mTargetInteractionQueue = Target.GetComponent<InteractionQueueComponent>();
        yield return (object) routeToPlanner.ExecuteRoute((Interaction) this, mActorRoutingComponent, definition.RoutingReserve);
        if (HasAnyExitReason)
          yield break;
        // If no push was attempted during the route, one is tried now.
        if (mTimeOutTime <= 0L && IsTargetStillValid(Actor, Target) && TargetShouldRespond())
          PushSocialB();
        if (definition.RequireTargetToRespond && mPushedInteractionB == null)
        {
          AddExitReason(Interaction.ExitReason.LINKED_INTERACTION_FAILED);
          yield break;
        }
        // Blocks until the responder reports ready or the response deadline passes.
        if (mPushedInteractionB != null)
          yield return (object) new WaitUntil(new Func<bool>(this.IsTargetInteractionBReady));
        // A responder that timed out still has IsReady false, which fails the social here when a
        // response is required.
        if (definition.RequireTargetToRespond && (mPushedInteractionB == null || !mPushedInteractionB.IsReady || !CheckDistanceCorrect()))
        {
          AddExitReason(Interaction.ExitReason.LINKED_INTERACTION_FAILED);
          yield break;
        }
        if (HasAnyExitReason)
          yield break;
        // The outcome is chosen only after the responder is in place, so both animation states are
        // settled before DoAnimation.
        ChooseOutcome();
        mActorRoutingComponent.TurnToFace(Target);
        EquipmentRendererComponent component = Target.GetComponent<EquipmentRendererComponent>();
        if ((bool) (UnityEngine.Object) component)
          component.SetMainHandVisibility(false);
        if (definition.ForceEnterSocialPosture)
        {
          // Each side reuses its current socializing posture or gets a new one linked to the
          // other; either may be null when no socializing posture definition exists.
          mActorSocializingPosture = SocialA.SocialAInteraction.GetOrSetSocializingPosture(Actor, Target);
          mTargetSocializingPosture = SocialA.SocialAInteraction.GetOrSetSocializingPosture(Target, Actor);
        }
        // Subclasses that name a trigger event run the outcome at that moment in the animation;
        // the default UNKNOWN registers no callback.
        AnimationEventId animationTriggerId = GetAnimationTriggerId();
        if (animationTriggerId != AnimationEventId.UNKNOWN)
          AddAnimationCallback(animationTriggerId, new Interaction.AnimationEventCallback(OnSocialEvent));
        RelationshipComponent relationships1 = mActorCharacterInstance.Relationships;
        RelationshipComponent relationships2 = Target.GetComponent<CharacterInstanceComponent>().Relationships;
        // The actor's relationship with the target is requested, with true passed, only when both
        // characters have relationship components; the returned value is not kept.
        if ((bool) (UnityEngine.Object) relationships1 && (bool) (UnityEngine.Object) relationships2)
          relationships1.GetRelationship(Utils.GetCharacterGuid(Target), true);
        OnSocialStart();
        yield return (object) DoAnimation();
        // Runs the outcome when no animation event executed it during the animation.
        if (!mSocialOutcomeExecuted)
          OnSocialEvent(AnimationEventId.UNKNOWN);
        if (mPushedInteractionB != null)
        {
          // Reports success so the responder's wait ends without failure; if the target's
          // conversation wants to continue, the target queue's SHORT queue-empty timestamp is
          // cleared.
          mPushedInteractionB.OnMasterSuccess();
          if (mTargetSocializingPosture != null && mTargetSocializingPosture.WantsToContinueSocializing())
            mTargetInteractionQueue.ClearQueueEmptyTimeStamp(AutonomySpeedType.SHORT);
        }
      }

      public bool IsTargetInteractionBReady()
      {
        // True once the responder is ready or the game tick count has passed mTimeOutTime.
        return mPushedInteractionB.IsReady || (long) Services.DateTime.GameTicksElapsed > mTimeOutTime;
      }

      public static SocializingPosture GetOrSetSocializingPosture(
        GameObject actor,
        GameObject target)
      {
        PostureComponent component = actor.GetComponent<PostureComponent>();
        if (component.CurrentPosture is SocializingPosture currentPosture)
          return currentPosture;
        ObjectLinkedPostureAssetDefinition definition = component.GetDefForPosture(PostureType.SOCIALIZING) as ObjectLinkedPostureAssetDefinition;
        // Without a socializing posture definition, nothing is entered and null is returned.
        if ((AssetTuningDefinition) definition == (AssetTuningDefinition) null)
          return (SocializingPosture) null;
        SocializingPosture socializingPosture = new SocializingPosture(definition, actor, target);
        component.SetPosture((Posture) socializingPosture);
        return socializingPosture;
      }

      protected virtual void OnSocialStart()
      {
      }

      protected virtual IEnumerator DoAnimation()
      {
        // The responder plays its half without yielding, and only if it is ready; the initiator's
        // animation is the one Run waits on.
        if (mPushedInteractionB != null && mPushedInteractionB.IsReady)
        {
          mPushedInteractionB.OnBeforePlaySocialAnim();
          mPushedInteractionB.PlayAnimationNoYield(this.GetBAnimationName());
        }
        return this.PlayAnimation(this.GetAnimationName());
      }

      protected virtual int GetWaitForResponseMinutes()
      {
        // PushSocialB converts this at 60000 ticks per minute, so 20 minutes puts the deadline
        // 1,200,000 ticks ahead.
        return 20;
      }

      protected virtual bool CheckDistanceCorrect()
      {
        return true;
      }

      protected void PushSocialB()
      {
        SocialA definition = (SocialA) Definition;
        // The deadline is set before the queue check, so even a push that fails counts as
        // attempted and stops later push attempts from Run and OnRouteUpdate.
        mTimeOutTime = (long) Services.DateTime.GameTicksElapsed + (long) this.GetWaitForResponseMinutes() * 60000L;
        if (!((UnityEngine.Object) mTargetInteractionQueue != (UnityEngine.Object) null))
          return;
        Interaction.InteractionPriority priority = this.IsUserDirected ? definition.SocialBPushPriorityUserDirected : definition.SocialBPushPriority;
        InteractionData data = new InteractionData(Target, Actor, priority);
        // A definition-specific responder wins; otherwise the global generic SocialB definition is
        // used. Roles swap: the target becomes the responder's actor.
        InteractionAssetDefinition assetDefinition = (AssetTuningDefinition) definition.CustomSocialBDefinition != (AssetTuningDefinition) null ? (InteractionAssetDefinition) definition.CustomSocialBDefinition : GlobalGameData.Tuning.GenericSocialBDef;
        mPushedInteractionB = assetDefinition.CreateAndSetupInstance(data) as SocialB.SocialBInteraction;
        // With the default StopDistance of 3 the responder gets a stopping distance of 4.
        this.mPushedInteractionB.SetRouteStoppingDistance(definition.StopDistance + 1f);
        mPushedInteractionB.Link((Interaction) this);
        mPushedInteractionB.SetLocalizedName(GetSocialBLocalizedName());
        // If the target's queue refuses the responder, the reference is dropped so Run treats it
        // as never pushed.
        if (mTargetInteractionQueue.AddNext((Interaction) mPushedInteractionB, true))
          return;
        mPushedInteractionB = (SocialB.SocialBInteraction) null;
      }

      protected virtual LocalizedString GetSocialBLocalizedName()
      {
        return ((SocialA) Definition).SocialBName;
      }

      protected virtual AnimationEventId GetAnimationTriggerId()
      {
        return AnimationEventId.UNKNOWN;
      }

      protected OneShotAnimState GetAnimationName()
      {
        // With no chosen outcome, the definition's default states are played.
        return mChosenOutcome == (AssetTuningDefinition) null ? ((SocialA) Definition).DefaultAnimStateA : mChosenOutcome.AnimStateA;
      }

      protected OneShotAnimState GetBAnimationName()
      {
        return mChosenOutcome == (AssetTuningDefinition) null ? ((SocialA) Definition).DefaultAnimStateB : mChosenOutcome.AnimStateB;
      }

      protected virtual bool TargetShouldRespond()
      {
        return true;
      }

      protected void OnSocialEvent(AnimationEventId eventId)
      {
        SocialA definition = (SocialA) Definition;
        // Success and relationship change come from the chosen outcome, or from the definition's
        // defaults when none was chosen.
        bool socialSuccess = mChosenOutcome != (AssetTuningDefinition) null ? mChosenOutcome.IsSuccess : definition.DefaultIsSuccess;
        RelationshipTuning.RelChangeType relChange = mChosenOutcome != (AssetTuningDefinition) null ? mChosenOutcome.RelChange : definition.DefaultRelChange;
        ExecuteSocialOutcome(socialSuccess, relChange);
        this.CheckIfTransmitFleas();
      }

      private void CheckIfTransmitFleas()
      {
        // Flea transfer is only considered when both characters have the REMOVE_FLEAS motive.
        if (!mActorMotiveComponent.HasMotive(Motive.REMOVE_FLEAS) || !MotiveComponent.HasMotive(Target, Motive.REMOVE_FLEAS))
          return;
        BuffAssetDefinition fleasBuff = GlobalGameData.Tuning.FleasBuff;
        bool flag = mActorBuffComponent.HasBuff(fleasBuff);
        BuffComponent component = Target.GetComponent<BuffComponent>();
        bool enabled = component.HasBuff(fleasBuff);
        // Transfer goes one way, from the side with the buff to the side without it; with a chance
        // of 0.3, any Random.value above 0.3 (about 70% of rolls) cancels it. Nothing happens when
        // both or neither have the buff.
        if (flag && !enabled)
        {
          if ((double) UnityEngine.Random.value > (double) GlobalGameData.Tuning.FleasBuffTransmitChance01)
            return;
          component.AddBuff(fleasBuff);
        }
        else
        {
          if (!enabled || flag || (double) UnityEngine.Random.value > (double) GlobalGameData.Tuning.FleasBuffTransmitChance01)
            return;
          mActorBuffComponent.AddBuff(fleasBuff);
        }
      }

      protected virtual void ExecuteSocialOutcome(
        bool socialSuccess,
        RelationshipTuning.RelChangeType relChange)
      {
        // The relationship change is applied before the headline effects and success hooks, with
        // the definition's asset path passed along.
        RelationshipComponent.UpdateRelationship(Actor, Target, relChange, Definition.AssetPath);
        PlayHeadlines(relChange);
        if (socialSuccess)
        {
          OnSocialSuccessful();
          SocialSuccessful = true;
        }
        // Each socializing posture records the social, the actor's flagged true and the target's
        // false.
        if (mActorSocializingPosture != null)
          mActorSocializingPosture.AddSocial(Definition, relChange, true);
        if (mTargetSocializingPosture != null)
          mTargetSocializingPosture.AddSocial(Definition, relChange, false);
        // Lets Run skip its fallback call once an animation event has already executed the
        // outcome.
        mSocialOutcomeExecuted = true;
      }

      protected void PlayHeadlines(RelationshipTuning.RelChangeType relChange)
      {
        RelationshipTuning.RelChangeTypeData changeTypeData = GlobalGameData.Tuning.RelationshipData.GetChangeTypeData(relChange);
        // Without a VFX prefab for this change type, no headline effect is shown.
        if (!((UnityEngine.Object) changeTypeData.HeadlineVFXPrefab != (UnityEngine.Object) null))
          return;
        Transform rootTransform1 = Actor.GetComponent<HeadlineManagerComponent>().ThoughtBalloon.RootTransform;
        // One copy of the effect is spawned at each character's thought-balloon root.
        GameObject gameObject1 = UnityEngine.Object.Instantiate<ParticleSystem>(changeTypeData.HeadlineVFXPrefab, rootTransform1.position, rootTransform1.rotation).gameObject;
        Transform rootTransform2 = Target.GetComponent<HeadlineManagerComponent>().ThoughtBalloon.RootTransform;
        GameObject gameObject2 = UnityEngine.Object.Instantiate<ParticleSystem>(changeTypeData.HeadlineVFXPrefab, rootTransform2.position, rootTransform2.rotation).gameObject;
      }

      protected virtual void OnSocialSuccessful()
      {
        // TryLearnNewTrait returns false without changing anything, so success adds no trait here.
        this.TryLearnNewTrait();
      }

      protected bool TryLearnNewTrait()
      {
        return false;
      }

      protected void OnRouteUpdate(GameObject actor, GameObject target, float distance)
      {
        // Before any push attempt, the responder is pushed once the distance is within the speak
        // distance, which differs for user-directed and autonomous socials.
        if (mTimeOutTime <= 0L)
        {
          float speakDistance = this.IsUserDirected ? GlobalGameData.Tuning.DistanceBeforeSocialBUserDirected : GlobalGameData.Tuning.DistanceBeforeSocialBAutonomous;
          if ((double) distance > (double) speakDistance || mPushedInteractionB != null || !IsTargetStillValid(Actor, Target) || !TargetShouldRespond())
            return;
          PushSocialB();
        }
        else
        {
          // After the push, a responder that has gained an exit reason fails the initiator too.
          if (mPushedInteractionB == null || !mPushedInteractionB.HasAnyExitReason)
            return;
          AddExitReason(Interaction.ExitReason.LINKED_INTERACTION_FAILED);
        }
      }

      /// <summary>
      /// Used as the chase validity callback and before each push; overriding it to return false
      /// also ends the chase.
      /// </summary>
      public virtual bool IsTargetStillValid(GameObject actor, GameObject target) => true;

      protected virtual void ChooseOutcome()
      {
        WeightedRandomSelector weightedRandomSelector = new WeightedRandomSelector();
        foreach (SocialA.SocialOutcomeWeightPair outcome in ((SocialA) Definition).Outcomes)
        {
          // Outcomes that do not match are left out rather than given zero weight.
          if (outcome.Outcome.Matches(Actor, Target, Definition))
            weightedRandomSelector.AddWeightedOption((object) outcome.Outcome, outcome.Weight);
        }
        // The as-cast leaves mChosenOutcome null when no SocialOutcome is returned, and the
        // defaults then apply.
        mChosenOutcome = weightedRandomSelector.ChooseWeightedRandom() as SocialOutcome;
      }
    }
  }
}
