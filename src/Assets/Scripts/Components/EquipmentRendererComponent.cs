/*
 * Creates and positions the visible copies of a character's equipment, one per slot, and
 * separately tracks pooled props held in the hands. RenderEquipment instantiates an item from its
 * catalog entry and disables its interaction. ApplyEquipVisuals then parents the item to the
 * matching bone or binds an outfit to the character's skeleton, adds the item's buffs and raises a
 * delayed equipment-changed event. RemoveEquipmentRender reverses this: it removes the buffs, then
 * drops the instance at a nearby routable position or destroys it, and returns only a dropped
 * object. Callers must clear a slot before rendering into it, because an occupied slot is skipped.
 */
using System.Collections.Generic;
using Assets.Scripts.Components.Buff;
using Assets.Scripts.Components.Equipment;
using UnityEngine;
using Assets.Scripts.Service;
using Assets.Scripts.Service.Events;
using Assets.Scripts.Service.Persistence;
using Assets.Scripts.Components.Catalog;
using HighlightPlus;

namespace Assets.Scripts.Components
{
[DisallowMultipleComponent]
	public class EquipmentRendererComponent : MonoBehaviour
	{
		public SkinnedMeshRenderer OutfitRenderer;

		public Transform MainHandSlot;

		public Transform OffHandSlot;

		public Transform HelmSlot;

		public Transform NeckSlot;

		public Transform BackSlot;

		public Transform CarryBone;

		public Transform BodyRootBones;

		public Vector3 CarryOffset = Vector3.zero;

		/// <summary>
		/// Entries are read through Get() and every lookup handles a null result.
		/// </summary>
		private Dictionary<EquipmentSlot, GameObjectRef> mEquippedInstances = new Dictionary<EquipmentSlot, GameObjectRef>();

		/// <summary>
		/// Props come from the object pool and are returned to it by the Clear methods, not
		/// destroyed here.
		/// </summary>
		private Dictionary<EquipmentSlot, GameObject> mProps = new Dictionary<EquipmentSlot, GameObject>();

		private VariableBodyPartsComponent mPartsComp;

		private void Awake()
		{
			// The body parts component is only used to find the Head renderer for helmets.
			CharacterInstanceComponent cic = GetComponent<CharacterInstanceComponent>();
			if (cic != null)
				mPartsComp = cic.GetVariableBodyParts();
		}

		private void OnDisable()
		{

		}

		public bool IsEquipped(EquipmentCatalogInfo catalog)
		{
			if (!mEquippedInstances.TryGetValue(catalog.Slot, out var gameObjectRef))
				return false;
			var go = gameObjectRef.Get();
			if (go == null)
				return false;
			// A filled slot is not enough; the live instance must resolve back to this exact
			// catalog entry.
			return Services.Catalog.GetCatalog(go) == catalog;
		}

		public void RenderEquipment(EquipmentCatalogInfo catalog)
		{
			// If something is already in this slot, don't add to it (EquipmentHolder should have removed it first)
			if (mEquippedInstances.ContainsKey(catalog.Slot))
				return;

			GameObject inst = catalog.CreateNewObject(true);
			inst.AddComponent<NotPersistedComponent>(); // The renderer isn't the source of any of this data so don't save, it will be instantiated from catalog on load
            
			// Registered before ApplyEquipVisuals so that UpdateWeaponVisibility, which looks up
			// slots through GetEquippedInSlot, already sees the new hand item.
			mEquippedInstances[catalog.Slot] = new GameObjectRef(inst);

			// prevent any interactibles we've equipped from being interacted with, they are just cosmetics on the character
			InteractionProviderComponent ipc = inst.GetComponent<InteractionProviderComponent>();
			if (ipc != null)
				ipc.enabled = false;

			ApplyEquipVisuals(inst);
		}

