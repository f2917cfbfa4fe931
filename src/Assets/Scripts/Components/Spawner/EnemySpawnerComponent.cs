/*
 * Spawns enemy batches like a timed character spawner, but can first require a single special
 * character. While RequiredFirstSpawn has no living instance, an attempt spawns only that
 * character and reports no batch. Batches go into a persisted list capped by
 * StopSpawningAfterTotal. When a reachable path point has a usable container, every live tracked
 * enemy is queued PushedInteraction toward the container's nearest routing slot and leashed there,
 * and AttackWaveComing is posted. Otherwise SpawnedCharacters is posted if a batch spawned. Dead
 * ids are pruned on level load and while pushing, and the spawner destroys itself at
 * DestroyAfterSpawnTotal.
 */
using System.Collections.Generic;
using Assets.Scripts.Components.Motives;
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
  public class EnemySpawnerComponent : BaseSpawner, IPersistable
  {
    public int MinNumToSpawn = 1;
    public int MaxNumToSpawn = 1;
    /// <summary>
    /// Values of 0 or less turn self-destruction off. The value is compared with the pruned tracked
    /// list.
    /// </summary>
    public int DestroyAfterSpawnTotal = -1;
    public int StopSpawningAfterTotal = 2;
    public TownMessage.MessageType TownMessageType = TownMessage.MessageType.Negative;

    /// <summary>
    /// When set, this character must exist before any batch spawns. It is kept out of
    /// mSpawnedEnemies, so it is never pushed and never counted against the caps.
    /// </summary>
    public CharacterSpawnPoint RequiredFirstSpawn;
    public bool SetFirstSpawnAsOwner;
    public CharacterSpawnPoint[] PossibleStaticSpawners;
    public Transform[] TestPathPoints;
    public Transform SpawnLocation;
    public InteractionAssetDefinition PushedInteraction;
    /// <summary>
    /// When false, a container at any height is used. When true, one more than 0.25 units above or
    /// below the path point stops the push.
    /// </summary>
    public bool RequireStorageLocationOnSameLevel;

    [PersistedField]
    private List<long> mSpawnedEnemies = new List<long>();
    [PersistedField]
    private long mRequiredFirstSpawnId;


    [Header("Town Messages")]
    public LocalizedString SpawnedCharacters;
    public LocalizedString AttackWaveComing;

    public override void OnLevelLoaded()
    {
      base.OnLevelLoaded();

      // Iterates a copy, since removing from the list being enumerated would throw.
      List<long> mSpawnedEnemiesCopy = new List<long>(mSpawnedEnemies);
      foreach (var id in mSpawnedEnemiesCopy)
      {
        if (Services.CharacterManager.GetCharacter(id) == null)
        {
          Debug.Log("Enemy with id " + id + " is no longer valid. removing from list for " + name);
          mSpawnedEnemies.Remove(id);
        }
      }
    }

    public override void TrySpawn()
    {
      if (PossibleStaticSpawners == null || PossibleStaticSpawners.Length == 0)
      {
        return;
      }
      
      // The push below runs even when this attempt spawned nothing, so enemies from earlier
      // attempts are sent again.
      bool bSpawned = SpawnCharacters();
      GameObject firstSpawnedOutside = null;
      Transform spawnTransform = SpawnLocation != null ? SpawnLocation : transform;
      if (TestPathPoints != null && TestPathPoints.Length > 0)
      {
        var pathPoint = Utils.GetFirstReacheableTransform(spawnTransform.position, TestPathPoints);
        if (pathPoint != null)
        {
          firstSpawnedOutside = PushSpawnedCharactersToGoToPosition(pathPoint.position);
        }
      }

      // Message choice: when enemies were pushed, AttackWaveComing is posted with the id of the
      // character the push returned. Otherwise, SpawnedCharacters is posted only if a batch
      // spawned this attempt.
      if (firstSpawnedOutside != null)
      {
        //message was queued prior
        if (AttackWaveComing.IsEmpty == false)
        {
          long id = Utils.GetObjectId(firstSpawnedOutside);
          Services.Town.AddMessage(new TownMessage(Localization.LocalizeString(AttackWaveComing, firstSpawnedOutside), id, TownMessageType), true);          
        }        
      }
      else if (bSpawned && SpawnedCharacters.IsEmpty == false)
      {
        // In this branch firstSpawnedOutside is always null, so the localized string gets a null
        // argument and the message carries id 0.
        Services.Town.AddMessage(new TownMessage(Localization.LocalizeString(SpawnedCharacters, firstSpawnedOutside), 0, TownMessageType), true);
      }

      // Checked after the push, which may already have removed ids of missing enemies.
      if (DestroyAfterSpawnTotal > 0 && mSpawnedEnemies.Count >= DestroyAfterSpawnTotal)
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
      
      if (RequiredFirstSpawn != null)
      {
        // The required character is spawned again when it never existed or its object is gone.
        // Returning false skips the batch and the SpawnedCharacters message for this attempt.
        if (mRequiredFirstSpawnId == 0 || Services.ObjectManager.GetObject(mRequiredFirstSpawnId) == null)
        {
          GameObject firstSpawn = RequiredFirstSpawn.Spawn((int)RequiredFirstSpawn.PremadeId, spawnPosition, spawnTransform.rotation);
          if (SetFirstSpawnAsOwner)
          {
            OwnableObjectComponent ownableComp = this.GetComponent<OwnableObjectComponent>();
            if (ownableComp != null)
            {
              ownableComp.AddOwner(firstSpawn);
            }
          }
          mRequiredFirstSpawnId = Utils.GetObjectId(firstSpawn);
          return false;
        }
      }

      // The cap counts only tracked enemies that still existed at the last prune.
      if (mSpawnedEnemies.Count >= StopSpawningAfterTotal)
      {
        Debug.Log("Enemies spawned count= " + mSpawnedEnemies.Count + "preventing spawn");
        return false;
      }

      // The integer Random.Range excludes its maximum. For example, Min 2 and Max 4 give 2, 3 or 4
      // enemies.
      int numToSpawn = Random.Range(MinNumToSpawn, MaxNumToSpawn + 1);
      bool bSpawned = false;
      for (int spawnedCount = 0; spawnedCount < numToSpawn; spawnedCount++)
      {
        // Each enemy draws its own spawn point. All of them appear at the same routable position
        // and rotation.
        CharacterSpawnPoint spawnPoint = PossibleStaticSpawners[Random.Range(0, PossibleStaticSpawners.Length)];
        GameObject spawnedEnemy = spawnPoint.Spawn((int)spawnPoint.PremadeId, spawnPosition, spawnTransform.rotation);
        mSpawnedEnemies.Add(Utils.GetObjectId(spawnedEnemy));
        bSpawned = true;
      }
      return bSpawned;
    }

    /// <summary>
    /// Queue the spawned enemies to push interactions accordingly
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
      else if (RequireStorageLocationOnSameLevel && Mathf.Abs(storageLoc.transform.position.y - position.y) > 0.25f)
      {
        // see fence gate with level above us
        return null;
      }

      List<InteractionData> interactionDatas = new List<InteractionData>();
      var spawned = new List<long>(mSpawnedEnemies);
      SlotComponent slotComp = storageLoc.GetComponent<SlotComponent>();
      SlotComponent.SlotName slot = slotComp.GetClosestSlot(position, SlotComponent.SlotType.ROUTING);
      Vector3 storageSlotPos = slotComp.GetSlotWorldPosition(slot);

      GameObject firstEnemy = null;
      // Iterates a copy so that ids of missing enemies can be removed from mSpawnedEnemies inside
      // the loop.
      foreach (long spawnedId in spawned)
      {
        GameObject spawnedPersistent = Services.CharacterManager.GetCharacter(spawnedId);
        if (spawnedPersistent != null)
        {
          // Overwritten on every live enemy, so it ends as the last live one in list order. The
          // message names that enemy.
          firstEnemy = spawnedPersistent;

          InteractionData raiderStoreSupplies = new InteractionData(spawnedPersistent, spawnedPersistent, Interaction.InteractionPriority.COMBAT_NONCRITICAL, storageSlotPos);
          interactionDatas.Add(raiderStoreSupplies);

          LeashComponent leashComp = spawnedPersistent.GetComponent<LeashComponent>();
          if (leashComp != null)
          {
            // The leash uses the slot position and this spawner's rotation.
            leashComp.SetLeash(storageSlotPos, transform.eulerAngles);
          }
        }
        else
        {
          mSpawnedEnemies.Remove(spawnedId);
        }
      }

      PushedInteraction.Queue(interactionDatas);

      return firstEnemy;
    }
  }
}
