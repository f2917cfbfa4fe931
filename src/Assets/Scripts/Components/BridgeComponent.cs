/*
 * Builds a bridge out of pooled segment prefabs laid end to end along local z, and takes it from
 * an unbuilt placement to a finished, walkable structure. SetLength is the central step: it clamps
 * the length, rebuilds the start, middle and end segments, then resizes the selection rectangle,
 * collider and nav modifier and merges the end pieces' slots into the bridge's own SlotComponent.
 * OnPlaced and OnLevelLoaded rebuild the segments and, for an unbuilt bridge, paint them with the
 * unbuilt material. IncrementProgress adds build minutes, and UpdateVisualsBasedOnProgress
 * restores the segments' original materials one at a time. Once progress reaches
 * MinutesToBuildPerLength times the length, OnCompleted enables the nav links, registers the
 * bridge with the town, builds its walkable nav mesh and turns back on the FogOfWarUnit that Start
 * disabled.
 */
using System.Collections.Generic;
using Assets.Scripts.Components.Abilities;
using Assets.Scripts.Components.Interactions;
using Assets.Scripts.HelperClasses;
using Assets.Scripts.Service;
using Assets.Scripts.Service.Persistence;
using FoW;
using UnityEngine;
using UnityEngine.AI;

namespace Assets.Scripts.Components
{
    public class BridgeComponent : MonoBehaviour, IPersistable, PlaceableObject.IPlacedObjectWithRefund, PlaceableObject.IPlacedObjectInstance, PlaceableObject.IVariableLengthPlacedObject, ILevelLoadedListener, IConstructableObject
    {
        #region Public Variables

        public int PopularityContribution = 5;
        /// <summary>
        /// Build time scales with length. For example, 10 minutes per unit on a 12-unit bridge
        /// gives 120 minutes.
        /// </summary>
        public float MinutesToBuildPerLength = 10.0f;

        /// <summary>
        /// Each pair's Value is the length the prefab covers along z. SetLength subtracts these
        /// values from the total to decide where the next segment is placed.
        /// </summary>
        public PrefabIntPair StartSegment;
        public PrefabIntPair EndSegment;
        /// <summary>
        /// SetLength scans this array from the last entry to the first and takes the first piece
        /// whose Value fits the remaining length.
        /// </summary>
        public PrefabIntPair[] MiddleSegments;

        public int MinLength = 10;
        /// <summary>
        /// Local z at which the start segment is placed, so every segment, collider and rectangle
        /// center is shifted by this amount.
        /// </summary>
        public int ZOffset = -1;
        public int MaxLength = 40;
        public BoxCollider Collider;
        public NavMeshModifierVolume NavMeshModifier;
        /// <summary>
        /// Amount trimmed from the collider and walkable collider lengths, so a 12-unit bridge gets
        /// an 11.9-unit collider.
        /// </summary>
        public float BoundsDecrease = 0.1f;
        public BoxCollider WalkableLayerCollider;
        public float WalkableLayerZOffset = -2.0f;
        public float HeadlineRectangleYOffset = 0.1f;

        #endregion

        #region Backing Variables
        /// <summary>
        /// When set by MakeVisualizer, SetLength still lays out segments but skips resizing the
        /// collider and nav modifier and rebuilding slots.
        /// </summary>
        bool mIsVizualizer = false;

        /// <summary>
        /// Persisted together with the construction flag, progress and refund. OnLevelLoaded
        /// rebuilds the segments from these values.
        /// </summary>
        [SerializeField]
        [PersistedField]
        [ReadOnly]
        private int m_Length = 0;

        [PersistedField]
        private bool mCanBeConstructed;

        [PersistedField]
        private float mBuildProgress;

        /// <summary>
        /// Cost refunded by OnDestroy if the bridge is destroyed before any build progress is made.
        /// </summary>
        [PersistedField] private AbilityCostTuning mRefund;
        #endregion

        private NavMeshLink mStartMeshLink;
        private NavMeshLink mEndMeshLink;
        /// <summary>
        /// Original renderer materials recorded by ChangeMaterial so that RevertMaterial can put
        /// them back once a segment is built.
        /// </summary>
        private Dictionary<Renderer, Material[]> mOriginalMaterialMap;
        /// <summary>
        /// Segments in placement order: start, middles, end. UpdateVisualsBasedOnProgress reveals
        /// them in this same order.
        /// </summary>
        private List<GameObject> mSegments = new List<GameObject>();

        protected class Intersection
        {
            public long ObjectId;
            public Vector3 IntersectionPoint;
            public GameObject IntersectionMesh;
        }

