/*
 * Lets an actor take the best-scoring food out of shared inventory storage, carry it as a new
 * object and then hand it to a follow-up interaction. Test checks five things: the container is
 * registered, some food is in inventory, the actor has a food motive, and its posture component
 * has carrying tuning. Run faces the target, plays a pick-up animation and picks a food if none
 * was preset. It then removes one unit from inventory, spawns an object for it and pushes
 * EatContinuation on that object. Food is checked again after the actor turns, since inventory can
 * change in the meantime.
 */
using System.Collections;
using System.Collections.Generic;
using Assets.Scripts.Animation;
using Assets.Scripts.Components;
using Assets.Scripts.Components.Catalog;
using Assets.Scripts.Components.Postures;
using Assets.Scripts.Service;
using UnityEngine;

namespace Assets.Scripts.Interactions.AssetDefinitions
{
    public class EatEdibleFromStorage : InteractionAssetDefinition
    {
        public float MaxFoodMotivePercentageForEat = 0.6f;
        /// <summary>
        /// Run reads this by casting Definition back to this type, and pushes it with the spawned
        /// food object as target.
        /// </summary>
        public InteractionAssetDefinition EatContinuation;

        /// <summary>
        /// Returns the food canonical with the highest eat score for this actor, or null when
        /// inventory holds no food. Because the comparison is strict, the first food seen wins a
        /// tie.
        /// </summary>
        public static CatalogInfo GetBestScoringFoodFromStorage(GameObject actor)
        {
            var availableFoods = Services.InventoryManager.GetCanonicalsInInventory(InventoryItemType.FOOD);
            // Starting at float.MinValue lets any real score win, negative ones included: scores
            // of -2 and -5 pick the -2 food.
            var eatScore = float.MinValue;
            CatalogInfo chosenFood = null;

            foreach (var availableFood in availableFoods)
            {
                var food = availableFood.Key;
                var foodDefinition = food.CanonicalInstance.GetComponent<FoodDefinitionComponent>();
                var newScore = foodDefinition.GetEatScore(actor);
                if (newScore > eatScore)
                {
                    eatScore = newScore;
                    chosenFood = food;
                }
            }

            return chosenFood;
        }

        protected override Interaction CreateInteractionInstance()
        {
            return new EatEdibleFromStorageInteraction();
        }

        public override bool Test(GameObject actor, GameObject target, bool isAutonomous)
        {
            var containerComp = target.GetComponent<ContainerComponent>();
            // A target with no ContainerComponent passes this check. Only a container that is
            // present but unregistered is rejected.
            if (containerComp != null && !containerComp.IsRegisteredContainer)
            {
                return false;
            }

            if (!EatEdibleFromStorageInteraction.HasEdibleInStorage())
            {
                return false;
            }

            var motiveComp = actor.GetComponent<MotiveComponent>();
            if (motiveComp == null)
            {
                return false;
            }

            var foodMotive = motiveComp.GetMotiveData(Components.Motives.Motive.FOOD);
            if (foodMotive == null)
            {
                return false;
            }

            var postureComponent = actor.GetComponent<PostureComponent>();
            // The chosen food ends up carried, so the actor needs tuning for the carrying posture.
            if (!postureComponent.HasTuningForPosture(PostureType.CARRYING_OBJECT))
            {
                return false;
            }


            return true;
        }
        
        public class EatEdibleFromStorageInteraction : Interaction
        {
            /// <summary>
            /// The creator may set this before Run. If it is left null, Run fills it with the
            /// best-scoring food.
            /// </summary>
            public CatalogInfo ChosenFoodCatalog = null;

            public static bool HasEdibleInStorage()
            {
                return Services.InventoryManager.GetCount(InventoryItemType.FOOD) > 0;
            }

            public override IEnumerator Run()
            {
                yield return RouteTurnToFace(Target);

                // Checked again after routing, because the food may have been used up while the
                // actor was turning to face the target.
                if (HasAnyExitReason || !HasEdibleInStorage())
                {
                    yield break;
                }

                yield return PlayAnimation(OneShotAnimState.PickUp);

                if (ChosenFoodCatalog == null)
                {
                    ChosenFoodCatalog = GetBestScoringFoodFromStorage(Actor);
                }

                // Still null here means no food scored higher than float.MinValue, so the
                // interaction fails rather than spawning nothing.
                if (ChosenFoodCatalog == null)
                {
                    AddExitReason(ExitReason.GENERIC_FAILURE);
                    yield break;
                }

                // Inventory is decremented before any object is created, so a failed removal ends
                // the interaction with no food spawned.
                if (!Services.InventoryManager.RemoveOne(ChosenFoodCatalog))
                {
                    AddExitReason(ExitReason.GENERIC_FAILURE);
                    yield break;
                }

                var go = ChosenFoodCatalog.CreateNewObject(true);
                CarryPosture.PickUpCarryTarget(Actor, go);

                var ds = Definition as EatEdibleFromStorage;
                // The continuation runs on the spawned food object at this interaction's priority.
                TryPushAsContinuation(ds.EatContinuation, go, Data.Priority);
            }
        }
    }
}
