using System;
using Assets.Scripts.Components.Buff;
using Assets.Scripts.Components.Catalog;
using Assets.Scripts.Components.Equipment;
using Assets.Scripts.Components.Stats;
using UnityEngine;
using Assets.Scripts.Service;
using Assets.Scripts.Service.Persistence;
using Assets.Scripts.Service.Events;
using System.Collections.Generic;
using Assets.Scripts.Components.Professions;

namespace Assets.Scripts.Components
{
/// <summary>
/// Source of truth for what a character wears. It keeps the equipped asset path per slot and the
/// stat modifiers each slot added. The renderer is optional and only mirrors this data.
/// </summary>
[DisallowMultipleComponent]
	public class EquipmentHolderComponent : MonoBehaviour, IPersistable, CharacterInstanceComponent.ICharacterInstanceListener
	{
		/// <summary>
		/// Only asset paths are saved. Stat modifiers and visuals are rebuilt from them in
		/// OnRestore.
		/// </summary>
		[PersistedField]
		private Dictionary<EquipmentSlot, string> mEquippedCatalogData = new Dictionary<EquipmentSlot, string>();
		
		private Dictionary<EquipmentSlot, List<StatModifier>> mStatModifications = new Dictionary<EquipmentSlot, List<StatModifier>>();

		private EquipmentRendererComponent mRenderer;

		private bool mIsRestoring = false;

		private void OnRestore()
		{
			// While restoring, EquipItem skips CanEquip, so saved items come back even if
			// profession, talent or priority rules would now refuse them.
			mIsRestoring = true;

			// The values are copied before Clear because EquipItem writes back into the same
			// dictionary. Paths that no longer resolve to equipment are dropped.
			var list = new List<string>((IEnumerable<string>)this.mEquippedCatalogData.Values);
			this.mEquippedCatalogData.Clear();
			foreach (var assetPath in list)
			{
				var catalog = CatalogService.GetCatalogFromPath(assetPath) as EquipmentCatalogInfo;
				if (catalog != null)
					this.EquipItem(catalog, out GameObject _);
			}

			mIsRestoring = false;
		}

		/// <summary>
		/// Profession and talent requirements apply only to PLAYER-faction characters. Everyone
		/// goes through the duplicate and priority checks below.
		/// </summary>
		public bool CanEquip(EquipmentCatalogInfo itemDef)
		{
			EquipmentComponent component = itemDef.CanonicalInstance.GetComponent<EquipmentComponent>();
			EquipmentSlot slot = component.Slot;

			CharacterDescriptionComponent descr = GetComponent<CharacterDescriptionComponent>();
			if (descr != null && descr.Faction == FactionManager.FactionType.PLAYER)
			{
				// If it's limited to certain professions, need to be of the right profession
				ProfessionComponent prof = GetComponent<ProfessionComponent>();
				if (component.RequiredProfession != ProfessionType.None)
				{
					if (prof == null || prof.CurrentProfessionType != component.RequiredProfession)
						return false;
				}

				// If it requires a talent, need to know that talent
				if (component.RequiredTalent != null)
				{
					if (prof == null || prof.GetTalentRank(component.RequiredTalent) <= 0)
						return false;
				}
			}

			// Accessories conflict by VisualSlot with any equipped item, not by dictionary key.
			// Other slots conflict only with the item under the same key.
			EquipmentCatalogInfo existingEquipment = null;
			// Special case for accessories, which are unlimited, but have specialized slots that only one can occupy
			if (slot == EquipmentSlot.ACCESSORY)
			{
				foreach( String eq in mEquippedCatalogData.Values )
				{
					EquipmentCatalogInfo testEquip = CatalogService.GetCatalogFromPath(eq) as EquipmentCatalogInfo;
					if (testEquip != null && testEquip.VisualSlot == itemDef.VisualSlot)
					{
						existingEquipment = testEquip;
						break;
					}
				}
			}
			else if (mEquippedCatalogData.TryGetValue(slot, out var item))
			{
				existingEquipment = CatalogService.GetCatalogFromPath(item) as EquipmentCatalogInfo;
			}
			
			// An item with priority 0 can always be replaced. Otherwise the new priority must be
			// strictly higher: existing 5 refuses 5 and accepts 6. The same asset path is always
			// refused.
			if (existingEquipment != null)
			{
				// If for some reason you're trying to equip an equal one, don't allow it (saves time)
				if (existingEquipment.AssetPath.Equals(itemDef.AssetPath))
					return false;

				// If the new item has a HIGHER priority value than the old, swap them out
				if (existingEquipment.EquipPriority != 0 && existingEquipment.EquipPriority >= itemDef.EquipPriority)
					return false;
			}

			return true;
		}

