/*
 * Defines a topic social whose content comes from the topic the actor holds at slot TopicIndex in
 * its SocializationComponent. Its name, icon and target-side name come from that topic's
 * definition, and Test fails when the slot is empty. The interaction resolves the topic once in
 * Setup and chooses the outcome from the topic's linked trait: a target sharing the trait, a
 * target with a trait that hates the topic, and any other target each get a different outcome.
 * After the outcome runs, the actor's socialization component is told the topic was used.
 */
using Assets.Scripts.Components;
using Assets.Scripts.Components.Relationships;
using Assets.Scripts.Components.Socialization;
using Assets.Scripts.Components.Trait;
using Assets.Scripts.Components.Tuning;
using Assets.Scripts.Service;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Localization;

namespace Assets.Scripts.Interactions.AssetDefinitions {
  public class Social_Topic : BasicSocial {

    [Header("Topic Specific Tuning")]
    public int TopicIndex;
    public float BaseChanceLearnLinkedTrait = 50.0f;
    public float ChanceLearnHatedTrait = 50.0f;
    public SocialOutcome OutcomeSameLinkedTrait;
    public SocialOutcome OutcomeHatedTrait;

    protected override Interaction CreateInteractionInstance() {
      return new Social_TopicInteraction();
    }

    /// <summary>
    /// Falls back to the base name when the actor holds no topic at TopicIndex.
    /// </summary>
    public override string GetLocalizedName(InteractionData data) {
      GameObject actor = data.Actor;
      var topic = actor.GetComponent<SocializationComponent>().GetTopicAtIndex(TopicIndex);
      if (topic != null) {
        return Localization.LocalizeString(topic.Definition.Name, actor, data.Target);
      }

      return base.GetLocalizedName(data);
    }

    /// <summary>
    /// The topic's icon is used only when the topic exists and has one; otherwise the base icon is
    /// shown.
    /// </summary>
    public override Sprite GetIcon(InteractionData data) {
      var topic = data.Actor.GetComponent<SocializationComponent>().GetTopicAtIndex(TopicIndex);
      if (topic != null && topic.Definition.Icon != null) {
        return topic.Definition.Icon;
      }

      return base.GetIcon(data);
    }

    /// <summary>
    /// Lists every topic definition's asset path, regardless of TopicIndex or the actor, so every
    /// call returns the same set.
    /// </summary>
    public override List<string> GetVariants(InteractionData data) {
      var variants = new List<string>();

      foreach (SocialTopicDefinition topic in SocialTopicDefinition.GetAllTopics()) {
        variants.Add(topic.AssetPath);
      }
      return variants;
    }

    public override bool Test(GameObject actor, GameObject target, bool isAutonomous) {
      SocializationComponent socialization = actor.GetComponent<SocializationComponent>();
      // An actor without a SocializationComponent can never use a topic social.
      if (socialization == null) {
        return false;
      }

      var topic = socialization.GetTopicAtIndex(TopicIndex);
      if (topic == null) {
        return false;
      }

      return base.Test(actor, target, isAutonomous);
    }

    private class Social_TopicInteraction : BasicSocialInteraction {
      SocializationComponent.SocialTopic mTopic;

      public override void Setup(InteractionAssetDefinition definition, InteractionData data) {
        Social_Topic def = definition as Social_Topic;
        // The topic is read once here, and the later methods use mTopic without reading the slot
        // again, so the topic stays fixed for the whole interaction.
        mTopic = data.Actor.GetComponent<SocializationComponent>().GetTopicAtIndex(def.TopicIndex);

        base.Setup(definition, data);

        // An empty slot blocks the run. ChooseOutcome, GetSocialBLocalizedName and
        // ExecuteSocialOutcome read mTopic without a null check and depend on this guard.
        if (mTopic == null) {
          mIsValidToRun = false;
        }
      }

      protected override void ChooseOutcome() {
        Social_Topic def = Definition as Social_Topic;
        SocialTopicDefinition topicDef = mTopic.Definition;
        // Order matters: the shared-trait check comes first, so a target with both the linked
        // trait and a hating trait gets the same-trait outcome. The topic's own override wins over
        // the definition's same-trait outcome when it is set. Topics whose linked trait is Unknown
        // use the base choice.
        if (topicDef.LinkedTrait != TraitType.Unknown) {
          if (Target.HasTrait(topicDef.LinkedTrait)) {
            mChosenOutcome = topicDef.OverrideLinkedTraitOutcome != null ? topicDef.OverrideLinkedTraitOutcome : def.OutcomeSameLinkedTrait;
          } else if (Target.HasAnyTrait(topicDef.HatedByTraits)) {
            mChosenOutcome = def.OutcomeHatedTrait;
          } else {
            mChosenOutcome = topicDef.OverrideDefaultOutcome;
          }
        } else {
          base.ChooseOutcome();
        }
      }

      public override string GetLocalizedName() {
        // Computed once and cached in mCachedInteractionName, so later calls return the same
        // string.
        if (mCachedInteractionName == null) {
          if (mTopic != null) {
            mCachedInteractionName = Localization.LocalizeString(mTopic.Definition.Name, Actor, Target);
          } else {
            mCachedInteractionName = base.GetLocalizedName();
          }
        }

        return mCachedInteractionName;
      }

      protected override LocalizedString GetSocialBLocalizedName() {
        return mTopic.Definition.TargetName;
      }

      protected override void ExecuteSocialOutcome(bool socialSuccess, RelationshipTuning.RelChangeType relChange) {
        // The base outcome runs before the topic is marked as used on the actor.
        base.ExecuteSocialOutcome(socialSuccess, relChange);

        SocialTopicDefinition topicDef = mTopic.Definition;

        SocializationComponent socialization = Actor.GetComponent<SocializationComponent>();
        if (socialization != null) {
          socialization.OnTopicUsed(mTopic);
        }
      }
    }
  }
}
