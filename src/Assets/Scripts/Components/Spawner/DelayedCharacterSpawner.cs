/*
 * Spawns batches of characters from randomly chosen spawn points at a routable spot near
 * SpawnLocation or the spawner itself, and records their ids in a persisted list. After each
 * attempt, if a test path point is reachable and its closest container is at about the same
 * height, each tracked character that still exists is queued PushedInteraction toward that
 * container's nearest routing slot and leashed there. A town message then names one of those
 * characters. Dead ids are pruned on level load and while pushing. The spawner destroys itself
 * once the list reaches DestroyAfterSpawnTotal.
 */
using System.Collections.Generic;
using Assets.Scripts.Components.Tuning;
using Assets.Scripts.Interactions;
using Assets.Scripts.LevelInitialization;
using Assets.Scripts.Service;
using Assets.Scripts.Service.Persistence;
using static Assets.Scripts.Service.TownManager;
using UnityEngine;
using UnityEngine.Localization;

namespace Assets.Scripts.Components.Spawner
{
  public class DelayedCharacterSpawner : BaseSpawner, IPersistable
  {
    public int MinNumToSpawn = 1;
    public int MaxNumToSpawn = 1;
    /// <summary>
    /// Values of 0 or less turn self-destruction off. The value is compared with the tracked list,
    /// not with a lifetime count.
    /// </summary>
    public int DestroyAfterSpawnTotal = -1;
    /// <summary>
    /// The tracked list drops characters that no longer exist, so this caps living tracked
    /// characters rather than every character ever spawned.
    /// </summary>
    public int StopSpawningAfterTotal = 2;
    public TownMessage.MessageType TownMessageType = TownMessage.MessageType.Positive;

    public CharacterSpawnPoint[] PossibleStaticSpawners;
    public Transform[] TestPathPoints;
    public Transform SpawnLocation;
    public InteractionAssetDefinition PushedInteraction;

    [Header("Town Messages")]
    public LocalizedString SpawnedMessage;

    [PersistedField]
    private List<long> mSpawned = new List<long>();

    public override void OnLevelLoaded()
    {
      base.OnLevelLoaded();

      // The loop walks a copy because it removes ids from mSpawned, and changing a list while
      // enumerating it throws.
      List<long> mSpawnedCopy = new List<long>(mSpawned);
      foreach (var id in mSpawnedCopy)
      {
        if (Services.CharacterManager.GetCharacter(id) == null)
        {
          Debug.Log("Character with id " + id + " is no longer valid. removing from list for " + name);
          mSpawned.Remove(id);
        }
      }
    }

    public override void TrySpawn()
    {
      if (PossibleStaticSpawners == null || PossibleStaticSpawners.Length == 0)
      {
        return;
      }

      bool didSpawn = SpawnCharacters();
      GameObject firstSpawnedOutside = null;
      Transform spawnTransform = SpawnLocation != null ? SpawnLocation : transform;
      // The push runs whether or not this attempt spawned, so characters from earlier attempts are
      // sent again too.
      if (TestPathPoints != null && TestPathPoints.Length > 0)
      {
        var pathPoint = Utils.GetFirstReacheableTransform(spawnTransform.position, TestPathPoints);
        if (pathPoint != null)
        {
          firstSpawnedOutside = PushSpawnedCharactersToGoToPosition(pathPoint.position);
        }
      }

      if (firstSpawnedOutside != null)
      {
        if (SpawnedMessage.IsEmpty == false)
        {
          long id = Utils.GetObjectId(firstSpawnedOutside);
          Services.Town.AddMessage(new TownMessage(Localization.LocalizeString(SpawnedMessage, firstSpawnedOutside), id, TownMessageType), true);          
        }        
      }

      // Checked after the push, which may already have removed ids of characters that no longer
      // exist.
      if (DestroyAfterSpawnTotal > 0 && mSpawned.Count >= DestroyAfterSpawnTotal)
      {
        Utils.DestroyObjectSafe(gameObject);
      }
    }

