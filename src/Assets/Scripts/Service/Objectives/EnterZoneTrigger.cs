/*
 * Keeps a static lookup from zone name to each enabled trigger; when a collider of the required
 * faction enters, the zone is marked triggered and a delayed global event is raised, and
 * EnterZoneObjective reads that lookup.
 */
using Assets.Scripts.Service.Events;
using System.Collections.Generic;
using UnityEngine;
namespace Assets.Scripts.Service.Objectives
{
	public class EnterZoneTrigger : MonoBehaviour
	{
		public static Dictionary<string, EnterZoneTrigger> sZoneTriggers = new Dictionary<string, EnterZoneTrigger>();

		public string ZoneName;

		public FactionManager.FactionType RequiredFaction;

		public bool HasBeenTriggered { get; private set; }

		public GlobalEventType EventToTrigger = GlobalEventType.kZoneTriggered;

		private void OnEnable()
		{
			// Dictionary.Add throws if another enabled trigger already holds this ZoneName.
			sZoneTriggers.Add(ZoneName, this);
		}

		private void OnDisable()
		{
			// While the trigger is disabled its zone is missing from the lookup, so
			// EnterZoneObjective reports it unmet.
			sZoneTriggers.Remove(ZoneName);
		}

		private void OnTriggerEnter(Collider collider)
		{
			FactionManager.FactionType faction = Services.Factions.GetFaction(collider.gameObject);

			// An UNKNOWN RequiredFaction accepts any collider whose faction is known; otherwise
			// the faction must match exactly.
			if ((RequiredFaction == FactionManager.FactionType.UNKNOWN && faction != FactionManager.FactionType.UNKNOWN)
				|| (RequiredFaction != FactionManager.FactionType.UNKNOWN && RequiredFaction == faction))
			{
				HasBeenTriggered = true;
				Services.EventsManager.TriggerDelayedEvent(EventToTrigger);
			}
		}
	}
}
