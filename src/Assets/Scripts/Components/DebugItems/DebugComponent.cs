using Assets.Scripts.Actions.Results;
using Assets.Scripts.Components.Motives;
using Assets.Scripts.Components.Professions;
using Assets.Scripts.Gameplay;
using Assets.Scripts.Gameplay.Interaction;
using Assets.Scripts.Gameplay.Objects.Items;
using Assets.Scripts.Interactions.Motives.Assets;
using Assets.Scripts.Service;
using Assets.Scripts.Service.FMOD;
using Assets.Scripts.Service.LevelManagement;
using Assets.Scripts.Service.Networking;
using Assets.Scripts.Service.ObjectManagement;
using Assets.Scripts.Tasks;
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
				prof.DebugForceLevelUp();
			}
		}
	}
}
