/*
 * Makes an actor face a stacked pile, play a one-shot animation, create the highest-scoring item
 * from ItemsAvailable and carry it. It then lowers the pile's stack count or destroys the pile,
 * and may push a follow-up interaction on the carried item. Test checks only that the actor has
 * carry-posture tuning.
 */
using Assets.Scripts.Components;
using Assets.Scripts.Components.Catalog;
using Assets.Scripts.Components.Interactions;
using Assets.Scripts.Components.Postures;
using Assets.Scripts.Components.Tuning;
using Assets.Scripts.Service;
using System.Collections;
using UnityEngine;
using static Utils;

namespace Assets.Scripts.Interactions.AssetDefinitions
{
    public class GrabStackFromObject : InteractionAssetDefinition
    {
        public InteractionAssetDefinition ContinuationToPush;
        public CatalogInfo[] ItemsAvailable;
        /// <summary>
        /// Added to the pile's stack count on each grab while stacks remain, so the default of -1
        /// removes one stack.
        /// </summary>
        public int StackChange = -1;
        public Animation.OneShotAnimState AnimationToPlay = Animation.OneShotAnimState.PickUp;

        public CatalogInfo GetBestScoringFood(GameObject actor)
        {
            // Starting at float.MinValue lets the first finite score win. For scores 2, 5, 5 the
            // second item is chosen, because the strict comparison keeps the earlier item on a
            // tie. An empty ItemsAvailable returns null.
            float value = float.MinValue;
            CatalogInfo bestCatalogItem = null;
            foreach (CatalogInfo catalogToScore in ItemsAvailable)
            {
                // Each candidate's canonical instance must carry a FoodDefinitionComponent.
                float score = catalogToScore.CanonicalInstance.GetComponent<FoodDefinitionComponent>().GetEatScore(actor);
                if (score > value)
                {
                    value = score;
                    bestCatalogItem = catalogToScore;
                }
            }

            return bestCatalogItem;
        }

        protected override Interaction CreateInteractionInstance()
        {
            return new GrabStackFromObjectInteraction();
        }

        public override bool Test(GameObject actor, GameObject target, bool isAutonomous)
        {
            // Test that the actor has a tuning in animation for carrying an object
            if (!actor.GetComponent<PostureComponent>().HasTuningForPosture(PostureType.CARRYING_OBJECT))
            {
                return false;
            }

            return true;
        }

        private class GrabStackFromObjectInteraction : Interaction
        {
            public override IEnumerator Run()
            {
                GrabStackFromObject def = (GrabStackFromObject)Definition;
                yield return RouteTurnToFace(Target);

                // Stops before animating if turning to face the pile was interrupted or failed.
                if (HasAnyExitReason)
                {
                    yield break;
                }

                yield return PlayAnimation(def.AnimationToPlay);

                //Create the best scoring food and pick it up
                StackedGatherableComponent stackedGatherable = Target.GetComponent<StackedGatherableComponent>();
                GameObject pickedUpItem = def.GetBestScoringFood(Actor).CreateNewObject(true);
                CarryPosture.PickUpCarryTarget(Actor, pickedUpItem);

                // If there's still stack left on the pile, update the GO
                if (stackedGatherable.CurrentStacks >= 1)
                {
                    stackedGatherable.ChangeStacks(def.StackChange);
                }
                else
                {
                    // No stack left, destroy this
                    GameObject target = this.Target;
                    // Target is read into a local first so destruction still has the reference
                    // after unlinking.
                    UnlinkTarget();
                    Utils.DestroyObjectSafe(target);
                }

                if (!HasAnyExitReason &&
                    def.ContinuationToPush != null)
                {
                    // The continuation targets the newly carried item at this interaction's own
                    // priority.
                    TryPushAsContinuation(def.ContinuationToPush, pickedUpItem, Data.Priority);
                }
            }
        }
    }
}