		public GameObject RemoveEquipmentRender(EquipmentSlot slot)
		{
			GameObject removeInst = GetEquippedInSlot(slot);

			if (removeInst != null)
			{
				EquipmentComponent unequip = removeInst.GetComponent<EquipmentComponent>();
				// Read now, while the instance is sure to exist, for the thumbnail check at the
				// end.
				EquipmentVisualSlot unequipVisual = unequip.VisualSlot;
				// The key removed is the instance's own Slot, so a two-hander found through a
				// MAIN_HAND or OFF_HAND request is removed under TWO_HANDED.
				mEquippedInstances.Remove(unequip.Slot);

				// Remove the buffs cached, cause we're not equipping anymore
				if (unequip.AddedBuffs != null)
				{
					// Reverses the AddBuff calls made in ApplyEquipVisuals.
					BuffComponent buffs = GetComponent<BuffComponent>();
					foreach (BuffAssetDefinition buff in unequip.AddedBuffs)
						buffs.RemoveBuff(buff);
				}

				if (unequip.DropIfUnequipped)
				{
					// Check if somewhere near there is a valid spot to set this item down, instead of just destroying it
					if (TerrainService.GetClosestRoutablePosition(transform.position, 50, out Vector3 unequipPos))
					{
						// Moves the item from the character to the default persistence parent
						// (searched within 50 units) and turns interaction back on, so it becomes
						// a world object again.
						removeInst.transform.parent = Services.Persistence.GetDefaultPersistenceParent(removeInst);
						removeInst.transform.position = unequipPos;
						removeInst.transform.rotation = Quaternion.identity;
						InteractionProviderComponent ipc = removeInst.GetComponent<InteractionProviderComponent>();
						if (ipc != null)
							ipc.enabled = true;
					}
					else
					{//if there wasn't a valid spot to put this object, destroy it
						Utils.DestroyObjectSafe(removeInst);
						removeInst = null;
					}
				}
				else
				{// Just destroy it cause they don't drop
					Utils.DestroyObjectSafe(removeInst);
					removeInst = null;
				}

				// Body, Head and Neck items change the character's look, so generated thumbnails
				// are refreshed; hand and back items are not checked here.
				if (unequipVisual == EquipmentVisualSlot.Body)
				{
					CharacterInstanceComponent cic = GetComponent<CharacterInstanceComponent>();
					cic.Description.RefreshThumbnailsIfGenerated();
				}
				else if (unequipVisual == EquipmentVisualSlot.Head)
				{
					CharacterInstanceComponent cic = GetComponent<CharacterInstanceComponent>();
					cic.Description.RefreshThumbnailsIfGenerated();
				}
				else if (unequipVisual == EquipmentVisualSlot.Neck)
				{
					CharacterInstanceComponent cic = GetComponent<CharacterInstanceComponent>();
					cic.Description.RefreshThumbnailsIfGenerated();
				}
				
				// Null whenever the instance was destroyed, so callers only receive an object that
				// is still in the world.
				return removeInst;
			}

			return null;
		}

		public bool CanVisuallyEquipInSlot(EquipmentVisualSlot slot)
		{
			// Instances whose reference resolves to null are ignored; any live item already using
			// the visual slot blocks it.
			foreach (GameObjectRef gameObjectRef in mEquippedInstances.Values)
			{
				GameObject go = gameObjectRef.Get();
				if (go != null && go.GetComponent<EquipmentComponent>().VisualSlot == slot)
					return false;
			}

			return true;
		}

		public GameObject GetEquippedInSlot(EquipmentSlot slot)
		{
			// Special behavior for two handers
			switch (slot)
			{
				// A hand request falls back to the two-handed slot, e.g. asking for OFF_HAND while
				// only a two-hander is held returns the two-hander.
				case EquipmentSlot.MAIN_HAND:
					if (mEquippedInstances.ContainsKey(EquipmentSlot.MAIN_HAND))
						return mEquippedInstances[EquipmentSlot.MAIN_HAND].Get();
					if (mEquippedInstances.ContainsKey(EquipmentSlot.TWO_HANDED))
						return mEquippedInstances[EquipmentSlot.TWO_HANDED].Get();
					break;
				case EquipmentSlot.OFF_HAND:
					if (mEquippedInstances.ContainsKey(EquipmentSlot.OFF_HAND))
						return mEquippedInstances[EquipmentSlot.OFF_HAND].Get();
					if (mEquippedInstances.ContainsKey(EquipmentSlot.TWO_HANDED))
						return mEquippedInstances[EquipmentSlot.TWO_HANDED].Get();
					break;
			}

			// Every other slot, TWO_HANDED included, is a direct lookup.
			if (mEquippedInstances.TryGetValue(slot, out GameObjectRef go))
				return go.Get();

			return null;
		}

		public void UpdateAllEquipmentVisuals()
		{
			// A disabled renderer skips reapplying visuals.
			if (!enabled)
				return;

			foreach (GameObjectRef gameObjectRef in mEquippedInstances.Values)
			{
				GameObject go = gameObjectRef.Get();
				if (go != null)
					ApplyEquipVisuals(go);
			}
		}

