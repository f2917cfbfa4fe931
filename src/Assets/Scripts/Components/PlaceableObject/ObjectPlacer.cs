/*
 * Runs one interactive placement: BeginPlacement spawns a see-through, tinted visualizer from the
 * ability or the catalog. Update or TryStartPlacementHere then snap it to the integer grid under
 * the mouse and recolor it by validity. FinalizePlacement spawns the real object at the
 * visualizer's pose, destroys the visualizer and reports the result to the ability. Validity comes
 * from CanPlaceAtLocation, which checks fog and tests the component's placement boxes against
 * colliders through IsBlockedBy. Subclasses built by CreatePlacer override these virtual steps and
 * share the protected visualizer, validity and click-start state, so BeginPlacement must run
 * before any method that touches the visualizer.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.Components.Abilities;
using Assets.Scripts.Components.Catalog;
using Assets.Scripts.Components.Headlines;
using Assets.Scripts.Service;
using Assets.Scripts.Service.Persistence;
using Assets.Scripts.UI.StateMachine;
using Assets.Scripts.UI.Widgets.Dialog;
using UnityEngine;
using UnityEngine.AI;

namespace Assets.Scripts.Components.PlaceableObject
{
	public class ObjectPlacer : InstructionDialog.InstructionProvider
	{
		/// <summary>
		/// Chooses which subclass CreatePlacer builds.
		/// </summary>
		public enum PlacerType
		{
			Object,
			Road,
			Stairs,
			Small_Decoration,
			StartingCamp,
			Building,
			Bridge
		}

		/// <summary>
		/// Optional supplier of the visualizer, the use check, the completion callback and the
		/// cost; every call to it in the placer first checks for null.
		/// </summary>
		public interface IPlaceAbility
		{
			bool CanBeUsed(GameObject user);

			void OnPlacementFinalize(GameObject user, GameObject finalizedObject);

			AbilityCostTuning GetCost();

			GameObject CreateVisualizer();
		}

		/// <summary>
		/// Set by BeginPlacement; while false, Update, TryStartPlacementHere and right-click
		/// rotation do nothing and IsCurrentPlacementValid reports true.
		/// </summary>
		protected bool mTryingToPlace;

		/// <summary>
		/// Result of the latest validity check, which FinalizePlacement requires before spawning
		/// anything.
		/// </summary>
		protected bool mValidPlacement;

		protected GameObject mVisualizer;

		protected IPlaceAbility mAbility;

		protected GameObject mPlacementRequester;

		/// <summary>
		/// Snapped grid position of the last valid press; it means something only while
		/// mHasClickPos is true.
		/// </summary>
		protected Vector3 mClickStartPos = Vector3.zero;

		protected int mLayerMask;

		protected bool mHasClickPos;

		/// <summary>
		/// Maps each original material to its transparent copy, and each copy to itself, so
		/// repeated swaps reuse one copy per material instead of copying a copy.
		/// </summary>
		private Dictionary<Material, Material> mMaterialReplacementsMap = new Dictionary<Material, Material>();

		/// <summary>
		/// Bit n allows navmesh area index n for modifier volumes, so a volume whose area bit is in
		/// this mask does not block placement.
		/// </summary>
		protected int mAllowedNavMeshMasks = Utils.NavMeshAreas.WalkableMask;


		public virtual bool ShowCliffVisuals => false;

		public virtual bool AllowUserRotation => true;

		/// <summary>
		/// True while no placement is running; otherwise the last computed validity.
		/// </summary>
		public bool IsCurrentPlacementValid
		{
			get
			{
				if (!mTryingToPlace)
				{
					return true;
				}
				return mValidPlacement;
			}
		}

		public PlaceableObjectComponent VisualizerPlaceableComponent { get; private set; }

		public CatalogInfo PlaceableCatalog { get; protected set; }

		public bool AddToEscStack => true;

		public virtual bool Cancellable => true;

		public ObjectPlacer(CatalogInfo catalog, IPlaceAbility ability, GameObject requester)
		{
			PlaceableCatalog = catalog;
			mAbility = ability;
			mPlacementRequester = requester;
			mLayerMask = Utils.LayersMasks.GameObject | Utils.LayersMasks.Building | Utils.LayersMasks.BuildingWallsDown;
		}

		/// <summary>
		/// Builds the subclass that matches the type; an unknown value logs an error and returns
		/// null, which callers must handle.
		/// </summary>
		public static ObjectPlacer CreatePlacer(PlacerType placerType, CatalogInfo placedItemCatalog, IPlaceAbility ability, GameObject user)
		{
			switch (placerType)
			{
			case PlacerType.Object:
				return new ObjectPlacer(placedItemCatalog, ability, user);
			case PlacerType.Road:
				return new RoadPlacer(placedItemCatalog, ability, user);
			case PlacerType.Stairs:
				return new StairsPlacer(placedItemCatalog, ability, user);
			case PlacerType.Small_Decoration:
				return new DecorationPlacer(placedItemCatalog, ability, user);
			case PlacerType.StartingCamp:
				return new StartingCampPlacer(placedItemCatalog, ability, user);
			case PlacerType.Building:
				return new BuildingPlacer(placedItemCatalog, ability, user);
			case PlacerType.Bridge:
				return new BridgePlacer(placedItemCatalog, ability, user);
			default:
				Debug.LogError("Unknown placer type " + placerType);
				return null;
			}
		}

		/// <summary>
		/// Inserts the localized catalog name into the localized place-instruction template.
		/// </summary>
		public virtual string GetTitle()
		{
			return Localization.LocalizeString(GlobalGameData.Tuning.PlaceInstruction, Localization.LocalizeString(PlaceableCatalog.Name));
		}

		public virtual string GetInstructions()
		{
			return Localization.LocalizeString(GlobalGameData.Tuning.BuildInstructionObjectPlacer);
		}

		/// <summary>
		/// The visualizer must carry a PlaceableObjectComponent, because its initial rotation and
		/// placement boxes are read from it.
		/// </summary>
		public virtual void BeginPlacement()
		{
			mValidPlacement = false;
			// An ability's own visualizer wins; with no ability, a fresh catalog object serves as
			// the preview.
			mVisualizer = ((mAbility != null) ? mAbility.CreateVisualizer() : PlaceableCatalog.CreateNewObject(null, Vector3.zero, Quaternion.identity));
			mVisualizer.AddComponent<NotPersistedComponent>();
			// Only the root object's layer changes; children keep their own layers.
			mVisualizer.layer = Utils.Layers.IgnoreRaycast;
			VisualizerPlaceableComponent = mVisualizer.GetComponent<PlaceableObjectComponent>();
			// Integer division turns the initial rotation into whole quarter turns: 270 gives 3,
			// while 45 gives 0 and is dropped.
			int multiplier = VisualizerPlaceableComponent.InitialRotation / 90;
			Rotate(multiplier);
			IPlacedObjectInstance component = mVisualizer.GetComponent<IPlacedObjectInstance>();
			if (component != null)
			{
				component.MakeVisualizer();
			}
			// The transparency swap skips sprite renderers, and the tint that follows colors only
			// sprite renderers, so the two steps do not overlap.
			ChangeMaterialToTransparent();
			// Starts in the invalid color until the first Update or click recomputes validity.
			SetMaterialColor(isValidPlacement: false);
			mTryingToPlace = true;
			HeadlineManagerComponent component2 = mVisualizer.GetComponent<HeadlineManagerComponent>();
			if (component2 != null && component2.SelectionDisplay != null)
			{
				component2.SelectionDisplay.ForceVisible(visible: true);
			}
		}

		/// <summary>
		/// Clears the reference after destroying, so a second call finds null and does nothing.
		/// </summary>
		public virtual void CancelPlacement()
		{
			if (mVisualizer != null)
			{
				Utils.DestroyObjectSafe(mVisualizer);
				mVisualizer = null;
			}
		}

		/// <summary>
		/// Forgets the press position so the next valid click starts a new gesture.
		/// </summary>
		protected virtual void ResetPlacer()
		{
			mClickStartPos = Vector3.zero;
			mHasClickPos = false;
		}

		/// <summary>
		/// Hook for the spawned object before the ability callbacks; the base only notifies an
		/// IPlacedObjectInstance.
		/// </summary>
		protected virtual void SetUpFinalizedObject(GameObject finalizedObject)
		{
			IPlacedObjectInstance component = finalizedObject.GetComponent<IPlacedObjectInstance>();
			if (component != null)
			{
				component.OnPlaced();
			}
		}

		/// <summary>
		/// Removes ground clutter under the visualizer's final pose before the real object is
		/// created.
		/// </summary>
		protected virtual void OnBeforeCreatePlacedObject()
		{
			VisualizerPlaceableComponent.RemoveGroundClutter(mVisualizer.transform.position, mVisualizer.transform.rotation);
		}

		/// <summary>
		/// Both rejection paths reset the click state and return null but keep the visualizer, so
		/// the user can try again. On success the order is: clear clutter, spawn at the
		/// visualizer's pose, set up the new object, destroy the visualizer, then notify the
		/// ability and store its cost as the refund on objects implementing
		/// IPlacedObjectWithRefund.
		/// </summary>
		public virtual GameObject FinalizePlacement()
		{
			if (!mValidPlacement)
			{
				ResetPlacer();
				return null;
			}
			// A valid spot is not enough; the ability must also accept the requester at the moment
			// of finalizing.
			if (mAbility != null && !mAbility.CanBeUsed(mPlacementRequester))
			{
				ResetPlacer();
				return null;
			}
			OnBeforeCreatePlacedObject();
			GameObject gameObject = PlaceableCatalog.CreateNewObject(null, mVisualizer.transform.position, mVisualizer.transform.rotation);
			SetUpFinalizedObject(gameObject);
			Utils.DestroyObjectSafe(mVisualizer);
			if (mAbility != null)
			{
				mAbility.OnPlacementFinalize(mPlacementRequester, gameObject);
				IPlacedObjectWithRefund component = gameObject.GetComponent<IPlacedObjectWithRefund>();
				if (component != null)
				{
					component.SetRefund(mAbility.GetCost());
				}
			}
			return gameObject;
		}

		/// <summary>
		/// Spawns the particle prefab as a child of the placed object, sized to the footprint, then
		/// plays the optional sound and a camera shake. Burst 0 must exist on the prefab.
		/// </summary>
		public virtual void PlayPlacementVisualsAndSound(GameObject finalizedObject, ParticleSystem particlesPrefab, AudioClip sound)
		{
			PlaceableObjectComponent visualizerPlaceableComponent = VisualizerPlaceableComponent;
			ParticleSystem particleSystem = UnityEngine.Object.Instantiate(particlesPrefab, finalizedObject.transform);
			ParticleSystem.ShapeModule shape = particleSystem.shape;
			Vector3 scale = shape.scale;
			// Footprint width and depth come from the visualizer's 2D bounding box.
			Vector3 size = visualizerPlaceableComponent.Get2DBoundingBox().size;
			scale.x = size.x;
			scale.z = size.z;
			shape.scale = scale;
			ParticleSystem.EmissionModule emission = particleSystem.emission;
			ParticleSystem.Burst burst = emission.GetBurst(0);
			ParticleSystem.MinMaxCurve count = burst.count;
			// Scales the burst by the footprint perimeter: a 3 by 2 footprint with a base count of
			// 5 gives (3 + 2) * 2 * 5 = 50 particles, fixed as both min and max.
			float burstCount = count.constant = (scale.x + scale.z) * 2f * count.constant;
			count.constantMax = burstCount;
			count.constantMin = burstCount;
			// Burst and MinMaxCurve are structs, so the changed copies must be written back
			// explicitly.
			burst.count = count;
			emission.SetBurst(0, burst);
			if (sound != null)
			{
				GlobalGameData.Instance.PlayUISound(sound);
			}
			Services.UI.RequestCameraShake(visualizerPlaceableComponent.CameraShake);
		}

		/// <summary>
		/// Tints only sprite renderers; reading material rather than sharedMaterial gives each
		/// renderer its own instance to color.
		/// </summary>
		protected virtual void SetMaterialColor(bool isValidPlacement)
		{
			Color color = (isValidPlacement ? GlobalGameData.Tuning.ValidPlacementColor : GlobalGameData.Tuning.InvalidPlacementColor);
			SpriteRenderer[] componentsInChildren = mVisualizer.GetComponentsInChildren<SpriteRenderer>();
			foreach (SpriteRenderer spriteRenderer in componentsInChildren)
			{
				spriteRenderer.material.color = color;
			}
		}

		/// <summary>
		/// Gives each non-sprite renderer cached transparent copies built from the BeingPlaced
		/// template, keeping each original's main texture; null slots stay null in the new array.
		/// </summary>
		protected void ChangeMaterialToTransparent()
		{
			Renderer[] componentsInChildren = mVisualizer.GetComponentsInChildren<Renderer>();
			foreach (Renderer renderer in componentsInChildren)
			{
				if (!(renderer is SpriteRenderer))
				{
					Material[] sharedMaterials = renderer.sharedMaterials;
					Material[] array = new Material[sharedMaterials.Length];
					for (int j = 0; j < sharedMaterials.Length; j++)
					{
						Material material = sharedMaterials[j];
						if (!(material == null))
						{
							if (!mMaterialReplacementsMap.TryGetValue(material, out var value))
							{
								value = new Material(GlobalGameData.Tuning.BeingPlaced);
								value.SetTexture("_BaseMap", material.mainTexture);
								value.SetColor("_BaseColor", GlobalGameData.Tuning.HalfTransparentColor);
								mMaterialReplacementsMap[material] = value;
								// Registering the copy as its own key makes a later pass over
								// already swapped renderers reuse the same copy.
								mMaterialReplacementsMap[value] = value;
							}
							array[j] = value;
						}
					}
					renderer.sharedMaterials = array;
				}
			}
		}

		/// <summary>
		/// Adds whole quarter turns to the yaw; a negative multiplier turns the other way.
		/// </summary>
		public void Rotate(int multiplier)
		{
			Vector3 eulerAngles = mVisualizer.transform.eulerAngles;
			eulerAngles.y += multiplier * 90;
			mVisualizer.transform.eulerAngles = eulerAngles;
		}

		/// <summary>
		/// Points the visualizer's local +z from the press toward the given position along the
		/// nearest axis. Returns false with no press or when the rounded distance is 0.
		/// </summary>
		protected bool TryChangeRotation(Vector3 clickStart, Vector3 roundedCurrentPos)
		{
			if (!mHasClickPos)
			{
				return false;
			}
			Vector3 vector = clickStart - roundedCurrentPos;
			Vector2 vector2 = new Vector2(vector.x, vector.z);
			if (Mathf.RoundToInt(vector2.magnitude) < 0.5)
			{
				return false;
			}
			// Angle in degrees of the vector from the current position back to the press, moved
			// into [-45, 315). Example: press (0,0,0) and current (3,0,0) give (-3,0), angle 180,
			// yaw 90, so local +z faces world +x. Exactly 45, 135 or 225 falls through to yaw 0.
			float angle = 57.29578f * Mathf.Atan2(vector2.y, vector2.x);
			if (angle < -45f)
			{
				angle += 360f;
			}
			if (angle < 45f)
			{
				mVisualizer.transform.rotation = Quaternion.Euler(0f, -90f, 0f);
			}
			else if (angle > 45f && angle < 135f)
			{
				mVisualizer.transform.rotation = Quaternion.Euler(0f, 180f, 0f);
			}
			else if (angle > 135f && angle < 225f)
			{
				mVisualizer.transform.rotation = Quaternion.Euler(0f, 90f, 0f);
			}
			else
			{
				mVisualizer.transform.rotation = Quaternion.Euler(0f, 0f, 0f);
			}
			return true;
		}

		/// <summary>
		/// Snaps the terrain point under the cursor to integer x, y and z; a miss within 100 units
		/// returns false with a zero position.
		/// </summary>
		public bool TryGetMousePosition(out Vector3 pos)
		{
			Ray ray = Services.UI.MainCamera.ScreenPointToRay(Input.mousePosition);
			RaycastHit hitInfo;
			if (!Physics.Raycast(ray, out hitInfo, 100f, Utils.LayersMasks.Terrain))
			{
				pos = Vector3.zero;
				return false;
			}
			Vector3 point = hitInfo.point;
			float roundedY = Mathf.RoundToInt(point.y);
			pos = new Vector3(Mathf.RoundToInt(point.x), roundedY, Mathf.RoundToInt(point.z));
			return true;
		}

		/// <summary>
		/// Moves the visualizer even to an invalid spot, so the preview follows the cursor and
		/// shows the invalid color.
		/// </summary>
		protected virtual bool TryPlaceVisualizerAtCurrentMouseLocation()
		{
			if (!TryGetMousePosition(out var pos))
			{
				return false;
			}
			mVisualizer.transform.position = pos;
			return CanPlaceAtLocation(pos, mVisualizer.transform.rotation);
		}

		/// <summary>
		/// Each valid press overwrites the start position; an invalid press keeps any earlier one.
		/// </summary>
		public virtual bool TryStartPlacementHere()
		{
			if (mTryingToPlace)
			{
				mValidPlacement = TryPlaceVisualizerAtCurrentMouseLocation();
				SetMaterialColor(mValidPlacement);
				if (mValidPlacement)
				{
					mClickStartPos = mVisualizer.transform.position;
					mHasClickPos = true;
				}
				return mValidPlacement;
			}
			return false;
		}

		public virtual void Update()
		{
			if (mTryingToPlace)
			{
				mValidPlacement = TryPlaceVisualizerAtCurrentMouseLocation();
				SetMaterialColor(mValidPlacement);
			}
		}

		public virtual void OnRightClickInteract()
		{
			if (mTryingToPlace)
			{
				Rotate(1);
			}
		}

		/// <summary>
		/// A collider blocks if it has an enabled NavMeshObstacle, if it or a child has an enabled
		/// NavMeshModifierVolume whose area bit is outside mAllowedNavMeshMasks, or if it has a
		/// NavMeshPrefabInstance. Example: area 3 tests bit 8 against the mask.
		/// </summary>
		protected virtual bool IsBlockedBy(Collider collided, Vector3 position)
		{
			NavMeshObstacle component = collided.GetComponent<NavMeshObstacle>();
			if (component != null && component.enabled)
			{
				Services.UI.SetDebugText(UIService.DebuggerMessageType.OBJECT_PLACEMENT, "Place Object Component intersects with " + collided.name);
				return true;
			}
			NavMeshModifierVolume componentInChildren = collided.GetComponentInChildren<NavMeshModifierVolume>();
			if (componentInChildren != null && componentInChildren.enabled && (1 << componentInChildren.area & mAllowedNavMeshMasks) == 0)
			{
				Services.UI.SetDebugText(UIService.DebuggerMessageType.OBJECT_PLACEMENT, "Place Object Component intersects with " + collided.name);
				return true;
			}
			if (collided.GetComponent<NavMeshPrefabInstance>() != null)
			{
				Services.UI.SetDebugText(UIService.DebuggerMessageType.OBJECT_PLACEMENT, "Place Object Component intersects with " + collided.name);
				return true;
			}
			Services.UI.SetDebugText(UIService.DebuggerMessageType.OBJECT_PLACEMENT, "Place Object Component intersects with but is not blocked by : " + collided.name);
			return false;
		}

		/// <summary>
		/// Rejects complete fog. Then rejects any collider on mLayerMask that overlaps any
		/// placement box; each box's local center is mapped through the position and rotation, and
		/// its size is halved for half extents. With no boxes, only fog can reject.
		/// </summary>
		protected virtual bool CanPlaceAtLocation(Vector3 pos, Quaternion rotation)
		{
			Matrix4x4 matrix4x = Matrix4x4.TRS(pos, rotation, Vector3.one);
			Services.UI.SetDebugText(UIService.DebuggerMessageType.OBJECT_PLACEMENT, "", false);
			if (Services.FogOfWar.IsInCompleteFog(pos))
			{
				Services.UI.SetDebugText(UIService.DebuggerMessageType.OBJECT_PLACEMENT, "In Complete Fog : " + pos);
				return false;
			}
			for (int i = 0; i < VisualizerPlaceableComponent.PlacementBlockers.Length; i++)
			{
				Vector3 vector = matrix4x.MultiplyPoint(VisualizerPlaceableComponent.PlacementBlockers[i].Center);
				Collider[] array = Physics.OverlapBox(vector, VisualizerPlaceableComponent.PlacementBlockers[i].Size / 2f, rotation, mLayerMask);
				Services.UI.SetDebugText(UIService.DebuggerMessageType.OBJECT_PLACEMENT, "Calculating overlap with center " + vector + "and size" + VisualizerPlaceableComponent.PlacementBlockers[i].Size + " and orientation " + rotation);
				for (int j = 0; j < array.Length; j++)
				{
					if (IsBlockedBy(array[j], pos))
					{
						return false;
					}
				}
			}
			Services.UI.SetDebugText(UIService.DebuggerMessageType.OBJECT_PLACEMENT, "Valid Placement!");
			return true;
		}

		/// <summary>
		/// Stops placing through the build state only when that is the current UI state; otherwise
		/// the click does nothing.
		/// </summary>
		public void OnCancelButtonClicked()
		{
			if (Services.UI.GetCurrentState() is InBuildState inBuildState)
			{
				inBuildState.StopPlacing(true);
			}
		}

		public virtual void OnDrawGizmos()
		{
		}
	}
}
