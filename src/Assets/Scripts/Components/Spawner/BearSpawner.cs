/*
 * Keeps one bear tied to this spawner. The first successful attempt spawns it near the spawner,
 * and later attempts, while it exists, make its autonomy try to satisfy the FOOD motive. The
 * bear's id is persisted, and Start re-subscribes to the bear's interaction-success events.
 * OnEvent turns those events into a negative town message when the bear is outside complete fog,
 * at most once per WarningCooldownHours of game time. If the bear no longer exists, the id is
 * cleared, so a later attempt spawns a new one.
 */
using Assets.Scripts.Components.Motives;
using Assets.Scripts.Interactions;
using Assets.Scripts.LevelInitialization;
using Assets.Scripts.Service;
using Assets.Scripts.Service.DateTime;
using Assets.Scripts.Service.Events;
using Assets.Scripts.Service.Persistence;
using static Assets.Scripts.Service.TownManager;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Localization;

namespace Assets.Scripts.Components.Spawner
{
  public class BearSpawner : BaseSpawner, IGlobalEventHandler
  {
    public CharacterSpawnPoint BearSpawn;

    public LocalizedString MessageBearNearby;
    public int WarningCooldownHours = 24;

    [PersistedField]
    private long mBearId;
    [PersistedField]
    private long mLastBearWarningTime;

    void Start()
    {
      if (mBearId != 0)
      {
        GameObject bear = Services.ObjectManager.GetObject(mBearId);
        if (bear != null)
        {
          Services.EventsManager.AddListener(GlobalEventType.kInteractionSuccess, 
          this.gameObject, bear.GetInstanceID());
        }
      }
    }

    public override void TrySpawn()
    {
      if (mBearId == 0)
      {
        Vector3 spawnPosition;
        // Searches within 10 units of the spawner for routable ground. If none is found, no bear
        // is spawned and the next alarm tries again.
        if (TerrainService.GetClosestRoutablePosition(transform.position, 10, out spawnPosition))
        {
          GameObject newBear = BearSpawn.Spawn((int)BearSpawn.PremadeId, spawnPosition, transform.rotation);
          OwnableObjectComponent ownableComp = this.GetComponent<OwnableObjectComponent>();
          if (ownableComp != null)
          {
            // The new bear becomes an owner of this spawner's ownable object, when that component
            // is present.
            ownableComp.AddOwner(newBear);
          }

          Services.EventsManager.AddListener(GlobalEventType.kInteractionSuccess, 
              this.gameObject, newBear.GetInstanceID());

          mBearId = Utils.GetObjectId(newBear);
        }
      }
      else
      {
        GameObject bear = Services.ObjectManager.GetObject(mBearId);
        if (bear != null)
        {
          AutonomyComponent autonomy = bear.GetComponent<AutonomyComponent>();
          autonomy.TrySolveForMotive(Motive.FOOD, Interaction.InteractionPriority.FULFILL_NEEDS);
        }
        else
        {
          // The stored bear no longer exists, so the next attempt takes the spawn branch.
          mBearId = 0;
        }
      }
    }

    public void OnEvent(GlobalEventType eventType, BaseEventData baseData)
    {
      if (mBearId != 0)
      {
        GameObject bear = Services.ObjectManager.GetObject(mBearId);
        if (bear != null)
        {
          if (MessageBearNearby.IsEmpty == false && 
              !Services.FogOfWar.IsInCompleteFog(bear.transform.position))
          {
            long currentTime = Services.DateTime.GameTicksElapsed;
            // The cooldown is converted to ticks with kMillisecondsPerHour. For example, a 24-hour
            // cooldown requires the current tick to be strictly greater than the last warning plus
            // 24 × kMillisecondsPerHour.
            if (mLastBearWarningTime + (long)(WarningCooldownHours * TimeConstants.kMillisecondsPerHour) < currentTime)
            {
              mLastBearWarningTime = currentTime;
              
              Services.Town.AddMessage(new TownMessage(Localization.LocalizeString(MessageBearNearby), mBearId, TownMessage.MessageType.Negative), true);            
            }
          }
        }
      }
    }
  }
}
