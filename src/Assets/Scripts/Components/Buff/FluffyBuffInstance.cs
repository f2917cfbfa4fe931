/*
 * Implements a buff that switches the actor's fur blend-shape preset to furry on add and on
 * restore, and back to short on removal. After each switch it asks the equipment renderer to
 * update all equipment visuals.
 */
namespace Assets.Scripts.Components.Buff
{
	using Assets.Scripts.Components.Character;
	using Assets.Scripts.Service;
	using Assets.Scripts.Service.Persistence;
	using UnityEngine;

	[PersistedClass]
	public class FluffyBuffInstance : BuffInstance
	{
		public override void OnAdd()
		{
			base.OnAdd();
			SetFurLength("kFurFurry");
		}

		public override void OnRestore()
		{
			base.OnRestore();
			SetFurLength("kFurFurry");
		}

		public override void OnRemove()
		{
			// The short-fur reset is skipped while services report that they are shutting down.
			if(!Services.IsShuttingDown)
			{
				SetFurLength("kFurShort");
			}
			base.OnRemove();
		}

		/// <summary>
		/// Does nothing without a character component. The body-parts step and the equipment step
		/// are each skipped when their own component is missing.
		/// </summary>
		private void SetFurLength(string furLengthPreset)
		{
			GameObject actor = Actor;
			CharacterInstanceComponent charComp = actor.GetComponent<CharacterInstanceComponent>();
			if(charComp != null)
			{
				VariableBodyPartsComponent charBodyParts = charComp.GetVariableBodyParts();
				if(charBodyParts != null)
				{
					charBodyParts.SelectBlendShapePreset("Fur", furLengthPreset);
				}
				EquipmentRendererComponent equipmentRendererComponent = actor.GetComponent<EquipmentRendererComponent>();
				if(equipmentRendererComponent != null)
				{
					equipmentRendererComponent.UpdateAllEquipmentVisuals();
				}
			}
		}
	}
}