        public int TownPopularityContribution => PopularityContribution;

        #region IConstructableObject Implementation

        GameObject IConstructableObject.gameObject => this.gameObject;

        public bool CanBeConstructed => this.mCanBeConstructed;

        public int MinutesToConstruct
        {
            // Uses at least one unit of length so the result is never zero. The float product is
            // truncated to an int.
            get { return (int)(MinutesToBuildPerLength * Mathf.Max(this.m_Length,1)); }
        }

        public float PercentageCompleted
        {
            // Returns a fraction of MinutesToConstruct, so for example 60 of 120 minutes gives
            // 0.5.
            get { return this.mBuildProgress / MinutesToConstruct; }
        }

        #endregion

        private void Start()
        {
            // The FogOfWarUnit stays off while the bridge is unbuilt. OnCompleted enables it
            // again.
            FogOfWarUnit unit = GetComponent<FogOfWarUnit>();
            if (unit != null) unit.enabled = false;
        }

        public void ResetLength()
        {
            // Zeroing first makes SetLength rebuild even when the length is already MinLength,
            // since SetLength returns early if the length has not changed.
            m_Length = 0;
            SetLength(MinLength);
        }
        [ContextMenu("IncreaseLength")]
        public void IncreaseLength()
        {
            // Only changes the stored length and does not rebuild segments.
            // ForceUpdateBridgeSegments or SetLength applies it and clamps it to MaxLength.
            m_Length++;
            if (m_Length < MinLength)
                m_Length = MinLength;
        }
        [ContextMenu("Editor Render Bridge")]
        public void ForceUpdateBridgeSegments()
        {
            // Same zero-then-set trick, so that SetLength's unchanged-length check cannot skip the
            // rebuild.
            var tmp = m_Length;
            m_Length = 0;
            SetLength(tmp);
        }
        public float GetLength()
        {
            return m_Length;
        }

