/*
 * Provides the shared tuning and behaviour for interaction types, which subclasses complete by
 * implementing CreateInteractionInstance and Test. ComprehensiveTest is the main gate: it runs
 * checks for actor and target presence, age/species, autonomy, reservation, reachability, fog,
 * posture and known activity before handing over to the subclass Test. GetScore turns advertised
 * motives into an autonomy score and adjusts it for posture change, distance and sheltering.
 * CreateAndSetupInstance and the Queue methods build a fresh Interaction from an InteractionData
 * and add it to the actor's InteractionQueueComponent.
 */
using Assets.Scripts.Components;
using Assets.Scripts.Components.Autonomy;
using Assets.Scripts.Components.CharacterDescription;
using Assets.Scripts.Components.Interactions;
using Assets.Scripts.Components.Motives;
using Assets.Scripts.Components.Postures;
using Assets.Scripts.Components.Professions;
using Assets.Scripts.Components.Tuning;
using Assets.Scripts.HelperClasses;
using Assets.Scripts.Service;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Localization;


namespace Assets.Scripts.Interactions
{
    public abstract class InteractionAssetDefinition : AssetTuningDefinition
    {
        public int ThoughtBalloonWeight = 10;

        /// <summary>
        /// ComprehensiveTest ANDs this mask with the actor's AgeSpecies and rejects the actor when
        /// no bit overlaps, so the default allows only the six adult kinds listed.
        /// </summary>
        public AgeSpeciesFlags AllowedAgeSpecies = AgeSpeciesFlags.Adult_Cat | AgeSpeciesFlags.Adult_Goblin | AgeSpeciesFlags.Adult_Wolf | AgeSpeciesFlags.Adult_Boar | 
                                                   AgeSpeciesFlags.Adult_Undead | AgeSpeciesFlags.Adult_Bear;

        [Header("Autonomy")]
        public bool AllowUserDirected = true;
        /// <summary>
        /// Never blocks every autonomous request; the two fog settings only restrict autonomous use
        /// by player-controllable characters.
        /// </summary>
        public AutonomousAllowance AllowAutonomousSetting = AutonomousAllowance.OnlyIfNotInCompleteFog;
        public InteractionReserve ReserveType = InteractionReserve.SINGLE;

        [Header("Equipment Requirements")] 
        public bool PutAwayEquipmentAfterRoute = true;
        public AutonomySpeedType AutonomySpeedAfterInteractionDone = AutonomySpeedType.SHORT;

        public LocalizedString Name;
        public Sprite Icon;
        public Texture2D Cursor;

        public MotiveAdvertisement[] AdvertisedMotives;

        [Header("Gains")]
        public ProfessionFloatPair[] ExperienceGains;

        [Header("Postures")]
        public AllowedPosture[] AllowedPostures;

        public bool ConsiderDistanceInScore = false;
        public bool CanBeInterruptedForSocials = false;
        public bool ShowThoughtBalloonIfLastUserDirected = false;
        public bool AddOnUseBuffs = false;

        public bool AllowGroupQueue = true;

        [FlagsChecklist(typeof(ProfessionActivity))]
        public ProfessionActivity RequireActorKnowsActivity = ProfessionActivity.None;
        public LocalizedString FailTooltipIfUnknownActivity;

        /// <summary>
        /// Bounds for the distance factor in GetScore, so a target at or beyond the ping radius
        /// still keeps 10% of the interaction part of the score.
        /// </summary>
        private const float kMinScoreMultiplierFromDistance = 0.1f;
        private const float kMaxScoreMultiplierFromDistance = 1.0f;

        protected abstract Interaction CreateInteractionInstance();

        public abstract bool Test(GameObject actor, GameObject target, bool isAutonomous);

        /// <summary>
        /// Reservation kind checked on the target while routing; SINGLE and MULTIPLE map to routing
        /// variants, GENERIC stays GENERIC, and any other value gives NONE.
        /// </summary>
        public ReferenceListComponent.ReferenceType RoutingReserve
        {
            get
            {
                switch( ReserveType )
                {
                    case InteractionReserve.SINGLE:
                        return ReferenceListComponent.ReferenceType.ROUTING_SINGLE;
                    case InteractionReserve.MULTIPLE:
                        return ReferenceListComponent.ReferenceType.ROUTING_MULTIPLE;

                    case InteractionReserve.GENERIC:
                        return ReferenceListComponent.ReferenceType.GENERIC;

                    default:
                        return ReferenceListComponent.ReferenceType.NONE;
                }
            }
        }

