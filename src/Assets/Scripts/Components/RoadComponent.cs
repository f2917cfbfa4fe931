/*
 * Builds a variable-length road out of pooled segment prefabs, then sizes its selection rectangle,
 * collider and NavMesh modifier volume to match. Placement runs OnPlaced, which rebuilds the road
 * at its saved length and registers it with the town; FinalizePlacement then tests it against
 * every road from the town for 2D line intersections. Each hit is stored, and ProcessIntersections
 * spawns a pooled intersection mesh for it and listens for the other road's destruction. When that
 * event arrives, OnEvent finds the matching intersection and DestroyIntersection returns its mesh
 * to the pool. A visualizer instance only rebuilds its shape and keeps its NavMesh tag disabled.
 */
using Assets.Scripts.Components.Interactions;
using Assets.Scripts.Components.PlaceableObject;
using Assets.Scripts.Components.Headlines;
using System.Collections.Generic;
using UnityEngine;
using Assets.Scripts.HelperClasses;
using UnityEngine.AI;
using Assets.Scripts.Service;
using Assets.Scripts.Service.Events;
using Assets.Scripts.Service.Persistence;
using UnityEngine.EventSystems;

namespace Assets.Scripts.Components
{
    public class RoadComponent : MonoBehaviour, 
        IPersistable,
        IPlacedObjectInstance,
        IVariableLengthPlacedObject,
        IGlobalEventHandler
    {
        public int PopularityContributionPerUnit;
        /// <summary>
        /// Lower and upper bounds used by SetLength to clamp the requested length.
        /// </summary>
        public int MinLength = 2;
        /// <summary>
        /// Local z where the first segment starts; also shifts the collider and selection centers.
        /// </summary>
        public int ZOffset = -1;
        public int MaxLength = 200;
        /// <summary>
        /// Amount trimmed from the collider and NavMesh volume length relative to the road length.
        /// </summary>
        public float BoundsDecrease = 0.1f;
        public float YOffset = 0;
        public float RoadRectangleYOffset = 0.1f;
        /// <summary>
        /// Pairs of segment prefab and its length in units, scanned from last to first by
        /// SetLength.
        /// </summary>
        public PrefabIntPair[] PrefabSegments;
        public BoxCollider Collider;
        public NavMeshModifierVolume ModifierVolume;
        public NavMeshSourceTag ModifierTag;
        public GameObject Intersection4Way;

        public int TownPopularityContribution => PopularityContributionPerUnit;

        /// <summary>
        /// One crossing with another road: that road's id, the world crossing point, and the
        /// spawned mesh, which is null until ProcessIntersections creates it.
        /// </summary>
        protected class Intersection
        {
            public long ObjectId;
            public Vector3 IntersectionPoint;
            public GameObject IntersectionMesh;
        }

        private bool mIsVizualizer;
        private List<Intersection> mIntersections = new List<Intersection>();
        private List<GameObject> mSegments = new List<GameObject>();

        /// <summary>
        /// The saved length in units; every rebuild path zeroes it first so SetLength does not
        /// return early on an unchanged length.
        /// </summary>
        [SerializeField, PersistedField, ReadOnly]
        private int m_Length;

        private void Start()
        {
            if (mIsVizualizer)
            {
                // Clearing the field before SetLength forces a full rebuild even when the stored
                // length equals the target.
                float length = m_Length;
                m_Length = 0;
                SetLength(length);
            }
            else
            {
                OnPlaced();
            }
        }

        public void ResetLength()
        {
            m_Length = 0;
            SetLength(MinLength);
        }

        [ContextMenu("IncreaseLength")]
        public void IncreaseLength()
        {
            // Only bumps the stored value; segments, collider and selection stay stale until
            // SetLength runs again.
            ++m_Length;
        }

        public float GetLength()
        {
            return m_Length;
        }

        public void SetLength(float newLength)
        {
            // Rounds and clamps, e.g. 1.4 with MinLength 2 becomes 2, and 250 with MaxLength 200
            // becomes 200.
            int length = Mathf.Clamp(Mathf.RoundToInt(newLength), MinLength, MaxLength);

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
            // On an inactive object the old segments are still released but no new ones are built,
            // and the collider and selection are left untouched.
            if (gameObject.activeInHierarchy == false)
            {
                return;
            }

            // The "latest" segment to be placed is at zOffset, and then we iterate
            // backwards based on length. This lets us move objects' reference points
            // (e.g. center to end) easily
            int l = length;
            while (l > 0)
            {
                int segmentIndex = -1;
                // Example with segment lengths 1, 2, 5 in that order and length 7: the first pass
                // takes the 5 at zOffset 0 + ZOffset = -1, leaving l = 2; the next takes the 2 at
                // zOffset 7 - 2 - 1 = 4, leaving 0.
                float zOffset = length - l + ZOffset;
                for (int i = PrefabSegments.Length - 1; i >= 0; --i)
                {
                    int segmentLength = PrefabSegments[i].Value;
                    if (l >= segmentLength)
                    {
                        segmentIndex = i;
                        l -= segmentLength;
                        break;
                    }
                }
                GameObject prefab = PrefabSegments[segmentIndex].Prefab;
                GameObject obj = Services.ObjectManager.GetOrCreatePropFromPool(prefab);

                Renderer roadRenderer = obj.GetComponent<Renderer>();
                // Pooled objects may keep another material, so the prefab's shared material is
                // copied back onto the reused segment.
                roadRenderer.sharedMaterial = prefab.GetComponent<Renderer>().sharedMaterial;

                obj.transform.parent = transform;
                obj.transform.localPosition = new Vector3(0, YOffset, zOffset);
                obj.transform.localRotation = Quaternion.identity;

                mSegments.Add(obj);
            }

            HeadlineManagerComponent headlineParent = GetComponent<HeadlineManagerComponent>();
            if (headlineParent != null && headlineParent.SelectionDisplay != null)
            {
                Bounds newBoundingBox = GetComponent<PlaceableObjectComponent>().Get2DBoundingBox();
                Vector2 renderSize = new Vector2(newBoundingBox.size.x, newBoundingBox.size.z);
                // The rectangle's depth is the road length rather than the bounding box depth, and
                // it is centered along the road, e.g. length 10 with ZOffset -1 gives z = 4.
                renderSize.y = m_Length;
                Vector3 localPosition = newBoundingBox.center;
                localPosition.z = (float)m_Length/2 + ZOffset;
                localPosition.y = RoadRectangleYOffset;
                SelectionRenderer selectionRenderer = headlineParent.SelectionDisplay.GetSelectionRenderer(0);
                // The first selection renderer is created on the first build and only resized and
                // moved on later builds.
                if (selectionRenderer == null)
                {
                    headlineParent.SelectionDisplay.AddSelectionSprite(localPosition, renderSize);
                }
                else
                {
                    selectionRenderer.SetSize(renderSize);
                    selectionRenderer.transform.localPosition = localPosition;
                }
            }

            if (Collider != null)
            {
                // Set the collider length and center
                float boxLength = m_Length - BoundsDecrease;
                Vector3 colliderCenter = Collider.center;
                // Example: length 10 and BoundsDecrease 0.1 give a 9.9 box centered at z = 4.95 +
                // ZOffset.
                colliderCenter.z = boxLength / 2 + ZOffset;
                Collider.center = colliderCenter;
                Vector3 colliderSize = Collider.size;
                colliderSize.z = boxLength;
                Collider.size = colliderSize;

                // Set NavMesh modifier length
                if (ModifierVolume != null)
                {
                    // The NavMesh volume copies the collider's z center and length but keeps its
                    // own x and y.
                    ModifierVolume.center = new Vector3(ModifierVolume.center.x, ModifierVolume.center.y, colliderCenter.z);
                    ModifierVolume.size = new Vector3(ModifierVolume.size.x, ModifierVolume.size.y, boxLength);
                }
            }
        }

        public void OnPlaced()
        {
            int length = m_Length;
            // Rebuilds at the saved length (for example after loading) before registering, so the
            // town sees the final geometry.
            m_Length = 0;
            SetLength(length);
            if (ModifierVolume != null)
            {
                // Turns the NavMesh modifiers on here, while MakeVisualizer leaves the tag off.
                ModifierVolume.enabled = true;
                ModifierTag.enabled = true;
            }

            // Register for town popularity
            Services.Town.RegisterPlacedObject(this);
            Services.Town.RegisterRoadCatalog(GetCatalogPath());
        }

        private void OnDestroy()
        {
            // Deregister for town popularity
            Services.Town.RemovePlacedObject(this);
        }

        public long GetObjectId()
        {
            return gameObject.GetObjectIdNoAdd();
        }

        public string GetCatalogPath()
        {
            Catalog.CatalogInfo refComponent = Services.Catalog.GetCatalog(gameObject);

            return refComponent.AssetPath;
        }

        public void MakeVisualizer()
        {
            // Makes Start rebuild the shape only, skipping OnPlaced and the town registration.
            mIsVizualizer = true;
            if (ModifierTag != null)
            {
                ModifierTag.enabled = false;
            }
        }

        public void FinalizePlacement()
        {
            CalculateIntersectionsForRoad(gameObject, Services.Town.GetAllRoads());
        }

        private static Vector2 GetRoadDirection(Quaternion rotation)
        {
            // Maps the yaw to a unit step in the x/z plane expressed as a Vector2, where Vector2.y
            // is world z.
            float rotationAngle = rotation.eulerAngles.y;
            // round rotation to positive angle. Original rotation values are -90, 0, 90, 180
            if (rotationAngle < 0)
            {
                rotationAngle += 360;
            }
            // 0 degrees faces +z, 180 faces -z, 90 faces +x; any other angle, including 270, falls
            // through to -x.
            if (Mathf.Approximately(rotationAngle, 0f))
            {
                return Vector2.up;
            }
            else if (Mathf.Approximately(rotationAngle, 180f))
            {
                return Vector2.down;
            }
            else if (Mathf.Approximately(rotationAngle, 90f))
            {
                return Vector2.right;
            }

            return Vector2.left;
        }

        public static void CalculateIntersectionsForRoad(GameObject roadObj, List<long> existingRoads)
        {
            RoadComponent road = roadObj.GetComponent<RoadComponent>();
            float roadLength = road.GetLength();
            Vector3 roadPosition = roadObj.transform.position;
            Vector2 p1 = new Vector2(roadPosition.x, roadPosition.z);
            // The road is modeled as a segment from its pivot to pivot plus direction times
            // length, e.g. pivot (3, 5) facing 90 degrees with length 4 ends at (7, 5).
            Vector2 p2 = p1 + (GetRoadDirection(roadObj.transform.rotation) * roadLength);

            if (existingRoads != null)
            {
                foreach (long otherRoadId in existingRoads)
                {
                    GameObject existingRoadObj = Services.ObjectManager.GetObject(otherRoadId);
                    Vector3 otherRoadPosition = existingRoadObj.transform.position;
                    IVariableLengthPlacedObject existingRoad = existingRoadObj.GetComponent<IVariableLengthPlacedObject>();
                    
                    // Only roads at the same height are tested, so roads on different levels never
                    // form intersections.
                    if (existingRoad != null && Mathf.Approximately(otherRoadPosition.y, roadPosition.y))
                    {
                        float otherRoadLength = existingRoad.GetLength();
                        Vector2 p3 = new Vector2(otherRoadPosition.x, otherRoadPosition.z);
                        Vector2 p4 = p3 + (GetRoadDirection(existingRoadObj.transform.rotation) * otherRoadLength);
                        Vector2 intersectionPoint;
                        if (Math2D.GetIntersection(p1, p2, p3, p4, out intersectionPoint))
                        {
                            road.AddIntersection(intersectionPoint, otherRoadId);
                        }
                    }
                }
            }

            // Runs even with a null list or no hits, so stale intersections whose road no longer
            // exists are still cleaned up.
            road.ProcessIntersections();
        }

        public void AddIntersection(Vector2 position, long intersectedId)
        {
            Intersection newIntersection = new Intersection();
            newIntersection.ObjectId = intersectedId;
            newIntersection.IntersectionPoint = new Vector3(position.x, transform.position.y, position.y);
            mIntersections.Add(newIntersection);
        }

        public void ProcessIntersections()
        {
            // Spawn the new intersections, and register for destruction events on the intersected road
            foreach (Intersection intersection in new List<Intersection>(mIntersections))
            {
                var intersectedObj = Services.ObjectManager.GetObject(intersection.ObjectId);
                // The intersected object could have just been destroyed this frame if it was a holdover instance
                if (intersectedObj == null)
                {
                    DestroyIntersection(intersection);
                }
                else if (intersection.IntersectionMesh == null && Intersection4Way != null)
                {
                    intersection.IntersectionMesh = Services.ObjectManager.GetOrCreatePropFromPool(Intersection4Way);
                    // Subscribes this road to the intersected road's destruction, so OnEvent can
                    // remove the crossing later.
                    Services.EventsManager.AddListener(GlobalEventType.kObjectReferenceDestroyed, gameObject, intersectedObj.GetInstanceID());
                    intersection.IntersectionMesh.transform.position = intersection.IntersectionPoint;
                    // Parenting to this road keeps the mesh with this road, although its world
                    // position is set first.
                    intersection.IntersectionMesh.transform.parent = transform;
                }
            }
        }

        private void DestroyIntersection(Intersection intersection)
        {
            if (intersection.IntersectionMesh != null)
            {
                Services.EventsManager.RemoveListener(GlobalEventType.kObjectReferenceDestroyed, gameObject.GetInstanceID(), intersection.IntersectionMesh.GetInstanceID());
                Services.ObjectManager.ReturnObjectToPool(intersection.IntersectionMesh);
                intersection.IntersectionMesh = null;
            }
            // Removes the entry even when no mesh was spawned, e.g. when Intersection4Way is null.
            mIntersections.Remove(intersection);
        }

        public void OnEvent(GlobalEventType eventType, BaseEventData eventData)
        {
            if (eventType == GlobalEventType.kObjectReferenceDestroyed)
            {
                // The destroyed object is compared against each intersection's looked-up road
                // object rather than its stored id.
                GameObject destroyedObject = (eventData as GameObjectEventData).TriggeringGameObject;
                // Remove any intersections
                foreach (Intersection intersection in new List<Intersection>(mIntersections))
                {
                    GameObject obj = Services.ObjectManager.GetObject(intersection.ObjectId);
                    if (destroyedObject == obj)
                    {
                        DestroyIntersection(intersection);
                        // Should only ever have one intersection per object
                        return;
                    }
                }
            }
        }
    }
}
