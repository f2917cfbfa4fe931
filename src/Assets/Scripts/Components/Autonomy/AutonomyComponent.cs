/*
 * Chooses what a character does next, by scoring the interactions offered by nearby objects and
 * picking one. Ping, driven by the autonomy scheduler, first checks fog of war, the queue, the
 * current interaction and the posture. It then calls RunAutonomyForDesires, which gathers
 * interaction providers and scores their passing definitions. It picks by weighted chance among
 * candidates close to the best score and queues the result. TrySolveForMotive uses the same engine
 * with a required motive and a wider radius, and GetTransitionForInteraction uses the same scoring
 * to pick a posture change. The last user-queued interaction and the last run interaction are kept
 * in persisted fields.
 */
using System.Collections.Generic;
using System.Text;
using Assets.Scripts.Components.Autonomy;
using Assets.Scripts.Components.Interactions;
using Assets.Scripts.Components.Motives;
using Assets.Scripts.Components.Postures;
using Assets.Scripts.Components.Professions;
using Assets.Scripts.Components.Tuning;
using Assets.Scripts.Interactions;
using Assets.Scripts.Service;
using Assets.Scripts.Service.Persistence;
using UnityEngine;
using Date = Assets.Scripts.Service.DateTime;

namespace Assets.Scripts.Components
{
    /// <summary>
    /// The required components guarantee that the three components cached in Awake exist on the
    /// same object.
    /// </summary>
    [DisallowMultipleComponent]
    [RequireComponent(typeof(InteractionQueueComponent))]
    [RequireComponent(typeof(RoutingComponent))]
    [RequireComponent(typeof(BuffComponent))]
    [RequireComponent(typeof(PostureComponent))]
    [RequireComponent(typeof(MotiveComponent))]
    public class AutonomyComponent : MonoBehaviour, IPersistable
    {
        /// <summary>
        /// Base search radius for Ping. GetDynamicPingRadius raises any value below 0.1 to 0.1.
        /// </summary>
        public float AutonomyPingRadius = 50f;
        [Header("if you are already in shelter and you're not a combat unit, restrict autonomy ping radius")]
        public float AutonomyPingRadiusInShelter = 15f;
        /// <summary>
        /// Used only as the SearchRadius of the parameters passed to GetScore when scoring
        /// transitions; no physics search uses it.
        /// </summary>
        public float TransitionPingRadius = 25f;
        /// <summary>
        /// A second overlap sphere of this radius is searched around the last user-clicked point.
        /// This happens only when the character is closer to that point than
        /// LastUserDirectedPosMaxDistance.
        /// </summary>
        public float LastUserDirectedPosPingRadius = 20f;
        public float LastUserDirectedPosMaxDistance = 200f;

        /// <summary>
        /// Starts as a record built from a null interaction and is replaced on each user-queued
        /// interaction. Its ClickedPoint drives the extra search in RunAutonomyForDesires.
        /// </summary>
        [PersistedField]
        private PersistedInteractionData mLastQueuedUserDirectedInteraction = new PersistedInteractionData(null);
        [PersistedField]
        private PersistedInteractionData mLastRunInteraction = new PersistedInteractionData(null);

        // the distance we search for motive interactions. This is soley only for situations where the motive fails and we need more leniency to find interactions
        public const float kMotiveSolveRadius = 150;
        /// <summary>
        /// Candidates scoring this much or more below the best are left out of the weighted pick.
        /// With a best of 12, a 7 is excluded (difference 5) and a 7.5 is kept.
        /// </summary>
        public const float kMaxBestScoreDifferenceForConsideration = 5f;
        public const float kPostureNotSatisfiesMultiplier = .8f;

        public PersistedInteractionData LastQueuedUserDirectedInteraction
        {
            get { return mLastQueuedUserDirectedInteraction; }
        }

        public PersistedInteractionData LastRunInteraction
        {
            get { return mLastRunInteraction; }
        }

        /// <summary>
        /// Replaced only by a logged run that finds at least one positive score, so it shows the
        /// most recent such listing.
        /// </summary>
        private StringBuilder mDebugAutonomyVisualizerData = new StringBuilder();
        public string DebugAutonomyVisualizerData
        {
            get { return mDebugAutonomyVisualizerData.ToString(); }
        }

        public bool DisableInFogOfWar;

        private InteractionQueueComponent mInteractionQueue;
        private MotiveComponent mMotiveComponent;
        private PostureComponent mPostureComponent;

