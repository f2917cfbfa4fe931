/*
 * A tuning asset that describes one possible outcome of a social between an actor (A) and a target
 * (B). It stores the relationship change to apply, an inclusive range of relationship types,
 * animation states for both sides, optional required traits, a success flag and a no-repeat
 * option. Matches decides whether this outcome fits a given actor, target and interaction.
 */
using Assets.Scripts.Animation;
using Assets.Scripts.Components.Trait;
using Assets.Scripts.Components.Tuning;
using Assets.Scripts.HelperClasses;
using Assets.Scripts.Service.Persistence;
using UnityEngine;
namespace Assets.Scripts.Components.Relationships
{
    [CreateAssetMenu(fileName = "SocialOutcome", menuName = "Sylador/Social Outcome", order = 100)]
    public class SocialOutcome : AssetTuningDefinition
    {
        public RelationshipTuning.RelChangeType RelChange;
        public RelationshipTuning.RelationshipType MinRelationship = RelationshipTuning.RelationshipType.Mortal_Enemy;
        public RelationshipTuning.RelationshipType MaxRelationship = RelationshipTuning.RelationshipType.Best_Friend;
        [RestrictedEnum(typeof(OneShotAnimState), 2000, 2999)]
        public OneShotAnimState AnimStateA = OneShotAnimState.Social_Chat;
        [RestrictedEnum(typeof(OneShotAnimState), 2000, 2999)]
        public OneShotAnimState AnimStateB = OneShotAnimState.Social_Listen;

        public TraitType RequiredATrait;
        public TraitType RequiredBTrait;
        
        public bool IsSuccess;

        public bool RequireNotRepeated; //should we try to avoid using this social twice in a row if other socials are available?

        /// <summary>
        /// The checks run in order and stop at the first failure. TraitType.Unknown means no trait
        /// is required. A missing relationship counts as Acquaintance. The range is inclusive: with
        /// MinRelationship Friend, an Acquaintance (0) falls below Friend (1) and fails. The repeat
        /// check compares the interaction's AssetPath with the relationship's three most recent
        /// socials, and it is skipped when no relationship exists.
        /// </summary>
        public bool Matches(GameObject actor, GameObject target, Assets.Scripts.Interactions.InteractionAssetDefinition def)
        {
            if (RequiredATrait != TraitType.Unknown && !TraitComponent.HasTrait(actor, RequiredATrait))
            {
                return false;
            }

            if (RequiredBTrait != TraitType.Unknown && !TraitComponent.HasTrait(target, RequiredBTrait))
            {
                return false;
            }

            Relationship rel = RelationshipComponent.GetRelationship(actor, target);

            RelationshipTuning.RelationshipType relType = rel != null ? rel.RelType : RelationshipTuning.RelationshipType.Acquaintance;
            if (relType < MinRelationship || relType > MaxRelationship)
            {
                return false;
            }

            if (RequireNotRepeated && rel != null && rel.IsInListOfSocialsUsed(def.AssetPath))
            {
                return false;
            }

            return true;
        }
    }
}