        public void SetLength(float newLength)
        {
            // Rounds, then clamps to [MinLength, MaxLength]. With the defaults, 7.6 becomes 10 and
            // 55 becomes 40.
            var length = Mathf.Clamp(Mathf.RoundToInt(newLength), MinLength, MaxLength);
            if (length == m_Length)
                return;

            // The length is stored before the active check, so an inactive bridge keeps its new
            // length but has no segments until a later forced rebuild.
            m_Length = length;

            foreach (var segment in mSegments)
            {
                // Old segments go back to the pool before new ones are taken, so a rebuild never
                // leaves stale pieces under the bridge.
                ObjectManager.ReturnToPool(segment);
            }
            mSegments.Clear();

            //it cannot force an update if it's not active?
            if (!gameObject.activeInHierarchy)
                return;
            var lengthRemaining = length;

            var currentOffset = ZOffset;

            this.mStartMeshLink = AddSegment(this.StartSegment.Prefab, currentOffset).GetComponent<NavMeshLink>();
            this.mStartMeshLink.enabled = false;
            lengthRemaining -= this.StartSegment.Value;

            var endIndex = 0.0f;
            var endSegmentLength = this.EndSegment.Value;
            // The end segment sits flush with the far end. For length 12, end Value 1 and ZOffset
            // -1, it goes at z = 10.
            endIndex = length - endSegmentLength + ZOffset;
            lengthRemaining -= endSegmentLength;
            // From here, length means the span ending where the end segment begins. The loop
            // measures its offsets from it.
            length -= endSegmentLength;

            while (lengthRemaining > 0)
            {
                var selectedMiddleIndex = -1;
                // Offset = ZOffset + start Value + length already filled. With start 1, end 1,
                // length 12 and middles valued [1,2,4], the pieces go 4 at z 0, 4 at z 4 and 2 at
                // z 8, ending where the end segment starts at z 10.
                currentOffset = length - lengthRemaining + ZOffset;
                for (var i = this.MiddleSegments.Length - 1; i >= 0; i--)
                {
                    var middlePrefabLength = this.MiddleSegments[i].Value;
                    if(lengthRemaining >= middlePrefabLength)
                    {
                        selectedMiddleIndex = i;
                        lengthRemaining -= middlePrefabLength;
                        break;
                    }
                }
                // Middle segments are added between the start and end in mSegments, so the list
                // stays ordered along the bridge.
                AddSegment(this.MiddleSegments[selectedMiddleIndex].Prefab, currentOffset);
            }

            // The end segment is added last, which keeps it at the tail of mSegments even though
            // its offset was computed earlier.
            this.mEndMeshLink = AddSegment(this.EndSegment.Prefab, endIndex).GetComponent<NavMeshLink>();
            // Both nav links stay disabled until OnCompleted, so agents cannot route across an
            // unfinished bridge.
            this.mEndMeshLink.enabled = false;

            var headlineManager = GetComponent<Components.Headlines.HeadlineManagerComponent>();

            if (headlineManager != null && headlineManager.SelectionDisplay != null)
            {
                var placeableObj = GetComponent<PlaceableObjectComponent>();

                var bb = placeableObj.Get2DBoundingBox();
                // The rectangle keeps the footprint's x width, but its depth is set to the bridge
                // length and its center to the bridge's midpoint along z.
                Vector2 rectangleDimensions = new Vector2(bb.size.x, bb.size.z);
                rectangleDimensions.y = this.m_Length;
                var rectangleCenter = bb.center;
                rectangleCenter.z = (this.m_Length / 2.0f) + this.ZOffset;
                rectangleCenter.y = this.HeadlineRectangleYOffset;

                var selectionRenderer = headlineManager.SelectionDisplay.GetSelectionRenderer(0);

                // Reuses the first selection renderer if one exists, so repeated rebuilds resize
                // one rectangle instead of stacking new ones.
                if (selectionRenderer == null)
                {
                    headlineManager.SelectionDisplay.AddSelectionSprite(rectangleCenter, rectangleDimensions);
                }
                else
                {
                    selectionRenderer.SetSize(rectangleDimensions);
                    selectionRenderer.transform.localPosition = rectangleCenter;
                }
            }

            if (!this.mIsVizualizer)
            {
                if (this.Collider != null)
                {
                    // The nav modifier gets exactly the same size and center as the collider, so
                    // both cover the same span.
                    var colliderLen = this.m_Length - this.BoundsDecrease;

                    var localCenter = this.Collider.center;
                    localCenter.z = (this.m_Length / 2.0f) + this.ZOffset;
                    this.Collider.center = localCenter;

                    var localSize = this.Collider.size;
                    localSize.z = colliderLen;

                    this.Collider.size = localSize;

                    this.NavMeshModifier.size = localSize;
                    this.NavMeshModifier.center = localCenter;
                }

                var bridgeSlots = GetComponent<SlotComponent>();
                var startBridgeSlots = mStartMeshLink.GetComponent<SlotComponent>();
                var endBridgeSlots = mEndMeshLink.GetComponent<SlotComponent>();
                // The bridge's slots are rebuilt as the start segment's slots followed by the end
                // segment's slots, replacing whatever array was there.
                var totalNumSlots = startBridgeSlots.Slots.Length + endBridgeSlots.Slots.Length;
                bridgeSlots.Slots = new SlotComponent.Slot[totalNumSlots];
                var startBridgeSlotCount = startBridgeSlots.Slots.Length;
                // Transform local start/end slot positions to bridge point space
                var slotIndex = 0;
                for (; slotIndex < startBridgeSlotCount; slotIndex++)
                {
                    var slot = startBridgeSlots.Slots[slotIndex];
                    var slotWorldPos = startBridgeSlots.GetSlotWorldPosition(slot.Name);
                    // Slot positions are taken in world space from each end piece and converted
                    // into the bridge's local space. Rotations are copied unchanged.
                    var newSlotPos = bridgeSlots.transform.worldToLocalMatrix.MultiplyPoint(slotWorldPos);
                    bridgeSlots.Slots[slotIndex] = new SlotComponent.Slot();
                    bridgeSlots.Slots[slotIndex].Name = slot.Name;
                    bridgeSlots.Slots[slotIndex].Position = newSlotPos;
                    bridgeSlots.Slots[slotIndex].Rotation = slot.Rotation;
                }
                
                for (; slotIndex < totalNumSlots; slotIndex++)
                {
                    // The second loop continues the shared index, so subtracting the start count
                    // maps it back to the end segment's own slot array.
                    var slot = endBridgeSlots.Slots[slotIndex - startBridgeSlotCount];
                    var slotWorldPos = endBridgeSlots.GetSlotWorldPosition(slot.Name);
                    var newSlotPos = bridgeSlots.transform.worldToLocalMatrix.MultiplyPoint(slotWorldPos);
                    bridgeSlots.Slots[slotIndex] = new SlotComponent.Slot();
                    bridgeSlots.Slots[slotIndex].Name = slot.Name;
                    bridgeSlots.Slots[slotIndex].Position = newSlotPos;
                    bridgeSlots.Slots[slotIndex].Rotation = slot.Rotation;
                }
            }
        }    