    protected virtual void OnDrawGizmos()
    {
      if (PossibleStaticSpawners != null && PossibleStaticSpawners.Length > 0)
      {
        foreach (var spawnPoint in PossibleStaticSpawners)
        {
          if (spawnPoint.gameObject.activeInHierarchy)
          {
            spawnPoint.OnDrawGizmos();
          }
        }
      }
    }

    private bool SpawnCharacters()
    {
      Vector3 spawnPosition;
      Transform spawnTransform = SpawnLocation != null ? SpawnLocation : transform;
      TerrainService.GetClosestRoutablePosition(spawnTransform.position, 10, out spawnPosition);

      // When the cap is reached, no batch spawns, but TrySpawn still pushes the existing
      // characters.
      if (mSpawned.Count >= StopSpawningAfterTotal)
      {
        Debug.Log("Characters spawned count= " + mSpawned.Count + "preventing spawn");
        return false;
      }

      // The integer Random.Range excludes its maximum, so the +1 makes MaxNumToSpawn inclusive.
      // For example, Min 1 and Max 3 give 1, 2 or 3.
      int numToSpawn = Random.Range(MinNumToSpawn, MaxNumToSpawn + 1);
      bool bSpawned = false;
      for (int spawnedCount = 0; spawnedCount < numToSpawn; spawnedCount++)
      {
        // Each character draws its own spawn point. All of them share one position and rotation.
        CharacterSpawnPoint spawnPoint = PossibleStaticSpawners[Random.Range(0, PossibleStaticSpawners.Length)];
        GameObject spawnedEnemy = spawnPoint.Spawn((int)spawnPoint.PremadeId, spawnPosition, spawnTransform.rotation);
        mSpawned.Add(Utils.GetObjectId(spawnedEnemy));
        bSpawned = true;
      }
      return bSpawned;
    }

    /// <summary>
    /// Queue the spawned entities to push interactions accordingly
    /// </summary>
    /// <returns>Previous active enemies</returns>
    private GameObject PushSpawnedCharactersToGoToPosition(Vector3 position)
    {
      if (PushedInteraction == null)
        return null;

      ContainerComponent storageLoc = Services.InventoryManager.GetClosestContainer(position);
      if (storageLoc == null)
      {
        return null;
      }
      else if (Mathf.Abs(storageLoc.transform.position.y - position.y) > 0.25f)
      {
        // see fence gate with level above us
        return null;
      }

      List<InteractionData> interactionDatas = new List<InteractionData>();
      var spawned = new List<long>(mSpawned);
      SlotComponent slotComp = storageLoc.GetComponent<SlotComponent>();
      SlotComponent.SlotName slot = slotComp.GetClosestSlot(position, SlotComponent.SlotType.ROUTING);
      Vector3 storageSlotPos = slotComp.GetSlotWorldPosition(slot);

      GameObject firstEnemy = null;
      // Iterates a copy so that ids of missing characters can be removed from mSpawned inside the
      // loop.
      foreach (long spawnedId in spawned)
      {
        GameObject spawnedPersistent = Services.CharacterManager.GetCharacter(spawnedId);
        if (spawnedPersistent != null)
        {
          // This is overwritten on every live character, so it ends as the last live one in list
          // order. The message names that character.
          firstEnemy = spawnedPersistent;

          InteractionData raiderStoreSupplies = new InteractionData(spawnedPersistent, spawnedPersistent, Interaction.InteractionPriority.COMBAT_NONCRITICAL, storageSlotPos);
          interactionDatas.Add(raiderStoreSupplies);

          LeashComponent leashComp = spawnedPersistent.GetComponent<LeashComponent>();
          if (leashComp != null)
          {
            // The leash uses the slot position and this spawner's rotation, not the character's.
            leashComp.SetLeash(storageSlotPos, transform.eulerAngles);
          }
        }
        else
        {
          mSpawned.Remove(spawnedId);
        }
      }

      PushedInteraction.Queue(interactionDatas);

      return firstEnemy;
    }
  }
}
