using Assets.Scripts.Components.Relationships;
using Assets.Scripts.Components.Trait;
using Assets.Scripts.Components.Tuning;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Localization;

namespace Assets.Scripts.Components.Socialization
{

  /// <summary>
  /// A topic asset that registers itself in a static list when the resource DB loads it.
  /// </summary>
  [CreateAssetMenu(fileName = "SocialNameHere", menuName = "Catadel/Social/Topic", order = 1)]
  public class SocialTopicDefinition : AssetTuningDefinition
  {
    public LocalizedString Name;                // short name of the topic that shows up in the social UI
    public LocalizedString TargetName;          // what NPCs will call this topic, usually just Name in lower case

    public Sprite Icon;                         // icon to display next to the topic
    public float CooldownInHours = 3.0f;        // time remaining in hours before character can engage in social to/from each other (depends on positive/negative interaction)

    public TraitType LinkedTrait;               // if the character has this as one of their main 2 traits, only one of the two options will matter so it will increase their feelings towards the player more
    public TraitType[] HatedByTraits;           // if the character has this as one of their main 2 traits, only one of the two options will matter so it will decrease their feelings towards the player more

    public bool RemoveAfterUse = false;         // if true topics will be removed from the UI once they are engaged in

    public SocialOutcome OverrideDefaultOutcome;        // If not default (NONE) will override the outcome for this topic.  Happiness for this topic should probably be set to 0 as well (that can be done during editing).
    public SocialOutcome OverrideLinkedTraitOutcome;    // If not default (NONE) will override the outcome for this topic if the character likes this trait.  Happiness for the linked trait should probably be set to 0 as well (that can be done during editing).

    public override void OnLoadedByResourceDB()
    {
      // Appends without a duplicate check, so the static list holds one entry per load call, and
      // it is never cleared here.
      sAllTopics.Add(this);
    }

    /// <summary>
    /// Returns the live static list rather than a copy. It is empty until topics are loaded.
    /// </summary>
    public static IEnumerable<SocialTopicDefinition> GetAllTopics()
    {
      return sAllTopics;
    }

    static List<SocialTopicDefinition> sAllTopics = new List<SocialTopicDefinition>();
  }
}