        public bool AreNavLinksRoutable()
        {
            //If either nav triangles extend beyond the routable navmesh, we are invalid
            var startWorldNavTri = mStartMeshLink.transform.localToWorldMatrix.MultiplyPoint(mStartMeshLink.startPoint);
            // Checks the start link's start point and the end link's end point, converted to world
            // space. The bridge counts as routable only if neither point lands on a NotWalkable
            // area.
            if (TerrainService.GetNavMeshAreaTypeAtPos(startWorldNavTri) == Utils.NavMeshAreas.NotWalkable)
                return false;
            var endWorldNavTri = mEndMeshLink.transform.localToWorldMatrix.MultiplyPoint(mEndMeshLink.endPoint);
            if (TerrainService.GetNavMeshAreaTypeAtPos(endWorldNavTri) == Utils.NavMeshAreas.NotWalkable)
                return false;
            return true;
        }

        GameObject AddSegment(GameObject prefab, float translateValue)
        {
            var target = prefab;
            var segment = ObjectManager.GetFromPool(target);
            // Copies the prefab's shared material onto the pooled instance, so a reused segment
            // starts from the prefab's look.
            segment.GetComponent<Renderer>().sharedMaterial = target.GetComponent<Renderer>().sharedMaterial;
            segment.transform.parent = this.transform;

            // Each segment sits on the bridge's local z axis at the given offset, with no rotation
            // relative to the bridge.
            segment.transform.localPosition = new Vector3(0.0f, 0.0f, translateValue);
            segment.transform.localRotation = Quaternion.identity;

            mSegments.Add(segment);
            return segment;
        }

        #region IPlacedObjectWithRefund Implementation

        public void OnPlaced()
        {
            // Forces a full segment rebuild at the current length before the unbuilt material is
            // applied.
            int length = this.m_Length;
            this.m_Length = 0;
            this.SetLength(length);

            this.mCanBeConstructed = true;
            foreach (var segment in mSegments)
            {
                // ChangeMaterial records each renderer's original materials before replacing them,
                // which is what later lets segments be revealed.
                ChangeMaterial(segment, GlobalGameData.Tuning.NotYetBuilt);
            }

            this.mStartMeshLink.enabled = false;
            this.mEndMeshLink.enabled = false;
            var lootComponent = GetComponent<LootComponent>();
            if (lootComponent != null)
            {
                lootComponent.enabled = false;
            }
        }

        private void OnDestroy()
        {
            // Does nothing during service shutdown, so teardown makes no refund and no town
            // changes.
            if (Services.IsShuttingDown)
                return;
            //If bridge destroyed and not completed, refund the cost
            if (this.mBuildProgress <= 0)
            {
                // The refund is cleared after use, so it cannot be paid out again.
                this.mRefund?.RefundCost();
                this.mRefund = null;
            }

            ConstructionHelpers.PushCharactersFromFootprint(this, false);

            Services.Town.RemovePlacedObject(this);

        }

        #endregion

        public long GetObjectId()
        {
            return Utils.GetObjectIdNoAdd(this.gameObject);
        }

        public string GetCatalogPath()
        {
            return Services.Catalog.GetCatalog(this.gameObject).AssetPath;
        }

        public void FinalizePlacement()
        {
        }

        #region IConstructableObject

        public void MakeVisualizer()
        {
            this.mIsVizualizer = true;
            // A visualizer turns off its nav modifier and resets to MinLength.
            this.NavMeshModifier.gameObject.SetActive(false);
            ResetLength();
        }
        public bool IsConstructionComplete()
        {
            // Compares against the untruncated float total, not the int MinutesToConstruct. A
            // length of 0 therefore counts as complete.
            return this.mBuildProgress >= this.MinutesToBuildPerLength * this.m_Length;
        }

        public SlotComponent.SlotName[] GetConstructionRoutingSlots()
        {
            return ConstructionSlots;
        }

        public SlotComponent.SlotName[] ConstructionSlots;

        public void IncrementProgress(float progressPercentage)
        {
            if (IsConstructionComplete())
            {
                return;
            }

            // The argument is added straight to mBuildProgress, which is measured against minute
            // totals.
            this.mBuildProgress += progressPercentage;
            UpdateVisualsBasedOnProgress();

        }

