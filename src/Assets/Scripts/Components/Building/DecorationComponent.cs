using Assets.Scripts.Components.PlaceableObject;
using Assets.Scripts.Service;
using FoW;
using UnityEngine;
using UnityEngine.AI;

namespace Assets.Scripts.Components.Building
{
    /// <summary>
    /// Attaches to game objects so they can be treated as decorations within the game.
    /// </summary>
    [DisallowMultipleComponent]
    [RequireComponent(typeof(PlaceableObjectComponent))]
    public class DecorationComponent : MonoBehaviour, IPlacedObjectInstance
    {
        #region Private Fields

        private bool mIsSellable = true;

        private bool mIsVizualizer;

        private SlotComponent.SlotName mParentSlot;

        #endregion

        #region Public Fields

        public int PopularityContribution = 5;

        public bool AllowInDecoSlots = false;

        #endregion

        public int TownPopularityContribution => PopularityContribution;
        
        public bool IsSellable => mIsSellable;

        private void Start()
        {
            if (mIsVizualizer)
                return;

            OnPlaced();
            RegisterToParentSlot();
        }

        /// <summary>
        /// Used when you want to make it unsellable AFTER it's placed.
        /// </summary>
        public void SetSellable(bool isSellable)
        {
            if (mIsSellable != isSellable)
            {
                if (!isSellable && Services.Town != null)
                {
                    Services.Town.RemoveDecoration(this);
                }
            }

            mIsSellable = isSellable;
        }

        /// <summary>
        /// Get the catalog path based on this object.
        /// </summary>
        public string GetCatalogPath()
        {
            return Services.Catalog.GetCatalog(gameObject).AssetPath;
        }

        public long GetObjectId()
        {
            return Utils.GetObjectIdNoAdd(gameObject);
        }

        public void MakeVisualizer()
        {
            mIsVizualizer = true;

            // Disable all navmesh obstacles so they can't add themselves to the nav mesh.
            var obstacles = GetComponentsInChildren<NavMeshObstacle>();
            foreach (var ob in obstacles)
            {
                ob.enabled = false;
            }

            // Make visualizers non-interactable
            var interaction = GetComponent<InteractionProviderComponent>();
            if(interaction != null)
                interaction.enabled = false;

            // Disable vision and sound detection
            FogOfWarUnit fogOfWarUnit = GetComponent<FogOfWarUnit>();
            if (fogOfWarUnit != null)
                fogOfWarUnit.enabled = false;
        }

        public void OnPlaced()
        {
            FactionComponent faction = GetComponent<FactionComponent>();
            if (faction == null || faction.Faction == Services.Factions.PlayerFactionType)
            {
                // resource caches will push nearby gatherables when they're destroyed, so register them
                Services.Town.RegisterPlacedObject(this);
                ConstructionHelpers.PushGatherablesFromObstacle(gameObject);

                if (mIsSellable)
                {
                    Services.Town.RegisterDecoration(this);
                }
            }

            // Notify other components so they can operate the same as a Building
            SendMessage("OnDecorationPlaced", null, SendMessageOptions.DontRequireReceiver);
        }

        public void RegisterToParentSlot()
        {
            // Make sure we're not already registered to existing slot
            TryUnparentFromSlot();

            Transform decorationParent = transform.parent;
            if (decorationParent != null)
            {
                SlotComponent parentSlotComponent = decorationParent.GetComponent<SlotComponent>();
                if (parentSlotComponent != null)
                {
                    mParentSlot = parentSlotComponent.TryRegisterSlottedDecoration(transform.position, Utils.GetObjectId(gameObject));
                }
            }
        }

        public void TryUnparentFromSlot()
        {
            Transform decorationParent = transform.parent;
            if (mParentSlot != SlotComponent.SlotName.UNKNOWN && decorationParent != null)
            {
                SlotComponent parentSlotComponent = transform.parent.GetComponent<SlotComponent>();
                if (parentSlotComponent != null)
                {
                    parentSlotComponent.RemoveRegisteredSlot(mParentSlot, Utils.GetObjectId(gameObject));
                }
            }
        }

        public bool IsParentedToDecoSlot()
        {
            return mParentSlot != SlotComponent.SlotName.UNKNOWN && transform.parent != null;
        }

        private void OnDestroy()
        {
            if (Services.IsShuttingDown)
                return;
            
            Services.Town.RemovePlacedObject(this);
            Services.Town.RemoveDecoration(this);

            TryUnparentFromSlot();
        }
    }
}
