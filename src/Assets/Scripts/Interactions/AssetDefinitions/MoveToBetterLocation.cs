/*
 * Moves an actor a short way from where it stands. Test always passes. Run builds a radial route
 * planner centred on the actor itself, sorted to prefer destinations furthest from the target and
 * limited to nav mesh areas in the undiscouraged mask, then runs that route as its whole body.
 */
using System.Collections;
using static Assets.Scripts.Components.ReferenceListComponent;
using Assets.Scripts.Components.Routing;

namespace Assets.Scripts.Interactions.AssetDefinitions
{
	public class MoveToBetterLocation: InteractionAssetDefinition
	{
		#region InteractionAssetDefinition implementation
		protected override Interaction CreateInteractionInstance()
		{
			return new MoveToBetterLocationInteraction();
		}

		public override bool Test(UnityEngine.GameObject actor, UnityEngine.GameObject target, bool isAutonomous)
		{
			return true;
		}
		#endregion

		#region internal classes
		private class MoveToBetterLocationInteraction: Interaction
		{
			#region Interaction implementation
			public override IEnumerator Run()
			{
				RouteToRadiusDestinationPlanner radiusPlanner = new RouteToRadiusDestinationPlanner();
				radiusPlanner.SetRadialRouteParameters(3, 8, 0.1f, 0.25f, 0, 2 * UnityEngine.Mathf.PI, 0.1f * UnityEngine.Mathf.PI);
				radiusPlanner.SetDestination(Actor);
				radiusPlanner.SetDestinationSort(RouteToRadiusDestinationPlanner.DestinationSortPreference.FurthestFromTarget);
				radiusPlanner.SetAreaMask(Utils.NavMeshAreas.UndiscouragedMask);
				yield return radiusPlanner.ExecuteRoute(this, mActorRoutingComponent, ReferenceType.NONE);
			}
			#endregion
		}
		#endregion
	}
}
