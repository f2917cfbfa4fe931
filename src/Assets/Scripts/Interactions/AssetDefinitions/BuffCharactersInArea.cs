/*
 * Plays a cast animation and then rolls buffs on each character found within a radius of the
 * target. A character qualifies only when the actor's faction reaction toward it matches the
 * required reaction. Test uses the same reaction rule for the chosen target.
 */
using System.Collections;
using Assets.Scripts.Animation;
using Assets.Scripts.Components;
using Assets.Scripts.Components.Interactions;
using Assets.Scripts.Service;
using UnityEngine;
using static Assets.Scripts.Service.FactionManager;

namespace Assets.Scripts.Interactions.AssetDefinitions
{
    public class BuffCharactersInArea : InteractionAssetDefinition
    {
        private class BuffCharactersInAreaInteraction : Interaction
        {
            public override IEnumerator Run()
            {
                BuffCharactersInArea def = Definition as BuffCharactersInArea;
                // The area check runs only after the animation finishes, so it uses positions from
                // that moment.
                yield return PlayAnimation(def.ActorAnimState);

                // Only colliders on the character layer are collected. Colliders without a
                // BuffComponent are skipped below.
                Collider[] colliders = Physics.OverlapSphere(Target.transform.position, def.RadiusAroundTarget, Utils.LayersMasks.Character);
                foreach (Collider collider in colliders)
                {
                    GameObject hitPlayer = collider.gameObject;
                    BuffComponent buffComp = hitPlayer.GetComponent<BuffComponent>();
                    if (buffComp != null)
                    {
                        if (Services.Factions.GetFactionReaction(Actor, hitPlayer) == def.RequiredFactionReaction)
                        {
                            buffComp.RollForBuffs(def.BuffsAdded);
                        }
                    }
                }
            }
        }

        protected override Interaction CreateInteractionInstance()
        {
            return new BuffCharactersInAreaInteraction();
        }

        public override bool Test(GameObject actor, GameObject target, bool isAutonomous)
        {
            // The target itself must have the required reaction, FRIENDLY by default.
            if (Services.Factions.GetFactionReaction(actor, target) != RequiredFactionReaction)
            {
                return false;
            }

            return true;
        }
        public OneShotAnimState ActorAnimState = OneShotAnimState.Spell_Heal_Ranged;

        public BuffIntPair[] BuffsAdded;

        /// <summary>
        /// Sphere radius around the target, in world units.
        /// </summary>
        public float RadiusAroundTarget = 5f;
        public FactionReaction RequiredFactionReaction = FactionReaction.FRIENDLY;
    }
}
