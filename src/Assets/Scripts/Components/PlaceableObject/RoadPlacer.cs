/*
 * Places a road by dragging: the first valid press fixes the start, and each Update anchors the
 * visualizer there, turns its local +z toward the cursor along the nearest axis and stretches it
 * by the rounded drag distance. To be valid, the cursor must be at the start's snapped height, the
 * lengthened placement boxes must be free of blocking colliders, and every grid cell under the
 * visualizer's box collider must be buildable. The spawned road takes its length from the
 * visualizer. BeginPlacement must run first, because ResetPlacer uses the length component that
 * BeginPlacement fetches.
 */
using System;
using Assets.Scripts.Components.Catalog;
using Assets.Scripts.Service;
using UnityEngine;
using UnityEngine.AI;

namespace Assets.Scripts.Components.PlaceableObject
{
	public class RoadPlacer : ObjectPlacer
	{
		protected IVariableLengthPlacedObject mVariableLengthComp;

		/// <summary>
		/// Upper bound, in grid units, on the dragged length.
		/// </summary>
		protected virtual int MaxLength => 200;

		public RoadPlacer(CatalogInfo placeableCatalog, IPlaceAbility ability, GameObject requester)
			: base(placeableCatalog, ability, requester)
		{
		}

		public override string GetInstructions()
		{
			return Localization.LocalizeString(GlobalGameData.Tuning.BuildInstructionRoad);
		}

		/// <summary>
		/// The length component is fetched before ResetPlacer, which dereferences it.
		/// </summary>
		public override void BeginPlacement()
		{
			base.BeginPlacement();
			mVariableLengthComp = mVisualizer.GetComponent<IVariableLengthPlacedObject>();
			ResetPlacer();
		}

		/// <summary>
		/// Unlike the base, only the first valid press is kept, so later clicks during a drag do
		/// not move the start.
		/// </summary>
		public override bool TryStartPlacementHere()
		{
			if (mTryingToPlace)
			{
				mValidPlacement = TryPlaceVisualizerAtCurrentMouseLocation();
				if (mValidPlacement && !mHasClickPos)
				{
					mClickStartPos = mVisualizer.transform.position;
					mHasClickPos = true;
				}
				SetMaterialColor(mValidPlacement);
				return mValidPlacement;
			}
			return false;
		}

		/// <summary>
		/// Returns the preview to its reset length and runs the material swap again.
		/// </summary>
		protected override void ResetPlacer()
		{
			base.ResetPlacer();
			mVariableLengthComp.ResetLength();
			ChangeMaterialToTransparent();
		}

		/// <summary>
		/// The length is set before the base's OnPlaced call, and the component's own
		/// FinalizePlacement runs last.
		/// </summary>
		protected override void SetUpFinalizedObject(GameObject finalizedObject)
		{
			float length = mVariableLengthComp.GetLength();
			IVariableLengthPlacedObject component = finalizedObject.GetComponent<IVariableLengthPlacedObject>();
			component.SetLength(length);
			base.SetUpFinalizedObject(finalizedObject);
			component.FinalizePlacement();
		}

		/// <summary>
		/// There is no fog check here. Each box is stretched along local +z by the current length,
		/// and its center is shifted by half that length so it covers the original box plus the
		/// road: size z 1 at center 0 with length 4 becomes size 5 centered at 2, spanning -0.5 to
		/// 4.5.
		/// </summary>
		protected override bool CanPlaceAtLocation(Vector3 pos, Quaternion rotation)
		{
			Matrix4x4 matrix4x = Matrix4x4.TRS(pos, rotation, Vector3.one);
			Services.UI.SetDebugText(UIService.DebuggerMessageType.OBJECT_PLACEMENT, "", false);
			float length = mVariableLengthComp.GetLength();
			foreach (PlaceableObjectComponent.PlacementBox placementBlocker in VisualizerPlaceableComponent.PlacementBlockers)
			{
				Vector3 size = placementBlocker.Size;
				size.z += length;
				Vector3 center = placementBlocker.Center;
				center.z += length / 2f;
				Vector3 vector = matrix4x.MultiplyPoint(center);
				Collider[] array = Physics.OverlapBox(vector, size / 2f, rotation, mLayerMask);
				for (int i = 0; i < array.Length; i++)
				{
					if (IsBlockedBy(array[i], pos))
					{
						Services.UI.SetDebugText(UIService.DebuggerMessageType.OBJECT_PLACEMENT, "Blocked by collider " + array[i] + " at " + pos);
						return false;
					}
				}
			}
			// Without a BoxCollider on the visualizer, only the box-overlap test applies.
			BoxCollider component = mVisualizer.GetComponent<BoxCollider>();
			if (component != null)
			{
				Vector3 min = component.bounds.min;
				Vector3 max = component.bounds.max;
				float yPos = mVisualizer.transform.position.y;
				int minX = Mathf.RoundToInt(min.x);
				int maxX = Mathf.RoundToInt(max.x);
				// Puts the rounded ends in order; when both round to the same integer, the range
				// widens to one cell so at least one cell is tested. Example: bounds from 0.4 to
				// 3.6 test cells 0 to 3.
				if (minX > maxX)
				{
					int swapX = minX;
					minX = maxX;
					maxX = swapX;
				}
				else if (minX == maxX)
				{
					maxX = minX + 1;
				}
				int minZ = Mathf.RoundToInt(min.z);
				int maxZ = Mathf.RoundToInt(max.z);
				if (minZ > maxZ)
				{
					int swapZ = minZ;
					minZ = maxZ;
					maxZ = swapZ;
				}
				else if (minZ == maxZ)
				{
					maxZ = minZ + 1;
				}
				// Each cell is sampled at the visualizer's height, and its navmesh area bit must
				// be in BuildableMask.
				for (int j = minX; j < maxX; j++)
				{
					for (int k = minZ; k < maxZ; k++)
					{
						Vector3 vector2 = new Vector3(j, yPos, k);
						int navMeshAreaTypeAtPos = TerrainService.GetNavMeshAreaTypeAtPos(vector2);
						if (((1 << navMeshAreaTypeAtPos) & Utils.NavMeshAreas.BuildableMask) == 0)
						{
							Services.UI.SetDebugText(UIService.DebuggerMessageType.OBJECT_PLACEMENT, "Contains " + vector2 + " in nonbuildable area " + navMeshAreaTypeAtPos);
							return false;
						}
					}
				}
			}
			Services.UI.SetDebugText(UIService.DebuggerMessageType.OBJECT_PLACEMENT, "Valid Placement with initial " + pos);
			return true;
		}

