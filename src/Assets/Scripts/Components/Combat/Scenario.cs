/*
 * Describes one configurable spawn scenario whose serialized fields drive every method.
 * IsAvailable gates the scenario on the save's difficulty and on whether any spawn point passes
 * the fog and routability checks. ChooseSpawnLocation applies those same checks to pick the point
 * nearest a reference transform. PushInteractionOnSpawnedCharacters moves a target position to a
 * nearby container slot when configured, then leashes, motivates and queues the interaction on
 * each spawned character. The character it returns is the kind of argument TriggerTownMessage
 * takes to post the localized message.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.Components.Motives;
using Assets.Scripts.Components.Tuning;
using Assets.Scripts.HelperClasses;
using Assets.Scripts.Interactions;
using Assets.Scripts.LevelInitialization;
using Assets.Scripts.Service;
using static Assets.Scripts.Service.TownManager;
using UnityEngine;
using UnityEngine.Localization;

namespace Assets.Scripts.Components.Combat
{
    /// <summary>
    /// Serializable so Unity can store and edit the whole scenario as data on the owning object.
    /// </summary>
    [Serializable]
    public class Scenario
    {
        public enum ScenarioChooseOption {
            RandomWeighted,
            IncrementalThenRandom,
            IncrementalUntilCompleted
        };
        public string Name;

        public CharacterSpawnPoint[] PossibleSpawners;
        public Transform[] SpawnPoints;
        public int MinNumToSpawn = 1;
        public int MaxNumToSpawn = 2;

        public bool RequireSpawnPointsInFog;
        public bool RequireSpawnPointsRoutable = true;
        /// <summary>
        /// Search radius passed to GetClosestRoutablePosition in both IsAvailable and
        /// ChooseSpawnLocation, so the two checks agree.
        /// </summary>
        public float RoutableSearchDistance = 0.25f;

        public float Weight;

        public InteractionAssetDefinition PushedInteraction;

        [System.ComponentModel.DefaultValue( true )]
        public bool FindClosestStorageLocation = true;
        public bool RequireStorageLocationOnSameLevel;

        public MotiveDefinition[] AddedMotives;

        [Header( "Town Messages" )]
        public bool ShowMessageOnSpawn;
        public LocalizedString Message;
        public TownMessage.MessageType TownMessageType = TownMessage.MessageType.Negative;

        [FlagsChecklist( typeof( GameDifficulty ) )]
        [System.ComponentModel.DefaultValue(
            GameDifficulty.Easy |
            GameDifficulty.Normal |
            GameDifficulty.Hard
        )]
        public GameDifficulty RequiredGameDifficulty = GameDifficulty.Easy | GameDifficulty.Normal | GameDifficulty.Hard;

        public bool IsAvailable() {
            // Bitwise test of the flag set, e.g. Required = Easy|Normal against a Hard save gives
            // 0, so the scenario is unavailable.
            if ( ( RequiredGameDifficulty & GlobalGameData.Instance.CurrentSaveMetaData.Difficulty ) == 0 ) {
                return false;
            }
            // With neither requirement enabled, spawn points are not inspected, so even an empty
            // SpawnPoints array passes; with either enabled, an empty array fails.
            if ( RequireSpawnPointsInFog || RequireSpawnPointsRoutable ) {
                bool anyAreInFog = false;
                foreach ( Transform point in SpawnPoints ) {
                    // A point counts only if it meets every enabled requirement, so the flag
                    // really means "some point qualifies", not just "some point is in fog".
                    if ( ( !RequireSpawnPointsInFog || Services.FogOfWar.IsInCompleteFog( point.position ) ) && ( !RequireSpawnPointsRoutable || TerrainService.GetClosestRoutablePosition( point.position, RoutableSearchDistance, out _ ) ) ) {
                        anyAreInFog = true;
                        break;
                    }
                }
                if ( !anyAreInFog ) {
                    return false;
                }
            }
            return true;
        }

        //=========================================================
        //=========================================================
        public Transform ChooseSpawnLocation( Transform closestTestPoint )
        {
            // Stays null and is returned as null when no spawn point passes the filters; callers
            // must handle that.
            Transform closestSpawnPoint = null;
            float closestDist = float.MaxValue;
            foreach ( Transform spawnPoint in SpawnPoints )
            {
                if (RequireSpawnPointsInFog && !Services.FogOfWar.IsInCompleteFog(spawnPoint.position))
                {
                    //if the position needs to be in the fog, make sure it is
                    continue;
                }

                Vector3 routablePosition;
                // The routable position found is discarded; distance below is measured from the
                // raw spawn point.
                if ( RequireSpawnPointsRoutable && !TerrainService.GetClosestRoutablePosition( spawnPoint.position, RoutableSearchDistance, out routablePosition ) )
                {
                    // if this spawn point needs to be routable, make sure there is a routable position near it
                    continue;
                }

                // closestTestPoint must be non-null. With qualifying points 3 and 5 units away,
                // the 3-unit point wins.
                float dist = Vector3.Distance( spawnPoint.position, closestTestPoint.position );
                // Strict less-than means ties keep the earlier point in array order.
                if ( closestSpawnPoint == null || dist < closestDist )
                {
                    closestDist = dist;
                    closestSpawnPoint = spawnPoint;
                }
            }
            return closestSpawnPoint;
        }

        //=========================================================
        //=========================================================
        public void TriggerTownMessage( GameObject firstCharacter )
        {
            // Nothing is posted when Message is empty or the character is null; ShowMessageOnSpawn
            // is not consulted here.
            if ( !Message.IsEmpty )
            {
                // Add a chyron to the town
                if ( firstCharacter != null )
                {
                    // Ties the message to the character's object id.
                    long memberId = Utils.GetObjectId(firstCharacter);
                    Services.Town.AddMessage( new TownMessage( Service.Localization.LocalizeString( Message, firstCharacter ), memberId, TownMessageType ), true );
                }
            }
        }


        //=========================================================
        //=========================================================
        public GameObject PushInteractionOnSpawnedCharacters( Vector3 position, List<long> spawned )
        {
            // Without an interaction, no leash or motives are applied either.
            if ( PushedInteraction == null )
            {
                return null;
            }

            if ( FindClosestStorageLocation )
            {
                // find a proper container
                ContainerComponent container = Services.InventoryManager.GetClosestContainer( position );
                if ( container == null )
                {
                    return null;
                }

                // Vertical tolerance check: a container at y 3.0 against a position at y 2.6
                // differs by 0.4, more than 0.25, so nothing is queued.
                if ( RequireStorageLocationOnSameLevel && Mathf.Abs( container.transform.position.y - position.y ) > 0.25f )
                {
                    return null;
                }

                // get a proper slot
                SlotComponent slot = container.GetComponent<SlotComponent>();
                // The target becomes the routing slot nearest the original position, so every
                // character's interaction and leash use that slot.
                SlotComponent.SlotName randomSlot = slot.GetClosestSlot( position, SlotComponent.SlotType.ROUTING );
                position = slot.GetSlotWorldPosition( randomSlot );
            }

            List<InteractionData> interactionData = new List<InteractionData>();

            GameObject firstCharacter = null;
            // Ids with no live character are skipped; firstCharacter ends up holding the last
            // character found in list order.
            foreach ( long member in spawned )
            {
                GameObject memberInstance = Services.CharacterManager.GetCharacter( member );
                if ( memberInstance != null )
                {
                    firstCharacter = memberInstance;
                    // Each member is both source and target of its own interaction at the shared
                    // position.
                    InteractionData data = new InteractionData( memberInstance, memberInstance, Interaction.InteractionPriority.COMBAT_NONCRITICAL, position );
                    interactionData.Add( data );

                    // Leash them up
                    LeashComponent leash = memberInstance.GetComponent<LeashComponent>();
                    if ( leash != null )
                    {
                        // Anchors the leash at the interaction position so the character stays
                        // near it.
                        leash.SetLeash( position, Vector3.zero );
                    }

                    //add motives
                    if ( AddedMotives != null )
                    {
                        MotiveComponent motives = memberInstance.GetComponent<MotiveComponent>();
                        // Initialization is ensured before adding motives; a MotiveComponent is
                        // assumed present on every character.
                        motives.EnsureInitialized();
                        motives.AddMotives( AddedMotives );
                    }

                }
            }

            // All interactions are queued in one batch, even when the list is empty.
            PushedInteraction.Queue( interactionData, true );
            return firstCharacter;
        }
    }
}
