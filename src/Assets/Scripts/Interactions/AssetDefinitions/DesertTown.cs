/*
 * Makes a character abandon the town. It posts a town message if the character belongs to the
 * player faction, marks it DESERTED and runs either to a target or to the level exit. After
 * waiting a set time it triggers game over if it was the main character, then destroys it. The
 * interaction is made non-cancellable in Setup and raised to FORCED priority in Run before any
 * routing. The route is chosen from the RouteToTarget flag and the target: a radial planner around
 * the target or the exit, or a plain route to the clicked point when neither applies.
 */
using System.Collections;
using Assets.Scripts.Animation;
using Assets.Scripts.Components;
using Assets.Scripts.Components.CharacterDescription;
using Assets.Scripts.Components.Relationships;
using Assets.Scripts.Components.Routing;
using Assets.Scripts.Components.Trait;
using Assets.Scripts.Service;
using Assets.Scripts.Service.Events;
using UnityEngine;
using UnityEngine.Localization;
using CharacterDescription = Assets.Scripts.Components.CharacterDescription;

namespace Assets.Scripts.Interactions.AssetDefinitions
{
    public class DesertTown : InteractionAssetDefinition
    {
        /// <summary>
        /// Passed as the duration to the final DoLoop, which ends with SUCCESS. This is the wait
        /// between arriving and the actor being destroyed.
        /// </summary>
        public int WaitMinutesTimeBeforeDespawn = 10;

        public LocalizedString TownMessage;
        public LocalizedString GameOverDesertMessage;
        /// <summary>
        /// When true, the actor routes near Target, unless Target is the actor itself, in which
        /// case it routes to the clicked point. When false, it routes near the level exit.
        /// </summary>
        public bool RouteToTarget;
        
        protected override Interaction CreateInteractionInstance()
        {
            return new DesertTownInteraction();
        }

        public override bool Test(UnityEngine.GameObject actor, UnityEngine.GameObject target, bool isAutonomous)
        {
            // Characters with the Loyal trait never pass, whether the request is autonomous or
            // not.
            if (TraitComponent.HasTrait(actor, TraitType.Loyal))
            {
                return false;
            }
            
            return true;
        }

        private class DesertTownInteraction : Interaction
        {
            public override void Setup(InteractionAssetDefinition definition, InteractionData data)
            {
                base.Setup(definition, data);
                // Set after base.Setup so the base setup cannot leave it cancellable.
                IsCancellable = false;
            }

            public override IEnumerator Run()
            {
                DesertTown definition = Definition as DesertTown;
                
                long characterId = Utils.GetObjectId(Actor);
                // Only characters whose faction matches the player faction produce a town message,
                // sent as a Death message type.
                if (Services.Factions.GetFaction(characterId) == Services.Factions.PlayerFactionType)
                {
                    Services.Town.AddMessage(
                        new TownManager.TownMessage(
                                                    Localization.LocalizeString(definition.TownMessage, Actor),
                                                    characterId,
                                                    TownManager.TownMessage.MessageType.Death),
                        true);
                }

                // Raised before routing begins, for the rest of this interaction's run.
                mRunPriority = InteractionPriority.FORCED;

                // Set deserted
                mActorCharacterInstance.Description.SimpleDescription.Flags |= CharacterDescription.SimpleCharacterDescription.CharacterFlags.DESERTED;

                RequestWalkStyle(RoutingComponent.WalkStyle.Run);

                RouteToRadiusDestinationPlanner destinationPlanner = null;
                // The planner stays null only when RouteToTarget is set and Target is the actor,
                // which sends control to the RouteToLocation branch below.
                if (definition.RouteToTarget)
                {
                    // Route to a point within 2m of the target.
                    if (Target != Actor)
                    {
                        destinationPlanner = new RouteToRadiusDestinationPlanner();
                        // Candidate points lie between 0.1 and 2 units from the target over a full
                        // circle. The jitter is 360/20 = 18 degrees, about 0.314 radians.
                        destinationPlanner.SetRadialRouteParameters(
                                                                    minRadius: 0.1f, maxRadius: 2f, 
                                                                    spacing: 0.1f, step: 0.25f,
                                                                    startAngle: 0f, endAngle: 360f * Mathf.Deg2Rad,
                                                                    angleJitter: 360f * Mathf.Deg2Rad / 20f);
                        destinationPlanner.SetDestination(Target);
                    }
                }
                else
                {
                    // Compute routes to any point within 2m of the exit.
                    destinationPlanner = new RouteToRadiusDestinationPlanner();
                    // Same radial parameters as the target branch, but centred on the level's exit
                    // point object.
                    destinationPlanner.SetRadialRouteParameters(
                                                                minRadius: 0.1f, maxRadius: 2f, 
                                                                spacing: 0.1f, step: 0.25f,
                                                                startAngle: 0f, endAngle: 360f * Mathf.Deg2Rad,
                                                                angleJitter: 360f * Mathf.Deg2Rad / 20f);
                    destinationPlanner.SetDestination(Services.LevelTuning.ExitPoint.gameObject);
                }

                if (destinationPlanner != null)
                {
                    // Random sorting picks among the candidate points in no fixed order, so
                    // repeated desertions do not all head to the same spot.
                    destinationPlanner.SetDestinationSort(RouteToRadiusDestinationPlanner.DestinationSortPreference.Random);
                    // NONE is passed as the reservation type for this route.
                    yield return destinationPlanner.ExecuteRoute(this, mActorRoutingComponent, ReferenceListComponent.ReferenceType.NONE);
                }
                else
                {
                    // Compute a route to the player's click point.
                    yield return RouteToLocation(Data.ClickedPoint);
                }

                yield return DoLoop(definition.WaitMinutesTimeBeforeDespawn, ExitReason.SUCCESS, null, LoopingAnimState.None, 10f);

                // Only the main character triggers game over. Other deserters are simply destroyed
                // after the wait.
                if (mActorCharacterInstance.Description.IsMainCharacter())
                {
                    string deathMessage = Localization.LocalizeString(definition.GameOverDesertMessage, Actor);
                    Services.UI.TriggerGameOver(deathMessage, "main character deserted");
                }
                
                Utils.DestroyObjectSafe(Actor);
            }
        }
    }
}
