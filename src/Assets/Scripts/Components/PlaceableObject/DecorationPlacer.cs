/*
 * Places a decoration, either as a new object through the base placer or by moving an object that
 * already exists. The move constructor looks up the object's catalog and leaves the requester
 * null, and BeginPlacement starts the visualizer at the moved object's rotation. When a move is
 * finalized, the placement must be valid and the optional ability must allow it. The real object
 * then leaves any deco slot, takes the visualizer's pose, pushes gatherables off itself, and the
 * visualizer is destroyed. During a move, IsBlockedBy ignores the moved object's own colliders.
 */
using Assets.Scripts.Components.Building;
using Assets.Scripts.Components.Catalog;
using Assets.Scripts.Service;
using UnityEngine;

namespace Assets.Scripts.Components.PlaceableObject
{
	// Places a new decoration, or moves one that is already placed (held click in build mode, MoveOrSellTargetAbility).
	public class DecorationPlacer : ObjectPlacer
	{
		/// <summary>
		/// Non-null only while a move is in progress; it switches FinalizePlacement and IsBlockedBy
		/// to their move behaviour.
		/// </summary>
		private GameObject mObjectToMove;

		public DecorationPlacer(CatalogInfo placeableCatalog, IPlaceAbility ability, GameObject requester)
			: base(placeableCatalog, ability, requester)
		{
		}

		/// <summary>
		/// When ability is null, the move skips both the CanBeUsed check and the
		/// OnPlacementFinalize callback.
		/// </summary>
		public DecorationPlacer(GameObject objectToMove, IPlaceAbility ability = null)
			: base(Services.Catalog.GetCatalog(objectToMove), ability, null)
		{
			mObjectToMove = objectToMove;
		}

		public override void BeginPlacement()
		{
			base.BeginPlacement();
			if (mObjectToMove != null)
			{
				mVisualizer.transform.rotation = mObjectToMove.transform.rotation;
			}
		}

		public override GameObject FinalizePlacement()
		{
			if (mObjectToMove == null)
			{
				return base.FinalizePlacement();
			}
			// A rejected move resets the placer and returns null, so the original object stays
			// where it was.
			if (!mValidPlacement)
			{
				ResetPlacer();
				return null;
			}
			if (mAbility != null && !mAbility.CanBeUsed(mPlacementRequester))
			{
				ResetPlacer();
				return null;
			}
			// The base hook that runs before an object is placed also runs before a move.
			OnBeforeCreatePlacedObject();
			GameObject movedObject = mObjectToMove;
			// Cleared before the move, so any later FinalizePlacement on this placer takes the
			// new-object path and the object no longer excludes itself from blocking.
			mObjectToMove = null;
			DecorationComponent decoration = movedObject.GetComponent<DecorationComponent>();
			// A decoration held by a deco slot is detached and put back under its default
			// persistence parent before its world pose is set.
			if (decoration != null && decoration.IsParentedToDecoSlot())
			{
				decoration.TryUnparentFromSlot();
				movedObject.transform.SetParent(Services.Persistence.GetDefaultPersistenceParent(movedObject));
			}
			// Must come before the visualizer is destroyed, because the pose is read from it.
			movedObject.transform.SetPositionAndRotation(mVisualizer.transform.position, mVisualizer.transform.rotation);
			ConstructionHelpers.PushGatherablesFromObstacle(movedObject);
			Utils.DestroyObjectSafe(mVisualizer);
			if (mAbility != null)
			{
				mAbility.OnPlacementFinalize(mPlacementRequester, movedObject);
			}
			return movedObject;
		}

		protected override bool IsBlockedBy(Collider collided, Vector3 position)
		{
			// The decoration being moved does not block its own new spot.
			if (mObjectToMove != null && collided.transform.IsChildOf(mObjectToMove.transform))
			{
				return false;
			}
			return base.IsBlockedBy(collided, position);
		}
	}
}
