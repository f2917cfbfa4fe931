/*
 * Destroys its game object when a scheduled alarm fires, and persists the alarm's absolute trigger
 * time so a restored object keeps the same deadline instead of starting a new countdown. OnEnable
 * schedules the alarm, OnDisable cancels it and forgets the deadline, and OnAlarm clears the state
 * before destroying.
 */
using Assets.Scripts.Service;
using Assets.Scripts.Service.Persistence;
using UnityEngine;

namespace Assets.Scripts.Components {
  public class TimeDestroyedComponent : MonoBehaviour, IPersistable {

    public float HoursBeforeDestroy = 24;

    [PersistedField]
    private long mAlarmTriggerTime = -1;

    /// <summary>
    /// Zero means no live alarm, so OnDisable has nothing to cancel.
    /// </summary>
    private int mAlarmHandle = 0;

    void OnEnable() {
      if (mAlarmTriggerTime != -1) {
        mAlarmHandle = Services.AlarmService.AddAlarmForExactTriggerTime(gameObject,
                                                              "Destroy Alarm for " + name,
                                                              mAlarmTriggerTime,
                                                              OnAlarm);
      } else {
        mAlarmHandle = Services.AlarmService.AddAlarm(gameObject,
                                                      "Destroy Alarm for " + name,
                                                      HoursBeforeDestroy,
                                                      OnAlarm);
        mAlarmTriggerTime = Services.AlarmService.GetAlarmTriggerTime(mAlarmHandle);
      }
    }

    void OnDisable() {
      if (mAlarmHandle != 0) {
        Services.AlarmService.CancelAlarm(mAlarmHandle);
        mAlarmHandle = 0;
        // Forgetting the deadline means that re-enabling starts a full new countdown rather than
        // resuming the old one.
        mAlarmTriggerTime = -1;
      }
    }

    void OnAlarm() {
      mAlarmHandle = 0;
      mAlarmTriggerTime = -1;
      Utils.DestroyObjectSafe(gameObject);
    }
  }
}