        void UpdateVisualsBasedOnProgress()
        {
            // Spreads the thresholds over slightly less than the full time, so the last segment is
            // revealed just before or at completion. For example, 120 minutes and 5 segments give
            // thresholds every 23.998 minutes, with the last at 119.99.
            var zeroWorkValue = this.MinutesToConstruct - .01f;
            float chunkSize = zeroWorkValue / (this.mSegments.Count);
            for (int i = 0; i < this.mSegments.Count; i++)
            {
                // Earlier segments reach their thresholds first, so the bridge appears to build
                // from the start segment toward the end segment.
                if (this.mBuildProgress >= (i + 1) * chunkSize)
                {
                    var segment = this.mSegments[i];
                    this.RevertMaterial(segment);
                }
            }

            var lootComponent = GetComponent<LootComponent>();
            if (lootComponent != null)
            {
                // Loot is re-enabled on every progress update, undoing the disable in OnPlaced.
                lootComponent.enabled = true;
            }

            // Reaching the threshold triggers OnCompleted from within this update.
            if (IsConstructionComplete())
            {
                OnCompleted(false);
            }
        }
        void OnCompleted(bool isRestore)
        {
            this.mStartMeshLink.enabled = true;
            this.mEndMeshLink.enabled = true;
            Services.Town.RegisterPlacedObject(this);

            if (this.WalkableLayerCollider != null)
            {
                // The walkable layer is shortened by BoundsDecrease and then offset by
                // WalkableLayerZOffset. With the defaults, a 12-unit bridge gives 12 - 0.1 - 2 =
                // 9.9.
                var colliderLen = this.m_Length - this.BoundsDecrease;
                var localCenter = this.WalkableLayerCollider.center;
                localCenter.z = (this.m_Length / 2.0f) + this.ZOffset;
                this.WalkableLayerCollider.center = localCenter;

                var localSize = this.WalkableLayerCollider.size;
                localSize.z = colliderLen + this.WalkableLayerZOffset;
                this.WalkableLayerCollider.size = localSize;

                this.WalkableLayerCollider.gameObject.SetActive(true);
                var surf = GetComponent<NavMeshSurface>();
                // Builds the nav mesh after the walkable collider is sized and activated, so the
                // surface covers the finished span.
                surf.BuildNavMesh();
                surf.enabled = true;
            }
            var unit = GetComponent<FogOfWarUnit>();
            if (unit != null)
            {
                unit.enabled = true;
            }
        }
        #endregion
        #region Helpers
        void ChangeMaterial(GameObject target, Material material)
        {
            if (this.mOriginalMaterialMap == null)
            {
                this.mOriginalMaterialMap = new Dictionary<Renderer, Material[]>();
            }
            Material[] newMaterials = new Material[]
            {
                material
            };
            foreach (var renderer in target.GetComponentsInChildren<Renderer>())
            {
                // Only the first material seen for each renderer is recorded, so a second
                // ChangeMaterial call does not overwrite the original with the unbuilt material.
                if (!this.mOriginalMaterialMap.ContainsKey(renderer))
                {
                    this.mOriginalMaterialMap[renderer] = renderer.materials;
                }
                renderer.materials = newMaterials;
            }

        }
#region IPersistable Implementation
        void RevertMaterial(GameObject target)
        {
            if (this.mOriginalMaterialMap == null)
            {
                return;
            }
            foreach (var renderer in target.GetComponentsInChildren<Renderer>())
            {
                if (this.mOriginalMaterialMap.ContainsKey(renderer))
                {
                    // Only renderers that were recorded are restored. The recorded entries stay in
                    // the map.
                    renderer.materials = this.mOriginalMaterialMap[renderer];
                }
            }
        }

        public void OnLevelLoaded()
        {
            var neededBuildProgress = this.MinutesToBuildPerLength * this.m_Length;
            //This should be the normal path here
            if (this.mBuildProgress < neededBuildProgress)
            {
                if (this.mCanBeConstructed) //Inject construction back into this bridge
                {
                    this.OnPlaced();
                }
                else //Past upgrade where bridge should just be complete
                {
                    this.mBuildProgress = neededBuildProgress;
                    ForceUpdateBridgeSegments();
                }
                // Replays the saved progress, so segments built before saving are revealed again
                // and a bridge that is now complete runs OnCompleted.
                this.UpdateVisualsBasedOnProgress();
            }
            else
            {
                // A bridge that was already finished only needs its segments rebuilt before
                // OnCompleted restores nav links, town registration and the walkable layer.
                var tmp = this.m_Length;
                this.m_Length = 0;
                this.SetLength(tmp);
                this.OnCompleted(true);
            }
        }

        public void SetRefund(AbilityCostTuning refund)
        {
            // Stored as a persisted field, so a reloaded bridge can still refund the cost if it is
            // destroyed before any progress.
            this.mRefund = refund;
        }
        #endregion
#endregion
    }
}
