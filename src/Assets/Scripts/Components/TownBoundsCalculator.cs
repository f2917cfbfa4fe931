/*
 * Estimates the town's boundary as a list of world points. Start seeds the points from the
 * attached SlotComponent's routing slots, snapped to terrain height, and registers this calculator
 * with the town service. Building-change and day-change events schedule RecalcTownBounds one
 * real-time second later, and repeated events share a single pending coroutine; a day change
 * reseeds from the slots first. RecalcTownBounds pushes each point outward from the town centre
 * until it reaches a routable spot in complete fog, and adds a midpoint when two consecutive
 * points end up too far apart.
 */
using Assets.Scripts.HelperClasses;
using Assets.Scripts.Service;
using Assets.Scripts.Service.Events;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Assets.Scripts.Components {

  public class TownBoundsCalculator : MonoBehaviour, IGlobalEventHandler {
    public Transform DefaultTownCenter;
    public float TooFarSplitDistance = 40;
    public float SearchForRoutablePositionDistance = 10;

    private SlotComponent mSlotComp;

    [SerializeField]  // Serialized for debugging
    private List<Vector3> mBoundaryPoints;

    /// <summary>
    /// Non-null while a recalculation is pending. RecalcTownBounds sets it back to null at its end
    /// so later events can schedule another.
    /// </summary>
    private Coroutine mRecalcInvoke;
    private LocalNavMeshBuilder mNavMeshBuilder;

    public IEnumerable<Vector3> BoundaryPoints => mBoundaryPoints;

    private void Awake() {
      mSlotComp = GetComponent<SlotComponent>();    // we generate our initial estimate using the routing slots of our cluster
      mNavMeshBuilder = GetComponent<LocalNavMeshBuilder>();
    }

    private void Start() {
      Services.EventsManager.AddListener(GlobalEventType.kBuildingsChanged, this.gameObject, 0);
      Services.EventsManager.AddListener(GlobalEventType.kDayChanged, this.gameObject, 0);

      InitializedToSlotValues();

      Services.Town.SetBoundsCalculator(this);
    }

    public void OnEvent(GlobalEventType eventType, BaseEventData eventData) {
      // We need to recalc the town bounds, but we should refresh the slot values first, since undiscovered fog will have changed
      if (eventType == GlobalEventType.kDayChanged && mRecalcInvoke == null) {
        InitializedToSlotValues();
      }
      if (mRecalcInvoke == null) {
        mRecalcInvoke = StartCoroutine(CoroutineUtils.InvokeInRealtime(RecalcTownBounds, 1f));
      }
    }

    private void InitializedToSlotValues() {
      mBoundaryPoints = new List<Vector3>();
      var routingSlots = mSlotComp.GetAllSlotsOfType(SlotComponent.SlotType.ROUTING);

      foreach (var slotName in routingSlots) {
        var worldPos = mSlotComp.GetSlotWorldPosition(slotName);
        if (Services.Terrain != null) {
          worldPos.y = Services.Terrain.GetTerrainHeight(worldPos);
        }
        mBoundaryPoints.Add(worldPos);
      }
    }

    [ContextMenu("Calc Town Bounds")]
    public void RecalcTownBounds() {
      // DefaultTownCenter is used only when the town service is absent.
      var townCenter = Services.Town != null ? Services.Town.StartingCampLocation : DefaultTownCenter.position;

      // A copy is needed because mBoundaryPoints is cleared and refilled in the same pass. Points
      // whose search fails are dropped, so the list can shrink from one recalculation to the next.
      var initialBoundryPoints = new List<Vector3>(mBoundaryPoints);
      mBoundaryPoints.Clear();

      foreach (Vector3 endPoint in initialBoundryPoints) {
        var originToSlotDist = endPoint - townCenter;
        originToSlotDist.y = 0;
        // The direction is flattened to the ground plane before it is normalised, so the search
        // steps horizontally and the height comes from the terrain.
        originToSlotDist = originToSlotDist.normalized; // now this is our growth direction

        Vector3 validEndpoint;
        if (GetValidEndpointInFog(endPoint, originToSlotDist, out validEndpoint)) {
          // If this point is too far, lets split it into two to allow for more movement of the boundary.
          if (mBoundaryPoints.Count > 0) {
            var lastPoint = mBoundaryPoints[mBoundaryPoints.Count - 1];
            var lengthBetweenPoints = validEndpoint - lastPoint;
            // Example: with TooFarSplitDistance 40, if the last kept point and the new point are
            // 50 apart, the point 25 along the segment is pushed outward from the centre. If that
            // search succeeds, the result is inserted before the new point.
            if (lengthBetweenPoints.magnitude > TooFarSplitDistance) {
              var midPointPos = (lengthBetweenPoints * 0.5f) + lastPoint;
              var midPointDir = (midPointPos - townCenter).normalized;

              Vector3 endPoint2;
              if (GetValidEndpointInFog(midPointPos, midPointDir, out endPoint2)) {
                mBoundaryPoints.Add(endPoint2);
              }
            }
          }

          mBoundaryPoints.Add(validEndpoint);
        }
      }

      mRecalcInvoke = null;
    }

    Vector3 TransformPoint(Vector3 pos, float distanceOffset, Vector3 growDirection) {
      return (distanceOffset * growDirection) + pos;
    }

    bool GetValidEndpointInFog(Vector3 origin, Vector3 growDirection, out Vector3 endPoint) {
      Vector3 nextEndpoint = origin;
      Vector3 candidateEndpoint = nextEndpoint;
      Vector3 lastRoutablePoint = origin;

      // Allows up to 10 steps with offsets of 5, 10, … 50. Each offset is measured from the
      // origin, not from the previous candidate.
      var currentTries = 10;
      float currentStep = 0f;
      Vector3 routablePoint;
      // If the origin already qualifies, the loop never runs, and the method returns the origin
      // with success.
      var isValidFogPoint = Services.FogOfWar.IsInCompleteFog(candidateEndpoint) && TerrainService.GetClosestRoutablePosition(candidateEndpoint, SearchForRoutablePositionDistance, out routablePoint);
      while (!isValidFogPoint && currentTries > 0) {
        currentStep += 5f;
        candidateEndpoint = TransformPoint(nextEndpoint, currentStep, growDirection);

        if (Services.Terrain != null) {
          candidateEndpoint.y = Services.Terrain.GetTerrainHeight(candidateEndpoint);
        }

        // Make sure we aren't out of bounds
        if (mNavMeshBuilder != null) {
          // Leaving the nav mesh builder's quantized bounds ends the search as a failure.
          if (!mNavMeshBuilder.QuantizedBounds().Contains(candidateEndpoint)) {
            // Stop iterating on if we're outside of the valid area.
            currentTries = 0;
            break;
          }
        }

        var isRoutable = TerrainService.GetClosestRoutablePosition(candidateEndpoint, SearchForRoutablePositionDistance, out routablePoint);
        if (isRoutable) {
          // The last routable position found is what gets returned, even when it is not in
          // complete fog.
          lastRoutablePoint = routablePoint;
        }

        isValidFogPoint = Services.FogOfWar.IsInCompleteFog(candidateEndpoint) & isRoutable;

        currentTries--;
      }

      endPoint = lastRoutablePoint;
      // Success requires tries to remain, so only a point found within the first nine steps
      // returns true. A match on the tenth step brings the count to zero.
      return currentTries > 0;    // make sure we found a valid point before we exhausted all the tries
    }
  }
}
