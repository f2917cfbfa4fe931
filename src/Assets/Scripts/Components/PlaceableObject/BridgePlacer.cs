/*
 * Checks whether a bridge being dragged out can be placed. For each placement blocker box of the
 * visualizer, CanPlaceAtLocation stretches the box forward by the current variable length and
 * overlaps it against the placer's layer mask. It then asks IsBlockedBy about every collider
 * found, and only enabled nav mesh obstacles and nav mesh prefab instances count as blocking. When
 * no collider blocks, the BridgeComponent must still report its nav links routable. BeginPlacement
 * fetches that component from the visualizer, and MaxLength reads it from there.
 */
using Assets.Scripts.Components.Catalog;
using Assets.Scripts.Service;
using UnityEngine;
using UnityEngine.AI;

namespace Assets.Scripts.Components.PlaceableObject
{
	// Bridges are dragged out like roads, but they span ground nothing can be built on (water, gaps):
	// only their two ends have to come down on routable ground.
	public class BridgePlacer : RoadPlacer
	{
		private BridgeComponent mBridgeComp;

		/// <summary>
		/// Until BeginPlacement has found a BridgeComponent on the visualizer, the road placer's
		/// limit applies.
		/// </summary>
		protected override int MaxLength => (mBridgeComp != null) ? mBridgeComp.MaxLength : base.MaxLength;

		public BridgePlacer(CatalogInfo placeableCatalog, IPlaceAbility ability, GameObject requester)
			: base(placeableCatalog, ability, requester)
		{
		}

		public override void BeginPlacement()
		{
			base.BeginPlacement();
			// Read from the visualizer after the base setup; when the visualizer has no
			// BridgeComponent, MaxLength falls back to the base value and the routability check is
			// skipped.
			mBridgeComp = mVisualizer.GetComponent<BridgeComponent>();
		}

		protected override bool CanPlaceAtLocation(Vector3 pos, Quaternion rotation)
		{
			// Maps the blocker boxes' local centres into world space at the candidate pose.
			Matrix4x4 matrix4x = Matrix4x4.TRS(pos, rotation, Vector3.one);
			Services.UI.SetDebugText(UIService.DebuggerMessageType.OBJECT_PLACEMENT, "", false);
			float length = mVariableLengthComp.GetLength();
			foreach (PlaceableObjectComponent.PlacementBox placementBlocker in VisualizerPlaceableComponent.PlacementBlockers)
			{
				Vector3 size = placementBlocker.Size;
				// Growing the size by the length and moving the centre by half of it keeps the
				// back face fixed and extends only the front: a box of depth 2 centred at z=0 with
				// length 10 becomes depth 12 centred at z=5, spanning -1 to 11.
				size.z += length;
				Vector3 center = placementBlocker.Center;
				center.z += length / 2f;
				Vector3 vector = matrix4x.MultiplyPoint(center);
				// OverlapBox takes half extents and the bridge's rotation, so the stretched box
				// stays aligned with the bridge.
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
			// Runs only once no collider has blocked, so the debug text names the first blocker
			// found in preference to this message.
			if (mBridgeComp != null && !mBridgeComp.AreNavLinksRoutable())
			{
				Services.UI.SetDebugText(UIService.DebuggerMessageType.OBJECT_PLACEMENT, "Bridge ends are not on routable ground at " + pos);
				return false;
			}
			Services.UI.SetDebugText(UIService.DebuggerMessageType.OBJECT_PLACEMENT, "Valid Placement with initial " + pos);
			return true;
		}

		/// <summary>
		/// Plain colliders such as terrain or water never block here, unlike in the base placer.
		/// </summary>
		protected override bool IsBlockedBy(Collider collided, Vector3 position)
		{
			// Unwalkable nav mesh volumes are what a bridge crosses, so only obstacles block it.
			NavMeshObstacle component = collided.GetComponent<NavMeshObstacle>();
			if (component != null && component.enabled)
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