		private void ApplyEquipVisuals(GameObject instance)
		{
			// Default parent is the character root; the slot cases below override it, and cases
			// that break early leave it here.
			instance.transform.parent = transform;

			EquipmentComponent unequip = instance.GetComponent<EquipmentComponent>();
			// This flag controls only the highlight and thumbnail refresh at the end; AddedBuffs
			// are applied for every visual slot.
			bool addBuffs = false;
			switch (unequip.VisualSlot)
			{
				case EquipmentVisualSlot.Body:
					if (BodyRootBones != null)
					{
						SkinnedMeshRenderer renderer = instance.GetComponentInChildren<SkinnedMeshRenderer>();
						// Binding needs equal bone counts. Each outfit bone is matched by name
						// under BodyRootBones, and on a mismatch the instance stays unbound under
						// the root.
						if (renderer != null && renderer.bones.Length == OutfitRenderer.bones.Length)
						{
							Transform[] transforms = new Transform[OutfitRenderer.bones.Length];
							for (int i = 0; i < renderer.bones.Length; i++)
								transforms[i] = Utils.FindChildRecursive(BodyRootBones, renderer.bones[i].name);

							renderer.bones = transforms;
							renderer.rootBone = BodyRootBones;
							// Move outfit to root so only the outfit renderer is used, otherwise multiples will render and hide character body
							instance.transform.parent = OutfitRenderer.transform.parent;
							addBuffs = true;
						}
					}
					else
						Debug.Log("Cannot apply body visuals from " + instance.name + " because no BodyRootBones are tuned in EquipmentRendererComponent of " + ((this.gameObject != null) ? this.gameObject.ToString() : null), this.gameObject);
					break;

				case EquipmentVisualSlot.Head:
					// Without a HelmSlot the helmet stays under the root and the refresh is
					// skipped.
					if (!(HelmSlot != null))
						break;
					instance.transform.parent = HelmSlot;
					instance.transform.localScale = Vector3.one;
					instance.transform.localPosition = unequip.EquippedPosOffset;
					instance.transform.localEulerAngles = unequip.EquippedRotationOffset;
					if (mPartsComp != null)
					{
						SkinnedMeshRenderer headRenderer = mPartsComp.GetPartRendererByName("Head");
						// Passes the character's Head part renderer so the equipment can copy its
						// blends onto the instance.
						unequip.CopyBlends(headRenderer, instance);
					}
					addBuffs = true;
					break;
				case EquipmentVisualSlot.Neck:
					if (!(NeckSlot != null))
						break;
					instance.transform.parent = NeckSlot;
					instance.transform.localScale = Vector3.one;
					instance.transform.localPosition = unequip.EquippedPosOffset;
					instance.transform.localEulerAngles = unequip.EquippedRotationOffset;
					addBuffs = true;
					break;

				case EquipmentVisualSlot.RightHand:
					instance.transform.parent = MainHandSlot;
					instance.transform.localScale = Vector3.one;
					instance.transform.localPosition = unequip.EquippedPosOffset;
					instance.transform.localEulerAngles = unequip.EquippedRotationOffset;

					// Hand items are shown or hidden by profession and posture right after they
					// are placed.
					UpdateWeaponVisibility();
					break;

				case EquipmentVisualSlot.LeftHand:
					instance.transform.parent = OffHandSlot;
					instance.transform.localScale = Vector3.one;
					instance.transform.localPosition = unequip.EquippedPosOffset;
					instance.transform.localEulerAngles = unequip.EquippedRotationOffset;

					UpdateWeaponVisibility();
					break;
				case EquipmentVisualSlot.Back:
					instance.transform.parent = BackSlot;
					instance.transform.localScale = Vector3.one;
					instance.transform.localPosition = unequip.EquippedPosOffset;
					instance.transform.localEulerAngles = unequip.EquippedRotationOffset;
					addBuffs = true;
					break;
				case EquipmentVisualSlot.None:
					break;

				default:
					Debug.LogError(instance + " has Unsupported equipment visual slot: " + unequip.VisualSlot, instance);
					break;
			}

			// Every call adds these buffs, including the reapplication in
			// UpdateAllEquipmentVisuals.
			if (unequip.AddedBuffs != null)
			{
				BuffComponent buffComp = GetComponent<BuffComponent>();
				foreach (BuffAssetDefinition buff in unequip.AddedBuffs)
					buffComp.AddBuff(buff);
			}

			if (addBuffs)
			{
				HighlightEffect highlight = GetComponent<HighlightEffect>();
				if (highlight != null)
					highlight.Refresh();
				GetComponent<CharacterInstanceComponent>().Description.RefreshThumbnailsIfGenerated();
			}

			// Raised for every applied visual and keyed by this character's instance ID.
			Services.EventsManager.TriggerDelayedEvent(GlobalEventType.kEquipmentChanged, gameObject.GetInstanceID());
		}

