using UnityEngine;
using UnityEngine.EventSystems;
namespace Assets.Scripts.Service.Objectives.Definitions
{
	/// <summary>
	/// Objective that requires a player or AI character to enter a zone.
	/// </summary>
	[CreateAssetMenu(fileName = "NewObjective", menuName = "Catadel/Objective/EnterZone", order = 1)]
	public class EnterZoneObjective : ObjectiveAssetDefinition
	{
		public string ZoneName;
		
		public override bool IsMet(GameObject owner, BaseEventData eventData)
		{
			return EnterZoneTrigger.sZoneTriggers.ContainsKey(ZoneName) && EnterZoneTrigger.sZoneTriggers[ZoneName].HasBeenTriggered;
		}
	}
}
