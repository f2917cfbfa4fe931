/*
 * Implements an interaction in which an actor scratches a building or a durable object until the
 * object breaks, the actor's destructive (or relax) motive fills, or the interaction is told to
 * exit. Test filters actors by an optional trait list and targets through IsScratchable.
 * CreateInteractionInstance hands back the nested interaction, whose Run coroutine routes to the
 * target, loops a one-shot scratch animation that removes one point of health or durability per
 * pass, and rolls buffs once the loop ends. A broken building is only flagged as completely
 * scratched, while a broken durable object is unlinked and destroyed.
 */
using Assets.Scripts.Animation;
using Assets.Scripts.Components;
using Assets.Scripts.Components.Interactions;
using Assets.Scripts.Components.Motives;
using Assets.Scripts.Components.Tuning;
using Assets.Scripts.Components.Trait;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Scripts.Interactions.AssetDefinitions
{
    public class ScratchObject : InteractionAssetDefinition
    {
        /// <summary>
        /// Rolled once after the scratch loop ends, and only when the actor scratched more than
        /// twice.
        /// </summary>
        public BuffIntPair[] OnScratchBuffs;

        /// <summary>
        /// When null or empty, any actor passes; otherwise the actor needs at least one of these
        /// traits.
        /// </summary>
        public TraitType[] OnlyAllowedTraits;

        public override bool Test(GameObject actor, GameObject target, bool isAutonomous)
        {
            if (OnlyAllowedTraits != null && OnlyAllowedTraits.Length > 0 && !TraitComponent.HasAnyTrait(actor, OnlyAllowedTraits))
            {
                return false;
            }

            return IsScratchable(target);
        }

        /// <summary>
        /// A building counts only when construction is complete and health is above zero; failing
        /// that, any object with a DurabilityComponent counts, whatever its current durability.
        /// </summary>
        private bool IsScratchable(GameObject target)
        {
            BuildingComponent buildingComp = target.GetComponent<BuildingComponent>();
            if (buildingComp != null && buildingComp.IsConstructionComplete() && buildingComp.GetHealthValue() > 0)
            {
                return true;
            }

            DurabilityComponent durabilityComp = target.GetComponent<DurabilityComponent>();
            if (durabilityComp != null)
            {
                return true;
            }

            return false;
        }

        protected override Interaction CreateInteractionInstance()
        {
            return new ScratchObjectInteraction();
        }

        private class ScratchObjectInteraction : Interaction
        {
            public override IEnumerator Run()
            {
                BuildingComponent building = Target.GetComponent<BuildingComponent>();
                DurabilityComponent durabilityComp = Target.GetComponent<DurabilityComponent>();
                // Buildings are approached through one of their construction routing slots; other
                // targets just get a turn-to-face. Missing slots are logged, but routing is still
                // attempted.
                if (building != null)
                {
                    if (building.ConstructionRoutingSlots == null || building.ConstructionRoutingSlots.Length == 0)
                    {
                        Debug.LogError("Building " + Target + " Has no routing slots tuned.");
                    }
                    yield return RouteToSlot(Target, building.ConstructionRoutingSlots);
                }
                else
                {
                    yield return RouteTurnToFace(Target);
                }

                if (HasAnyExitReason)
                {
                    yield break;
                }

                ScratchObject scratchDef = Definition as ScratchObject;
                bool shouldStopScratching = false;
                // Falls back to RELAX when the actor has no destructive motive; if both are null,
                // the loop ends only on breakage or an exit reason.
                MotiveIntensityPair destructionMotive = mActorMotiveComponent.GetMotiveData(Motive.TRAIT_DESTRUCTIVE);
                if (destructionMotive == null)
                {
                    destructionMotive = mActorMotiveComponent.GetMotiveData(Motive.RELAX);
                }

                int scratchTimes = 0;
                bool destroyed = false;
                while (!HasAnyExitReason && !shouldStopScratching)
                {                                        
                    yield return PlayAnimation(OneShotAnimState.ScratchPost);

                    ApplyMotiveChanges();

                    ++scratchTimes;
                    if (building != null)
                    {
                        // One point per pass, so a building with health 3 is broken on the third
                        // scratch.
                        int health = building.GetHealthValue() - 1;
                        building.SetHealthValue(health);
                        if (health <= 0)
                        {
                            shouldStopScratching = true;
                            destroyed = true;
                        }
                    }
                    else
                    {
                        // This branch depends on the target having a DurabilityComponent, which
                        // IsScratchable required for a non-building target.
                        durabilityComp.ChangeDurability(-1f);
                        if (durabilityComp.Durability <= 0f)
                        {
                            shouldStopScratching = true;
                            destroyed = true;
                        }
                    }
                                        

                    // Stops once the motive reaches its maximum, even if the object is still
                    // intact.
                    if (destructionMotive != null && destructionMotive.Value >= destructionMotive.MaxValueWithOverride)
                    {
                        shouldStopScratching = true;
                    }
                }

                // Example: a session that ends after 2 scratches rolls no buffs, while one that
                // ends after 3 does.
                if (scratchTimes > 2)
                {
                    mActorBuffComponent.RollForBuffs(scratchDef.OnScratchBuffs);
                }

                if (destroyed)
                {
                    // A building is left in place; only its IsCompletelyScratched flag is set.
                    if (building != null && !building.IsCompletelyScratched)
                    {
                        building.IsCompletelyScratched = true;                        
                    }
                    else if (durabilityComp != null)
                    {
                        // Target is read into a local before UnlinkTarget, so the destroy call
                        // does not depend on Target after unlinking.
                        GameObject target = Target;
                        UnlinkTarget();
                        Utils.DestroyObjectSafe(target);
                    }
                }
            }
        }
    }
}
