/*
 * Shows or hides a target object based on the hour of day and the current weather. After Start,
 * OnEnable puts the hour range in order, subscribes to weather changes when some weather can
 * disable the target, and calls UpdateEnabledState. UpdateEnabledState sets the target's active
 * state and schedules one alarm at the next boundary hour. OnAlarm clears the handle and evaluates
 * again, so the alarms chain. OnDisable cancels the alarm and the listener unless services are
 * shutting down.
 */
using Assets.Scripts.Components.Tuning;
using Assets.Scripts.Service;
using Assets.Scripts.Service.Events;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Assets.Scripts.Components
{
  /// <summary>
  /// Will toggle an object's active state based upon a range of times.
  /// For instance, active 7am - 8pm.
  /// </summary>
  public class TimeWeatherEnabledComponent : MonoBehaviour, IGlobalEventHandler
  {
    public float StartHour;
    public float EndHour;
    public bool IsActiveDuringHours = true;
    public GameObject ObjectToToggle;
    public WeatherDefinition.WeatherTypes[] DisabledWeathers;
    private int mAlarmHandle;
    /// <summary>
    /// Unity calls OnEnable before Start on first activation, so this flag keeps OnEnable idle
    /// until Start has run and calls it itself.
    /// </summary>
    private bool mStarted;

    // We need to wait for all the weather component to start at the same time.
    void Start() {
      mStarted = true;
      if (isActiveAndEnabled)
        OnEnable();
    }

    void OnEnable()
    {
      if (!mStarted)
        return;
      // A range that wraps midnight, such as 20 to 7, becomes 7 to 20 with the active flag
      // inverted, so "active 20–7" turns into "inactive 7–20". The public fields are overwritten,
      // so a later OnEnable sees ordered values and does not flip them again.
      if (StartHour > EndHour)
      {
        // Flip the times
        float end = EndHour;
        EndHour = StartHour;
        StartHour = end;

        IsActiveDuringHours = !IsActiveDuringHours;
      }

      if (DisabledWeathers != null && DisabledWeathers.Length > 0)
        Services.EventsManager.AddListener(GlobalEventType.kWeatherChanged, this.gameObject);
      UpdateEnabledState();
    }

    public void UpdateEnabledState()
    {
      if (ObjectToToggle == null)
        return;
      float currentHour = Services.DateTime.GetHourOfDay();
      // Outside the range the next boundary is StartHour. Inside the range it becomes EndHour.
      float alarmTime = StartHour;
      bool isEnabled = false;
      // Enabled state between Start and End
      if (currentHour >= StartHour && currentHour < EndHour)
      {
        isEnabled = IsActiveDuringHours;
        alarmTime = EndHour;
      }
      else
      {
        isEnabled = !IsActiveDuringHours;
      }
      if(DisabledWeathers != null && DisabledWeathers.Length > 0)
      {
        WeatherDefinition.WeatherTypes type = Services.Weather.CurrentWeatherType;
        foreach (var d in DisabledWeathers)
        {
          if(d == type)
          {
            // A disabled weather forces the target off whatever the hour, but the alarm time still
            // follows the hour check.
            isEnabled = false;
            break;
          }
        }
      }
      ObjectToToggle.SetActive(isEnabled);
      // Only one alarm is held at a time. A weather event that arrives while an alarm is pending
      // evaluates the state again but keeps the existing alarm.
      if (mAlarmHandle == 0)
        mAlarmHandle = Services.AlarmService.SetAlarmForTime(ObjectToToggle,
                                                               "TimeEnabledComponent Alarm for " +
                                                               this.gameObject.name,
                                                               alarmTime,
                                                               OnAlarm);
    }

    void OnAlarm()
    {
      mAlarmHandle = 0;
      UpdateEnabledState();
    }

    void OnDisable()
    {
      if (!Services.IsShuttingDown)
      {
        if (mAlarmHandle != 0)
        {
          Services.AlarmService.CancelAlarm(mAlarmHandle);
          mAlarmHandle = 0;
        }
        if (DisabledWeathers != null && DisabledWeathers.Length > 0)
          Services.EventsManager.RemoveListener(GlobalEventType.kWeatherChanged, this.gameObject.GetInstanceID());
      }
    }

    public bool IsEnabled()
    {
      // Reads the target's hierarchy state, which is also false when a parent is inactive.
      return ObjectToToggle.activeInHierarchy;
    }

    public void OnEvent(GlobalEventType eventType, BaseEventData eventData)
    {
      if (eventType == GlobalEventType.kWeatherChanged)
        UpdateEnabledState();
    }
  }
}