		/// <summary>
		/// A raycast miss, or a drag that rounds to zero distance, leaves valid false, so the
		/// preview shows as invalid.
		/// </summary>
		public override void Update()
		{
			if (!mTryingToPlace)
			{
				return;
			}
			bool valid = false;
			Ray ray = Services.UI.MainCamera.ScreenPointToRay(Input.mousePosition);
			RaycastHit hitInfo;
			if (Physics.Raycast(ray, out hitInfo, 100f, Utils.LayersMasks.Terrain))
			{
				Vector3 point = hitInfo.point;
				float roundedY = Mathf.RoundToInt(point.y);
				Vector3 vector = new Vector3(Mathf.RoundToInt(point.x), roundedY, Mathf.RoundToInt(point.z));
				// Before the first press, the preview just follows the cursor as in the base.
				if (mHasClickPos)
				{
					mVisualizer.transform.position = mClickStartPos;
					Vector3 vector2 = mClickStartPos - vector;
					Vector2 vector3 = new Vector2(vector2.x, vector2.z);
					// Example: start (10,2,5) with cursor (10,2,9) gives (0,-4), distance 4, and
					// angle -90 moved to 270, so yaw is 0 and a 4-unit road runs along +z. Cursor
					// (14,2,5) gives angle 180 and yaw 90, so the road runs along +x.
					int distance = Mathf.RoundToInt(vector3.magnitude);
					if (distance > 0.5)
					{
						int length = Mathf.Clamp(distance, 1, MaxLength);
						float angle = 57.29578f * Mathf.Atan2(vector3.y, vector3.x);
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
						mVariableLengthComp.SetLength(length);
						// Runs the swap again after SetLength; the cached map leaves already
						// swapped materials as they are.
						ChangeMaterialToTransparent();
						// Dragging onto a different snapped height is rejected.
						if (!Mathf.Approximately(mClickStartPos.y, roundedY))
						{
							Services.UI.SetDebugText(UIService.DebuggerMessageType.OBJECT_PLACEMENT, "Current mouse not on same y position as starting point");
							valid = false;
						}
						else
						{
							valid = CanPlaceAtLocation(mVisualizer.transform.position, mVisualizer.transform.rotation);
						}
					}
				}
				else
				{
					valid = TryPlaceVisualizerAtCurrentMouseLocation();
				}
			}
			mValidPlacement = valid;
			SetMaterialColor(mValidPlacement);
		}

		/// <summary>
		/// Same as the base, except that a modifier volume blocks only when its area is exactly
		/// NotWalkable, rather than any area outside the allowed mask.
		/// </summary>
		protected override bool IsBlockedBy(Collider collided, Vector3 position)
		{
			NavMeshObstacle component = collided.GetComponent<NavMeshObstacle>();
			if (component != null && component.enabled)
			{
				Services.UI.SetDebugText(UIService.DebuggerMessageType.OBJECT_PLACEMENT, "Place Object Component intersects with " + collided.name, false);
				return true;
			}
			NavMeshModifierVolume componentInChildren = collided.GetComponentInChildren<NavMeshModifierVolume>();
			if (componentInChildren != null && componentInChildren.enabled && componentInChildren.area == Utils.NavMeshAreas.NotWalkable)
			{
				Services.UI.SetDebugText(UIService.DebuggerMessageType.OBJECT_PLACEMENT, "Place Object Component intersects with " + collided.name, false);
				return true;
			}
			if (collided.GetComponent<NavMeshPrefabInstance>() != null)
			{
				Services.UI.SetDebugText(UIService.DebuggerMessageType.OBJECT_PLACEMENT, "Place Object Component intersects with " + collided.name, false);
				return true;
			}
			Services.UI.SetDebugText(UIService.DebuggerMessageType.OBJECT_PLACEMENT, "Place Object Component intersects with but is not blocked by : " + collided.name, false);
			return false;
		}
	}
}