        /// <summary>
        /// Set only once a ping gets past every guard in Ping. Until then the fog-of-war check
        /// cannot block, so a character in full fog still gets at least one autonomous choice.
        /// </summary>
        private bool mHasHadAtLeastOnePing;

        private void OnDrawGizmosSelected()
        {
            Gizmos.color = Color.yellow;
            // We use the actual value here, not the result from the method, because it's easier to tell when the value changes 
            Gizmos.DrawWireSphere(transform.position, AutonomyPingRadius);
        }

        /// <summary>
        /// Caches the sibling components that Ping, RunAutonomyForDesires and the queue callbacks
        /// use.
        /// </summary>
        private void Awake()
        {
            mInteractionQueue = GetComponent<InteractionQueueComponent>();
            mMotiveComponent = GetComponent<MotiveComponent>();
            mPostureComponent = GetComponent<PostureComponent>();
        }

        /// <summary>
        /// Passes the restore step on to both persisted interaction records.
        /// </summary>
        private void OnRestore()
        {
            mLastQueuedUserDirectedInteraction.OnRestore();
            mLastRunInteraction.OnRestore();
        }

        /// <summary>
        /// Stops the posture's idle, which OnQueueEmpty starts, and records the interaction as the
        /// last one run.
        /// </summary>
        public void OnRunningInteraction(Interaction interaction)
        {
            mPostureComponent.CurrentPosture.StopIdle();

            // Ignore the persisted interactions if not needed.
            IdleInteraction idleInteraction = interaction as IdleInteraction;
            // Non-idle interactions are always recorded; idle ones only when flagged with
            // PersistAsLastInteraction.
            if (idleInteraction == null || idleInteraction.PersistAsLastInteraction == true)
            {
                mLastRunInteraction = new PersistedInteractionData(interaction);
            }
        }

        public void OnUserQueuedInteraction(Interaction interaction)
        {
            mLastQueuedUserDirectedInteraction = new PersistedInteractionData(interaction);
        }

        /// <summary>
        /// Starts the posture's idle; OnRunningInteraction stops it again when the next interaction
        /// runs.
        /// </summary>
        public void OnQueueEmpty()
        {
            mPostureComponent.CurrentPosture.StartIdle();
        }

        public void ScheduleAutonomyPing()
        {
            Services.AutonomyScheduler.Schedule(this);
        }

        /// <summary>
        /// Uses the smaller shelter radius only when all three hold: the town directive is
        /// TakeShelter, the character cannot fight, and it stands on an indoor nav mesh area. The
        /// shelter radius is returned without the 0.1 floor.
        /// </summary>
        public float GetDynamicPingRadius()
        {
            if (Services.Town.CurrentWorkDirective == Service.TownManager.WorkDirective.TakeShelter &&
                !Utils.CanPerformActivity(gameObject, ProfessionActivity.Fight) &&
                TerrainService.GetNavMeshAreaTypeAtPos(transform.position) == Utils.NavMeshAreas.Indoor)
            {
                return AutonomyPingRadiusInShelter;
            }

            return Mathf.Max(AutonomyPingRadius, .1f);
        }
        