		public bool EquipItem(EquipmentCatalogInfo itemDef, out GameObject unEquippedItem)
		{
			// If this is valid equipment, cache it and apply its stats
			if (!mIsRestoring && !CanEquip(itemDef))
			{
				unEquippedItem = null;
				return false;
			}

			// At most one displaced object is returned. Unequip returns null when there is no
			// renderer or when the item was destroyed instead of dropped.
			EquipmentSlot slot = itemDef.Slot;

			// Check to see if we currently have anything in this slot, and unequip it
			unEquippedItem = Unequip(slot);
			// Also check for if a one or two handed weapon should be removed to free the hand
			if (unEquippedItem == null)
			{
				switch (slot)
				{
					case EquipmentSlot.MAIN_HAND:
						unEquippedItem = Unequip(EquipmentSlot.TWO_HANDED);
						break;

					case EquipmentSlot.OFF_HAND:
						unEquippedItem = Unequip(EquipmentSlot.TWO_HANDED);
						break;

					// A two-hander frees both hands. If both were held, only the main-hand object
					// is returned to the caller.
					case EquipmentSlot.TWO_HANDED:
						unEquippedItem = Unequip(EquipmentSlot.MAIN_HAND);
						GameObject btmp = Unequip(EquipmentSlot.OFF_HAND);
						if (unEquippedItem == null)
						{
							unEquippedItem = btmp;
						}
						else if (unEquippedItem != null && btmp != null)
						{
							Debug.LogError("Attempting to unequip both a mainhand and an offhand! We don't support dropping both");
						}
                        break;
				}
			}

			// The path is recorded before stats are applied. With no renderer attached the item
			// exists only as data until OnInstanceStart renders it.
			mEquippedCatalogData[slot] = itemDef.AssetPath;
			ApplyEquipStats(itemDef);
			if (mRenderer != null)
				mRenderer.RenderEquipment(itemDef);

			return true;
		}
		
		/// <summary>
		/// Hand slots count as occupied by a two-hander, and the two-handed slot counts as occupied
		/// by either hand.
		/// </summary>
		public bool IsEmptySlot(EquipmentSlot slot)
		{
			if (mEquippedCatalogData.ContainsKey(slot))
				return false;

			switch (slot)
			{
				case EquipmentSlot.MAIN_HAND:
					return !mEquippedCatalogData.ContainsKey(EquipmentSlot.TWO_HANDED);
				
				case EquipmentSlot.OFF_HAND:
					return !mEquippedCatalogData.ContainsKey(EquipmentSlot.TWO_HANDED);
				
				case EquipmentSlot.TWO_HANDED:
					return !mEquippedCatalogData.ContainsKey(EquipmentSlot.MAIN_HAND) && !mEquippedCatalogData.ContainsKey(EquipmentSlot.OFF_HAND);
			}
			
			return true;
		}
		
		public GameObject Unequip(EquipmentSlot slot)
		{
			// If this is not empty, unequip the instance
			if (mEquippedCatalogData.Remove(slot))
			{
				// Stats are removed whether or not a renderer exists. Only the renderer can
				// produce a dropped object.
				RemoveEquipStats(slot);

				if (mRenderer != null)
					return mRenderer.RemoveEquipmentRender(slot);
			}

			return null;
		}
		
		public void UnequipAll()
		{
			// The keys are copied first because Unequip removes entries while the loop runs.
			var list = new List<EquipmentSlot>((IEnumerable<EquipmentSlot>)this.mEquippedCatalogData.Keys);
			foreach (var slot in list)
				this.Unequip(slot);
		}
		
		/// <summary>
		/// During service shutdown nothing is unequipped, so no items are dropped or destroyed
		/// while the level is torn down.
		/// </summary>
		private void OnDestroy()
		{
			if (!Services.IsShuttingDown)
			{// Only unequip all if the monster is dying, not if we're destroying level stuff
				this.UnequipAll();
			}
		}
		
		public void ApplyEquipStats(EquipmentCatalogInfo itemDef)
		{
			StatisticComponent comp = GetComponent<StatisticComponent>();
			// Each slot holds at most one modifier list. A second apply for a slot that already
			// has one is ignored until RemoveEquipStats clears it. Items without stats record no
			// entry.
			if (!mStatModifications.ContainsKey(itemDef.Slot) && comp != null)
			{
				if (itemDef.AppliedStats != null && itemDef.AppliedStats.Length > 0)
				{
					List<StatModifier> mods = new List<StatModifier>();
					foreach (StatisticComponent.StatValuePair stat in itemDef.AppliedStats)
					{
						// Modifiers are tagged with the asset path and added as flat ADD of
						// BaseValue. Stats the owner lacks are skipped with a log.
						StatModifier mod = comp.CreateModifierNoApply(stat.Type, itemDef.AssetPath);
						if (mod != null)
						{
							mod.ModType = StatModifier.ModificationType.ADD;
							mod.ModifierValue = stat.BaseValue;
							mods.Add(mod);
						}
						else
							Debug.Log("Could not apply stat " + stat.Type.ToString() + " because owner " + name + " doesn't have that stat");
					}
					mStatModifications[itemDef.Slot] = mods; //Keep track of what mods we've added to the owner
					comp.ApplyModifiers();
				}
			}
		}
		
		private void RemoveEquipStats(EquipmentSlot slot)
		{
			if (this.mStatModifications.TryGetValue(slot, out List<StatModifier> itemMods))
			{
				foreach (StatModifier mod in itemMods)
					mod.RemoveFromOwner();

				// Totals are recalculated only after every modifier of the slot has been removed.
				GetComponent<StatisticComponent>().ApplyModifiers();
				mStatModifications.Remove(slot);
			}
		}

		/// <summary>
		/// When a visual instance starts, everything already recorded is drawn on it.
		/// RenderEquipment skips slots that are already drawn.
		/// </summary>
		public void OnInstanceStart(GameObject instancedObj)
        {
			mRenderer = instancedObj.GetComponent<EquipmentRendererComponent>();
			if (mRenderer!=null)
            {
				foreach (var assetPath in mEquippedCatalogData.Values)
				{
					var catalog = CatalogService.GetCatalogFromPath(assetPath) as EquipmentCatalogInfo;
					if (catalog != null)
						mRenderer.RenderEquipment(catalog);
				}
			}
        }

        public void OnInstanceStop()
        {
			// The equipped data is kept. Only the link to the stopped visual instance is dropped.
			mRenderer = null;
        }
    }
}
