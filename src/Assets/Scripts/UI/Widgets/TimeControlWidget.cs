/*
 * Shows and changes game speed through a row of buttons whose array index is cast to
 * DateTimeService.GameSpeed. Awake subscribes to speed-change events, and OnEnable calls the same
 * handler directly so the widget is correct before any event arrives. OnEvent disables the button
 * for the current speed, remembers the last non-paused speed and toggles the paused and saving
 * graphics; TimeControlPauseUnpause resumes at that remembered speed.
 */
using Assets.Scripts.Service;
using Assets.Scripts.Service.Events;
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Assets.Scripts.UI.Widgets
{
  public class TimeControlWidget : MonoBehaviour, IGlobalEventHandler
  {
    public Button[] ControlButtons;
    public GameObject PausedGraphic;
    public GameObject SavingGraphic;
    /// <summary>
    /// Static, so the setting is shared by every instance and takes effect on the next OnEvent.
    /// </summary>
    public static bool sShowPausedGraphic = true;

    /// <summary>
    /// Starts as Normal so unpausing works even before any non-paused speed has been seen.
    /// </summary>
    private DateTimeService.GameSpeed mPreviouslyUnpausedSpeed = DateTimeService.GameSpeed.Normal;

    private void Awake()
    {
      Services.EventsManager.AddListener(GlobalEventType.kGameSpeedChanged, this.gameObject);

      for (int i = 0; i < ControlButtons.Length; ++i)
      {
        int index = i; //we need to cache i to use later
        if (ControlButtons[index] != null)
        {
          ControlButtons[index].onClick.AddListener(() => OnTimeButtonClicked(index));
        }
      }
    }

    private void OnEnable()
    {
      OnEvent(GlobalEventType.kGameSpeedChanged, null);
    }

    public void OnTimeButtonClicked(int index)
    {
      var currentGameSpeed = Services.DateTime.CurrentGameSpeed;
      // Button order must match the enum order; e.g. button index 0 requests the speed whose
      // underlying value is 0.
      DateTimeService.GameSpeed eventSpeed = (DateTimeService.GameSpeed)index;
      if (currentGameSpeed != eventSpeed)
      {
        Services.DateTime.RequestGameSpeed(eventSpeed);
      }
    }

    public void OnEvent(GlobalEventType eventType, BaseEventData eventData)
    {
      int buttonPressed = (int)Services.DateTime.CurrentGameSpeed;

      //disable button indicating current time setting
      for (int i = 0; i < ControlButtons.Length; ++i)
      {
        if (ControlButtons[i] != null)
        {
          ControlButtons[i].interactable = i != buttonPressed;
        }
      }

      if (Services.DateTime.CurrentGameSpeed != DateTimeService.GameSpeed.Paused)
      {
        mPreviouslyUnpausedSpeed = Services.DateTime.CurrentGameSpeed;
      }

      PausedGraphic.SetActive(sShowPausedGraphic && Services.DateTime.CurrentGameSpeed == DateTimeService.GameSpeed.Paused);
      SavingGraphic.SetActive(GlobalGameData.Instance.SaveInProgress);
    }


    public void TimeControlPauseUnpause()
    {
      Services.DateTime.RequestGameSpeed(Services.DateTime.CurrentGameSpeed == DateTimeService.GameSpeed.Paused ? mPreviouslyUnpausedSpeed : DateTimeService.GameSpeed.Paused);
    }
  }
}
