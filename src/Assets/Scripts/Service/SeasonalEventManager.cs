/*
 * Starts a single seasonal event from CurrentEventPrefab at the prefab's StartHour on the game
 * clock. A reference to the spawned event and the pending start alarm are persisted. At start, an
 * event saved earlier is ended if no prefab is set any longer. Otherwise the saved alarm is
 * restored, or a new one is set. Each time the start fails, the alarm is set again for the next
 * StartHour.
 */
using Assets.Scripts.Components.Scenarios;
using Assets.Scripts.Service;
using Assets.Scripts.Service.DateTime;
using Assets.Scripts.Service.Persistence;
using UnityEngine;

namespace Assets.Scripts.Service
{
  [DisallowMultipleComponent]
  public class SeasonalEventManager : MonoBehaviour, IService, IPersistable
  {
    public ScenarioController CurrentEventPrefab;

    public bool DebugForceStart;

    [PersistedField]
    GameObjectRef mCurrentSeasonalEventRef;
    [PersistedField]
    PersistedAlarmHandle mArriveAlarm;

    public void ServiceInit()
    {
    }

    public void ServiceStart()
    {
      // No prefab is set but a saved event exists, so that event is ended and its reference
      // cleared.
      if (CurrentEventPrefab == null && mCurrentSeasonalEventRef != null)
      {
        GameObject currentEvent = mCurrentSeasonalEventRef.Get();
        if (currentEvent != null)
        {
          currentEvent.GetComponent<ScenarioController>().EndScenarioImmediately();
        }
        mCurrentSeasonalEventRef = null;
      }

      if (CurrentEventPrefab != null && mCurrentSeasonalEventRef == null)
      {
        // A new alarm is set when none was saved or when the saved one cannot be restored.
        if ((mArriveAlarm != null && !mArriveAlarm.Restore(gameObject, OnStartHour)) || mArriveAlarm == null)
        {
          mArriveAlarm = new PersistedAlarmHandle( Services.AlarmService.SetAlarmForTime(gameObject, CurrentEventPrefab.name + " SeasonalEvent On Start", CurrentEventPrefab.StartHour, OnStartHour));
        }
      }
    }

    private void OnStartHour()
    {
      GameObject eventObject = null;
      if (CurrentEventPrefab.TryStartStatic(out eventObject))
      {
        mCurrentSeasonalEventRef = new GameObjectRef(eventObject);
        // Once the event has started, the pending alarm is cancelled and cleared, so ServiceStart
        // will not set it again while the reference is held.
        mArriveAlarm.CancelAlarm();
        mArriveAlarm = null;
      }
      else
      {
        // The start failed, so it is tried again at the next StartHour.
        mArriveAlarm = new PersistedAlarmHandle(Services.AlarmService.SetAlarmForTime(gameObject, CurrentEventPrefab.name + " SeasonalEvent On Start", CurrentEventPrefab.StartHour, OnStartHour));        
      }
    }

    public void OnLevelLoaded()
    {
    }
  }


}
