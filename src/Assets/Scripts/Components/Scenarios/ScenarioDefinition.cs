/*
 * Defines a scenario asset: whether it can run, where it spawns, what its spawned characters are
 * sent to do, and when and how it ends. IsAvailable and ChooseSpawnLocation both read the
 * per-spawn-point results in ScenarioTestData and apply the same fog and routability flags.
 * StartScenario resolves a target position, possibly snapping it to a storage container slot, then
 * queues PushedInteraction for the spawned characters in a single batch. OnTransition decides
 * whether the scenario should end, and EndScenario acts on the scheduler's spawns according to
 * EndBehavior.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Assets.Scripts.Components.Motives;
using Assets.Scripts.Components.Tuning;
using Assets.Scripts.HelperClasses;
using Assets.Scripts.Interactions;
using Assets.Scripts.LevelInitialization;
using Assets.Scripts.Service;
using static Assets.Scripts.Service.TownManager;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Serialization;

namespace Assets.Scripts.Components.Scenarios {
  [CreateAssetMenu(fileName = "NewScenario", menuName = "Catadel/Scenario/Basic", order = 1)]
  public class ScenarioDefinition : AssetTuningDefinition {
    /// <summary>
    /// In StartScenario, this is the largest vertical gap allowed between the closest container and
    /// the spawn position when RequireStorageLocationOnSameLevel is set.
    /// </summary>
    public const float kRoutableSearchDistance = 0.25f;

    [Tooltip("Not localized. Used to track name of which scenario is active")]
    public string TrackerName;

    public BaseSpawnPoint[] PossibleSpawners;

    public bool RequireSpawnPointsInFog;

    /**
    * If true, there has to be at least one spawn point that is routable otherwise the conditions will be considered
    * unmet.
    */
    [FormerlySerializedAs("RequireSpawnPointsRoutable")]
    public bool RequireSpawnPointOnRoutableTerrain = true;

    public bool RequireRouteToPlayerTown;

    public InteractionAssetDefinition PushedInteraction;

    [DefaultValue(true)] public bool FindClosestStorageLocation = true;
    public bool RequireStorageLocationOnSameLevel;

    public PushedInteractionTarget InteractionTarget;

    public MotiveDefinition[] AddedMotives;

    /// <summary>
    /// These are bit flags, so IsAvailable tests the current difficulty with a bitwise AND, and the
    /// default admits all three difficulties.
    /// </summary>
    [DefaultValue(GameDifficulty.Easy | GameDifficulty.Normal | GameDifficulty.Hard)]
    public GameDifficulty RequiredGameDifficulty = GameDifficulty.Easy | GameDifficulty.Normal | GameDifficulty.Hard;

    [Header("Town Messages")] public bool ShowMessageOnSpawn;
    public LocalizedString Message;
    public TownMessage.MessageType TownMessageType = TownMessage.MessageType.Negative;

    [Header("Ending the Scenario")]
    [Tooltip("If true, this scenario prevents other schedulers from starting their own scenarios at the same time.")]
    public bool BlocksOtherScenarios = true;

    public EndConditionType EndCondition = EndConditionType.OnDayNightTransition;
    public EndBehaviorType EndBehavior;
    public InteractionAssetDefinition EndInteraction;

    public int MinNumToSpawn = 1;
    public int MaxNumToSpawn = 2;

    /// <summary>
    /// Returns false at the first failing check and true otherwise. Each spawn check only asks
    /// whether at least one spawn point qualifies. For example, with both fog and routable
    /// required, a point that is in fog but not routable plus another that is routable but not in
    /// fog fails the combined check and returns false.
    /// </summary>
    public virtual bool IsAvailable(ScenarioTestData testData) {
      // If this scenario is not valid for the current game difficulty setting, then it's not available
      if ((RequiredGameDifficulty &
           GlobalGameData.Instance.CurrentSaveMetaData.Difficulty) == GameDifficulty.None) {
        return false;
      }

      // If we need at least one spawn point to be in the fog of war, then first check
      // the special case of whether any spawn points both: 1) meet the player town requirement, and 2) the fog of war
      // requirement.
      if (RequireSpawnPointsInFog && RequireSpawnPointOnRoutableTerrain && !testData.AreAnySpawnPointsRoutableAndInFog()) {
        return false;
      }

      // In case there are no spawn points that satisfy both conditions (see above), we'll also test each requirement
      // independently.
      if (RequireSpawnPointsInFog && !testData.AreAnySpawnPointsInFog()) {
        return false;
      }

      if (RequireSpawnPointOnRoutableTerrain && !testData.AreAnySpawnPointsRoutable()) {
        return false;
      }

      // If we require that a route be available to the player town, let's test that now.
      if (RequireRouteToPlayerTown && !testData.HasRouteToPlayerTown()) {
        return false;
      }

      return true;
    }

    /**
    * Chooses a destination for the scenario to start at.
    */
    public Vector3 ChooseSpawnLocation(ScenarioTestData testData, Vector3 closestTestPoint) {
      // Negative infinity is returned unchanged when no spawn point passes the filters.
      var bestPosition = Vector3.negativeInfinity;
      float bestDistance = Single.MaxValue;
      foreach (var result in testData.SpawnPointResults) {
        if (RequireSpawnPointsInFog && !result.InCompleteFog) {
          continue;
        }

        if (RequireSpawnPointOnRoutableTerrain && !result.Routable) {
          continue;
        }

        var spawnPt = result.SpawnPoint;
        // Spawn points stored as negative infinity carry no position and are skipped.
        if (Vector3.Equals(spawnPt, Vector3.negativeInfinity)) {
          continue;
        }

        // Choose the closest one to the player town
        var distToPlayerTown = Vector3.Distance(spawnPt, closestTestPoint);
        // A strict less-than means that on a tie the earlier result in SpawnPointResults is kept.
        if (distToPlayerTown < bestDistance) {
          bestDistance = distToPlayerTown;
          bestPosition = spawnPt;
        }
      }

      return bestPosition;
    }

    public void TriggerTownMessage(GameObject firstCharacter) {
      // Nothing is posted for an empty message or a missing character. The text is localized
      // against that character.
      if (!Message.IsEmpty && firstCharacter != null) {
        var characterGUID = Utils.GetObjectId(firstCharacter);
        Services.Town.AddMessage(new TownMessage(Localization.LocalizeString(Message, firstCharacter),
          characterGUID, TownMessageType), true);
      }
    }

    /// <summary>
    /// Returns true when the scenario should end. OnDayNightTransition ends on any transition,
    /// whatever isDay is. OnAllSpawnsKilled ends only once NumSpawned is zero or below.
    /// ManuallyTriggered and ImmediatelyAfterSpawn always return false here.
    /// </summary>
    public virtual bool OnTransition(LevelEventScheduler scheduler, bool isDay) {
      if (EndCondition == EndConditionType.OnDayNightTransition) {
        return true;
      }

      if (EndCondition == EndConditionType.OnAllSpawnsKilled && scheduler.NumSpawned <= 0) {
        return true;
      }

      return false;
    }

    public virtual void EndScenario(LevelEventScheduler scheduler) {
      switch (EndBehavior) {
        // Both this case and ClearSpawnList clear the spawns, but this one first pushes
        // EndInteraction toward the scheduler's position.
        case EndBehaviorType.PushEndInteractionOnAllSpawns:
          scheduler.PushOnAllSpawns(EndInteraction, scheduler.transform.position);
          scheduler.ForceRemoveAllSpawns();
          break;

        case EndBehaviorType.ClearSpawnList:
          scheduler.ForceRemoveAllSpawns();
          break;

        case EndBehaviorType.Nothing:
          break;

        default:
          Debug.LogError("Unhandled scenario end behavior type: " + EndBehavior);
          break;
      }
    }

    /// <summary>
    /// Any enum value not matched below falls back to the actor.
    /// </summary>
    public GameObject GetInteractionTarget(LevelEventScheduler scheduler, GameObject actor) {
      switch (InteractionTarget) {
        case PushedInteractionTarget.Actor:
          return actor;
        case PushedInteractionTarget.Scheduler:
          return scheduler.gameObject;
      }

      return actor;
    }

    public virtual void SetupSpawnedCharacter(LevelEventScheduler scheduler, GameObject spawnedChar) {
      // A null array skips motive setup. EnsureInitialized is called before AddMotives is applied.
      if (AddedMotives != null) {
        var motives = spawnedChar.GetComponent<MotiveComponent>();
        motives.EnsureInitialized();
        motives.AddMotives(AddedMotives);
      }
    }

    /// <summary>
    /// Starts the scenario, handles all of sending the given characters on the given interaction
    /// </summary>
    /// <returns>
    /// if starting the scenario was successful
    /// </returns>
    public virtual bool StartScenario(LevelEventScheduler scheduler, Vector3 position, List<long> spawned) {
      // When FindClosestStorageLocation is off, the given position is used as is. When it is on,
      // the interaction is pushed only if a container was found that also meets the same-level
      // rule. For example, a container at y=3.1 with a position at y=3.0 differs by 0.1, within
      // 0.25, and passes; a container at y=3.5 fails, so nothing is queued and the method returns
      // false.
      bool shouldPushInteraction = true;
      if (FindClosestStorageLocation) {
        shouldPushInteraction = false;
        ContainerComponent container = Services.InventoryManager.GetClosestContainer(position);
        if (container != null) {
          if (!RequireStorageLocationOnSameLevel ||
              Mathf.Abs(container.transform.position.y - position.y) <= kRoutableSearchDistance) {
            SlotComponent slotComp = container.GetComponent<SlotComponent>();
            SlotComponent.SlotName slotName = slotComp.GetClosestSlot(position, SlotComponent.SlotType.ROUTING);
            // The position is replaced with the world position of the container's nearest routing
            // slot, so both the interaction and the leash target that slot.
            position = slotComp.GetSlotWorldPosition(slotName);
            shouldPushInteraction = true;
          }
        }
      }

      List<InteractionData> interactionDataList = new List<InteractionData>();
      GameObject lastSpawned = null;
      foreach (var spawnedID in spawned) {
        var spawnedChar = Services.CharacterManager.GetCharacter(spawnedID);
        // IDs that no longer resolve to a character are skipped, and they do not become
        // lastSpawned.
        if (spawnedChar == null) {
          continue;
        }

        lastSpawned = spawnedChar;

        if (shouldPushInteraction && PushedInteraction != null) {
          var interactionActor = GetInteractionTarget(scheduler, spawnedChar);
          var interactionData =
            new InteractionData(spawnedChar, interactionActor, Interaction.InteractionPriority.COMBAT_NONCRITICAL, position);
          interactionDataList.Add(interactionData);

          LeashComponent leash = spawnedChar.GetComponent<LeashComponent>();
          if (leash != null) {
            // This leashes the character to the target position with a zero offset.
            leash.SetLeash(position, Vector3.zero);
          }
        }
      }

      // All interactions are queued together. The message uses the last character that resolved,
      // and only when something was queued.
      if (PushedInteraction != null && shouldPushInteraction) {
        PushedInteraction.Queue(interactionDataList, true);

        if (ShowMessageOnSpawn && lastSpawned != null) {
          scheduler.TryTriggerScenarioMessage(lastSpawned);
        }
      }

      // The result reflects only the storage search and is true even when PushedInteraction is
      // null.
      return shouldPushInteraction;
    }

    public enum EndBehaviorType {
      Nothing = 0,
      PushEndInteractionOnAllSpawns = 1,
      ClearSpawnList = 2
    }

    public enum EndConditionType {
      ManuallyTriggered = 0,
      ImmediatelyAfterSpawn = 1,
      OnDayNightTransition = 2,
      OnAllSpawnsKilled = 3
    }

    public enum PushedInteractionTarget {
      Actor = 0,
      Scheduler = 1
    }
  }
}
