/*
 * Self-grooming for characters that have a cleanliness motive. Test rejects actors with no
 * MotiveComponent or no cleanliness data. It also rejects autonomous grooming outdoors while it
 * rains. Run first moves the actor off discouraged navmesh areas and hides its main-hand
 * equipment. It then loops a grooming animation for up to six game hours. On each step OnCleanLoop
 * adds every positively advertised motive at a per-minute rate and ends the loop once all of them
 * are full and more than 30 minutes have passed. Whatever way the loop ends, a hairball buff is
 * then rolled, and the Fluffy trait decides which chance applies.
 */
using System.Collections;
using System.Collections.Generic;
using Assets.Scripts.Animation;
using Assets.Scripts.Components;
using Assets.Scripts.Components.Interactions;
using Assets.Scripts.Components.Motives;
using Assets.Scripts.Components.Routing;
using Assets.Scripts.Components.Tuning;
using Assets.Scripts.Service;
using UnityEngine;
using Trait = Assets.Scripts.Components.Trait;

namespace Assets.Scripts.Interactions.AssetDefinitions
{
    public class CleanSelf : InteractionAssetDefinition
    {
        /// <summary>
        /// Buff/chance pairs rolled after grooming. The Fluffy trait selects the second pair and
        /// every other actor uses the first.
        /// </summary>
        public BuffIntPair HairBallBuffChanceNormalCat;
        public BuffIntPair HairBallBuffChanceFluffyCat;

        protected override Interaction CreateInteractionInstance()
        {
            return new CleanSelfInteraction();
        }

        public override bool Test(GameObject actor, GameObject target, bool isAutonomous)
        {
            MotiveComponent motiveComp = actor.GetComponent<MotiveComponent>();
            if (motiveComp == null)
            {
                return false;
            }

            if (motiveComp.GetMotiveData(Motive.CLEANLINESS) == null)
            {
                return false;
            }

            // Only autonomous requests are blocked by rain. A user-directed request, or an actor
            // standing on an Indoor area, passes in any weather.
            if (isAutonomous
                 && Services.Weather.CurrentWeatherType == WeatherDefinition.WeatherTypes.Rain
                 && TerrainService.GetNavMeshAreaTypeAtPos(actor.transform.position) != Utils.NavMeshAreas.Indoor)
            {
                return false;
            }

            return true;
        }

        private class CleanSelfInteraction : Interaction
        {
            /// <summary>
            /// Rebuilt on each Run from the definition's advertised motives. It holds only motives
            /// with a positive granted value, and OnCleanLoop uses it to apply gains.
            /// </summary>
            private List<MotiveFloatPair> mMotiveGainsPerMinute;
            /// <summary>
            /// Running total of loop time in game minutes, compared against kMinCleanMinutes.
            /// </summary>
            private float mElapsedMinutes;

            private const float kMinCleanMinutes = 30;

            public override IEnumerator Run()
            {
                // Bitwise test: if any discouraged area flag is set at the actor's position, the
                // actor first routes a short way off it.
                if ((TerrainService.GetNavMeshAreaTypeAtPos(Actor.transform.position) & Utils.NavMeshAreas.DiscouragedMask) != 0)
                {
                    RouteToRadiusDestinationPlanner routePlanner = new RouteToRadiusDestinationPlanner();
                    routePlanner.SetRadialRouteParameters(0.1f, 8f, 1f, 1f, 0, 360 * Mathf.Deg2Rad, 18 * Mathf.Deg2Rad);
                    routePlanner.SetDestination(Actor);
                    routePlanner.SetDestinationSort(RouteToRadiusDestinationPlanner.DestinationSortPreference.ClosestToActor);
                    // Candidate destinations are limited to undiscouraged areas, and the one
                    // closest to the actor is preferred.
                    routePlanner.SetAreaMask(Utils.NavMeshAreas.UndiscouragedMask);
                    yield return routePlanner.ExecuteRoute(this, mActorRoutingComponent, ReferenceListComponent.ReferenceType.NONE);
                }

                var eqComp = Actor.GetComponent<EquipmentRendererComponent>();
                if (eqComp != null)
                {
                    eqComp.SetMainHandVisibility(false);
                }

                CleanSelf def = Definition as CleanSelf;

                // 
                // Play our grooming loop for 6 game hours
                // 
                mMotiveGainsPerMinute = new List<MotiveFloatPair>();
                foreach (MotiveAdvertisement motiveAdvertisement in def.AdvertisedMotives)
                {
                    if (motiveAdvertisement.GrantedValue > 0)
                    {
                        MotiveFloatPair pair = new MotiveFloatPair();
                        pair.Motive = motiveAdvertisement.Motive;
                        // For example, an advertised gain of 60 becomes 1 per minute, so an
                        // uninterrupted 360-minute loop could apply up to 360 before the motive
                        // cap.
                        pair.Value = motiveAdvertisement.GrantedValue / 60; // This is the amount given per minute, timing is based on the +cleanliness
                        mMotiveGainsPerMinute.Add(pair);
                    }
                }

                // 6 * 60 = 360 game minutes of GroomSelf animation, with OnCleanLoop called with
                // the minutes elapsed at each step.
                yield return DoLoop(
                    6 * 60,
                    ExitReason.DEFAULT,
                    OnCleanLoop,
                    LoopingAnimState.GroomSelf,
                    10f);

                // The trait component is null-checked, so an actor without one gets the normal-cat
                // chance.
                if (mActorTraitComponent != null && mActorTraitComponent.HasTrait(Trait.TraitType.Fluffy))
                {
                    mActorBuffComponent.AddBuffWithChance(def.HairBallBuffChanceFluffyCat);
                }
                else
                {
                    mActorBuffComponent.AddBuffWithChance(def.HairBallBuffChanceNormalCat);
                }
            }

            /// <summary>
            /// Scales each stored per-minute gain by the elapsed minutes. doneCleaning starts true
            /// and any motive still below its override max clears it. With an empty list it stays
            /// true, so only the time floor holds the loop.
            /// </summary>
            private void OnCleanLoop(float minutesDelta)
            {
                mElapsedMinutes += minutesDelta;
                bool doneCleaning = true;
                foreach (MotiveFloatPair pair in mMotiveGainsPerMinute)
                {
                    MotiveIntensityPair motiveData = mActorMotiveComponent.GetMotiveData(pair.Motive);
                    motiveData.ChangeValue(pair.Value * minutesDelta);
                    if (motiveData.Value < motiveData.MaxValueWithOverride)
                    {
                        doneCleaning = false;
                    }
                }
                // Strictly greater than 30. For example, if all motives are full at minute 20 the
                // loop continues, and at minute 31 SUCCESS is added.
                if (doneCleaning && mElapsedMinutes > kMinCleanMinutes)
                {
                    AddExitReason(ExitReason.SUCCESS);
                }
            }
        }
    }
}
