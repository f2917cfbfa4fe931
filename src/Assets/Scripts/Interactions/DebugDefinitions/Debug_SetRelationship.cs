using Assets.Scripts.Components;
using Assets.Scripts.Components.Relationships;
using UnityEngine;

namespace Assets.Scripts.Interactions.DebugDefinitions {
    public class Debug_SetRelationship : ImmediateInteractionDefinition {
        public RelationshipTuning.RelationshipType NewRelType;

        /// <summary>
        /// Returns silently when the actor has no character instance or no relationship component.
        /// </summary>
        public override void RunImmediate(GameObject actor, GameObject target) {
            CharacterInstanceComponent actInstance = actor.GetComponent<CharacterInstanceComponent>();
            if (actInstance == null) {
                return;
            }

            RelationshipComponent relComp = actInstance.Relationships;
            if (relComp == null) {
                return;
            }

            //Set the relationship
            Relationship rel = relComp.GetRelationship(Utils.GetCharacterGuid(target), true);
            //Step the relationship up or down until it reaches the target level
            RelationshipTuning.RelChangeType changeType = NewRelType < rel.RelType ? RelationshipTuning.RelChangeType.NegativeSmall : RelationshipTuning.RelChangeType.PositiveSmall;
            // The step direction is picked once before the loop, so it ends only when Change lands
            // exactly on NewRelType. If the types already match, nothing changes.
            while (rel.RelType != NewRelType) {
                rel.Change(changeType);
            }
        }

        /// <summary>
        /// Rejects targeting oneself and targets whose relationship already equals NewRelType.
        /// </summary>
        public override bool Test(GameObject actor, GameObject target) {
            //Cannot set relationship to self! That is a fact!
            if (actor == target) { return false; }
            //If the relationship is already the same as we want it to be, don't allow the interaction
            if (RelationshipComponent.GetRelationshipType(actor, target) == NewRelType) { return false; }
            return true;
        }
    }
}
