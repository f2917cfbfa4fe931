/*
 * Base class for one action an actor performs, such as routing to a target, playing animations or
 * loops, and then applying its rewards. Setup takes an InteractionAssetDefinition and
 * InteractionData, gives the instance an id and caches the actor's components. The lifecycle
 * methods then move InteractionState from CREATED to EXITED, while each subclass supplies Run as a
 * coroutine. Exit reasons build up as flags; adding any of them stops the current route, and only
 * a plain SUCCESS lets CallComplete apply motives, experience and buffs. The instance owns its
 * target reservation, route planner, animator parameter overrides and animation event callbacks,
 * and UnlinkTarget, ClearExistingRoutePlanner and CallExit undo them.
 */
using Assets.Scripts.Animation;
using Assets.Scripts.Components;
using Assets.Scripts.Components.Catalog;
using Assets.Scripts.Components.Interactions;
using Assets.Scripts.Components.Motives;
using Assets.Scripts.Components.Routing;
using Assets.Scripts.Components.Stats;
using Assets.Scripts.Components.Trait;
using Assets.Scripts.HelperClasses;
using Assets.Scripts.Interactions.CustomYields;
using Assets.Scripts.Service;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Scripts.Interactions
{
	/// <summary>
	/// Implements the route planner owner and reference list referer interfaces, so
	/// OnRouteStatusChanged, OnRefReset, GetRepresentativeObject and GetDestination serve those
	/// callers.
	/// </summary>
	public abstract class Interaction : RoutePlanner.IRoutePlanOwner, ReferenceListComponent.IReferer, ReferenceListComponent.IRefererWithPosition
	{
		/// <summary>
		/// TryPushAsContinuation turns AUTONOMY (3) into AUTONOMOUS_CONTINUATION (4) for follow-up
		/// interactions.
		/// </summary>
		public enum InteractionPriority
		{
			NONE = 0,
			IDLE = 1,
			REACTION = 2,
			AUTONOMY = 3,
			AUTONOMOUS_CONTINUATION = 4,
			POSTURE_TRANSITION = 5,
			FULFILL_NEEDS = 6,
			SOCIAL_RESPONSE = 10,
			COMBAT_NONCRITICAL = 99,
			COMBAT = 100,
			COMBAT_CRITICAL = 101,
			INTERACTION_LOAD_RESTORE = 900,
			USER_DIRECTED = 1000,
			MOTIVE_STRESS_EXIT = 1001,
			MOTIVE_DISTRESS = 2000,
			FORCED = 10000,
			MAX_DEATH = 1000000
		}

		/// <summary>
		/// Flags enum: AddExitReason ORs reasons together and HasOneOfExitReason tests them.
		/// DEFAULT is 0x47, the union of SUCCESS (1), USER_CANCELLED (2), HIGHER_PRIORITY_NEXT (4)
		/// and GENERIC_FAILURE (0x40).
		/// </summary>
		[Flags]
		public enum ExitReason
		{
			NONE = 0,
			SUCCESS = 1,
			USER_CANCELLED = 2,
			HIGHER_PRIORITY_NEXT = 4,
			ROUTE_FAILED = 8,
			SIMILAR_ITEM_QUEUED = 0x10,
			TRANSITION_FAILED = 0x20,
			GENERIC_FAILURE = 0x40,
			LINKED_INTERACTION_FAILED = 0x80,
			EXCEPTION_THROWN = 0x100,
			FAILED_TO_RESERVE = 0x200,
			MOTIVE_STRESS_EXIT = 0x400,
			DEFAULT = 0x47
		}

		/// <summary>
		/// OnQueued, OnTransitioning, CallStart, SetRunning, CallComplete and CallExit advance the
		/// state in the listed order; AddExitReason checks for QUEUED.
		/// </summary>
		public enum InteractionState
		{
			UNKNOWN,
			CREATED,
			QUEUED,
			TRANSITIONING,
			STARTED,
			RUNNING,
			EXITING,
			EXITED
		}

		public delegate void LoopCallback(float elapsedTime);

		public delegate void AnimationEventCallback(AnimationEventId eventId);

		/// <summary>
		/// Static, so all subclasses share it; each Setup call takes the current value and then
		/// increments it, so ids start at 1.
		/// </summary>
		private static int kNextInteractionId = 1;

		public float AutonomyScore;

		protected InteractionPriority mRunPriority;

		private GameObject mActor;

		private GameObject mTarget;

		private InteractionAssetDefinition mDefinition;

		private InteractionState mState;

		private ExitReason mExitReasons;

		protected Animator mAnimator;

		protected AnimatorHandler mAnimatorHandler;

		protected RoutingComponent mActorRoutingComponent;

		protected AutonomyComponent mActorAutonomyComponent;

		protected MotiveComponent mActorMotiveComponent;

		protected ProfessionComponent mActorProfessionComponent;

		protected StatisticComponent mActorStatComponent;

		protected CharacterInstanceComponent mActorCharacterInstance;

		protected TraitComponent mActorTraitComponent;

		protected BuffComponent mActorBuffComponent;

		protected MoodTrackerComponent mActorMoodTrackerComponent;

		private InteractionData mData;

		private int mId;

		private List<Interaction> mContinuations;

		private RoutePlanner mRoutePlanner;

		/// <summary>
		/// Negative infinity means no route end has been saved; GetDestination returns it when no
		/// planner is attached.
		/// </summary>
		private Vector3 mSavedRouteDestination = Vector3.negativeInfinity;

		protected string mCachedInteractionName;

		/// <summary>
		/// NONE while nothing is reserved; ReserveTarget sets it to the definition's UseReserve and
		/// ReleaseTargetReservation resets it, so the matching type is removed.
		/// </summary>
		private ReferenceListComponent.ReferenceType mCurrentReferenceType;

		/// <summary>
		/// Set by GrantActorExperience so CallComplete does not add its default 1x grant on top of
		/// an amount a subclass already granted.
		/// </summary>
		private bool mGrantedActorExperience;

		/// <summary>
		/// Snapshot taken in Setup, while actor and target still exist, for logging after the
		/// target has gone.
		/// </summary>
		private string mCachedDebugInfo;

		private ICustomAnimationYield mAnimationYield;

		/// <summary>
		/// These hold the original animator parameter values, captured the first time each name is
		/// overridden through SetAnim*, and OnExit restores them.
		/// </summary>
		private Dictionary<string, int> mOriginalAnimationIntData;

		private Dictionary<string, bool> mOriginalAnimationBoolData;

		private Dictionary<string, float> mOriginalAnimationFloatData;

		/// <summary>
		/// Maps event id to a one-shot callback; it is non-null only while
		/// GenericInteractionAnimCallback is subscribed to the animator handler.
		/// </summary>
		private Dictionary<AnimationEventId, AnimationEventCallback> mRegisteredAnimTriggers;

		/// <summary>
		/// Set by OnRefReset and handed out once by GetPendingException.
		/// </summary>
		private Exception mPendingException;

		public bool IsCancellable = true;

		/// <summary>
		/// Cleared by OnGameObjectDestroyed or by an exit reason added while QUEUED; once false,
		/// ShouldRun returns false without running Test.
		/// </summary>
		protected bool mIsValidToRun = true;

		public bool ReserveTargetAtEndOfRoute = true;

		private RoutingComponent.WalkStyle mRequestedWalkStyle;

		/// <summary>
		/// Stays -1 until the first ShouldStressExit call stamps the current game tick count.
		/// </summary>
		private long mTimeFirstCheckedStressExit = -1L;

		public InteractionPriority Priority => mRunPriority;

		public GameObject Actor => mActor;

		public GameObject Target => mTarget;

		public InteractionAssetDefinition Definition => mDefinition;

		public InteractionState State => mState;

		public ExitReason ExitReasons => mExitReasons;

		/// <summary>
		/// Exact equality, so SUCCESS combined with any other flag is not a success; for example,
		/// SUCCESS|ROUTE_FAILED = 9 gives false.
		/// </summary>
		public bool IsSuccess => mExitReasons == ExitReason.SUCCESS;

		public virtual AutonomySpeedType AutonomySpeedAfterDone => Definition.AutonomySpeedAfterInteractionDone;

		public MotiveComponent ActorMotiveComponent => mActorMotiveComponent;

		public InteractionData Data => mData;

		public AnimatorHandler ActorAnimatorHandler => mAnimatorHandler;

		public int Id => mId;

		public virtual string GetLocalizedName()
		{
			// Computed once from the definition and data, then reused for the life of the
			// instance.
			if (mCachedInteractionName == null)
			{
				mCachedInteractionName = mDefinition.GetLocalizedName(Data);
			}
			return mCachedInteractionName;
		}

		public virtual string GetTargetLocalizedName()
		{
			if (Target != null)
			{
				return Localization.GetName(Target, false);
			}
			return null;
		}

		public abstract IEnumerator Run();

		public virtual Sprite GetIcon()
		{
			return Definition.GetIcon(Data);
		}

		/// <summary>
		/// Must run once before other members, because most of them dereference mDefinition, mActor
		/// or the components cached here. The actor must have a CharacterInstanceComponent, since
		/// Profession, Stats and Traits are read from it without a null check.
		/// </summary>
		public virtual void Setup(InteractionAssetDefinition definition, InteractionData data)
		{
			mId = kNextInteractionId;
			kNextInteractionId++;
			mDefinition = definition;
			mActor = data.Actor;
			// mTarget is still null here, so UpdateTarget releases nothing and only stores the
			// target.
			UpdateTarget(data.Target);
			mRunPriority = data.Priority;
			mData = data;
			mState = InteractionState.CREATED;
			mActorRoutingComponent = Actor.GetComponent<RoutingComponent>();
			mAnimatorHandler = mActor.GetComponentInChildren<AnimatorHandler>();
			// Prefers the animator driven by a child AnimatorHandler and otherwise uses the
			// actor's own Animator; without a handler, AddAnimationCallback refuses to register
			// callbacks.
			if (mAnimatorHandler != null)
			{
				mAnimator = mAnimatorHandler.TargetAnimator;
			}
			else
			{
				mAnimator = mActor.GetComponent<Animator>();
			}
			mActorAutonomyComponent = mActor.GetComponent<AutonomyComponent>();
			mActorMotiveComponent = mActor.GetComponent<MotiveComponent>();
			mActorBuffComponent = mActor.GetComponent<BuffComponent>();
			mActorMoodTrackerComponent = mActor.GetComponent<MoodTrackerComponent>();
			mActorCharacterInstance = mActor.GetComponent<CharacterInstanceComponent>();
			mActorProfessionComponent = mActorCharacterInstance.Profession;
			mActorStatComponent = mActorCharacterInstance.Stats;
			mActorTraitComponent = mActorCharacterInstance.Traits;
			mCachedDebugInfo = GetDebugInfo();
		}

		public virtual void OnQueued()
		{
			mState = InteractionState.QUEUED;
		}

		public void OnTransitioning()
		{
			mState = InteractionState.TRANSITIONING;
		}

		public virtual void OnTransitionFailed()
		{
			AddExitReason(ExitReason.TRANSITION_FAILED);
		}

		public bool RequiresPostureTransition()
		{
			return !mDefinition.CurrentPostureSatisfiesInteraction(Data);
		}

		public Interaction GetTransition()
		{
			return mActorAutonomyComponent.GetTransitionForInteraction(this);
		}

		protected virtual void Start()
		{
			mState = InteractionState.STARTED;
		}

		/// <summary>
		/// Sets STARTED before calling the virtual Start, so the state is right even when an
		/// override does not call the base.
		/// </summary>
		public void CallStart()
		{
			mState = InteractionState.STARTED;
			Start();
		}

		public void SetRunning()
		{
			mState = InteractionState.RUNNING;
		}

		public void AddExitReason(ExitReason reason)
		{
			// Reasons accumulate until ClearExitReasons. Any reason also stops and drops the
			// current route planner, and a still-queued interaction is marked invalid so that
			// ShouldRun fails.
			mExitReasons |= reason;
			ClearExistingRoutePlanner();
			if (mState == InteractionState.QUEUED)
			{
				mIsValidToRun = false;
			}
		}

		public void ClearExitReasons()
		{
			mExitReasons = ExitReason.NONE;
		}

		public bool HasAnyExitReason => mExitReasons != ExitReason.NONE;

		/// <summary>
		/// True when at least one given flag is set; for example, ROUTE_FAILED|FAILED_TO_RESERVE
		/// (0x208) tested against reasons of 8 gives true.
		/// </summary>
		public bool HasOneOfExitReason(ExitReason exitReasons)
		{
			return (mExitReasons & exitReasons) != 0;
		}

		protected virtual void OnComplete()
		{
		}

		/// <summary>
		/// Adds each advertised motive's GrantedValue to the actor; an actor without a
		/// MotiveComponent gets nothing.
		/// </summary>
		protected virtual void ApplyMotiveChanges()
		{
			MotiveAdvertisement[] advertisedMotives = mDefinition.AdvertisedMotives;
			if ((bool)mActorMotiveComponent)
			{
				for (int i = 0; i < advertisedMotives.Length; i++)
				{
					mActorMotiveComponent.ModifyMotive(advertisedMotives[i].Motive, advertisedMotives[i].GrantedValue);
				}
			}
		}

		/// <summary>
		/// Marks experience as granted before granting it, so CallComplete skips its 1x grant even
		/// when the profession component is missing.
		/// </summary>
		protected void GrantActorExperience(float multiplier)
		{
			mGrantedActorExperience = true;
			GrantExperience(mActorProfessionComponent, mDefinition.ExperienceGains, multiplier);
		}

		/// <summary>
		/// Only entries for the owner's current profession apply, each scaled by the multiplier.
		/// For example, a pair of value 10 with multiplier 1.5 gains 15, and pairs for other
		/// professions are skipped. Several pairs for the same profession each add.
		/// </summary>
		public void GrantExperience(ProfessionComponent professionOwner, ProfessionFloatPair[] experiences, float expMultiplier)
		{
			if (professionOwner == null || experiences == null || experiences.Length == 0)
			{
				return;
			}
			foreach (ProfessionFloatPair professionFloatPair in experiences)
			{
				if (professionOwner.CurrentProfessionType == professionFloatPair.Profession)
				{
					professionOwner.GainExperience(professionFloatPair.Value * expMultiplier);
				}
			}
		}

		/// <summary>
		/// Only the first entry for the motive counts; the result is true when its GrantedValue is
		/// positive, so a zero or negative grant, or no entry, gives false.
		/// </summary>
		public bool AddsToMotive(Motive motive)
		{
			MotiveAdvertisement[] advertisedMotives = mDefinition.AdvertisedMotives;
			for (int i = 0; i < advertisedMotives.Length; i++)
			{
				if (advertisedMotives[i].Motive == motive)
				{
					return advertisedMotives[i].GrantedValue > 0f;
				}
			}
			return false;
		}

		/// <summary>
		/// Uses the same first-match search as AddsToMotive but checks AdvertisedValue instead of
		/// GrantedValue.
		/// </summary>
		public bool AdvertisesMotive(Motive motive)
		{
			MotiveAdvertisement[] advertisedMotives = mDefinition.AdvertisedMotives;
			for (int i = 0; i < advertisedMotives.Length; i++)
			{
				if (advertisedMotives[i].Motive == motive)
				{
					return advertisedMotives[i].AdvertisedValue > 0f;
				}
			}
			return false;
		}

		/// <summary>
		/// Moves to EXITING, stops an animation wait that is still in progress, and applies rewards
		/// only when IsSuccess holds. OnComplete runs last, for every outcome.
		/// </summary>
		public void CallComplete()
		{
			mState = InteractionState.EXITING;
			// Cleared so that a later PlayAnimation or DoLoop does not find a wait still in
			// progress.
			if (mAnimationYield != null && mAnimationYield.IsStillWaiting)
			{
				mAnimationYield.CleanUp();
				mAnimationYield = null;
			}
			if (IsSuccess)
			{
				ApplyMotiveChanges();
				if (!mGrantedActorExperience)
				{
					GrantActorExperience(1f);
				}
				if (mDefinition.AddOnUseBuffs && Target != null)
				{
					CatalogInfo catalog = Services.Catalog.GetCatalog(Target);
					if (catalog != null)
					{
						mActorBuffComponent.RollForBuffs(catalog.OnUseBuffs);
					}
				}
				// Gold roll happens only if no continuations are held and the actor is out of
				// combat; calling TransferContinuations earlier sets mContinuations to null, which
				// also allows the roll.
				if (mContinuations == null && !Services.Combat.IsInCombat(Actor))
				{
					GlobalTraitTuning.sInstance.TryMiserlyFindGold(mActor);
				}
			}
			OnComplete();
		}

		/// <summary>
		/// Undoes per-instance changes: props and weapon visibility, the animation event
		/// subscription, each animator parameter set through SetAnimInt/Float/Bool (back to its
		/// value before the first override), and a requested walk style.
		/// </summary>
		private void OnExit()
		{
			EquipmentRendererComponent component = Actor.GetComponent<EquipmentRendererComponent>();
			if (component != null)
			{
				component.UpdateWeaponVisibility();
				component.ClearAllProps();
			}
			ClearAllAnimCallbacks();
			if (mOriginalAnimationIntData != null)
			{
				foreach (KeyValuePair<string, int> item in mOriginalAnimationIntData)
				{
					mAnimator.SetInteger(item.Key, item.Value);
				}
			}
			if (mOriginalAnimationBoolData != null)
			{
				foreach (KeyValuePair<string, bool> item2 in mOriginalAnimationBoolData)
				{
					mAnimator.SetBool(item2.Key, item2.Value);
				}
			}
			if (mOriginalAnimationFloatData != null)
			{
				foreach (KeyValuePair<string, float> item3 in mOriginalAnimationFloatData)
				{
					mAnimator.SetFloat(item3.Key, item3.Value);
				}
			}
			// A WalkStyle of zero is treated as no request.
			if (mRequestedWalkStyle != 0)
			{
				mActorRoutingComponent.UnrequestWalkStyle(mRequestedWalkStyle);
			}
		}

		/// <summary>
		/// Triggers still registered at finalization mean neither CallExit nor OnRemovedFromQueue
		/// cleared them; they are cleared here and the case is logged.
		/// </summary>
		~Interaction()
		{
			if (mRegisteredAnimTriggers != null)
			{
				ClearAllAnimCallbacks();
				Debug.Log(GetDebugInfo() + " did not have registered anim triggers cleared on destroy. this is bad. clearing");
			}
		}

		/// <summary>
		/// Restores animator and props first, then drops mAnimator. SetAnim*, PlayAnimation and
		/// PlayAnimationNoYield use mAnimator, so they must not run after this.
		/// </summary>
		public void CallExit()
		{
			OnExit();
			mState = InteractionState.EXITED;
			mAnimator = null;
		}

		/// <summary>
		/// Releases the reservation and forgets the target; any animation callbacks still
		/// registered are removed to unhook the animator handler.
		/// </summary>
		public void OnRemovedFromQueue()
		{
			UnlinkTarget();
			if (IsAnyRegisteredAnimTrackingCallback())
			{
				Debug.LogWarning("OnRemovedFromQueue has anim callbacks already registered. this means run probably happened, so we should call exit too?");
				ClearAllAnimCallbacks();
			}
		}

		/// <summary>
		/// Stops a planner whose Status is not the enum's zero value, then forgets the planner in
		/// every case, so GetDestination falls back to the saved destination.
		/// </summary>
		private void ClearExistingRoutePlanner()
		{
			if (mRoutePlanner != null && mRoutePlanner.Status != 0)
			{
				mRoutePlanner.StopRouteImmediately();
			}
			mRoutePlanner = null;
		}

		/// <summary>
		/// Attaching the same planner again does nothing; a different planner stops and replaces
		/// the current one.
		/// </summary>
		public void AttachToRoutePlanner(RoutePlanner routePlanner)
		{
			if (mRoutePlanner != routePlanner)
			{
				ClearExistingRoutePlanner();
				mRoutePlanner = routePlanner;
			}
		}

		/// <summary>
		/// Each route helper first drops any existing planner, then builds a new one and returns
		/// its ExecuteRoute enumerator for the caller's coroutine, passing the definition's
		/// RoutingReserve.
		/// </summary>
		private IEnumerator SetUpSingleDestinationPlanner(Vector3 location, GameObject destinationObj, float stopDistance)
		{
			ClearExistingRoutePlanner();
			RouteToSingleDestinationPlanner routePlanner = new RouteToSingleDestinationPlanner();
			routePlanner.SetDestination(location, destinationObj, stopDistance);
			return routePlanner.ExecuteRoute(this, mActorRoutingComponent, mDefinition.RoutingReserve);
		}

		public IEnumerator RouteToLocation(Vector3 location)
		{
			return SetUpSingleDestinationPlanner(location, null, 0f);
		}

		public IEnumerator RouteTurnToFace(GameObject obj)
		{
			ClearExistingRoutePlanner();
			RouteToRadiusDestinationPlanner routePlanner = new RouteToRadiusDestinationPlanner();
			routePlanner.SetDestination(obj);
			return routePlanner.ExecuteRoute(this, mActorRoutingComponent, mDefinition.RoutingReserve);
		}

		/// <summary>
		/// Same as the one-argument overload, but passes the given radius bounds plus fixed values
		/// for the other radial planner parameters.
		/// </summary>
		public IEnumerator RouteTurnToFace(GameObject obj, float minRadius, float maxRadius)
		{
			ClearExistingRoutePlanner();
			RouteToRadiusDestinationPlanner routePlanner = new RouteToRadiusDestinationPlanner();
			routePlanner.SetRadialRouteParameters(minRadius, maxRadius, 0.1f, 0.25f, 0f, (float)Math.PI * 2f, 0.31415927f);
			routePlanner.SetDestination(obj);
			return routePlanner.ExecuteRoute(this, mActorRoutingComponent, mDefinition.RoutingReserve);
		}

		public IEnumerator RouteToSlot(GameObject obj, IEnumerable<SlotComponent.SlotName> slots)
		{
			ClearExistingRoutePlanner();
			RouteToSlotDestinationPlanner routePlanner = new RouteToSlotDestinationPlanner();
			routePlanner.SetDestination(obj, slots);
			return routePlanner.ExecuteRoute(this, mActorRoutingComponent, mDefinition.RoutingReserve);
		}

		/// <summary>
		/// Fires the shared one-shot trigger and jumps straight to the state hash without storing a
		/// wait, so nothing tracks its end and CallComplete has nothing to clean up.
		/// </summary>
		public void PlayAnimationNoYield(OneShotAnimState animationState)
		{
			mAnimator.SetTrigger(WaitForOneShotAnimation.sOneShotTriggerHash);
			mAnimator.Play(Utils.AnimStates.GetHash((int)animationState));
		}

		/// <summary>
		/// Returns null for None or while an earlier wait is still running; yielded in a Unity
		/// coroutine, null waits only one frame, so the caller continues without the animation.
		/// Otherwise the new wait is stored so CallComplete can clean it up.
		/// </summary>
		public IEnumerator PlayAnimation(OneShotAnimState animationState)
		{
			if (animationState == OneShotAnimState.None)
			{
				UnityEngine.Debug.LogError(Actor.name + " is attempting to play empty animation state! This is unsupported! :(: Interaction: " + ToString(), (UnityEngine.Object)Actor);
				return null;
			}
			if (mAnimationYield != null && mAnimationYield.IsStillWaiting)
			{
				UnityEngine.Debug.LogError("Attempting to play a oneshot when one is alreadying playing. Don't you know how to yield? ");
				return null;
			}
			mAnimationYield = new WaitForOneShotAnimation(mAnimator, animationState);
			return mAnimationYield;
		}

		/// <summary>
		/// Shares the single mAnimationYield slot with PlayAnimation, so a loop and a one-shot
		/// cannot wait at the same time; validExitReasons and the other arguments are passed to
		/// WaitForLoop.
		/// </summary>
		public IEnumerator DoLoop(int minutes, ExitReason validExitReasons, LoopCallback callback = null, LoopingAnimState animationState = LoopingAnimState.None, float updateTime = 10f)
		{
			if (mAnimationYield != null && mAnimationYield.IsStillWaiting)
			{
				UnityEngine.Debug.LogError("Attempting to play a loop when one is alreadying playing. Don't you know how to yield? ");
				return null;
			}
			mAnimationYield = new WaitForLoop(this, minutes, validExitReasons, callback, animationState, updateTime);
			return mAnimationYield;
		}

		public void UnlinkTarget()
		{
			ReleaseTargetReservation();
			mTarget = null;
		}

		/// <summary>
		/// Switching to another target first releases any reservation held on the old one; setting
		/// the same target keeps that reservation.
		/// </summary>
		public void UpdateTarget(GameObject target)
		{
			if (mTarget != target)
			{
				UnlinkTarget();
			}
			mTarget = target;
		}

		public void OnGameObjectDestroyed()
		{
			mIsValidToRun = false;
		}

		public bool ShouldRun()
		{
			if (!mIsValidToRun)
			{
				return false;
			}
			return Test();
		}

		/// <summary>
		/// Subclasses can add checks; the base only runs the definition's ComprehensiveTest on this
		/// interaction's data.
		/// </summary>
		public virtual bool Test()
		{
			if (!mDefinition.ComprehensiveTest(mData))
			{
				return false;
			}
			return true;
		}

		public bool TryPushAsContinuation(InteractionAssetDefinition continuationDef)
		{
			return TryPushAsContinuation(continuationDef, Target, Data.Priority);
		}

		/// <summary>
		/// Builds fresh data for the actor with the given target and priority, turning AUTONOMY (3)
		/// into AUTONOMOUS_CONTINUATION (4). Returns false without creating an instance if the
		/// definition's test fails.
		/// </summary>
		public bool TryPushAsContinuation(InteractionAssetDefinition continuationDef, GameObject target, InteractionPriority priority)
		{
			InteractionData interactionData = new InteractionData(Actor, target, priority);
			if (interactionData.Priority == InteractionPriority.AUTONOMY)
			{
				interactionData.Priority = InteractionPriority.AUTONOMOUS_CONTINUATION;
			}
			if (!continuationDef.ComprehensiveTest(interactionData))
			{
				return false;
			}
			return TryPushAsContinuation(continuationDef.CreateAndSetupInstance(interactionData));
		}

		/// <summary>
		/// Always accepts the continuation; the list is created on first use and keeps push order.
		/// </summary>
		public bool TryPushAsContinuation(Interaction continuation)
		{
			if (mContinuations == null)
			{
				mContinuations = new List<Interaction>();
			}
			mContinuations.Add(continuation);
			return true;
		}

		/// <summary>
		/// Hands the list to the caller and empties this interaction's copy, so continuations
		/// transfer once; returns false when none were pushed.
		/// </summary>
		public bool TransferContinuations(out List<Interaction> continuations)
		{
			continuations = mContinuations;
			mContinuations = null;
			return continuations != null;
		}

		/// <summary>
		/// Takes a reference of the definition's UseReserve type on the target, adding a
		/// ReferenceListComponent if it is missing. The type is recorded only on success, so
		/// ReleaseTargetReservation removes the matching entry.
		/// </summary>
		public bool ReserveTarget()
		{
			// An earlier reservation that is still held is only logged, not released, and its
			// recorded type is overwritten on success.
			if (mCurrentReferenceType != 0)
			{
				UnityEngine.Debug.LogWarning("Trying to reserve an interaction object for " + mCurrentReferenceType.ToString() + " without releasing a previous reference " + mCurrentReferenceType.ToString());
			}
			if (Target == null)
			{
				UnityEngine.Debug.LogWarning("Trying to reserve target when target has become null. Current debug info: " + GetDebugInfo() + " ... cached debug info: " + mCachedDebugInfo);
				return false;
			}
			ReferenceListComponent orAddComponent = Target.GetOrAddComponent<ReferenceListComponent>();
			if (orAddComponent.TryReserve(mDefinition.UseReserve, this, false))
			{
				mCurrentReferenceType = mDefinition.UseReserve;
				return true;
			}
			return false;
		}

		/// <summary>
		/// Does nothing when the target is gone or nothing is reserved; the type is reset only if
		/// the component was found.
		/// </summary>
		public void ReleaseTargetReservation()
		{
			if (!(mTarget == null) && mCurrentReferenceType != 0)
			{
				ReferenceListComponent component = mTarget.GetComponent<ReferenceListComponent>();
				if ((bool)component)
				{
					component.RemoveFromReferenceList(mCurrentReferenceType, this);
					mCurrentReferenceType = ReferenceListComponent.ReferenceType.NONE;
				}
			}
		}

		public void OnRouteStatusChanged()
		{
			switch (mRoutePlanner.Status)
			{
			case RoutePlanner.RouteStatus.RoutedToDestination:
			{
				// Read before ClearExistingRoutePlanner sets mRoutePlanner to null; only a route
				// that ended at this interaction's target reserves it.
				bool flag = mRoutePlanner.CurrentRouteDestination == Target;
				Vector3 requestedDestination = mRoutePlanner.RoutingComponent.RequestedDestination;
				ClearExistingRoutePlanner();
				if (ReserveTargetAtEndOfRoute && flag)
				{
					if (!ReserveTarget())
					{
						AddExitReason(ExitReason.FAILED_TO_RESERVE);
					}
					else
					{
						// Saved so GetDestination still reports the route's end after the planner
						// is dropped.
						mSavedRouteDestination = requestedDestination;
					}
				}
				if (mDefinition.PutAwayEquipmentAfterRoute)
				{
					EquipmentRendererComponent component = Actor.GetComponent<EquipmentRendererComponent>();
					if (component != null)
					{
						component.SetMainHandVisibility(isVisible: false);
					}
				}
				break;
			}
			// The not-yet-routed statuses and RouteFailed all count as a route failure; the
			// planner is dropped before AddExitReason, which would drop it again.
			case RoutePlanner.RouteStatus.NoRouteRequested:
			case RoutePlanner.RouteStatus.Requested:
			case RoutePlanner.RouteStatus.RouteFailed:
				ClearExistingRoutePlanner();
				AddExitReason(ExitReason.ROUTE_FAILED);
				break;
			default:
				UnityEngine.Debug.LogError("Unsported RouteStatus reason " + mRoutePlanner.Status.ToString());
				break;
			}
		}

		/// <summary>
		/// Only the first override of a name records its original value, so OnExit restores the
		/// value from before the interaction; for example, an int at 0 set to 2 and then 5 is
		/// restored to 0.
		/// </summary>
		public void SetAnimInt(string name, int value)
		{
			if (mOriginalAnimationIntData == null)
			{
				mOriginalAnimationIntData = new Dictionary<string, int>();
			}
			if (!mOriginalAnimationIntData.ContainsKey(name))
			{
				mOriginalAnimationIntData[name] = mAnimator.GetInteger(name);
			}
			mAnimator.SetInteger(name, value);
		}

		public void SetAnimFloat(string name, float value)
		{
			if (mOriginalAnimationFloatData == null)
			{
				mOriginalAnimationFloatData = new Dictionary<string, float>();
			}
			if (!mOriginalAnimationFloatData.ContainsKey(name))
			{
				mOriginalAnimationFloatData[name] = mAnimator.GetFloat(name);
			}
			mAnimator.SetFloat(name, value);
		}

		public void SetAnimBool(string name, bool value)
		{
			if (mOriginalAnimationBoolData == null)
			{
				mOriginalAnimationBoolData = new Dictionary<string, bool>();
			}
			if (!mOriginalAnimationBoolData.ContainsKey(name))
			{
				mOriginalAnimationBoolData[name] = mAnimator.GetBool(name);
			}
			mAnimator.SetBool(name, value);
		}

		/// <summary>
		/// Needs both the animator and its handler. The first registration subscribes
		/// GenericInteractionAnimCallback to the handler, and ClearAllAnimCallbacks unsubscribes
		/// it. A second callback for the same id is ignored with a warning.
		/// </summary>
		public void AddAnimationCallback(AnimationEventId eventIdEnum, AnimationEventCallback callback)
		{
			if (mAnimator == null || mAnimatorHandler == null)
			{
				UnityEngine.Debug.LogError(Actor + "animator is null. cannot add animation callback");
				return;
			}
			if (mRegisteredAnimTriggers == null)
			{
				mRegisteredAnimTriggers = new Dictionary<AnimationEventId, AnimationEventCallback>();
				mAnimatorHandler.AddEventCallback(GenericInteractionAnimCallback);
			}
			if (mRegisteredAnimTriggers.ContainsKey(eventIdEnum))
			{
				UnityEngine.Debug.LogWarning("Trying to register callback twice for same anim event id " + eventIdEnum.ToString());
			}
			else
			{
				mRegisteredAnimTriggers[eventIdEnum] = callback;
			}
		}

		/// <summary>
		/// Handles every animation event from the handler and ignores ids that are not registered.
		/// A registered callback runs once and its entry is then removed. If the callback throws,
		/// the entry stays and the error is logged.
		/// </summary>
		private void GenericInteractionAnimCallback(int eventInt)
		{
			AnimationEventId animationEventId = AnimationEventId.UNKNOWN;
			try
			{
				animationEventId = (AnimationEventId)eventInt;
			}
			catch (Exception arg)
			{
				UnityEngine.Debug.LogError(GetDebugInfo() + " received uncastable animation event " + eventInt.ToString() + " error = " + arg);
				animationEventId = AnimationEventId.UNKNOWN;
			}
			if (mRegisteredAnimTriggers == null || !mRegisteredAnimTriggers.ContainsKey(animationEventId))
			{
				return;
			}
			try
			{
				mRegisteredAnimTriggers[animationEventId]?.Invoke(animationEventId);
				mRegisteredAnimTriggers.Remove(animationEventId);
			}
			catch (Exception arg2)
			{
				UnityEngine.Debug.LogError("Error on triggering event " + animationEventId.ToString() + "error = " + arg2);
			}
		}

		/// <summary>
		/// An id equal to the enum's zero value registers nothing; any other id is registered with
		/// a null callback, so IsRegisteredAnimTrackingCallback is true until that event arrives
		/// and removes it.
		/// </summary>
		public IEnumerator WaitForAnimCallback(AnimationEventId eventIdEnum = AnimationEventId.UNKNOWN)
		{
			if (eventIdEnum != 0)
			{
				AddAnimationCallback(eventIdEnum, null);
			}
			return new WaitForAnimEvent(this, eventIdEnum);
		}

		public bool IsAnyRegisteredAnimTrackingCallback()
		{
			if (mRegisteredAnimTriggers == null)
			{
				return false;
			}
			return mRegisteredAnimTriggers.Count > 0;
		}

		public bool IsRegisteredAnimTrackingCallback(AnimationEventId eventIdEnum)
		{
			if (mRegisteredAnimTriggers == null)
			{
				return false;
			}
			return mRegisteredAnimTriggers.ContainsKey(eventIdEnum);
		}

		/// <summary>
		/// Setting the dictionary to null also marks the subscription as gone, so a second call
		/// does not unsubscribe again.
		/// </summary>
		public void ClearAllAnimCallbacks()
		{
			if (mRegisteredAnimTriggers != null)
			{
				mRegisteredAnimTriggers = null;
				mAnimatorHandler.RemoveEventCallback(GenericInteractionAnimCallback);
			}
		}

		/// <summary>
		/// Only stores the exception; it takes effect when GetPendingException is called.
		/// </summary>
		public void OnRefReset(ReferenceListComponent.ReferenceType refType, int instanceId)
		{
			mPendingException = new ResetException(Actor.GetObjectId(), "Reference Reset instance Id: " + instanceId.ToString());
		}

		public GameObject GetRepresentativeObject()
		{
			return mActor;
		}

		/// <summary>
		/// Returns the exception and clears it, so each reset is reported once; returns null when
		/// none is pending.
		/// </summary>
		public Exception GetPendingException()
		{
			Exception result = mPendingException;
			mPendingException = null;
			return result;
		}

		/// <summary>
		/// While routing, this is the planner's live requested destination; otherwise it is the
		/// destination saved on reaching the target, or negative infinity if none was saved.
		/// </summary>
		public Vector3 GetDestination()
		{
			if (mRoutePlanner != null)
			{
				return mRoutePlanner.RoutingComponent.RequestedDestination;
			}
			return mSavedRouteDestination;
		}

		/// <summary>
		/// Only the latest style is remembered, so OnExit unrequests just that one if this is
		/// called more than once.
		/// </summary>
		public void RequestWalkStyle(RoutingComponent.WalkStyle walkstyle)
		{
			mRequestedWalkStyle = walkstyle;
			mActorRoutingComponent.RequestWalkStyle(mRequestedWalkStyle);
		}

		public string GetDebugInfo()
		{
			return "Interaction " + mDefinition.name + " Actor: " + ((!(mActor != null)) ? "null Actor" : mActor.name) + " Target: " + ((!(mTarget != null)) ? "null Target" : mTarget.name);
		}

		public override string ToString()
		{
			return mDefinition.name + " Actor: " + ((!(mActor != null)) ? "null Actor" : mActor.name) + " Target: " + ((!(mTarget != null)) ? "null Target" : mTarget.name);
		}

		/// <summary>
		/// The timer starts at the first call, not at Start, and motive stress triggers an exit at
		/// once. Otherwise a positive MinutesToStressExit is compared with elapsed ticks times
		/// 1/60000 (1.66666672E-05); for example, 180000 ticks since the first call give 3, which
		/// exceeds a limit of 2.
		/// </summary>
		public bool ShouldStressExit()
		{
			long gameTicksElapsed = Services.DateTime.GameTicksElapsed;
			if (mTimeFirstCheckedStressExit < 0)
			{
				mTimeFirstCheckedStressExit = gameTicksElapsed;
			}
			if (mActorMotiveComponent.HasMotivesInStressExit())
			{
				return true;
			}
			if (mActorMoodTrackerComponent != null)
			{
				int minutesToStressExit = mActorMoodTrackerComponent.CurrentMoodBand.MinutesToStressExit;
				if (minutesToStressExit > 0 && (float)(gameTicksElapsed - mTimeFirstCheckedStressExit) * 1.66666672E-05f > (float)minutesToStressExit)
				{
					return true;
				}
			}
			return false;
		}
	}
}