        /// <summary>
        /// Reservation kind for the use phase; it mirrors RoutingReserve but maps SINGLE and
        /// MULTIPLE to the reserved variants.
        /// </summary>
        public ReferenceListComponent.ReferenceType UseReserve
        {
            get
            {
                switch( ReserveType )
                {
                    case InteractionReserve.SINGLE:
                        return ReferenceListComponent.ReferenceType.RESERVED_SINGLE;

                    case InteractionReserve.MULTIPLE:
                        return ReferenceListComponent.ReferenceType.RESERVE_MULTIPLE;

                    case InteractionReserve.GENERIC:
                        return ReferenceListComponent.ReferenceType.GENERIC;

                    default:
                        return ReferenceListComponent.ReferenceType.NONE;
                }
            }
        }



        public virtual Sprite GetIcon( InteractionData data )
        {
            return Icon;
        }
        public virtual Texture2D GetCursor( InteractionData data )
        {
            return Cursor;
        }
        public virtual List<string> GetVariants( InteractionData data )
        {
            return null;
        }

        public virtual string GetLocalizedName( InteractionData data )
        {
            return Localization.LocalizeString(Name, data.Actor, data.Target);
        }

        /// <summary>
        /// Each call makes a new instance, and Setup binds it to this definition and the data
        /// before it is returned.
        /// </summary>
        public virtual Interaction CreateAndSetupInstance( InteractionData data )
        {
            var instance = CreateInteractionInstance();
            instance.Setup(this, data);
            return instance;
        }

        /// <summary>
        /// Checks run cheapest and most general first, and the first failure returns the shared
        /// generic false result; only the unknown-activity case can carry a tooltip.
        /// </summary>
        public virtual InteractionTestResult ComprehensiveTest( InteractionData data )
        {
            GameObject actor = data.Actor;
            GameObject target = data.Target;

            // This one has to pass for everyone
            if (target == null || actor == null)
            {
                return InteractionTestResult.sGenericFalse;
            }

            var instanceComp = actor.GetComponent<CharacterInstanceComponent>();
            if (instanceComp == null || (AllowedAgeSpecies & instanceComp.AgeSpecies) == 0)
            {
                return InteractionTestResult.sGenericFalse;
            }

            // Priorities at or below AUTONOMY in numeric order count as autonomous; USER_DIRECTED
            // is treated as manual, and a priority that is neither skips both checks.
            bool isAutonomous = (int)data.Priority <= (int)Interaction.InteractionPriority.AUTONOMY;
            bool isManual = data.Priority == Interaction.InteractionPriority.USER_DIRECTED;
            if( isAutonomous && AllowAutonomousSetting == AutonomousAllowance.Never )
            {
                return InteractionTestResult.sGenericFalse;
            }
            if (isManual && !AllowUserDirected)
            {
                return InteractionTestResult.sGenericFalse;
            }

            if( isAutonomous )
            {
                // GetOrAddComponent means the check also works on targets that have never been
                // reserved, at the cost of adding the component to them.
                ReferenceListComponent refs = target.GetOrAddComponent<ReferenceListComponent>();
                if (!refs.CanReserve(RoutingReserve, actor))
                {
                    return InteractionTestResult.sGenericFalse;
                }

                // An actor without a RoutingComponent skips the reachability check rather than
                // failing it.
                long targetId = target.GetObjectIdNoAdd();
                RoutingComponent routingComponent = actor.GetComponent<RoutingComponent>();
                if ( routingComponent != null )
                {
                    if( routingComponent.IsUnreachable( targetId ) )
                    {
                        return InteractionTestResult.sGenericFalse;
                    }
                }

                long actorId = actor.GetObjectIdNoAdd();
                if (Services.CharacterManager.IsPlayerControllableCharacter(actorId))
                {
                    switch (AllowAutonomousSetting)
                    {
                        case AutonomousAllowance.OnlyIfNotInAnyFog:
                            if (Services.FogOfWar.IsInFog(target.transform.position))
                            {
                                return InteractionTestResult.sGenericFalse;
                            }
                            break;

                        case AutonomousAllowance.OnlyIfNotInCompleteFog:
                            if (Services.FogOfWar.IsInCompleteFog(target.transform.position))
                            {
                                return InteractionTestResult.sGenericFalse;
                            }
                            break;
                    }
                }
            }
            
            PostureComponent postureComponent = actor.GetComponent<PostureComponent>();
            bool hasRequiredPosture = false;
            // Any one listed posture the actor has tuning for is enough; stipulations are not
            // checked here but in CurrentPostureSatisfiesInteraction.
            if( AllowedPostures != null && AllowedPostures.Length > 0 )
            {
                foreach( AllowedPosture posture in AllowedPostures )
                {
                    if( postureComponent.HasTuningForPosture( posture.PostureType ) )
                    {
                        hasRequiredPosture = true;
                        break;
                    }
                }
            }
            else
            {
                // Only standing has to be tuned.
                hasRequiredPosture = postureComponent.HasTuningForPosture(PostureType.STANDING);
            }

            if (!hasRequiredPosture)
            {
                return InteractionTestResult.sGenericFalse;
            }

            // With a non-empty FailTooltipIfUnknownActivity the result is a failed but explained
            // one, so callers can grey the option out with that tooltip instead of hiding it.
            if (RequireActorKnowsActivity != ProfessionActivity.None && !actor.CanPerformActivity(RequireActorKnowsActivity))
            {
                if( !FailTooltipIfUnknownActivity.IsEmpty )
                {
                    return new InteractionTestResult(this, data, false, FailTooltipIfUnknownActivity);
                }

                return InteractionTestResult.sGenericFalse;
            }

            // The subclass Test runs last, so it can assume every generic check above has passed.
            return Test(actor, target, isAutonomous) ? InteractionTestResult.sGenericTrue : InteractionTestResult.sGenericFalse;
        }

