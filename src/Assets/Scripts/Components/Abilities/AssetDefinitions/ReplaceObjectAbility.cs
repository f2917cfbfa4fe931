/*
 * Replaces a placed object with the catalog item in UpgradeReplacement, selling sellable
 * decorations that sit in its way. TryUse probes the user's placement blockers with physics box
 * overlaps. If it finds any sellable decoration, a confirm dialog calls FinalizeUse on accept;
 * otherwise FinalizeUse runs at once. FinalizeUse runs OnUseBeforeConsumeCost, which finds and
 * sells the blockers again, spawns the replacement and destroys the user, and only then consumes
 * the cost.
 */
using Assets.Scripts.Components.Building;
using Assets.Scripts.Components.Catalog;
using Assets.Scripts.Components.PlaceableObject;
using Assets.Scripts.Components.Tuning;
using Assets.Scripts.Service;
using Assets.Scripts.UI.Widgets.Dialog;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.Localization;

namespace Assets.Scripts.Components.Abilities.AssetDefinitions
{
    [CreateAssetMenu(fileName = "AbilityNameHere", menuName = "Sylador/Ability/Replace Object", order = 1)]
    public class ReplaceObjectAbility : CostAndProfessionGatedAbility
    {
        public CatalogInfo UpgradeReplacement;
        /// <summary>
        /// Use is blocked only when town popularity is below this value; with the default -1, any
        /// popularity of -1 or more passes.
        /// </summary>
        public float TownPopularityThreshold = -1f;
        public LocalizedString PopularityLevelRequirement;
        public LocalizedString ItemsInWayTitle;
        public LocalizedString ItemsInWayDescription;

        public override bool CanBeUsed(GameObject user)
        {
            if (!base.CanBeUsed(user))
                return false;
            if (Services.Town.Popularity < TownPopularityThreshold)
                return false;
            return true;
        }
        public override void TryUse(GameObject user)
        {
            // An empty list skips the dialog; any sellable overlap asks the player first, because
            // accepting sells those objects.
            if (GetObjectsInWay(user).Count > 0)
            {
                Services.UI.ShowConfirmDialog(new ReplaceObjectController(this, user));
                return;
            }
            FinalizeUse(user);
        }
        public override bool FinalizeUse(GameObject user)
        {
            // The order is fixed: blockers are sold, the replacement is spawned and the user
            // destroyed before the cost is consumed; a null Cost counts as success.
            OnUseBeforeConsumeCost(user);
            // Consume cost
            return Cost == null || Cost.ConsumeCost();
        }
        private class ReplaceObjectController : ConfirmDialog.IController
        {
            private ReplaceObjectAbility mAbility;
            private GameObject mUser;

            public ReplaceObjectController(ReplaceObjectAbility ability, GameObject user)
            {
                this.mAbility = ability;
                this.mUser = user;
            }

            public string GetTitle()
            {
                return Localization.LocalizeString(mAbility.ItemsInWayTitle);
            }

            public string GetDescription()
            {
                return Localization.LocalizeString(mAbility.ItemsInWayDescription);
            }

            public void OnOptionButtonClicked(ConfirmDialog dialog, bool accepted)
            {
                // The null test uses Unity's object comparison, so if the user was destroyed while
                // the dialog was open, accepting does nothing.
                if (accepted && mUser != null)
                {
                    mAbility.FinalizeUse(mUser);
                }
            }

            public string GetAcceptButtonText(string defaultText)
            {
                return defaultText;
            }

            public string GetCancelButtonText(string defaultText)
            {
                return defaultText;
            }
        }

        /// <summary>
        /// Only colliders whose object has a DecorationComponent marked sellable count as in the
        /// way; every other overlap is ignored.
        /// </summary>
        private bool CanSellToRemoveBlocker(Collider collider, Vector3 pos)
        {
            DecorationComponent decorComponent = collider.GetComponent<DecorationComponent>();
            if (decorComponent != null && decorComponent.IsSellable)
                return true;
            return false;
        }

        private List<GameObject> GetObjectsInWay(GameObject user)
        {
            List<GameObject> overlaps = new List<GameObject>();
            // Precondition: the user must have a PlaceableObjectComponent, whose PlacementBlockers
            // describe boxes in user-local space.
            PlaceableObjectComponent placeableObject = user.GetComponent<PlaceableObjectComponent>();
            Vector3 userPosition = user.transform.position;
            Quaternion userRotation = user.transform.rotation;
            // Matrix defines relative positioning between blocker and user
            Matrix4x4 trs = Matrix4x4.TRS(userPosition, user.transform.rotation, Vector3.one);
            foreach (var blocker in placeableObject.PlacementBlockers)
            {
                // The blocker's transform with respect to the user
                Vector3 blockerCenter = trs.MultiplyPoint(blocker.Center);
                Vector3 blockerSize = blocker.Size;
                // OverlapBox takes half extents, so a blocker of size (4, 2, 6) is tested as a box
                // reaching 2, 1 and 3 units from its center, turned with the user.
                Vector3 collisionSize = blockerSize / 2.0f;
                Collider[] collisions = Physics.OverlapBox(blockerCenter, collisionSize, userRotation, Utils.LayersMasks.GameObject);
                Services.UI.SetDebugText(UIService.DebuggerMessageType.OBJECT_PLACEMENT, "Calculating overlap with center " + blockerCenter + "and size" + blockerSize + " and orientation " + userRotation);
                for (int i = 0; i < collisions.Length; i++)
                {
                    // Results are appended per blocker, so the same object can appear once for
                    // each box it overlaps.
                    if(CanSellToRemoveBlocker(collisions[i], userPosition))
                    {
                        overlaps.Add(collisions[i].gameObject);
                    }
                }
            }
            return overlaps;
        }
        protected override void OnUseBeforeConsumeCost(GameObject user)
        {
            List<GameObject> overlaps = GetObjectsInWay(user);
            foreach (GameObject overlap in overlaps)
            {
                // Push stuff out of the way
                SellTargetAbility.SellOrDestroyItem(overlap);
            }
            // The replacement takes the user's current transform before the user is destroyed;
            // OnPlaced runs only if the new object carries an IPlacedObjectInstance.
            IPlacedObjectInstance instance = UpgradeReplacement.CreateNewObject(null, user.transform.position, user.transform.rotation).GetComponent<IPlacedObjectInstance>();
            if (instance != null)
            {
                instance.OnPlaced();
            }
            Utils.DestroyObjectSafe(user);
        }

        protected override StringBuilder BuildDescription(GameObject user)
        {
            var result = base.BuildDescription(user);
            // Same popularity test as CanBeUsed, so the description explains why the ability is
            // unavailable.
            if (Services.Town.Popularity < TownPopularityThreshold)
            {
                result.AppendLine(Localization.LocalizeError(PopularityLevelRequirement));
            }
            return result;
        }
    }
}