        // the big boss method, this is the decision-making engine
        public Interaction RunAutonomyForDesires(AutonomyRequestParameters parameters, Interaction.InteractionPriority priority)
        {
            // A set, so a provider found by more than one source (main sphere, carried object,
            // clicked-point sphere) is scored once.
            HashSet<InteractionProviderComponent> lInteractionComponents = new HashSet<InteractionProviderComponent>();

            // With a RestrictedTarget, no physics search runs and only that target's provider is
            // considered.
            if (parameters.RestrictedTarget == null)
            {
                Vector3 characterPos = transform.position;

                Collider[] lPingCache = Physics.OverlapSphere(characterPos, parameters.SearchRadius, Utils.LayersMasks.AutonomousInteractableMask);
                foreach (Collider lCollider in lPingCache)
                {
                    InteractionProviderComponent interactionProvider = InteractionProviderComponent.GetInteractionProvider(lCollider.gameObject);
                    // Providers from the main sphere count only once they report Started.
                    if (interactionProvider != null && interactionProvider.Started)
                    {
                        lInteractionComponents.Add(interactionProvider);
                    }
                }

                // The carried object is added directly, so it is considered whatever its distance
                // or layer.
                GameObject carriedObject = CarryPosture.GetCarriedObject(gameObject);
                if (carriedObject != null)
                {
                    InteractionProviderComponent interactionProvider = InteractionProviderComponent.GetInteractionProvider(carriedObject);
                    if (interactionProvider != null)
                    {
                        lInteractionComponents.Add(interactionProvider);
                    }
                }

                if (parameters.AlsoCheckLastUserClickedPoint)
                {
                    Vector3 lastUserDirectedPos = mLastQueuedUserDirectedInteraction.ClickedPoint;
                    // A ClickedPoint of exactly Vector3.zero is treated as no recorded click.
                    if (lastUserDirectedPos != Vector3.zero && Vector3.Distance(characterPos, lastUserDirectedPos) < LastUserDirectedPosMaxDistance)
                    {
                        Collider[] lastUserPingCache = Physics.OverlapSphere(lastUserDirectedPos, LastUserDirectedPosPingRadius, Utils.LayersMasks.AutonomousInteractableMask);
                        foreach (Collider lCollider in lastUserPingCache)
                        {
                            InteractionProviderComponent interactionProvider = InteractionProviderComponent.GetInteractionProvider(lCollider.gameObject);
                            if (interactionProvider != null)
                            {
                                lInteractionComponents.Add(interactionProvider);
                            }
                        }
                    }
                }
            }
            else
            {
                InteractionProviderComponent interactionProvider = InteractionProviderComponent.GetInteractionProvider(parameters.RestrictedTarget);
                if (interactionProvider != null)
                {
                    lInteractionComponents.Add(interactionProvider);
                }
            }

            // Gather available interactions
            
            // find the highestScore
            float bestScore = -1f;
            // Holds every positive-scoring candidate from every provider, not only the best; the
            // score window is applied after sorting.
            List<InteractionDefData> bestDefs = new List<InteractionDefData>();
            foreach (InteractionProviderComponent lProvider in lInteractionComponents)
            {
                GameObject lTargetGO = lProvider.gameObject;

                // One test data per provider is shared by all of that provider's definitions and
                // is kept in each candidate for instance creation.
                InteractionData lTestData = new InteractionData(gameObject, lTargetGO, priority);
                List<InteractionAssetDefinition> lProducedInteractions = lProvider.GetPassingInteractions(lTestData,
                    parameters.RequiredMotives);

                for (int i = 0; i < lProducedInteractions.Count; i++)
                {
                    float score = lProducedInteractions[i].GetScore(lTestData, parameters, this, mMotiveComponent);
                    // Scores of zero or less are dropped. Because bestScore starts at -1, the
                    // first positive score always becomes the best.
                    if (score > 0)
                    {
                        if (score > bestScore)
                        {
                            bestScore = score;
                        }

                        // I would rather compare these and not have the extra InteractionDefData class but 
                        // it appears I'm not allowed to compare the InteractionAssetDefinition objects directly
                        InteractionDefData def = new InteractionDefData(lProducedInteractions[i], lTestData);
                        def.Score = score;
                        bestDefs.Add(def);
                    }
                }
            }

            // bestScore is positive exactly when at least one candidate was kept; otherwise the
            // method returns null.
            if (bestScore > 0f)
            {
                // The window loop below stops at the first candidate outside the window. That
                // selects the top band only if the sort puts higher scores first.
                bestDefs.Sort();
                if (parameters.ShouldLog)
                {
                    // A fresh builder per logged run, listing the actor, the game time and every
                    // candidate with its target id and score.
                    mDebugAutonomyVisualizerData = new StringBuilder();

                    Date.FormattedDate formattedDate = Services.DateTime.GetFormattedDate();
                    string dayString = "day: " + formattedDate.Days.ToString() + " " + formattedDate.Hours.ToString() + ":" + formattedDate.Minutes.ToString();
                    mDebugAutonomyVisualizerData.AppendLine(name);
                    mDebugAutonomyVisualizerData.AppendLine(dayString);
                    for (int i = 0; i < bestDefs.Count; ++i)
                    {
                        mDebugAutonomyVisualizerData.AppendLine(bestDefs[i].Def.name + " : " + bestDefs[i].Data.Target.name + "(" + Utils.GetObjectId(bestDefs[i].Data.Target) + ") = " + bestDefs[i].Score.ToString());
                    }
                }
                // Weighted Chance Selection (Since we are close to the best we'll use"Chance"
                List<InteractionDefData> weightedSelectionPool = new List<InteractionDefData>();
                float totalWeight = 0;
                for (int i = 0; i < bestDefs.Count; ++i)
                {
                    InteractionDefData def = bestDefs[i];
                    if (bestScore - def.Score >= kMaxBestScoreDifferenceForConsideration)
                    {
                        break;
                    }

                    weightedSelectionPool.Add(def);
                    // Note: we don't have any negative weighting because I removed the zeroing out of negative one
                    totalWeight += def.Score;
                }

                // Roulette selection, where each pooled candidate's chance is proportional to its
                // score. With scores 10, 8 and 6 the total is 24; a roll of 15 passes 10, reaches
                // 18 on the second candidate, and picks it.
                float randomWeightSelection = UnityEngine.Random.Range(0, totalWeight);
                float currentWeight = 0;
                // Fallback in case float rounding leaves the running sum below the roll.
                InteractionDefData selectedDef = bestDefs[0];
                for (int i = 0; i < weightedSelectionPool.Count; ++i)
                {
                    InteractionDefData def = weightedSelectionPool[i];
                    currentWeight += def.Score;
                    if (currentWeight >= randomWeightSelection)
                    {
                        selectedDef = def;
                        break;
                    }
                }

                // Only the chosen definition is instantiated, and its score is stored on the
                // instance.
                Interaction interactionInstance = selectedDef.Def.CreateAndSetupInstance(selectedDef.Data);
                interactionInstance.AutonomyScore = selectedDef.Score;
                return interactionInstance;
            }

            return null;
        }

