/*
 * Inspector context-menu actions for testing: one adds a chosen amount to a chosen motive on this
 * object, and the other forces a profession level-up.
 */
using Assets.Scripts.Components.Motives;
using Assets.Scripts.Components.Professions;
using Assets.Scripts.Service;
using UnityEngine;
namespace Assets.Scripts.Components.DebugItems
{
	[DisallowMultipleComponent]
	public class DebugComponent : MonoBehaviour
	{
		public Motive MotiveToChange;

		public float MotiveValueToAdd;

		[ContextMenu("Change Motive")]
		public void ChangeMotive()
		{
			var motive = gameObject.GetComponent<MotiveComponent>();
			// An object without a MotiveComponent is left unchanged.
			if (motive != null)
			{
				motive.ModifyMotive(MotiveToChange, MotiveValueToAdd);
			}
		}

		[ContextMenu("Level Up")]
		public void ProfessionLevelUp()
		{
			var prof = gameObject.GetComponent<CharacterInstanceComponent>().Profession;
			if (prof != null)
			{
				prof.DebugForceLevelUp(false);
			}
		}
	}
}
