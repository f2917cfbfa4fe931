/*
 * Moves a character along a NavMeshAgent path and reports how each route ended through an
 * IRouteCallback. RouteToLocation sets the agent destination and raises a start request. Update
 * then waits until the path settles and IsInRoutingAnimationState is true before calling
 * OnRouteStarted. Each frame after that it checks for arrival, a partial path, a stall or a failed
 * path, and turns each into RequestRouteStop. Stops are deferred: RequestRouteStop only sets
 * flags, a later Update calls OnRouteFinished, and the callback fires on the Update after that
 * through mNeedToCallCallbackReason. The resolved walk style drives both the animator's Walkstyle
 * integer and the agent speed, and targets that could not be reached are kept in a history whose
 * entries expire after a number of game ticks.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Assets.Scripts.Components.HistoryTracker;
using Assets.Scripts.Components.Headlines;
using Assets.Scripts.Components.Routing;
using Assets.Scripts.Components.Stats;
using Assets.Scripts.HelperClasses;
using Assets.Scripts.Interactions.CustomYields;
using Assets.Scripts.Service;
using static Assets.Scripts.Service.DateTimeService;
using UnityEngine;
using UnityEngine.AI;
using Debug = UnityEngine.Debug;

namespace Assets.Scripts.Components
{
	[DisallowMultipleComponent]
	[RequireComponent(typeof(NavMeshAgent))]
	public class RoutingComponent : MonoBehaviour
	{
		public static bool kAlwaysLog;
		public bool LogVector;
		public float Radius = 1;
		public float WalkSpeed = 2f;
		public float RunSpeed = 4f;
		public float MinDistanceRemainingForRunning = 15f;
		private const float kMaxSpeedMultiplier = 4f;
		/// <summary>
		/// A negative value turns off UpdateSpeed entirely; with 0.5, road state and speed are
		/// re-evaluated at most every half second of scaled time.
		/// </summary>
		public float SecsBetweenTerrainSpeedChecks = -1f;
		public bool PerformNotMovingChecks = true;
		/// <summary>
		/// Holds the callback reason waiting to be delivered, with NotSet meaning none.
		/// OnRouteFinished or RequestRouteStop sets it only when a callback exists, and the next
		/// Update consumes it.
		/// </summary>
		private RoutingComponent.RouteStopReason mNeedToCallCallbackReason = RoutingComponent.RouteStopReason.NotSet;


		private HashSet<int> mUnreachableObjectIds = new HashSet<int>();
		/// <summary>
		/// Holds at most one entry per target id, because AddToUnreachableObjects reuses an
		/// existing entry. Each TimeStamp is the game tick until which that target counts as
		/// unreachable.
		/// </summary>
		private List<HistoryEntry> mUnreachableObjectHistory = new List<HistoryEntry>();
		/// <summary>
		/// This duration applies to targets that have no RoutingComponent; targets that have one
		/// use MoveableHoursToKeepUnreachable instead.
		/// </summary>
		public float StaticHoursToKeepUnreachableRecord = 24f;
		public float MoveableHoursToKeepUnreachable = 2f;

		[SerializeField, ReadOnly] public SlotComponent.SlotName DestinationSlot;
		[SerializeField, ReadOnly] public bool IsInRoutingAnimationState;
		/// <summary>
		/// The destination the caller asked for. It is compared against the agent's destination,
		/// which can differ from it, using kDistanceConsideredNotAtDestination.
		/// </summary>
		[SerializeField, ReadOnly] private Vector3 mRequestedDestination = Vector3.zero;
		[SerializeField, ReadOnly] private RoutingComponent.WalkStyle m_RequestedWalkStyle = RoutingComponent.WalkStyle.ChooseBest;

		/// <summary>
		/// The style actually used for the current route, resolved by CalculateWalkStyle from
		/// m_RequestedWalkStyle and the posture.
		/// </summary>
		private WalkStyle mCurrentRouteWalkStyle;

		protected Animator mAnimator;
		protected NavMeshAgent mNavMeshAgent;
		protected RoutingComponent.RouteStopReason mRouteStopRequestReason = RoutingComponent.RouteStopReason.NotSet;
		protected RoutingComponent.IRouteCallback mCallback;
		/// <summary>
		/// The id of the tracked target object, where 0 means there is none; it is reset to 0 in
		/// OnRouteFinished.
		/// </summary>
		protected long mTargetObjectId;

		/// <summary>
		/// True from OnRouteStarted until OnRouteFinished; while it is true, stop requests are
		/// deferred rather than applied at once.
		/// </summary>
		private bool mRouting;
		private bool mRouteStopRequested;
		/// <summary>
		/// True from a successful SetDestination until the route starts or a stop is requested;
		/// while it is true, Update only runs the start-wait logic.
		/// </summary>
		private bool mRoutingStartRequested;
		/// <summary>
		/// Stays true across frames while HandleNavLink is traversing a single off-mesh link.
		/// </summary>
		private bool mOnNavLink;
		private string mDebugCallStack;
		private RouteOptions mCurrentRouteOptions;

		public NavMeshPath NavAgentPath
		{
			get { return this.mNavMeshAgent.path; }
		}

		public bool IsRouting
		{
			get { return this.mRouting; }
		}

		public NavLinkStatus CurrentNavLinkStatus { get; private set; }

		public Vector3 RequestedDestination
		{
			get { return this.mRequestedDestination; }
		}

		private void DebugLog(string str)
		{
		}

		protected virtual void Awake()
		{
			this.mAnimator = this.GetComponentInChildren<Animator>();

			this.mNavMeshAgent = this.GetComponent<NavMeshAgent>();

			if (this.mNavMeshAgent.enabled)
			{
				Debug.LogWarning("Nav mesh agent for characters should be disabled by default. " + this.name + "'s agent is enabled!",
					(UnityEngine.Object) this.gameObject);
			}
		}

		private void Start()
		{
			// The agent is enabled here only if no IncDisableNavAgent call is still outstanding;
			// this pairs with the warning in Awake.
			if (this.mNavAgentDisableRequests == 0)
			{
				this.mNavMeshAgent.enabled = true;
			}
			this.mNavMeshAgent.baseOffset = Services.LevelTuning.HeightMeshOffset;
			int id = (int) Utils.GetObjectIdNoAdd(this.gameObject);
			this.mNavMeshAgent.avoidancePriority = id;

			StatisticComponent stats = this.GetComponent<CharacterInstanceComponent>().Stats;
			this.mSpeedStat = stats.GetStatData(StatType.SPEED);

			this.mBuffComponent = this.GetComponent<BuffComponent>();

			this.ClearMoveDistancesArray();
		}

		/// <summary>
		/// This is to be used if something other than this routing component is going
		/// to move the object around directly and we don't want the navmesh agent to
		/// conflict with the movement this presumably a routing component provides
		/// </summary>
		public void IncDisableNavAgent()
		{
			// Only the 0→1 transition disables the agent and only the 1→0 transition in
			// DecDisableNavAgent re-enables it, so nested callers must pair their Inc and Dec
			// calls.
			++mNavAgentDisableRequests;
			if (mNavAgentDisableRequests == 1)
			{
				mNavMeshAgent.enabled = false;
			}
		}

		/// <summary>
		/// Re-enable usage of the nav mesh agent. See IncDisable.
		/// </summary>
		public void DecDisableNavAgent()
		{
			--mNavAgentDisableRequests;
			if (mNavAgentDisableRequests == 0)
			{
				mNavMeshAgent.enabled = true;
			}
		}

		/// <summary>
		/// Recent movement samples, newest first and capped at kNumMoveDistancesToTrack;
		/// IsMakingForwardProgress reads them to detect stalls.
		/// </summary>
		List<float> mLastCoupleMoveDistances = new List<float>();

		const int kNumMoveDistancesToTrack = 20;
		private float mLastDistanceMoveRecordTime;
		const float kMinTimeBetweenChecks = .25f;

		[SerializeField, ReadOnly] private Vector3 mLastPos;
		private List<Vector3> mDebugDrawDestinations;
		private List<Vector3> mDebugDrawErrorDestinations;
		private float mTimeUntilNextSpeedCalculation;
		private const float kDistanceConsideredNotAtDestination = 4f;
		private const float kStoppedMovingFinishRouteDistance = 0.1f;
		private const float kEffectivelyZeroMovement = 0.01f;
		bool mUpdatedDestinationWhileRouting;

		float mTimeWaitedBeforeStartRoute;
		const float kMaxTimeToWaitBeforeStartRoute = 2f;

		private void ClearMoveDistancesArray()
		{
			mLastCoupleMoveDistances.Clear();
			mLastDistanceMoveRecordTime = 0f;
		}

		public virtual void Update()
		{
			// A pending stop is handled before anything else, and the frame ends right after
			// OnRouteFinished, so the queued callback runs on the following frame.
			if (mRouteStopRequested)
			{
				// if we are currently on an offmesh link we can only stop after we've arrived at its destination
				if (mNavMeshAgent.isOnOffMeshLink && mNavMeshAgent.autoTraverseOffMeshLink)
				{
					DebugLog("Not stopping route yet. On Offmesh link: " + mNavMeshAgent.currentOffMeshLinkData);
					return;
				}

				// OnRouteFinished counts the route as a success only if this flag is true and the
				// path is also complete.
				OnRouteFinished(mRouteStopRequestReason == RouteStopReason.Success);
				mRouteStopRequestReason = RouteStopReason.NotSet;
				mRouteStopRequested = false;
				return;
			}

			if (mNeedToCallCallbackReason != RouteStopReason.NotSet)
			{
				// The reason and mCallback are cleared before the call, so a handler that starts a
				// new route does not have its new callback or reason wiped afterwards.
				RouteStopReason stopReason = mNeedToCallCallbackReason;
				mNeedToCallCallbackReason = RouteStopReason.NotSet;
				if (mCallback != null)
				{
					IRouteCallback callback = mCallback;
					mCallback = null;
					callback.OnRouteStopped(stopReason);
				}
			}

			// The agent's destination can lag behind or differ from the requested one; the start
			// and arrival checks below use this gap.
			float distanceToSetDestination = Vector3.Distance(mRequestedDestination, mNavMeshAgent.destination);

			if (mRoutingStartRequested)
			{
				// using this mNavMeshAgent.pathStatus is not ideal, since if the target location is unreachable then this will
				// yield forever until its timeout is reached. odds are there are other ways to find this out
				if (mNavMeshAgent.pathStatus == NavMeshPathStatus.PathComplete && distanceToSetDestination > kDistanceConsideredNotAtDestination)
				{
					mTimeWaitedBeforeStartRoute += Time.unscaledDeltaTime;
					DebugLog("Not starting route yet. The destination is not the same as the requested destination even though path status is complete. Going to keep trying");

					if (mTimeWaitedBeforeStartRoute > kMaxTimeToWaitBeforeStartRoute || !mNavMeshAgent.SetDestination(mRequestedDestination))
					{
						mRoutingStartRequested = false;
						// Routing has not started yet, so this stop takes effect at once and
						// clears mRoutingStartRequested. Only the callback is deferred.
						RequestRouteStop(RouteStopReason.CouldNotReachDestination);
						return;
					}
				}
				else if (IsInRoutingAnimationState)
				{
					DebugLog("Starting Route. requested dest:" + mRequestedDestination + " final dest:" + mNavMeshAgent.destination);
					OnRouteStarted();
					mRoutingStartRequested = false;
					return;
				}
				else
				{
					DebugLog("Waiting for RoutingAnimationState");
					// 0.01 meets kMinSpeedForAnimation, so Walkstyle takes the route's nonzero
					// style while the agent is held in place.
					UpdateAnimationParameters(.01f, 0f);
					mNavMeshAgent.isStopped = true;
				}

				return;
			}

			if (!mRouting)
			{
				return;
			}

			// While the game is paused no checks run and no movement samples are taken, so a pause
			// cannot trigger the stall abort.
			if (Services.DateTime.CurrentGameSpeed == GameSpeed.Paused)
			{
				return;
			}

			if (mNavMeshAgent.pathPending)
			{
				return;
			}

			if (mNavMeshAgent.pathStatus == NavMeshPathStatus.PathPartial &&
			    CurrentRouteHasRouteOption(RouteOptions.FAIL_IMMEDIATELY_IF_PARTIAL))
			{
				DebugLog("Path to " + mRequestedDestination + " is a partial path. Option FAIL_IMMEDIATELY_IF_PARTIAL is set. Failing route");
				RequestRouteStop(RouteStopReason.CouldNotReachDestination);
			}
			else if (mNavMeshAgent.remainingDistance > mNavMeshAgent.stoppingDistance)
			{
				// This is the distance covered in a single frame. It is only stored every
				// kMinTimeBetweenChecks, so each sample is one frame's movement rather than the
				// total for the interval.
				float distanceMovedSinceLastUpdate = Vector3.Distance(mLastPos, transform.position);
				mLastPos = transform.position;

				if (!mNavMeshAgent.isStopped)
				{
					float now = Time.time;
					if (now - mLastDistanceMoveRecordTime >= kMinTimeBetweenChecks)
					{
						mLastDistanceMoveRecordTime = now;

						mLastCoupleMoveDistances.Insert(0, distanceMovedSinceLastUpdate);
						if (mLastCoupleMoveDistances.Count > kNumMoveDistancesToTrack)
						{
							mLastCoupleMoveDistances.RemoveAt(mLastCoupleMoveDistances.Count - 1);
						}
					}
				}

				// A stall that ends within 0.1 of the request snaps the transform to the agent
				// destination and counts as success; a stall anywhere farther away fails the
				// route.
				if (PerformNotMovingChecks && !IsMakingForwardProgress())
				{
					if (Vector3.Distance(mRequestedDestination, transform.position) < kStoppedMovingFinishRouteDistance)
					{
						DebugLog("Character is basically not moving but we're within the route stoping distance. setting route as success");
						transform.position = mNavMeshAgent.destination;
						RequestRouteStop(RouteStopReason.Success);
					}
					else
					{
						DebugLog("Character is basically not moving and still far from destination. aborting route");
						RequestRouteStop(RouteStopReason.CouldNotReachDestination);
					}
				}

				// The animation is driven from the agent's desired velocity rather than its actual
				// movement.
				UpdateAnimationParameters(mNavMeshAgent.desiredVelocity.magnitude, mNavMeshAgent.angularSpeed);

				if (mNavMeshAgent.isOnOffMeshLink)
				{
					if (IsInRoutingAnimationState)
					{
						HandleNavLink();
					}
					else
					{
						DebugLog("Not yet handling nav link because not yet in a routing animation state");
					}
				}
			}
			else if (mNavMeshAgent.pathStatus == NavMeshPathStatus.PathComplete)
			{
				if (mUpdatedDestinationWhileRouting && distanceToSetDestination > kDistanceConsideredNotAtDestination)
				{
					Debug.Log(this.name + "'s route would have failed because we tried to update the destination and its new destination just didn't get reached");
					RequestRouteStop(RouteStopReason.CouldNotReachDestination);
					return;
				}

				RequestRouteStop(RouteStopReason.Success);
			}
			else
			{
				// The path is partial or invalid here. The target is recorded as unreachable only
				// when this object has a HeadlineManagerComponent with a thought balloon, but the
				// route fails either way.
				HeadlineManagerComponent headlineManagerComponent = this.GetComponent<HeadlineManagerComponent>();
				if (headlineManagerComponent != null && headlineManagerComponent.ThoughtBalloon)
				{
					headlineManagerComponent.ThoughtBalloon.ShowBalloon(GlobalGameData.Tuning.RouteFailThoughtBalloon);

					if (mTargetObjectId != 0)
					{
						GameObject targetObject = Service.Services.ObjectManager.GetObject(mTargetObjectId);
						if (targetObject != null)
						{
							AddToUnreachableObjects(targetObject, mRequestedDestination, "routing component route fail");
						}
					}
				}

				RequestRouteStop(RouteStopReason.CouldNotReachDestination);
			}
		}

		/// <summary>
		/// Returns true until 15 samples exist, which takes at least 3.75 s at 0.25 s spacing.
		/// After that it returns true only if some sample is above the threshold: 0.01, or 0.04 on
		/// a stale path, scaled down when timeScale is below 1. For example, at timeScale 0.5 on a
		/// fresh path the threshold is 0.005, so samples of 0.004 all count as no progress.
		/// </summary>
		bool IsMakingForwardProgress()
		{
			if (mLastCoupleMoveDistances.Count < 15)
			{
				return true;
			}

			foreach (float f in mLastCoupleMoveDistances)
			{
				float minValue = mNavMeshAgent.isPathStale ? 0.04f : kEffectivelyZeroMovement;

				float timeScale = Time.timeScale;
				if (timeScale < 1f)
				{
					minValue *= timeScale;
				}

				if (f > minValue)
				{
					return true;
				}
			}

			return false;
		}

		public bool CurrentRouteHasRouteOption(RouteOptions option)
		{
			return (mCurrentRouteOptions & option) != 0;
		}

		/// <summary>
		/// An explicit request wins. ChooseBest defers to the posture: Run drops to Walk when the
		/// straight-line distance is under MinDistanceRemainingForRunning (10 against 15 gives
		/// Walk) unless the posture forces its style. Without a PostureComponent the style stays
		/// ChooseBest, which GetNonZeroRouteWalkStyle maps to 1.
		/// </summary>
		private void CalculateWalkStyle()
		{
			{
				mCurrentRouteWalkStyle = m_RequestedWalkStyle;

				if (mCurrentRouteWalkStyle == WalkStyle.ChooseBest)
				{
					PostureComponent posture = GetComponent<PostureComponent>();
					if (posture != null)
					{
						WalkStyle goHereStyle = posture.CurrentPosture.GetGoHereWalkStyle();
						float remainingRoutes = Vector3.Distance(mRequestedDestination, transform.position);

						if (!posture.CurrentPosture.ForceWalkStyleAlways && goHereStyle == WalkStyle.Run && remainingRoutes < MinDistanceRemainingForRunning)
						{
							goHereStyle = WalkStyle.Walk;
						}

						if (goHereStyle == WalkStyle.ChooseBest)
						{
							goHereStyle = WalkStyle.Walk;
						}

						mCurrentRouteWalkStyle = goHereStyle;
					}
				}
			}
		}

		private void OnRouteStarted()
		{
			if (!this.mRouting)
			{
				// The agent drives the transform only while routing; OnRouteFinished switches this
				// back off.
				this.mNavMeshAgent.updateRotation = true;
				this.mNavMeshAgent.updatePosition = true;
				// the agent sometimes gets left in stopped status
				this.mNavMeshAgent.isStopped = false;

				CalculateWalkStyle();

				this.mRouting = true;
				// Clearing the samples and resetting mLastPos keeps movement from before the route
				// out of the first stall check.
				ClearMoveDistancesArray();
				mLastPos = transform.position;
				mUpdatedDestinationWhileRouting = false;
				UpdateAnimationParameters(.01f, 0f);
				// This must run after CalculateWalkStyle, because the chosen style decides between
				// RunSpeed and WalkSpeed.
				SetSpeedBasedOnWalkstyle();
			}
		}

		/// <summary>
		/// Does nothing except zero the animation when no route is active. A target is removed from
		/// the unreachable history whenever the path is complete, whatever the stop reason, and the
		/// callback is only queued here.
		/// </summary>
		private void OnRouteFinished(bool routeStopReasonWasSuccess)
		{
			if (this.mRouting)
			{
				bool weSuccessfullyGotHere = false;

				this.mNavMeshAgent.updateRotation = false;
				this.mNavMeshAgent.updatePosition = false;

				mDebugDrawDestinations = null;
				mDebugDrawErrorDestinations = null;

				mUpdatedDestinationWhileRouting = false;

				this.mRouting = false;
				if (mNavMeshAgent.isOnNavMesh)
				{
					bool onMesh = mNavMeshAgent.pathStatus == NavMeshPathStatus.PathComplete;

					if (mTargetObjectId != 0 && onMesh)
					{
						this.RemoveFromUnreachableObjects(mTargetObjectId);
					}

					weSuccessfullyGotHere = routeStopReasonWasSuccess && onMesh;

					if (weSuccessfullyGotHere)
					{
						if (mTargetObjectId != 0)
						{
							GameObject targetObject = Service.Services.ObjectManager.GetObject(mTargetObjectId);
							if (targetObject != null)
							{
								this.TurnToFace(targetObject);
							}
						}
					}

					mNavMeshAgent.ResetPath();
					mNavMeshAgent.isStopped = true;
				}

				mTargetObjectId = 0;

				// mRouteStopRequestReason is still the reason for this stop here, because Update
				// resets it only after this call returns.
				bool stopReasonWasCancelled = mRouteStopRequestReason == RouteStopReason.Cancelled;

				if (weSuccessfullyGotHere && !stopReasonWasCancelled)
				{
					float distanceAway = Vector3.Distance(mRequestedDestination, transform.position);
					// With a stopping distance of 1 and the actor 6 units away, 6 > max(1, 4), so
					// a success that far off logs a warning.
					float distanceToShowError = Math.Max(mNavMeshAgent.stoppingDistance, kDistanceConsideredNotAtDestination);
					if (distanceAway > distanceToShowError)
					{
						string message = name + "'s route is being counted as success even though actor never reached requested destination: " + mRequestedDestination + ". It is " + distanceAway + " away from that";
						DebugLog(message);
						Debug.LogWarning(message, gameObject);
						Debug.LogWarning("Route Request Callstack: " + mDebugCallStack);
					}
				}

				if (this.mCallback != null)
				{
					mNeedToCallCallbackReason = mRouteStopRequestReason;
				}
			}

			UpdateAnimationParameters(0f, 0f);
		}

		/// <summary>
		/// On the first call for a link it looks for a NavLinkAnimator on the nav mesh owner. If
		/// one is found, OnStartLink and then UpdateLink drive the link until Completed. Otherwise
		/// the transform moves straight toward the link end at agent speed and calls
		/// CompleteOffMeshLink on arrival.
		/// </summary>
		public void HandleNavLink()
		{
			if (!this.mOnNavLink)
			{
				this.mOnNavLink = true;

				GameObject navObject = this.mNavMeshAgent.navMeshOwner as GameObject;
				DebugLog("Starting offmesh link: " + navObject);

				this.mNavLinkAnimationHandler = navObject != null ? navObject.GetComponent<NavLinkAnimator>() : null;
				if ((UnityEngine.Object) this.mNavLinkAnimationHandler != (UnityEngine.Object) null)
				{
					this.CurrentNavLinkStatus = NavLinkStatus.NotStarted;
					this.CurrentNavLinkStatus = this.mNavLinkAnimationHandler.OnStartLink(this);
				}
			}
			else if ((UnityEngine.Object) this.mNavLinkAnimationHandler != (UnityEngine.Object) null)
			{
				this.CurrentNavLinkStatus = this.mNavLinkAnimationHandler.UpdateLink(this);
				if (this.CurrentNavLinkStatus == NavLinkStatus.Completed)
				{
					this.mOnNavLink = false;
					this.mNavLinkAnimationHandler = (NavLinkAnimator) null;
					this.CurrentNavLinkStatus = NavLinkStatus.NotOnNavLink;
				}
			}
			else
			{
				OffMeshLinkData offMeshLinkData = this.mNavMeshAgent.currentOffMeshLinkData;
				// The link end lies on the nav mesh, so baseOffset is added to match the height at
				// which the transform is held.
				Vector3 b = offMeshLinkData.endPos + Vector3.up * this.mNavMeshAgent.baseOffset;
				this.mNavMeshAgent.transform.position = Vector3.MoveTowards(this.mNavMeshAgent.transform.position, b, this.mNavMeshAgent.speed * Time.deltaTime);
				this.TurnToFace(b);
				// Exact equality works here because MoveTowards returns the target itself once it
				// is within one step.
				if (this.mNavMeshAgent.transform.position == b)
				{
					this.mNavMeshAgent.CompleteOffMeshLink();
					this.UpdateHeightOffset();
					this.mOnNavLink = false;
				}
			}
		}

		public void UpdateHeightOffset()
		{
			// Indoor nav areas use no height offset, and every other area uses the level's tuned
			// offset, as set in Start.
			if (TerrainService.GetNavMeshAreaTypeAtPos(this.transform.position) == Utils.NavMeshAreas.Indoor)
			{
				this.mNavMeshAgent.baseOffset = 0.0f;
			}
			else
			{
				this.mNavMeshAgent.baseOffset = Services.LevelTuning.HeightMeshOffset;
			}
		}

		public void TurnToFace(GameObject target)
		{
			Vector3 dirToFace = target.transform.position - transform.position;
			if (dirToFace != Vector3.zero)
			{
				transform.rotation = Quaternion.LookRotation(dirToFace);
			}
		}

		public IEnumerator TurnToFaceYielding(GameObject target)
		{
			// The target may be destroyed during the one-tick wait, hence the Unity null check
			// before turning.
			yield return new WaitForNextTick();
			if (target != null)
			{
				TurnToFace(target);
			}
		}

		public void TurnToFace(Vector3 position)
		{
			Vector3 dirToFace = position - transform.position;
			// The vertical component is dropped so the turn only changes yaw.
			dirToFace.y = 0f;
			if (dirToFace != Vector3.zero)
			{
				transform.rotation = Quaternion.LookRotation(dirToFace);
			}
		}

		public void RouteToLocation(Vector3 location, float stoppingDistance, IRouteCallback callback)
		{
			RouteToLocation(location, stoppingDistance, null, callback, RouteOptions.None);
		}

		/// <summary>
		/// If a route is already active or pending, it is torn down synchronously first: its
		/// callback is detached, the route is finished at once, any queued reason is discarded, and
		/// the old callback hears Cancelled right away.
		/// </summary>
		public void RouteToLocation(Vector3 location, float stoppingDistance, GameObject trackedObject, IRouteCallback callback, RouteOptions options = RouteOptions.None)
		{
			if (mRouting || mRoutingStartRequested)
			{
				string stackTrace = StackTraceUtility.ExtractStackTrace();

				Debug.LogWarning(name + " is attempting to RouteToLocation when another route has been requested or we are already routing! mRouting:" +
				                 mRouting + " mRoutingStartRequested:" + mRoutingStartRequested + " stack: " + stackTrace + "\n\n Previous call was from: " + mDebugCallStack);
				IRouteCallback previousCallback = mCallback;
				mCallback = null;
				RequestRouteStop(RouteStopReason.CouldNotReachDestination);
				if (mRouteStopRequested)
				{
					OnRouteFinished(false);
					mRouteStopRequestReason = RouteStopReason.NotSet;
					mRouteStopRequested = false;
				}
				mNeedToCallCallbackReason = RouteStopReason.NotSet;
				if (previousCallback != null)
				{
					previousCallback.OnRouteStopped(RouteStopReason.Cancelled);
				}
			}

			mDebugCallStack = StackTraceUtility.ExtractStackTrace();

			mCallback = callback;

			// No idea how many places rely on this actually taking the passed in value
			mNavMeshAgent.stoppingDistance = Mathf.Max(0.01f, stoppingDistance);

			mNavMeshAgent.ResetPath();
			// Between routes the agent does not update the transform, so the agent is re-synced to
			// the transform's position before pathing.
			mNavMeshAgent.Warp(transform.position);

			mCurrentRouteOptions = options;

			mRequestedDestination = location;

			mTimeWaitedBeforeStartRoute = 0;

			// When SetDestination fails, the callback is invoked synchronously instead of
			// deferred. It gets Success if the actor is already within stopping distance and
			// CouldNotReachDestination otherwise, and no route start is requested.
			if (mNavMeshAgent.SetDestination(mRequestedDestination))
			{
				DebugLog("Route Destination Set to " + mRequestedDestination);

				mTargetObjectId = trackedObject != null ? Utils.GetObjectIdNoAdd(trackedObject) : 0;

				CalculateWalkStyle();

				mRoutingStartRequested = true;
			}
			else
			{
				DebugLog("SetDestination returned false for dest: " + mRequestedDestination);
				mCallback = null;

				if (Vector3.Distance(mRequestedDestination, transform.position) <= stoppingDistance)
				{
					callback?.OnRouteStopped(RouteStopReason.Success);
				}
				else
				{
					Debug.LogWarning(gameObject + " Could not even set destination " + location + " stop distance " + stoppingDistance, gameObject);
					callback?.OnRouteStopped(RouteStopReason.CouldNotReachDestination);
				}
			}

			if (Vector3.Distance(mRequestedDestination, mNavMeshAgent.destination) > kDistanceConsideredNotAtDestination)
			{
				DebugLog("Requested destination and navmesh agent destination are not the same. Need to wait before starting route");
			}
		}

		/// <summary>
		/// Setting the flag makes the arrival check in Update verify that the new destination was
		/// really adopted. Agent speed is only reapplied by the next terrain speed check, if those
		/// are enabled.
		/// </summary>
		public void UpdateDestinationWithoutCancellingRoute(Vector3 destination)
		{
			mRequestedDestination = destination;
			mNavMeshAgent.SetDestination(destination);
			mUpdatedDestinationWhileRouting = true;

			CalculateWalkStyle();
		}

		public void Teleport(Vector3 pos)
		{
			mNavMeshAgent.Warp(pos);
		}

		public void CancelRoute()
		{
			RequestRouteStop(RouteStopReason.Cancelled);
		}

		public void ForceSuccessStop()
		{
			RequestRouteStop(RouteStopReason.Success);
		}

		/// <summary>
		/// While routing, this only records the reason for Update to act on. Otherwise it cancels
		/// any pending start at once and queues the callback for the next Update.
		/// </summary>
		void RequestRouteStop(RouteStopReason reason)
		{
			if (mRouting)
			{
				mRouteStopRequestReason = reason;
				mRouteStopRequested = true;
			}
			else
			{
				mRoutingStartRequested = false;

				if (mCallback != null)
				{
					mNeedToCallCallbackReason = reason;
				}

				UpdateAnimationParameters(0f, 0f);
			}
		}
		
		public bool IsUnreachable(long objId)
		{
			HistoryEntry entry = GetHistoryEntry(objId);
			// True only while the current game tick is before the entry's expiry tick.
			return entry != null && Services.DateTime.GameTicksElapsed < entry.TimeStamp;
		}

		public HistoryEntry GetHistoryEntry(long objId)
		{
			foreach (HistoryEntry entry in mUnreachableObjectHistory)
			{
				if (entry.TargetId == objId)
				{
					return entry;
				}
			}
			return null;
		}

		public void AddToUnreachableObjects(GameObject obj, Vector3 location, string info = null)
		{
			long objectId = Utils.GetObjectIdNoAdd(obj);
			long myObjectId = Utils.GetObjectIdNoAdd(this.gameObject);
			if (myObjectId == objectId)
			{
				Debug.LogWarning(gameObject + " : attempting to add self to list of unreachables. How did we get here??!");
				return;
			}

			HistoryEntry entry = this.GetHistoryEntry(objectId);
			if (entry == null)
			{
				entry = new HistoryEntry();
				entry.TargetId = objectId;
				mUnreachableObjectHistory.Add(entry);
			}

			float hoursBeforeTryingAgain = obj.GetComponent<RoutingComponent>() == null ? StaticHoursToKeepUnreachableRecord : MoveableHoursToKeepUnreachable;

			// The code counts 3,600,000 game ticks per hour, so 24 hours adds 86,400,000 ticks and
			// 2 hours adds 7,200,000. Re-adding a target refreshes its expiry and location.
			entry.TimeStamp = Services.DateTime.GameTicksElapsed + (long)(hoursBeforeTryingAgain * 3600000f);
			entry.Location = location;
		}

		public void RemoveFromUnreachableObjects(long objId)
		{
			// Removes every entry with this id.
			mUnreachableObjectHistory.RemoveAll(
				delegate(HistoryEntry x)
				{
					return (x.TargetId == objId);
				}
			);
		}
		
		public interface IRouteCallback
		{
			void OnRouteStopped(RouteStopReason stopReason);
		}

		public enum WalkStyle
		{
			ChooseBest,
			Walk,
			Run,
			Stalk,
			FearRun,
			Fly
		}

		public enum RouteStopReason
		{
			NotSet = -1,
			Success,
			CouldNotReachDestination,
			Cancelled
		}

		[Flags]
		public enum RouteOptions
		{
			None = 0,
			FAIL_IMMEDIATELY_IF_PARTIAL = 1,
		}

		public enum NavLinkStatus
		{
			NotOnNavLink = -1,
			NotStarted = 0,
			GoingToStartPoint = 1,
			GoingToMidpoint = 2,
			GoingToEndPoint = 3,
			Completed = 4,
		}

		public void RequestWalkStyle(WalkStyle style)
		{
			m_RequestedWalkStyle = style;
		}

		public void UnrequestWalkStyle(WalkStyle style)
		{
			// The argument is not read; the request always returns to ChooseBest.
			m_RequestedWalkStyle = WalkStyle.ChooseBest;
		}

		private int GetNonZeroRouteWalkStyle()
		{
			// ChooseBest is mapped to 1, the value of Walk, so a moving character never sends 0.
			return mCurrentRouteWalkStyle == RoutingComponent.WalkStyle.ChooseBest ? 1 : (int) mCurrentRouteWalkStyle;
		}

		private void UpdateAnimationParameters(float desiredSpeed, float angularSpeed)
		{
			int oldWalkstyle = this.mAnimator.GetInteger(kWalkStyleParamName);
			// Walkstyle is 0 when idle. It takes the route style when the speed is at least 0.01
			// or the angular speed is above 0.1. The animator is written only when the value
			// changes.
			int newWalkStyle = desiredSpeed >= kMinSpeedForAnimation || angularSpeed > kStoppedMovingFinishRouteDistance ? this.GetNonZeroRouteWalkStyle() : 0;

			if (oldWalkstyle != newWalkStyle)
			{
				this.DebugLog("Setting walk style to " + newWalkStyle + " desiredspeed:" + desiredSpeed + " angularSpeed:" + angularSpeed);
				this.mAnimator.SetInteger(RoutingComponent.kWalkStyleParamName, newWalkStyle);
			}

			UpdateSpeed();
		}

		public string GetDebugLog()
		{
			return string.Empty;
		}

		public const string kWalkStyleParamName = "Walkstyle";
		private Stats.StatData mSpeedStat;
		private BuffComponent mBuffComponent;
		private int mNavAgentDisableRequests;
		private const string kOnRoadParameterName = "IsOnRoad";
		private NavLinkAnimator mNavLinkAnimationHandler;
		private const float kMinSpeedForAnimation = 0.01f;

		private void SetSpeedBasedOnWalkstyle()
		{
			// Run and FearRun use RunSpeed and every other style uses WalkSpeed.
			float speed = (mCurrentRouteWalkStyle == WalkStyle.Run || mCurrentRouteWalkStyle == WalkStyle.FearRun) ? RunSpeed : WalkSpeed;

			// This may be the wrong way to use this
			if (mSpeedStat != null)
			{
				// The speed stat is treated as a percentage: 50 gives 1.5, so a walk speed of 2
				// becomes 3. A stat of 400 would give 5, which is clamped to 4.
				float multiplier = Mathf.Clamp(mSpeedStat.Value * 0.01f + 1f, -kMaxSpeedMultiplier, kMaxSpeedMultiplier);
				speed *= multiplier;
			}

			mNavMeshAgent.speed = speed;
		}

		private void UpdateSpeed()
		{
			if (SecsBetweenTerrainSpeedChecks < 0)
			{
				return;
			}

			float now = Time.time;
			if (now > mTimeUntilNextSpeedCalculation)
			{
				// Road areas add the on-road buff and set IsOnRoad; anything else removes the
				// buff. The speed is recomputed afterwards.
				if (TerrainService.GetNavMeshAreaTypeAtPos(transform.position) == Utils.NavMeshAreas.Road)
				{
					mBuffComponent.AddBuff(GlobalGameData.Tuning.OnRoadBuff);
					mAnimator.SetBool(kOnRoadParameterName, true);
				}
				else
				{
					mBuffComponent.RemoveBuff(GlobalGameData.Tuning.OnRoadBuff);
					mAnimator.SetBool(kOnRoadParameterName, false);
				}

				SetSpeedBasedOnWalkstyle();

				mTimeUntilNextSpeedCalculation = now + SecsBetweenTerrainSpeedChecks;
			}
		}

		public void SetDebugDestinationsToDraw(List<Vector3> destinations, List<Vector3> failures)
		{
			// These lists are only drawn by OnDrawGizmos, and OnRouteFinished sets them back to
			// null.
			mDebugDrawDestinations = destinations;
			mDebugDrawErrorDestinations = failures;
		}

		private void OnDrawGizmos()
		{
			Gizmos.color = Color.green;
			if (mNavMeshAgent != null)
			{
				// Path corners are drawn as green segments, destinations as green spheres and
				// failures as red spheres.
				Vector3[] pathPoints = mNavMeshAgent.path.corners;
				for (int index = 1; index < pathPoints.Length; ++index)
				{
					Gizmos.DrawLine(pathPoints[index - 1], pathPoints[index]);
				}

				if (mDebugDrawDestinations != null)
				{
					foreach (Vector3 dest in mDebugDrawDestinations)
					{
						Gizmos.DrawWireSphere(dest, 0.2f);
					}
				}

				if (mDebugDrawErrorDestinations != null)
				{
					Gizmos.color = Color.red;
					foreach (Vector3 dest in mDebugDrawErrorDestinations)
					{
						Gizmos.DrawWireSphere(dest, 0.2f);
					}
				}
			}
		}
	}
}
