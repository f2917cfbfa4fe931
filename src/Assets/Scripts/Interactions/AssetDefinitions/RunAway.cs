/*
 * Makes an actor flee from the target to a spot on a ring around it, using a fear-run walk style.
 * The planner prefers points furthest from the target and only uses undiscouraged navmesh areas.
 * After arriving, the actor may play a reaction animation if its age and species match the
 * configured flags. It then leaves combat only if no hostile character is within
 * DistanceAwayFromEnemiesToExitCombat.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Collections;
using Assets.Scripts.Animation;
using Assets.Scripts.Components;
using Assets.Scripts.Components.Routing;
using Assets.Scripts.Service;
using CharacterDescription = Assets.Scripts.Components.CharacterDescription;

namespace Assets.Scripts.Interactions.AssetDefinitions
{
	/// <summary>
	/// Interactions where an actor runs towards a location around a radius.
	/// </summary>
	public class RunAway : GoHere
	{
		public class RunAwayInteraction : GoHereInteraction
		{
			/// <summary>
			/// Scales both ring radii. Example: with 1.5 and the defaults, the actor flees to
			/// between 15 and 22.5 units from the target.
			/// </summary>
			public float DistanceMultiplier = 1;
			public float MinDistance = 10;
			public float MaxDistance = 15;
			public override IEnumerator Run()
			{
				RunAway runAwayDef = Definition as RunAway;
				//Request the walkstyle/animation that will be used. This will also create an override.
				RequestWalkStyle(RoutingComponent.WalkStyle.FearRun);

				RouteToRadiusDestinationPlanner routePlanner = new RouteToRadiusDestinationPlanner();
				// The first two arguments are the ring's inner and outer radii after scaling by
				// DistanceMultiplier.
				routePlanner.SetRadialRouteParameters(MinDistance * DistanceMultiplier, MaxDistance * DistanceMultiplier, 0.4f, 2, 0, Mathf.PI * 2, Mathf.PI / 10);
				routePlanner.SetDestination(Target);
				routePlanner.SetDestinationSort(RouteToRadiusDestinationPlanner.DestinationSortPreference.FurthestFromTarget);
				routePlanner.SetAreaMask(Utils.NavMeshAreas.UndiscouragedMask);
				// The target is not reserved at the end of the route, because the actor is running
				// away from it rather than using it.
				ReserveTargetAtEndOfRoute = false;
				yield return routePlanner.ExecuteRoute(this, mActorRoutingComponent, ReferenceListComponent.ReferenceType.NONE);
				if(HasAnyExitReason)
				{
					yield break;
				}

				if (runAwayDef.ReactionToPlay != OneShotAnimState.None
					&& (runAwayDef.AgeSpeciesForReaction & mActorCharacterInstance.AgeSpecies) != 0)
				{
					yield return PlayAnimation(runAwayDef.ReactionToPlay);
				}

				Collider[] hit = Physics.OverlapSphere(Actor.transform.position, runAwayDef.DistanceAwayFromEnemiesToExitCombat, Utils.LayersMasks.Character);

				bool isHostile = false;

				foreach(Collider hitCol in hit)
				{
					CharacterInstanceComponent hitColChar = hitCol.GetComponent<CharacterInstanceComponent>();

					// The actor's own collider is skipped so it cannot count as its own enemy.
					if (hitColChar != null && hitColChar != mActorCharacterInstance)
					{
						// Hostility is checked from each nearby character toward the actor; one
						// hostile character is enough to stay in combat.
						if (Services.Factions.GetFactionReaction(hitCol.gameObject, Actor) == FactionManager.FactionReaction.HOSTILE)
						{
							isHostile = true;
							break;
						}
					}
				}

				if (!isHostile)
                {
					Services.Combat.RemoveFromCombat(Actor);
				}
                
			}
		}

		protected override Interaction CreateInteractionInstance()
		{
			return new RunAwayInteraction();
		}

		public override bool Test(GameObject actor, GameObject target, bool isAutonomous)
		{
			return true;
		}

		public OneShotAnimState ReactionToPlay = OneShotAnimState.CowerInFear;
		public CharacterDescription.AgeSpeciesFlags AgeSpeciesForReaction = CharacterDescription.AgeSpeciesFlags.Adult_Humanoids;
		/// <summary>
		/// Radius of the sphere searched for hostile characters after the flee; none inside it
		/// means the actor leaves combat.
		/// </summary>
		public int DistanceAwayFromEnemiesToExitCombat = 30;
	}
}
