/*
 * Holds the pending interactions for one game object and, once per frame in Update, runs them one
 * at a time. Add and AddNext put interactions in the queue and can first cancel queued or active
 * work of equal or lower priority. When nothing is running, Update takes the first pending
 * continuation, or else the head of the queue, and starts it, possibly by running a posture
 * transition first. It then follows the running interaction through its states, finishes it, and
 * clears the shared running, visible and transition fields. While idle, it counts game time and
 * asks the autonomy component for a ping after the configured wait.
 */
using Assets.Scripts.HelperClasses;
using Assets.Scripts.Interactions;
using Assets.Scripts.Interactions.AssetDefinitions;
using Assets.Scripts.Service;
using Assets.Scripts.Service.Events;
using Assets.Scripts.Service.Persistence;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Assets.Scripts.Components
{
    /// <summary>
    /// Keeps track of interactions to be performed, delegates requests to run to the topmost queued interaction
    /// </summary>
    [DisallowMultipleComponent]
    public class InteractionQueueComponent : MonoBehaviour, IGlobalEventHandler
    {
        /// <summary>
        /// Max size of the queue.
        /// </summary>
        public const int kMaxQueueSize = 20;
        /// <summary>
        /// Add rejects a USER_DIRECTED interaction once the whole queue, whatever its priorities,
        /// holds this many entries, but only when Add is called with cancelEqualOrLowerPriority set
        /// to false.
        /// </summary>
        public const int kMaxUserAddedQueueSize = 3;

        /// <summary>
        /// Index 0 is the next to run: AddNext inserts there, and Update removes from there.
        /// </summary>
        private List<Interaction> mQueue = new List<Interaction>();

        /// <summary>
        /// The currently ued visual interaction that we have not altered.  This can differ from the RunningInteraction
        /// if we had to play an animation to get into place, such as trying to sit at a chair (we'd then be walking to the chair => RunningInteraction).
        /// Once reached, that interaction would complete and we'd then run the chair sit interaction => CurrentRequestedInteraction.
        /// </summary>
        private Interaction mCurrentVisibleInteraction = null;

        /// <summary>
        /// This is an unedited visual interaction that we can ask others about. It's the interaction we "want to" do and that other
        /// interactions can respond to and play responses for.
        /// </summary>
        public Interaction CurrentVisibleInteraction
        {
            get { return mCurrentVisibleInteraction; }
        }

        /// <summary>
        /// Either the visible interaction itself or the posture transition that stands in for it;
        /// null while idle.
        /// </summary>
        private Interaction mRunningInteraction = null;

        /// <summary>
        /// Returns the running interaction if there is one.
        /// </summary>
        public Interaction RunningInteraction
        {
            get { return mRunningInteraction; }
        }

        /// <summary>
        /// Handle for the coroutine running mRunningInteraction.Run(); OnRunStateChanged and
        /// OnDestroy stop it.
        /// </summary>
        private Coroutine mRunningInteractionCoroutine;
        /// <summary>
        /// Built when the run starts and reused by OnRunStateChanged for the success event.
        /// </summary>
        private InteractionEventData mRunningInteractionEventData;
        /// <summary>
        /// Set by SelectRunningInteraction when a transition runs in place of the visible
        /// interaction; Update compares the finished interaction against it to decide whether the
        /// visible one runs next.
        /// </summary>
        public Interaction mCurrentTransition;
        /// <summary>
        /// Continuations handed over by a successful interaction; while non-empty, Update takes
        /// from this list instead of mQueue.
        /// </summary>
        private List<Interaction> mRunningInteractionContinuations;
        /// <summary>
        /// Id of the interaction whose continuations are being drained; 0 means none.
        /// </summary>
        private int mInteractionIdForContinuationProcessing;

        /// <summary>
        /// Game-tick time at which the idle period began, or -1 (set by ClearQueueEmptyTimeStamp)
        /// meaning not yet stamped; Update stamps it the first idle frame after a reset.
        /// </summary>
        private long mQueueEmptyTimeStamp;
        public int RunAutonomyPingAfterAutonomousdMinutes = 5;
        public int RunAutonomyPingAfterUserDirectedMinutes = 10;
        /// <summary>
        /// Idle wait in minutes; Update multiplies it by 60 000 before comparing it with the
        /// elapsed game ticks.
        /// </summary>
        private float mMinutesToWaitBeforeAutonomy = 10;
        private AutonomyComponent mAutonomyComponent;
        /// <summary>
        /// Makes OnQueueEmpty fire once per idle period; cleared again when an interaction is
        /// running.
        /// </summary>
        private bool mHasTriggeredQueueEmpty = false;

        /// <summary>
        /// True only when the stored stamp is exactly 0, not for the -1 "unset" value.
        /// </summary>
        public bool HasRunAutonomy
        {
            get { return mQueueEmptyTimeStamp == 0; }
        }

        /// <summary>
        /// ClearQueueEmptyTimeStamp first sets the MEDIUM tuning wait, and the scheduler's spawn
        /// wait then overwrites it, so the order of these two lines decides which wait applies.
        /// </summary>
        private void Awake()
        {
            ClearQueueEmptyTimeStamp();
            mAutonomyComponent = GetComponent<AutonomyComponent>();
            mMinutesToWaitBeforeAutonomy = Services.AutonomyScheduler.ObjectSpawnWaitBeforeQueuingAutonomy;
        }

        /// <summary>
        /// Initializes.
        /// </summary>
        private void Start()
        {
            // Registers for destroyed-object events, which OnEvent handles. The code below resumes
            // the last persisted interaction, if its definition supports resuming, by putting it
            // at the front of the queue; mAutonomyComponent was filled in by Awake.
            Services.EventsManager.AddListener(GlobalEventType.kObjectReferenceDestroyed, gameObject);

            PersistedInteractionData persistedInteractionData = mAutonomyComponent.LastRunInteraction;
            if (persistedInteractionData != null)
            {
                IResumeOnLoadAction resumeAction = persistedInteractionData.Definition as IResumeOnLoadAction;
                if (resumeAction != null)
                {
                    Interaction interaction = resumeAction.GetResumeOnLoadInteraction(gameObject, persistedInteractionData);
                    if (interaction != null)
                    {
                        AddNext(interaction);
                    }
                }
            }
        }

        /// <summary>
        /// Returns the number of queued interactions.
        /// </summary>
        public int QueueCount()
        {
            // Counts only queued entries, not the running or visible interaction or any
            // continuations.
            return mQueue.Count;
        }

        /// <summary>
        /// Returns a read-only version of the currently queued interactions.  You shouldn't modify the queue directly except through
        /// this class' subset of Add/Remove methods, tests can then use this for verification.
        /// </summary>
        public IEnumerable<Interaction> GetInteractionsInQueue()
        {
            // Returns the live list, not a copy, so enumerating it while Add or Update changes the
            // list throws.
            return mQueue;
        }

        /// <summary>
        /// Adds an interaction to the front of the queue
        /// </summary>
        /// <param name="interaction">The interaction.</param>
        /// <param name="cancelEqualOrLowerPriorityCurrent"></param>
        public bool AddNext(Interaction interaction, bool cancelEqualOrLowerPriorityCurrent = false)
        {
            // The cancellation pass covers every entry queued before the insert, so the new
            // interaction is never cancelled by its own call. Inserting at 0 makes it the next to
            // run, and the method always returns true.
            if (cancelEqualOrLowerPriorityCurrent)
            {
                CancelEqualOrLowerPriorityInteractions(mQueue.Count, interaction.Priority);
            }

            mQueue.Insert(0, interaction);
            OnInteractionQueued(interaction);
            return true;
        }

        /// <summary>
        /// Adds an interaction to the queue.
        /// </summary>
        /// <param name="interaction">The interaction.</param>
        /// <param name="cancelEqualOrLowerPriority"></param>
        /// <returns>whether it was successfully added to the queue</returns>
        public bool Add(Interaction interaction, bool cancelEqualOrLowerPriority = true)
        {
            // Example: with 3 entries queued and cancelEqualOrLowerPriority false, a USER_DIRECTED
            // interaction is refused, gets OnRemovedFromQueue, and false is returned. With
            // cancelling on, the size check is skipped, and cancellable entries of equal or lower
            // priority are removed before the new one is appended.
            if (!cancelEqualOrLowerPriority && interaction.Priority == Interaction.InteractionPriority.USER_DIRECTED)
            {
                if (QueueCount() >= kMaxUserAddedQueueSize)
                {
                    interaction.OnRemovedFromQueue();
                    return false;
                }
            }

            if (cancelEqualOrLowerPriority)
            {
                CancelEqualOrLowerPriorityInteractions(mQueue.Count, interaction.Priority);
            }

            mQueue.Add(interaction);
            OnInteractionQueued(interaction);
            return true;
        }

        /// <summary>
        /// A user-directed entry is reported to autonomy. Resetting the empty stamp restarts the
        /// idle timer and puts the wait back to the MEDIUM tuning value.
        /// </summary>
        private void OnInteractionQueued(Interaction interaction)
        {
            if (interaction.Priority == Interaction.InteractionPriority.USER_DIRECTED)
            {
                mAutonomyComponent.OnUserQueuedInteraction(interaction);
            }

            interaction.OnQueued();
            ClearQueueEmptyTimeStamp();
            TriggerInteractionQueueChangedEvent();
        }

        /// <summary>
        /// Priority uses the enum's ordering through &lt;=, so a lower underlying value counts as
        /// lower priority. The visible interaction is only flagged through
        /// CancelIfActiveInteraction, and queued entries up to index upTo go through
        /// TryCancelInteraction, which leaves non-cancellable ones in place.
        /// </summary>
        private void CancelEqualOrLowerPriorityInteractions(int upTo,
            Interaction.InteractionPriority priority)
        {
            if (mCurrentVisibleInteraction != null &&
                mCurrentVisibleInteraction.Priority <= priority) {
                CancelIfActiveInteraction(mCurrentVisibleInteraction,
                    Interaction.ExitReason.HIGHER_PRIORITY_NEXT);
            }

            List<Interaction> toRemove = new List<Interaction>();
            // We cannot remove from list while iterating, so get the list of things to remove and THEN remove them.
            for (int i = 0; i < upTo; i++)
            {
                Interaction interactionToCancel = mQueue[i];
                if (interactionToCancel.Priority <= priority)
                {
                    toRemove.Add(interactionToCancel);
                }
            }

            foreach (Interaction cancelInteraction in toRemove)
            {
                TryCancelInteraction(cancelInteraction,
                    Interaction.ExitReason.HIGHER_PRIORITY_NEXT);
            }
        }

        /// <summary>
        /// Try to cancel interaction.
        /// </summary>
        /// <param name="interactionId">interaction id</param>
        /// <returns>true if successfully cancels, false otherwise</returns>
        public bool TryUserCancelInteraction(int interactionId)
        {
            // Looks the id up across the running and visible interactions and the queue, but not
            // the continuations. The LONG wait is applied whenever the queue is empty afterwards,
            // even if the cancel failed. If the cancelled interaction has the same definition as
            // autonomy's last user-directed one, that record is cleared by passing null.
            Interaction interaction = GetInteraction(interactionId);
            bool returnVal = TryCancelInteraction(interaction,
                Interaction.ExitReason.USER_CANCELLED);

            // Cancelling with an empty queue sets the autonomy wait to LONG.
            if (QueueCount() <= 0)
            {
                SetMinutesToWaitBeforeNextAutonomy(AutonomySpeedType.LONG);
                AutonomyComponent autonomy = GetComponent<AutonomyComponent>();
                if (autonomy != null && interaction != null)
                {
                    if (interaction.Definition.Equals(autonomy.LastQueuedUserDirectedInteraction.Definition))
                    {
                        autonomy.OnUserQueuedInteraction(null);
                    }
                }
            }

            return returnVal;
        }

        /// <summary>
        /// A queued entry is removed only if it is cancellable; it gets the exit reason,
        /// OnRemovedFromQueue and a queue-changed event, and the method returns true. A
        /// non-cancellable queued entry returns false. An entry not in the queue goes to the active
        /// path, and null returns false.
        /// </summary>
        private bool TryCancelInteraction(Interaction interaction,
            Interaction.ExitReason cancelReason)
        {
            if (interaction != null)
            {
                if (mQueue.Contains(interaction))
                {
                    if (interaction.IsCancellable)
                    {
                        interaction.AddExitReason(cancelReason);
                        if (mQueue.Remove(interaction))
                        {
                            interaction.OnRemovedFromQueue();
                            TriggerInteractionQueueChangedEvent();
                            return true;
                        }
                    }
                }
                else
                {
                    return CancelIfActiveInteraction(interaction, cancelReason);
                }
            }

            return false;
        }

        /// <summary>
        /// Cancels the given interaction given its id.
        /// </summary>
        /// <param name="interaction">The interaction.</param>
        /// <param name="reason">The reason why it is being cancelled.</param>
        /// <returns>true if the interaction was running already and cancelled, false if it was just queued</returns>
        protected bool CancelIfActiveInteraction(Interaction interaction,
            Interaction.ExitReason reason)
        {
            // Matching either the visible or the running interaction flags both, plus every
            // cancellable continuation, because a transition, its target and its continuations
            // form one chain. Only exit reasons are added and no field is cleared; the method
            // returns true even if nothing was cancellable.
            if (mCurrentVisibleInteraction == interaction ||
                mRunningInteraction == interaction)
            {
                if (mCurrentVisibleInteraction != null &&
                    mCurrentVisibleInteraction.IsCancellable)
                {
                    mCurrentVisibleInteraction.AddExitReason(reason);
                }

                if (mRunningInteraction != null &&
                    mRunningInteraction.IsCancellable)
                {
                    mRunningInteraction.AddExitReason(reason);
                }

                if (mRunningInteractionContinuations != null)
                {
                    foreach (Interaction continu in mRunningInteractionContinuations)
                    {
                        if (continu.IsCancellable)
                        {
                            continu.AddExitReason(reason);
                        }
                    }
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns an interaction that has the given id.
        /// </summary>
        /// <param name="id">The id.</param>
        /// <returns>The interaction referenced by the id, null if it doesn't exist or can't be found.</returns>
        public Interaction GetInteraction(int id)
        {
            // The search order is running, visible, then queue, and the first match wins;
            // continuations are not searched.
            if (mRunningInteraction != null && mRunningInteraction.Id == id)
            {
                return mRunningInteraction;
            }

            if (mCurrentVisibleInteraction != null && mCurrentVisibleInteraction.Id == id)
            {
                return mCurrentVisibleInteraction;
            }

            for (int i = 0; i < mQueue.Count; ++i)
            {
                Interaction interaction = mQueue[i];
                if (interaction.Id == id)
                {
                    return interaction;
                }
            }

            return null;
        }

        /// <summary>
        /// Matches on the interaction's own type, not its definition, and checks the running
        /// interaction and then the queue, skipping the visible interaction and continuations.
        /// </summary>
        public Interaction GetInteraction<T>()
        {
            if (mRunningInteraction != null && mRunningInteraction is T)
            {
                return mRunningInteraction;
            }

            for (int i = 0; i < mQueue.Count; ++i)
            {
                Interaction interaction = mQueue[i];
                if (interaction is T)
                {
                    return interaction;
                }
            }

            return null;
        }

        /// <summary>
        /// Uses exact type equality, so a definition whose type is a subclass of t does not match;
        /// the visible interaction and continuations are not checked.
        /// </summary>
        public bool HasInteractionWithDefinitionOfType(Type t)
        {
            if (mRunningInteraction != null && mRunningInteraction.Definition.GetType() == t)
            {
                return true;
            }

            for (int i = 0; i < mQueue.Count; ++i)
            {
                if (mQueue[i].Definition.GetType() == t)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Plain string equality on the definition's AssetPath, over the running interaction and
        /// the queue.
        /// </summary>
        public bool HasInteractionOfAssetPath(string assetPath)
        {
            if (mRunningInteraction != null && mRunningInteraction.Definition.AssetPath == assetPath)
            {
                return true;
            }

            for (int i = 0; i < mQueue.Count; ++i)
            {
                if (mQueue[i].Definition.AssetPath == assetPath)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Used with stacking interactions. Cancels ALL queued and running interactions with this def type.
        /// This can cause stuff to go into a bad state since you are canceling your next interaction, usually it keeps going straight to
        /// that of second type of interaction, which may require transition or may not be the right animation, etc.
        /// Use AddInteractionReactivate instead.
        /// </summary>
        public void CancelAllInteractionsOfType<T>() where T : InteractionAssetDefinition
        {
            // Uses 'is', so definitions derived from T match too. IsCancellable is ignored, and
            // queued entries are only flagged, not removed from mQueue.
            if (mRunningInteraction != null && mRunningInteraction.Definition is T)
            {
                mRunningInteraction.AddExitReason(Interaction.ExitReason.SIMILAR_ITEM_QUEUED);
            }

            for (int i = 0; i < mQueue.Count; ++i)
            {
                var interaction = mQueue[i];
                if (interaction.Definition is T)
                {
                    interaction.AddExitReason(Interaction.ExitReason.SIMILAR_ITEM_QUEUED);
                }
            }
        }

        private void Update()
        {
            // While the scheduler is stopped, the whole state machine pauses, including the idle
            // timer.
            if (!Services.AutonomyScheduler.Running)
            {
                return;
            }

            if (mRunningInteraction != null)
            {
                var exception = mRunningInteraction.GetPendingException();
                if (exception != null)
                {
                    // An exception recorded on the interaction goes through the same path as a
                    // coroutine that threw.
                    OnRunStateChanged(exception);
                }
                else if (mRunningInteraction.State == Interaction.InteractionState.STARTED)
                {
                    if (!mRunningInteraction.HasAnyExitReason)
                    {
                        mRunningInteraction.SetRunning();
                        mRunningInteractionEventData = new InteractionEventData(mRunningInteraction);
                        mRunningInteractionCoroutine = CoroutineUtils.StartThrowingCoroutine(this,
                            mRunningInteraction.Run(), OnRunStateChanged);
                    }
                    else
                    {
                        mRunningInteraction.CallComplete();
                    }
                }

                // Checked after the branch above in the same frame, so a state reached through
                // those calls is handled without waiting a frame.
                if (mRunningInteraction.State == Interaction.InteractionState.EXITING)
                {
                    mRunningInteraction.CallExit();
                    if (mRunningInteraction.IsSuccess)
                    {
                        bool hasContinuations = false;
                        // True when continuations from an earlier interaction are still pending;
                        // new ones replace them, and only a log line marks the loss.
                        if (mInteractionIdForContinuationProcessing != 0 && mRunningInteractionContinuations != null &&
                            mRunningInteractionContinuations.Count > 0)
                        {
                            hasContinuations = true;
                        }

                        List<Interaction> transferredContinuations;
                        if (mRunningInteraction.TransferContinuations(out transferredContinuations))
                        {
                            if (hasContinuations)
                            {
                                Debug.Log("We're dropping continuations from a previous interaction! Not supported!");
                            }

                            mRunningInteractionContinuations = transferredContinuations;
                            mInteractionIdForContinuationProcessing = mRunningInteraction.Id;
                        }
                    }

                    // Called for every finished interaction, whether or not it succeeded.
                    mRunningInteraction.OnRemovedFromQueue();
                    // A finished transition hands over to the visible interaction if it succeeded
                    // and the visible one still wants to run. SelectRunningInteraction checks
                    // RequiresPostureTransition again, so another transition may follow. Otherwise
                    // the visible interaction is flagged TRANSITION_FAILED and dropped.
                    if (mRunningInteraction == mCurrentTransition)
                    {
                        mCurrentTransition = null;
                        if (mRunningInteraction.IsSuccess && mCurrentVisibleInteraction.ShouldRun())
                        {
                            SelectRunningInteraction(mCurrentVisibleInteraction);
                        }
                        else
                        {
                            mRunningInteraction = null;
                            mCurrentVisibleInteraction.AddExitReason(Interaction.ExitReason.TRANSITION_FAILED);
                            mCurrentVisibleInteraction = null;
                        }
                    }
                    else if (mRunningInteraction == mCurrentVisibleInteraction)
                    {
                        mCurrentVisibleInteraction = null;
                        mRunningInteraction = null;
                        mRunningInteractionEventData = null;
                    }
                    else
                    {
                        mRunningInteraction = null;
                        mRunningInteractionEventData = null;
                    }

                    TriggerInteractionQueueChangedEvent();
                }
            }
            else
            {
                List<Interaction> interactions = mQueue;

                // Continuations take precedence over the regular queue.
                if (mRunningInteractionContinuations != null && mRunningInteractionContinuations.Count > 0)
                {
                    interactions = mRunningInteractionContinuations;
                }
                else
                {
                    mRunningInteractionContinuations = null;
                    mInteractionIdForContinuationProcessing = 0;
                }

                Interaction candidate;
                if (interactions.Count > 0)
                {
                    // At most one candidate is examined per frame. It leaves its list before
                    // ShouldRun is checked, so a candidate that declines is discarded with
                    // OnRemovedFromQueue instead of staying queued.
                    candidate = interactions[0];
                    interactions.RemoveAt(0);

                    if (candidate.ShouldRun())
                    {
                        mCurrentVisibleInteraction = candidate;
                        // The enum value of AutonomySpeedAfterDone is used directly as an index
                        // into the tuning array, so it must be in range.
                        mMinutesToWaitBeforeAutonomy =
                            GlobalGameData.Tuning
                                .AutonomyWaitMinsAfterInteraction
                                    [(int)mCurrentVisibleInteraction.AutonomySpeedAfterDone];
                        SelectRunningInteraction(candidate);
                        TriggerInteractionQueueChangedEvent();
                    }
                    else
                    {
                        candidate.OnRemovedFromQueue();
                    }
                }

                // Still idle here if the list was empty, the candidate declined, or its transition
                // failed.
                if (mRunningInteraction == null)
                {
                    long currentTime = Services.DateTime.GameTicksElapsed;

                    // trigger autonomy queue empty state
                    if (mQueueEmptyTimeStamp < 0)
                    {
                        mQueueEmptyTimeStamp = currentTime;
                    }

                    // Example: a 5-minute wait gives a threshold of 300 000 ticks. The clamp means
                    // a wait of 0 still needs more than 1 tick. After the ping the stamp goes back
                    // to -1, so the next idle frame restamps and the count starts over.
                    long timeOverflow = currentTime - mQueueEmptyTimeStamp;
                    long minMinutesToAutonomy = (long)(60 * 1000 * mMinutesToWaitBeforeAutonomy);
                    if (minMinutesToAutonomy < 1)
                    {
                        minMinutesToAutonomy = 1;
                    }

                    if (timeOverflow > minMinutesToAutonomy)
                    {
                        mAutonomyComponent.ScheduleAutonomyPing();
                        ClearQueueEmptyTimeStamp();
                    }

                    if (!mHasTriggeredQueueEmpty)
                    {
                        mAutonomyComponent.OnQueueEmpty();
                        mHasTriggeredQueueEmpty = true;
                    }
                }
                else
                {
                    mHasTriggeredQueueEmpty = false;
                }
            }
        }

        /// <summary>
        /// Sets the wait for speedType (MEDIUM by default) and marks the idle stamp as unset.
        /// </summary>
        public void ClearQueueEmptyTimeStamp(AutonomySpeedType speedType = AutonomySpeedType.MEDIUM)
        {
            SetMinutesToWaitBeforeNextAutonomy(speedType);
            mQueueEmptyTimeStamp = -1;
        }

        /// <summary>
        /// When a posture transition is needed and none is available or willing to run, the
        /// requested interaction is failed, completed and exited at once, and running stays null.
        /// Otherwise the transition becomes the running interaction while the caller keeps the
        /// requested one as visible. CallStart then runs on whatever is running, for Update to pick
        /// up.
        /// </summary>
        private void SelectRunningInteraction(Interaction requested)
        {
            mRunningInteraction = requested;
            if (mRunningInteraction.RequiresPostureTransition())
            {
                mRunningInteraction.OnTransitioning();
                Interaction transition = mRunningInteraction.GetTransition();
                if (transition == null || !transition.ShouldRun())
                {
                    mRunningInteraction.OnTransitionFailed();
                    mRunningInteraction.CallComplete();
                    mRunningInteraction.CallExit();
                    mRunningInteraction = null;
                }
                else
                {
                    mCurrentTransition = transition;
                    mRunningInteraction = transition;
                }
            }

            if (mRunningInteraction != null)
            {
                mRunningInteraction.CallStart();
                mAutonomyComponent.OnRunningInteraction(mRunningInteraction);
            }
        }

        /// <summary>
        /// A ResetException is not logged but still counts as EXCEPTION_THROWN. A normal finish
        /// with no reason becomes SUCCESS, and a success raises kInteractionSuccess addressed to
        /// this object's instance id. The coroutine is stopped even when this callback came from
        /// it.
        /// </summary>
        private void OnRunStateChanged(Exception ex)
        {
            if (ex != null)
            {
                if (!(ex is ResetException))
                {
                    string debugInfo = mRunningInteraction.GetDebugInfo();
                    Debug.LogError(debugInfo + " threw exception: " + ex);
                }

                mRunningInteraction.AddExitReason(Interaction.ExitReason.EXCEPTION_THROWN);
            }
            else
            {
                if (!mRunningInteraction.HasAnyExitReason)
                {
                    mRunningInteraction.AddExitReason(Interaction.ExitReason.SUCCESS);
                }

                if (mRunningInteraction.IsSuccess)
                {
                    if (mRunningInteractionEventData == null)
                    {
                        mRunningInteractionEventData = new InteractionEventData(mRunningInteraction);
                    }
                    else
                    {
                        mRunningInteractionEventData.WasSuccessful = true;
                    }

                    Services.EventsManager.TriggerEvent(GlobalEventType.kInteractionSuccess, mRunningInteractionEventData,
                        gameObject.GetInstanceID());
                }
            }

            mRunningInteraction.CallComplete();

            if (mRunningInteractionCoroutine != null)
            {
                StopCoroutine(mRunningInteractionCoroutine);
                mRunningInteractionCoroutine = null;
            }
        }

        /// <summary>
        /// Stops the run coroutine so it does not outlive the component.
        /// </summary>
        private void OnDestroy()
        {
            if (mRunningInteractionCoroutine != null)
            {
                StopCoroutine(mRunningInteractionCoroutine);
                mRunningInteractionCoroutine = null;
            }
        }

        /// <summary>
        /// When an object is destroyed, a running interaction targeting it also gets a GENERIC
        /// reference reset with that object's instance id, while queued ones only get
        /// OnGameObjectDestroyed. The visible interaction and continuations are not notified here.
        /// </summary>
        public void OnEvent(GlobalEventType eventType, BaseEventData eventData)
        {
            if (GlobalEventType.kObjectReferenceDestroyed == eventType)
            {
                GameObject destroyed = (eventData as GameObjectEventData).TriggeringGameObject;
                if (mRunningInteraction != null)
                {
                    if (mRunningInteraction.Target == destroyed)
                    {
                        mRunningInteraction.OnGameObjectDestroyed();
                        mRunningInteraction.OnRefReset(ReferenceListComponent.ReferenceType.GENERIC, 
                            destroyed.GetInstanceID());
                    }
                }

                foreach (Interaction interaction in mQueue)
                {
                    if (interaction.Target == destroyed)
                    {
                        interaction.OnGameObjectDestroyed();
                    }
                }
                
            }
        }

        /// <summary>
        /// The speed type's integer value indexes the tuning array directly.
        /// </summary>
        public void SetMinutesToWaitBeforeNextAutonomy(AutonomySpeedType speedType)
        {
            mMinutesToWaitBeforeAutonomy =
            GlobalGameData.Tuning.AutonomyWaitMinsAfterInteraction[(int)speedType];
        }

        /// <summary>
        /// The event carries this object and is addressed by its instance id.
        /// </summary>
        public void TriggerInteractionQueueChangedEvent()
        {
            Services.EventsManager.TriggerEvent(GlobalEventType.kInteractionQueueChanged, 
                new GameObjectEventData(gameObject), gameObject.GetInstanceID());
        }
    }
}
