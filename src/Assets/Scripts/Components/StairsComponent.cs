using Assets.Scripts.Components.Headlines;
using Assets.Scripts.Components.PlaceableObject;
using Assets.Scripts.Components.Tuning;
using Assets.Scripts.HelperClasses;
using Assets.Scripts.Service;
using Assets.Scripts.Service.Persistence;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;
using Assets.Scripts.Components.Interactions;

namespace Assets.Scripts.Components
{
    public class StairsComponent : BaseConstructableComponent,
        IVariableLengthPlacedObject
    {
        // Gives popularity based off of how many units the stairs are tall (length)
        public int PopularityContributionPerUnit = 1;
        // How long each unit of the stairs is.
        public float LengthMultiplier = 1f;
        // Used to determine how far past the edge of the top area to place the end point for the nav link.
        public float EndPointNavLinkOffset = 1.75f;
        // Used to offset where the midpoint is placed relative to where it appears on construction to give NPCs more time to react.
        public float MidPointZOffset = -3f;
        // Minutes needed to build per unit length
        public float MinutesToBuildPerLength = 10f;

        public NavMeshModifierVolume NavMeshModifier;
        public NavMeshLink NavLink;
        public BoxCollider Collider;
        public HeadlineManagerComponent Headlines;
        
        public GameObject LengthSegment;

        private List<GameObject> mSegments = new List<GameObject>();
        
        [SerializeField, PersistedField, ReadOnly]
        private int m_Length;

        private Dictionary<Renderer, Material[]> mOriginalMaterialMap;


        /// <summary>
        /// Both scale with the built length. With the defaults, length 4 gives popularity 4 and 40
        /// minutes.
        /// </summary>
        public override int TownPopularityContribution { get => PopularityContributionPerUnit * m_Length; }
        public override int MinutesToConstruct { get => (int)(MinutesToBuildPerLength * m_Length); }

        private void Start()
        {
            // m_Length is cleared first because SetLength returns early when the length is
            // unchanged. This forces the segments to be rebuilt from the persisted length.
            if (!mIsVizualizer)
            {
                int length = m_Length;
                m_Length = 0;
                SetLength(length);
            }
        }

        [ContextMenu("ResetLength")]
        public void ResetLength()
        {
            SetLength(1f);
        }

        [ContextMenu("IncreaseLength")]
        public void IncreaseLength()
        {
            SetLength(Mathf.RoundToInt(m_Length + LengthMultiplier));
        }

        public float GetLength()
        {
            return m_Length;
        }

        /// <summary>
        /// Rounds up to a whole number of LengthMultiplier units, then truncates to int. With
        /// multiplier 1.5, a length of 4 becomes 3 units and length 4, and three segments are
        /// spawned.
        /// </summary>
        public void SetLength(float newLength)
        {
            // The size should be rounded up, to the nearest length multiplier unit.
            int multipliersNeeded = Mathf.CeilToInt(newLength / LengthMultiplier);

            // Now round it back to the nearest increment to ensure it's an increment.
            int length = (int)(multipliersNeeded * LengthMultiplier);

            if (length == m_Length)
            {
                return;
            }
            m_Length = length;

            // Return half-used segments to pool
            foreach (var segment in mSegments)
            {
                Services.ObjectManager.ReturnObjectToPool(segment);
            }

            mSegments.Clear();
            // An inactive object keeps the new length but gets no segments, selection or nav
            // updates.
            if (gameObject.activeInHierarchy == false)
            {
                return;
            }

            // Segments run upward from offset 0, each rising as far as it advances, which gives a
            // 45 degree slope.
            for (int i = multipliersNeeded; i > 0; --i)
            {
                float zOffset = (multipliersNeeded - i) * LengthMultiplier;

                GameObject obj = Services.ObjectManager.GetOrCreatePropFromPool(LengthSegment);

                obj.transform.parent = transform;
                obj.transform.localPosition = new Vector3(0, zOffset, zOffset);
                obj.transform.localRotation = Quaternion.identity;

                mSegments.Add(obj);
            }

            if (Headlines != null && Headlines.SelectionDisplay != null)
            {
                PlaceableObjectComponent obj = GetComponent<PlaceableObjectComponent>();
                SelectionRenderer selectionRenderer = Headlines.SelectionDisplay.GetSelectionRenderer(0);
                Bounds newBoundingBox = obj.Get2DBoundingBox();
                Vector2 renderSize = new Vector2(newBoundingBox.size.x, newBoundingBox.size.z);
                renderSize.y = renderSize.y * m_Length;
                Vector3 localPosition = newBoundingBox.center;

                localPosition.z = renderSize.y / 2;

                localPosition.y = 0.09f;

                if (selectionRenderer == null)
                {
                    Headlines.SelectionDisplay.AddSelectionSprite(localPosition, renderSize);
                }
                else
                {
                    selectionRenderer.SetSize(renderSize);
                    selectionRenderer.transform.localPosition = localPosition;
                }
            }

            // If we're already built (e.g. via debug menu) we want to update these values live as the player
            // drags the stairs to increase the length
            if (!mIsVizualizer)
            {
                // Figure out where the start and endpoints need to be based on where the ground is
                Vector3 start;
                Vector3 end;
                if (CalculateStartAndEndPoint(out start, out end))
                {
                    // Skipped when sampling fails, leaving the previous link and slot points in
                    // place.
                    NavLink.startPoint = start;
                    NavLink.endPoint = end;
                    SlotComponent slotComponent = GetComponent<SlotComponent>();
                    // Requires at least three slots: start, top and mid point.
                    slotComponent.Slots[0].Position = start;
                    slotComponent.Slots[1].Position = end;

                    // mid point for when an NPC is next to the player
                    Vector3 midPointPos = end;
                    midPointPos.y += 1;
                    midPointPos.z += MidPointZOffset;
                    slotComponent.Slots[2].Position = midPointPos;
                }

                // make sure its off
                NavLink.enabled = false;

                // Set NavMesh modifier length
                float boxLength = (float)(m_Length * Math.Sqrt(2) + 0.5);
                Vector3 colliderSize = Collider.size;
                colliderSize.z = boxLength;
                float offset = boxLength / 2 - 0.25f;
                Vector3 colliderCenter = Collider.center;
                colliderCenter.z = offset;
                Collider.size = colliderSize;
                Collider.center = colliderCenter;
                NavMeshModifier.size = colliderSize;
                NavMeshModifier.center = colliderCenter;
                NavMeshModifier.gameObject.SetActive(true);
            }
        }
        public bool CalculateStartAndEndPoint(out Vector3 start, out Vector3 end)
        {
            // Sampled in world space within 0.25 and returned in local space. On failure both
            // points are zero.
            Vector3 navMeshStart = transform.TransformPoint(NavLink.startPoint);
            if (NavMesh.SamplePosition(navMeshStart, out NavMeshHit startHit, 0.25f, Utils.NavMeshAreas.ReacheableMask) &&
                FindEndPoint(navMeshStart.y, out Vector3 navMeshEnd))
            {
                start = transform.InverseTransformPoint(startHit.position);
                end = transform.InverseTransformPoint(navMeshEnd);
                return true;
            }
            start = Vector3.zero;
            end = Vector3.zero;
            return false;
        }

        private bool FindEndPoint(float startPointY, out Vector3 endPoint)
        {
            // Searches downward from the top height in 0.5 steps for up to 3 meters, six samples,
            // at EndPointNavLinkOffset beyond the top. The hit is returned in world space.
            float yOffset = m_Length;
            float minHeight = yOffset - 3; // 3 meters
            endPoint = Vector3.zero;
            for (; yOffset > minHeight; yOffset -= 0.5f)
            {
                endPoint = new Vector3(0, yOffset, m_Length + EndPointNavLinkOffset);
                if (NavMesh.SamplePosition(transform.TransformPoint(endPoint), out NavMeshHit endHit, 0.25f, Utils.NavMeshAreas.ReacheableMask))
                {
                    endPoint = endHit.position;
                    return true;
                }
            }
            return false;
        }

        public override void OnPlaced()
        {
            base.OnPlaced();
            // Same reset as in Start, so the segments are rebuilt before they are tinted as not
            // yet built.
            int length = m_Length;
            m_Length = 0;
            SetLength(length);

            foreach (GameObject obj in mSegments)
            {
                ChangeMaterial(obj, GlobalGameData.Tuning.NotYetBuilt);
            }

            NavLink.enabled = false;
        }

        public void FinalizePlacement()
        {
        }

        public override void MakeVisualizer()
        {
            base.MakeVisualizer();
            NavLink.enabled = false;
            NavMeshModifier.gameObject.SetActive(false);
            ResetLength();
        }

        protected override void UpdateVisualsBasedOnProgress()
        {
            // Do a "fill the bucket" update of the mesh based on construction completion
            // We start with destroyed/dilapidated versions of the mesh and as construction continues
            // we "revert" them to their healthy version
            float meshPerBuilderMinute = MinutesToBuildPerLength - 0.01f; // just to make sure the tallest of the mesh gets reverted
            for (int i = 0; i < mSegments.Count; i++)
            {
                // With the defaults, segment i reverts at (i + 1) * 9.99 minutes. Four segments
                // finish at 39.96, before the 40 minutes a length 4 stair needs.
                if (mBuildProgress >= ((i + 1) * meshPerBuilderMinute))
                {
                    var mesh = mSegments[i];
                    RevertMaterial(mesh);
                }
            }

            if (IsConstructionComplete())
            {
                OnCompleted(false);
            }
        }

        protected override void OnCompleted(bool isRestore)
        {
            NavLink.enabled = true;
            base.OnCompleted(isRestore);
        }
    }
}