        /// <summary>
        /// Each early exit that calls ClearQueueEmptyTimeStamp does so at MEDIUM speed, per the
        /// existing reschedule notes.
        /// </summary>
        public void Ping()
        {
            // This called from AutonomyScheduler so it's not initiated by interaction completion or user input.

            // If this character is in Fog of War, stop ping activity..
            if (DisableInFogOfWar && Services.FogOfWar.IsInCompleteFog(transform.position) && mHasHadAtLeastOnePing)
            {
                // be sure to reschedule.
                mInteractionQueue.ClearQueueEmptyTimeStamp(Assets.Scripts.Interactions.AutonomySpeedType.MEDIUM);
                return;
            }

            // Something is already queued, so no new choice is made.
            if (mInteractionQueue.QueueCount() > 0)
            {
                // be sure to reschedule.
                mInteractionQueue.ClearQueueEmptyTimeStamp(Assets.Scripts.Interactions.AutonomySpeedType.MEDIUM);
                return;
            }
            
            Interaction current = mInteractionQueue.CurrentVisibleInteraction;
            // A visible interaction at AUTONOMY priority or higher blocks the ping unless it
            // implements IRunAutonomyPing and agrees to run one.
            if (current != null && current.Priority >= Interaction.InteractionPriority.AUTONOMY)
            {
                IRunAutonomyPing autonomyPingObject = current as IRunAutonomyPing;
                if (autonomyPingObject == null || autonomyPingObject.ShouldRunAutonomyPing() == false)
                {
                    // be sure to reschedule.
                    mInteractionQueue.ClearQueueEmptyTimeStamp(Assets.Scripts.Interactions.AutonomySpeedType.MEDIUM);
                    return;
                }
            }

            Posture posture = PostureComponent.GetCurrentPosture(gameObject);
            // Unlike the exits above, this one does not call ClearQueueEmptyTimeStamp.
            if (posture != null && !posture.AllowAutonomy)
            {
                return;
            }

            mHasHadAtLeastOnePing = true;

            // Considers all of the character's motive types within the situation-dependent radius,
            // at AUTONOMY priority.
            Interaction interactionInstance = RunAutonomyForDesires(
                new AutonomyRequestParameters(mMotiveComponent.GetMotiveTypes(), GetDynamicPingRadius()), Interaction.InteractionPriority.AUTONOMY);

            if (interactionInstance != null)
            {
                mInteractionQueue.Add(interactionInstance, true);
            }
        }

        /// <summary>
        /// Does nothing if the character lacks the motive. Otherwise it searches the wider
        /// kMotiveSolveRadius with logging off, and the required motive narrows which definitions
        /// GetPassingInteractions returns.
        /// </summary>
        public void TrySolveForMotive(Motive motive, Interaction.InteractionPriority priority)
        {
            if (mMotiveComponent.HasMotive(motive))
            {
                AutonomyRequestParameters parameters = new AutonomyRequestParameters(mMotiveComponent.GetMotiveTypes(),
                    kMotiveSolveRadius) { ShouldLog = false };
                parameters.AddRequiredMotive(motive);

                Interaction interactionInstance = RunAutonomyForDesires(parameters, priority);
                if (interactionInstance != null)
                {
                    mInteractionQueue.Add(interactionInstance, true);
                }
            }
        }