        public bool CanEnterPosture( GameObject actor, PostureType posture )
        {
            return false;
        }

        /// <summary>
        /// True when no postures are listed, or when every listed entry is STANDING with no
        /// stipulation; a single other posture or stipulation makes it false.
        /// </summary>
        public bool RequiresStanding( InteractionData data )
        {
            if( AllowedPostures != null && AllowedPostures.Length > 0 )
            {
                foreach( AllowedPosture posture in AllowedPostures )
                {
                    if( PostureType.STANDING != posture.PostureType || posture.Stipulation != PostureStipulation.NONE)
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Unlike RequiresStanding, one plain STANDING entry is enough here, and an empty list also
        /// counts as satisfied.
        /// </summary>
        public bool StandingSatisfiesInteraction( InteractionData data )
        {
            if(AllowedPostures == null || AllowedPostures.Length == 0)
            {
                return true;
            }

            foreach( AllowedPosture posture in AllowedPostures )
            {
                if (PostureType.STANDING == posture.PostureType && posture.Stipulation == PostureStipulation.NONE )
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// A posture type match alone is not enough; the current posture must also meet that
        /// entry's stipulation, and with no list only STANDING passes.
        /// </summary>
        public virtual bool CurrentPostureSatisfiesInteraction( InteractionData data )
        {
            Posture posture = PostureComponent.GetCurrentPosture(data.Actor);
            if(posture == null)
            {
                // Dead & Disabled
                return false;
            }

            PostureType postureType = posture.Tuning.PostureType;

            if(AllowedPostures != null && AllowedPostures.Length > 0)
            {
                bool passed = false;
                foreach( AllowedPosture posture1 in AllowedPostures )
                {
                    if (postureType != posture1.PostureType)
                        continue;

                    if (posture.SatisfiesStipulation(posture1.Stipulation, data))
                    {
                        passed = true;
                        break;
                    }
                }

                return passed;
            }
            return postureType == PostureType.STANDING;
        }

        public virtual bool ProvidesPosture( AllowedPosture requiredPosture)
        {
            return false;
        }

        public virtual float GetScoreMultiplier( InteractionData data )
        {
            return 1.0f;
        }

        /// <summary>
        /// Only a positive advertised value counts, so a motive listed with zero or a negative
        /// value does not satisfy it.
        /// </summary>
        public bool SatisfiesMotive(Motive motive)
        {
            if (AdvertisedMotives != null && AdvertisedMotives.Length > 0)
            {
                for (int index = 0; index < AdvertisedMotives.Length; ++index)
                {
                    if (AdvertisedMotives[index].Motive == motive && AdvertisedMotives[index].AdvertisedValue > 0.0)
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// A null or empty collection imposes no requirement and returns true.
        /// </summary>
        public bool SatisfiesAllListedMotives(ICollection<Motive> motives)
        {
            if (motives != null && motives.Count > 0)
            {
                foreach (Motive motive in motives)
                {
                    if (!SatisfiesMotive(motive))
                        return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Motive part: sum of intensity times advertised value over the advertised motives that
        /// are also in ScoredMotives; if it is not positive the score is 0. A fixed 30 is then
        /// added, cut by posture change, distance and sheltering. Example: intensity 0.5 × 40 = 20;
        /// posture change gives 30 × 0.8 = 24; distance 15 with ping radius 20 gives (20 − 15) / 20
        /// = 0.25, so 24 × 0.25 = 6; total 26, then multiplied by GetScoreMultiplier.
        /// </summary>
        public virtual float GetScore(InteractionData data, AutonomyRequestParameters parameters,
            AutonomyComponent autonomyComponent, MotiveComponent motiveComponent)
        {
            if (AdvertisedMotives == null || AdvertisedMotives.Length == 0)
            {
                return 0.0f;
            }

            // Every required motive must be advertised with a positive value, otherwise the
            // interaction is not a candidate at all.
            if (!SatisfiesAllListedMotives(parameters.RequiredMotives))
            {
                return 0.0f;
            }

            float score = 0.0f;
            float scoreFromMotives = 0.0f;
            for (int index = 0; index < AdvertisedMotives.Length; ++index)
            {
                Motive motive = AdvertisedMotives[index].Motive;
                if (parameters.ScoredMotives.Contains( motive ))
                {
                    scoreFromMotives += motiveComponent.GetMotiveData( motive ).GetIntensity() * AdvertisedMotives[index].AdvertisedValue;

                }
            }

            // Without a positive motive part the fixed interaction bonus is never added, so the
            // bonus alone cannot make an interaction attractive.
            if( scoreFromMotives <= 0.0f )
            {
                return 0.0f;
            }

            score = scoreFromMotives;

            float scoreFromInteraction = 30.0f;
            if (!CurrentPostureSatisfiesInteraction(data))
            {
                // Interaction requires posture change, -20% to interaction score.
                scoreFromInteraction *= 0.8f;
            }

            float scoreFromDistance = 1.0f;
            if( ConsiderDistanceInScore && data.Target != null )
            {
                // DistanceToTarget
                float distance = Vector3.Distance(data.Actor.transform.position, data.Target.transform.position);
                float maxDistance = autonomyComponent.GetDynamicPingRadius();
                // A target at the actor gives 1.0; at or past the ping radius the ratio reaches
                // zero or goes negative and is clamped to 0.1.
                scoreFromDistance = Mathf.Clamp((maxDistance - distance) / maxDistance, kMinScoreMultiplierFromDistance, kMaxScoreMultiplierFromDistance);
                scoreFromInteraction *= scoreFromDistance;
            }

            // While the town takes shelter, actors who cannot fight have indoor targets weighted
            // by the tuned multiplier.
            if (Services.Town.CurrentWorkDirective == TownManager.WorkDirective.TakeShelter && data.Target != null &&
                !data.Actor.CanPerformActivity(ProfessionActivity.Fight) && TerrainService.GetNavMeshAreaTypeAtPos(data.Target.transform.position) == Utils.NavMeshAreas.Indoor)
            {
                scoreFromInteraction *= GlobalGameData.Tuning.IndoorWhileShelteringMultiplier;
            }

            score += scoreFromInteraction;

            return score * GetScoreMultiplier(data);
        }

        /// <summary>
        /// Compares only with the interaction currently visible in the queue, by definition, not
        /// with other queued entries.
        /// </summary>
        public virtual void AddIfNoSimilarInQueue(InteractionData data)
        {
            InteractionQueueComponent queue = data.Actor.GetComponent<InteractionQueueComponent>();
            if (queue.CurrentVisibleInteraction != null && this.Equals(queue.CurrentVisibleInteraction.Definition)) 
            {
                return;
            }

            Queue( data );
        }
        /// <summary>
        /// The flag is passed straight to the queue's Add, which decides what happens to entries of
        /// equal or lower priority.
        /// </summary>
        public virtual void Queue( InteractionData data, bool cancelEqualOrLowerPriority = true)
        {
            data.Actor.GetComponent<InteractionQueueComponent>().Add(CreateAndSetupInstance(data), cancelEqualOrLowerPriority);
        }

        /// <summary>
        /// Each data is queued in list order with the same flag, each one getting its own instance.
        /// </summary>
        public virtual void Queue(List<InteractionData> datas, bool cancelEqualOrLowerPriority = true)
        {
            foreach (InteractionData data in datas)
            {
                Queue(data, cancelEqualOrLowerPriority);
            }
        }
    }

}
