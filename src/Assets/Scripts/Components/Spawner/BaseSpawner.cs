/*
 * Schedules repeated spawn attempts on the game clock through the alarm service and leaves the
 * spawning itself to subclasses through TrySpawn. Nothing is scheduled until OnLevelLoaded sets
 * the loaded flag. OnEnable then adds either the first alarm, after about HoursBeforeFirstSpawn
 * hours, or a regular one between MinHoursBetweenSpawnAttempts and that plus
 * MaxHourDifferenceFromMin. Each firing schedules the next alarm and then calls TrySpawn, so
 * attempts keep recurring. The trigger time and first-spawn flag are persisted, and OnRestore
 * re-registers a saved alarm at its exact trigger time.
 */
using Assets.Scripts.HelperClasses;
using Assets.Scripts.Service;
using Assets.Scripts.Service.DateTime;
using Assets.Scripts.Service.Persistence;
using System;
using Assets.Scripts.Components.Motives;
using Assets.Scripts.Interactions; 
using UnityEngine;
using UnityEngine.Localization;

namespace Assets.Scripts.Components.Spawner
{
  public abstract class BaseSpawner : MonoBehaviour, IPersistable, ILevelLoadedListener
  {
    public float MinHoursBetweenSpawnAttempts = 22;
    public float MaxHourDifferenceFromMin = 5;
    public float HoursBeforeFirstSpawn = 24;
    public bool AddMaxHourDifferenceInFirstSpawn = true;
    
    [PersistedField]
    protected long mAlarmTriggerTime = -1;
    [PersistedField]
    protected bool mIsFirstSpawn = true;

    protected int mSpawnAlarmHandle;
    protected bool mLevelLoaded;


    public abstract void TrySpawn();

    private void OnEnable()
    {
      if (mLevelLoaded)
      {
        // First spawn case. For example, with 24 hours and a difference of 5, the delay is random
        // in [24, 29]. With the flag off, both bounds are 24 and the delay is exact.
        if (mIsFirstSpawn && mAlarmTriggerTime < 0)
        {
          mIsFirstSpawn = false;
          float maxHours = HoursBeforeFirstSpawn;
          if (AddMaxHourDifferenceInFirstSpawn)
          {
            maxHours += MaxHourDifferenceFromMin;
          }
          AddAlarm(HoursBeforeFirstSpawn, maxHours);
        }
        else if (!mIsFirstSpawn && mSpawnAlarmHandle == 0 && mAlarmTriggerTime < 0)
        {
          AddAlarm(MinHoursBetweenSpawnAttempts, MinHoursBetweenSpawnAttempts + MaxHourDifferenceFromMin);
        }
      }
    }

    private void OnDisable()
    {
      // Cancelling also clears the trigger time, so enabling again draws a fresh random delay.
      CancelAlarm();
    }

    private void OnRestore()
    {
      if (mAlarmTriggerTime != -1)
      {
        mSpawnAlarmHandle = Services.AlarmService.AddAlarmForExactTriggerTime(gameObject, "Spawner " + name, mAlarmTriggerTime, OnSpawnAlarm);
      }
    }

    private void AddAlarm(float minHours, float maxHours)
    {
      float hourDifference = UnityEngine.Random.Range(minHours, maxHours);
      mSpawnAlarmHandle = Services.AlarmService.AddAlarm(gameObject, "Spawner " + name, hourDifference, OnSpawnAlarm);
      mAlarmTriggerTime = Services.AlarmService.GetAlarmTriggerTime(mSpawnAlarmHandle);
    }

    private void CancelAlarm()
    {
      if (mSpawnAlarmHandle != 0)
      {
        Services.AlarmService.CancelAlarm(mSpawnAlarmHandle);
        mSpawnAlarmHandle = 0;
        mAlarmTriggerTime = -1;
      }
    }

    private void OnSpawnAlarm()
    {
      // The fired alarm's state is cleared and the next attempt is scheduled before TrySpawn runs.
      mSpawnAlarmHandle = 0;
      mAlarmTriggerTime = -1;

      AddAlarm(MinHoursBetweenSpawnAttempts, MinHoursBetweenSpawnAttempts + MaxHourDifferenceFromMin);
      TrySpawn();
    }

    public virtual void OnLevelLoaded()
    {
      mLevelLoaded = true;
      if (enabled)
      {
        // OnEnable is called by hand because, if Unity ran it before the level loaded, it did
        // nothing then.
        OnEnable();
      }
    }
  }
}
