/*
 * Describes an equippable item: the stats and buffs it applies, its slot, a replacement priority,
 * an equipped transform offset, and profession or talent requirements. UpdateEquippedTransform
 * stores the item's current local pose as the offsets. CopyBlends copies named blend-shape weights
 * from a character's mesh onto an instance's mesh.
 */
using System;
using UnityEngine;
using Random = UnityEngine.Random;
using Assets.Scripts.Service;
using Assets.Scripts.Components.Professions;
using Assets.Scripts.Components.Buff;

namespace Assets.Scripts.Components.Equipment
{
	/// <summary>
	/// Different located slots where something can be equipped to
	/// </summary>
	public class EquipmentComponent : MonoBehaviour
	{
		public StatisticComponent.StatValuePair[] AppliedStats;
		public BuffAssetDefinition[] AddedBuffs;
		public EquipmentSlot Slot;
		public EquipmentVisualSlot VisualSlot;
		[Header("0 = can always replace with something else, 100 = don't replace with regular things (like profession hats, etc)")]
		public int EquipOverridePriority;
		public bool DropIfUnequipped;
		public Vector3 EquippedPosOffset;
		public Vector3 EquippedRotationOffset;
		public string[] CopiedBlendsFromCharacter;
		public string[] ModelBlendNames;

		[ContextMenu("Update Equipped Transform")]
		public void UpdateEquippedTransform()
		{
			// Run from the context menu, this copies the current localPosition and
			// localEulerAngles into the offsets.
			EquippedPosOffset = transform.localPosition;
			EquippedRotationOffset = transform.localEulerAngles;
		}

		public void CopyBlends(SkinnedMeshRenderer characterMesh, GameObject instance)
		{
			if (CopiedBlendsFromCharacter == null || CopiedBlendsFromCharacter.Length == 0)
			{
				return;
			}
			SkinnedMeshRenderer instanceMesh = instance.GetComponent<SkinnedMeshRenderer>();

			if (instanceMesh == null || characterMesh == null)
			{
				return;
			}
			// CopiedBlendsFromCharacter and ModelBlendNames are parallel arrays. Entry i of the
			// first names the character's blend shape, and entry i of the second names the
			// instance's target, so ModelBlendNames needs at least as many entries.
			for (int i = 0; i < CopiedBlendsFromCharacter.Length; i++)
			{
				string copyBlendName = CopiedBlendsFromCharacter[i];

				int currentMeshIndex = characterMesh.sharedMesh.GetBlendShapeIndex(copyBlendName);
				// GetBlendShapeIndex returns -1 for a name the mesh lacks, and that pair is then
				// skipped on either side.
				if (currentMeshIndex >= 0)
				{
					float copiedWeight = characterMesh.GetBlendShapeWeight(currentMeshIndex);

					int modelBlendIndex = instanceMesh.sharedMesh.GetBlendShapeIndex(ModelBlendNames[i]);
					if (modelBlendIndex >= 0)
						instanceMesh.SetBlendShapeWeight(modelBlendIndex, copiedWeight);
				}

			}
		}

		//Requirements
		[Header("Requirements")]
		public ProfessionType RequiredProfession;
		public TalentDefinition RequiredTalent;
		public UnityEngine.Localization.LocalizedString TalentFailString;
	}
}