        /// <summary>
        /// Collects two kinds of candidate: the current posture's standing transition, when
        /// standing satisfies the interaction, and the target provider's interactions that lead to
        /// an allowed posture and pass ComprehensiveTest. Returns the top-sorted candidate, or null
        /// if there is none.
        /// </summary>
        public Interaction GetTransitionForInteraction(Interaction interaction)
        {
            GameObject actor = interaction.Actor;
            GameObject target = interaction.Target;

            // Reads the posture of the interaction's actor, which is not necessarily this object.
            Posture posture = actor.GetComponent<PostureComponent>().CurrentPosture;

            List<InteractionDefData> validTransitions = new List<InteractionDefData>();

            AutonomyRequestParameters parameters = new AutonomyRequestParameters(mMotiveComponent.GetMotiveTypes(), TransitionPingRadius) { ShouldLog = false };

            Interaction standingTransition = posture.GetTransitionToStanding();
            if (interaction.Definition.StandingSatisfiesInteraction(interaction.Data) &&
                standingTransition != null)
            {
                InteractionDefData def = new InteractionDefData(standingTransition.Definition, standingTransition.Data);
                def.Score = def.Def.GetScore(def.Data, parameters, this, mMotiveComponent);
                validTransitions.Add(def);
            }

            AllowedPosture[] allowedPostures = interaction.Definition.AllowedPostures;
            // With no allowed postures listed, plain standing with no stipulation is the only
            // goal.
            if (allowedPostures == null || allowedPostures.Length == 0)
            {
                allowedPostures = new AllowedPosture[1];
                allowedPostures[0] = new AllowedPosture();
                allowedPostures[0].PostureType = PostureType.STANDING;
                allowedPostures[0].Stipulation = PostureStipulation.NONE;
            }

            // Targetless or self-targeted interactions skip the provider search, leaving at most
            // the standing transition.
            if (target != null && target != actor)
            {
                InteractionProviderComponent interactionProvider = InteractionProviderComponent.GetInteractionProvider(target);
                if (interactionProvider != null)
                {
                    // The provider's object becomes the target of the test data, so transitions
                    // are tested against the object that offers them.
                    target = interactionProvider.gameObject;
                    InteractionData lTestData = new InteractionData(actor, target, Interaction.InteractionPriority.POSTURE_TRANSITION);
                    List<InteractionAssetDefinition> transitionInteractionDefinitions =
                        interactionProvider.GetAvailableInteractions(lTestData);

                    foreach (InteractionAssetDefinition transitionInteractionDefinition in transitionInteractionDefinitions)
                    {
                        foreach (AllowedPosture postureData in allowedPostures)
                        {
                            // is the transition a way to the required posture.
                            if (transitionInteractionDefinition.ProvidesPosture(postureData))
                            {
                                // is the transition is allowed
                                if (transitionInteractionDefinition.ComprehensiveTest(lTestData))
                                {
                                    InteractionDefData validTransition = new InteractionDefData(transitionInteractionDefinition, lTestData);
                                    validTransition.Score = validTransition.Def.GetScore(validTransition.Data, parameters, this, mMotiveComponent);
                                    validTransitions.Add(validTransition);
                                    // Stops at the first matching allowed posture so a definition
                                    // is added at most once.
                                    break;
                                }
                            }

                        }
                    }
                }
            }

            if (validTransitions.Count <= 0)
            {
                return null;
            }

            validTransitions.Sort();

            InteractionDefData bestTransition = validTransitions[0];

            // see if we can use the cached standing transition if not fall back to setting up the interaction
            bool foundBestStandingTransition = false;
            // Reuses the existing standing transition instance instead of creating a new one when
            // it wins.
            if (standingTransition != null && bestTransition.Def == standingTransition.Definition)
            {
                foundBestStandingTransition = true;
            }

            Interaction instance = foundBestStandingTransition ? standingTransition : bestTransition.Def.CreateAndSetupInstance(bestTransition.Data);
            instance.AutonomyScore = bestTransition.Score;

            Interaction result = instance;

            // If the winning transition needs standing and the actor is not standing, the standing
            // transition is returned instead, and it may be null. Its AutonomyScore is not updated
            // here, since the score was set on the winning instance.
            if (!foundBestStandingTransition && bestTransition.Def.RequiresStanding(bestTransition.Data)
                && posture.Tuning.PostureType != PostureType.STANDING)
            {
                result = standingTransition;
            }
            
            return result;
        }
    }
}
