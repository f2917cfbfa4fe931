/*
 * Tutorial step that shows the UI, pauses the game and spotlights the time controls. CanAdvance
 * returns true as soon as the game speed is anything but Paused, so any speed change by the player
 * ends the step.
 */
using UnityEngine;

namespace Assets.Scripts.UI.Tutorial
{
  public class Tutorial_GameSpeed : TutorialStep
  {
    public Vector2 TimeControlsFocusPos = Vector2.zero;
    public int TimeControlsFocusSize;
    public RectTransform TimeControlLocation;

    public override void SetUp(TutorialManager manager)
    {
      base.SetUp(manager);
      Service.Services.UI.SetUIVisible(true);
      Service.Services.DateTime.RequestGameSpeed(Service.DateTimeService.GameSpeed.Paused);
      manager.Focus.FocusOnTransform(TimeControlLocation, Vector2.zero, TimeControlsFocusSize);
    }


    public override bool CanAdvance(TutorialManager manager)
    {
      if (Service.Services.DateTime.CurrentGameSpeed != Service.DateTimeService.GameSpeed.Paused)
      {
        return true;
      }

      return false;
    }
  }
}
