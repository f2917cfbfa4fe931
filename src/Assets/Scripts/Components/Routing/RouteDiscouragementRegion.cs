/*
 * Each periodic update, this finds colliders on the character layer within Radius of the object.
 * For each one whose interaction queue is idle, empty and has already run autonomy, it queues
 * InteractionPushed at autonomy priority. It registers with the autonomy scheduler while enabled
 * and unregisters when disabled, except during shutdown.
 */
using Assets.Scripts.Interactions;
using Assets.Scripts.Service;
using static Assets.Scripts.Service.AutonomySchedulerService;
using UnityEngine;
using static Utils;

namespace Assets.Scripts.Components.Routing
{
	/// <summary>
	/// Pushes an interaction onto idle sims found within the region
	/// </summary>
	[DisallowMultipleComponent]
	public class RouteDiscouragementRegion : MonoBehaviour, IPeriodicallyUpdate
	{
		/// <summary>
		/// The radius to discourage in
		/// </summary>
		public float Radius = 5f;
		public InteractionAssetDefinition InteractionPushed;

		private void OnEnable()
		{
			Services.AutonomyScheduler.RegisterPeriodicUpdate(this);
 		}

		private void OnDisable()
		{
			if (Services.IsShuttingDown) return;

			Services.AutonomyScheduler.UnRegisterPeriodicUpdate(this);
		}

		private void OnDrawGizmosSelected()
		{
			Gizmos.color = Color.magenta;
			Gizmos.DrawWireSphere(transform.position, Radius);
		}

		public void PeriodicUpdate()
		{
			foreach (var collider in Physics.OverlapSphere(transform.position, Radius, LayersMasks.Character))
			{
				// grab any sim we find
				InteractionQueueComponent queueComponent = collider.GetComponent<InteractionQueueComponent>();
				// All four conditions must hold, so a sim that is running something, has queued
				// items or has not yet run autonomy is skipped. The pushed interaction receives
				// the sim's own object in both of its first two arguments.
				if (queueComponent != null && 
				    queueComponent.RunningInteraction == null && 
				    queueComponent.QueueCount() <= 0 && 
				    queueComponent.HasRunAutonomy)
				{
					InteractionPushed.Queue(new InteractionData(collider.gameObject, collider.gameObject, Interaction.InteractionPriority.AUTONOMY), true);
				}
			}
		}
	}
}