		public void UpdateWeaponVisibility()
		{
			// Hidden by default. Hand items show only when the profession tuning allows it, and
			// then only if there is no current posture or that posture permits it.
			bool show = false;
			ProfessionComponent prof = GetComponent<CharacterInstanceComponent>().Profession;
			if (prof != null && prof.CurrentProfessionTuning.AlwaysDisplayHandEquipment)
			{
				PostureComponent post = GetComponent<PostureComponent>();
				// Visual state components override verb state components (special cases like archery, kneeling, etc)
				if (post != null && post.CurrentPosture != null)
				{
					show = post.CurrentPosture.ShowMainHandOffHand();
				}
				else
					show = true;
			}

			// Both hand slots are set, and each falls back to a two-hander, so a two-handed weapon
			// gets the same visibility.
			SetMainHandVisibility(show);
		}

		private void SetEquipmentSlotVisibility(EquipmentSlot slot, bool isVisible)
		{
			GameObject go = GetEquippedInSlot(slot);
			if (go != null)
				go.SetActive(isVisible);
		}
		
		public void SetMainHandVisibility(bool isVisible)
		{
			// Special behavior for two handed weapons that are configured to be in the two slots
			SetEquipmentSlotVisibility(EquipmentSlot.MAIN_HAND, isVisible);
			SetEquipmentSlotVisibility(EquipmentSlot.OFF_HAND, isVisible);
		}

		public GameObject CreatePropInSlot(EquipmentSlot slot, GameObject canonical)
		{
			// Pooled, so the Clear methods hand it back instead of destroying it.
			GameObject prop = Services.ObjectManager.GetOrCreatePropFromPool(canonical);

			switch (slot)
			{
				case EquipmentSlot.MAIN_HAND:
				case EquipmentSlot.TWO_HANDED:
					// Two-handed props attach to the main hand; any other slot keeps the parent
					// the pool gave.
					prop.transform.parent = MainHandSlot;
					break;
				case EquipmentSlot.OFF_HAND:
					prop.transform.parent = OffHandSlot;
					break;
			}
	
			EquipmentComponent comp = prop.GetComponent<EquipmentComponent>();
			if (comp != null)
			{
				prop.transform.localScale = Vector3.one;
				prop.transform.localPosition = comp.EquippedPosOffset;
				prop.transform.localEulerAngles = comp.EquippedRotationOffset;
			}
			else
			{
				// Without an EquipmentComponent, the canonical object's local placement is copied
				// instead.
				prop.transform.localPosition = canonical.transform.localPosition;
				prop.transform.localRotation = canonical.transform.localRotation;
			}

			prop.hideFlags |= HideFlags.DontSaveInEditor; // So we don't accidentally save this in maps
			// Returns any earlier prop in the slot to the pool before the new one replaces it.
			ClearPropInSlot(slot);
			mProps[slot] = prop;
			return prop;
		}
		
		public void ClearPropInSlot(EquipmentSlot slot)
		{
			if (mProps.ContainsKey(slot))
			{
				GameObject prop = mProps[slot];
				Services.ObjectManager.ReturnObjectToPool(prop);
				mProps.Remove(slot);
			}
		}
		
		public void ClearAllProps()
		{
			foreach(GameObject prop in mProps.Values)
				Services.ObjectManager.ReturnObjectToPool(prop);
			// Cleared after the loop, because removing entries while enumerating Values would
			// throw.
			mProps.Clear();
		}
		
		public static WeaponComponent GetWeapon(GameObject actor)
		{
			EquipmentRendererComponent ren = actor.GetComponent<EquipmentRendererComponent>();
			if (ren != null)
			{
				// MAIN_HAND falls back to TWO_HANDED, so a two-handed weapon is returned too; null
				// if there is no renderer, no item, or no WeaponComponent.
				GameObject weapon = ren.GetEquippedInSlot(EquipmentSlot.MAIN_HAND);
				if (weapon != null)
					return weapon.GetComponent<WeaponComponent>();
			}

			return null;
		}
	}
}
