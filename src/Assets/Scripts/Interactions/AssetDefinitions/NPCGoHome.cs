/*
 * Sends a non-player NPC out of the level and removes it. The interaction cannot be cancelled and
 * raises itself to forced priority. Run marks the character uninstantiated, switches it to
 * running, routes to a random spot near the level's exit point and destroys the actor once the
 * route coroutine ends.
 */
using System.Collections;
using Assets.Scripts.Components;
using Assets.Scripts.Components.Postures;
using static Assets.Scripts.Components.ReferenceListComponent;
using Assets.Scripts.Components.Routing;
using Assets.Scripts.Service;
using UnityEngine;
using CharacterDescription = Assets.Scripts.Components.CharacterDescription;

namespace Assets.Scripts.Interactions.AssetDefinitions
{
	public class NPCGoHome: InteractionAssetDefinition
	{
		#region InteractionAssetDefinition implementation
		protected override Interaction CreateInteractionInstance()
		{
			return new NPCGoHomeInteraction();
		}

		public override bool Test(GameObject actor, GameObject target, bool isAutonomous)
		{
			// Members of the player faction never go home; the actor must carry a
			// CharacterInstanceComponent.
			if(actor.GetComponent<CharacterInstanceComponent>().Description.Faction == Services.Factions.PlayerFactionType)
			{
				return false;
			}

			return true;
		}
		#endregion

		#region internal classes
		private class NPCGoHomeInteraction: Interaction
		{
			#region Interaction implementation
			public override void Setup(InteractionAssetDefinition definition, InteractionData data)
			{
				base.Setup(definition, data);
				IsCancellable = false;
			}

			public override IEnumerator Run()
			{
				mRunPriority = InteractionPriority.FORCED;
				mActorCharacterInstance.Description.SimpleDescription.Flags |= CharacterDescription.SimpleCharacterDescription.CharacterFlags.UNINSTANTIATED;
				RequestWalkStyle(RoutingComponent.WalkStyle.Run);
				RouteToRadiusDestinationPlanner radiusPlanner = new RouteToRadiusDestinationPlanner();
				radiusPlanner.SetRadialRouteParameters(0.1f, 2, 0.1f, 0.25f, 0, 2*Mathf.PI, 0.1f * Mathf.PI);
				radiusPlanner.SetDestination(Services.LevelTuning.ExitPoint.gameObject);
				radiusPlanner.SetDestinationSort(RouteToRadiusDestinationPlanner.DestinationSortPreference.Random);
				yield return radiusPlanner.ExecuteRoute(this, mActorRoutingComponent, ReferenceType.NONE);

				// No exit reason is checked first, so the actor is destroyed however the route
				// ended.
				Utils.DestroyObjectSafe(Actor);
			}
			#endregion
		}
		#endregion
	}
}
