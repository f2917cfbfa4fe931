/*
 * Lets a character eat a food object. The food's own score scales how attractive the interaction
 * is, and the interaction is unavailable while periodic autonomy updates are off. Adult bears
 * first have their leash anchored where they stand, then the eating animation plays. Adult cats
 * also trigger the food's OnEat. The food then either loses one stack or is unlinked and
 * destroyed.
 */
using System.Collections;
using Assets.Scripts.Animation;
using Assets.Scripts.Components;
using Assets.Scripts.Components.CharacterDescription;
using Assets.Scripts.Service;
using UnityEngine;

namespace Assets.Scripts.Interactions.AssetDefinitions
{
    public class Eat : InteractionAssetDefinition
    {
        /// <summary>
        /// A target without a FoodDefinitionComponent gets a neutral multiplier of 1.
        /// </summary>
        public override float GetScoreMultiplier(InteractionData data)
        {
            FoodDefinitionComponent foodDef = data.Target.GetComponent<FoodDefinitionComponent>();
            if(foodDef != null)
                return foodDef.GetEatScore(data.Actor);
            return 1f;
        }

        protected override Interaction CreateInteractionInstance()
        {
            return new EatInteraction();
        }

        public override bool Test(GameObject actor, GameObject target, bool isAutonomous)
        {
            // When the autonomy scheduler is not running periodic updates, eating is never
            // offered.
            if (!Services.AutonomyScheduler.RunPeriodicUpdates)
            {
                return false;
            }
            return true;
        }

        private class EatInteraction : Interaction
        {
            public override IEnumerator Run()
            {
                Assets.Scripts.Components.CharacterInstanceComponent instanceComp = mActorCharacterInstance;

                // Adult bears get their leash re-centred on their current position and facing
                // before eating, if they have a LeashComponent.
                if (instanceComp.AgeSpecies == AgeSpeciesFlags.Adult_Bear)
                {
                    LeashComponent tether = Actor.GetComponent<LeashComponent>();
                    if (tether != null)
                        tether.SetLeash(Actor.transform.position, Actor.transform.forward);
                }
                
                yield return PlayAnimation(OneShotAnimState.Eat_OneShot);

                // If an exit reason appeared during the animation, the food is left untouched.
                if (HasAnyExitReason)
                    yield break;

                GameObject food = Target;
                // Only adult cats call the food's OnEat. Other species go straight to consuming
                // the food.
                if(instanceComp.AgeSpecies == AgeSpeciesFlags.Adult_Cat)
                {
                    food.GetComponent<FoodDefinitionComponent>().OnEat(Actor);
                }

                StackedGatherableComponent gatherableComp = food.GetComponent<StackedGatherableComponent>();
                // Example: food with 3 stacks drops to 2 and stays in the world. At exactly 1
                // stack, or with no stack component, the food is removed instead.
                if (gatherableComp != null && gatherableComp.CurrentStacks > 1)
                {
                    //Stacked food always has base food item at zero stacks
                    gatherableComp.ChangeStacks(-1);
                }
                else
                {
                    // The target is unlinked and the posture popped before destruction, so the
                    // actor no longer refers to the food when it is destroyed.
                    UnlinkTarget();
                    Actor.GetComponent<PostureComponent>().PopPosture();
                    Utils.DestroyObjectSafe(food);
                }
            }
        }
    }
}
