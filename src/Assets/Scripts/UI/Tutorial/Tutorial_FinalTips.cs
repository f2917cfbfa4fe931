/*
 * Final tutorial step: it points out the objectives panel, waits for the player to move the
 * camera, then waits for the level to finish. SetUp enables autonomy and periodic updates, makes
 * sure characters, villagers and the optional villager exist, unlocks the camera, sets Normal
 * speed and enters ObjectivesPanel. CanAdvance moves to Exploration after a timeout in unscaled
 * seconds. It moves to FinishObjectives once the camera departs from the pose saved by
 * WaitBeforeShowExit, and to Complete when objectives report the level is completing; Complete
 * returns true.
 */
using Cinemachine;
using System.Collections;
using UnityEngine;

namespace Assets.Scripts.UI.Tutorial
{
  public class Tutorial_FinalTips : TutorialStep
  {
    public UI.Widgets.TabGroup ObjectivesTab;
    public Transform ObjectivesFocusTransform;
    public int ObjectivesTabIndex;
    public Vector2 ObjectivesFocusOffset = Vector2.zero;
    public int ObjectivesFocusSize = 150;
    public int OtherTabIndex = 2;
    public float ShowObjectivesFocusTimeOut = 3f;
    public GameObject SkipLevelButton;
    public CinemachineVirtualCamera TransitionCamera;

    public float LevelExitLookAtZoomRatio = 0.7f;
    public float LevelExitLookAtAngle = 45f;
    public float WaitBeforeShowExitSecs = 3f;
    public GameObject ExitLevelZoneIndicator;
    /// <summary>
    /// Stays null until WaitBeforeShowExit finishes, and while null the Exploration check is
    /// skipped.
    /// </summary>
    CameraMovement.CameraSaveData mExploreStartCameraData;

    Section mCurrentSection = Section.None;
    /// <summary>
    /// Stored with Time.unscaledTime, so the timeout is unaffected by pausing or game speed.
    /// </summary>
    float mTimeStartObjectivesSection = -1f;

    enum Section
    {
      None = -1,
      ObjectivesPanel,
      Exploration,
      FinishObjectives,
      Complete
    }

    public override void SetUp(TutorialManager manager)
    {
      base.SetUp(manager);

      Service.Services.AutonomyScheduler.RunAutonomy = true;
      Service.Services.AutonomyScheduler.RunPeriodicUpdates = true;

      manager.EnsureCharactersSpawned();
      manager.EnsureVillagersSpawned();
      // An id of 0 means the optional villager has not been spawned. The spawner creates it and
      // its id is kept on the manager.
      if (manager.OptionalVillagerId == 0)
      {
        manager.OptionalVillagerId = manager.OptionalSpawner.SpawnAndDestroySelf().GetObjectId();
      }

      SkipLevelButton.SetActive(false);
      Service.Services.UI.CameraMovementScript.SetLock(locked: false);
      Service.Services.DateTime.RequestGameSpeed(Service.DateTimeService.GameSpeed.Normal);
      OnStartSection(manager, Section.ObjectivesPanel);
    }


    /// <summary>
    /// After WaitBeforeShowExitSecs, plays the clone-then-transition camera move and shows the
    /// Exploration page and exit indicator. It then anchors the player camera there and saves that
    /// pose as the baseline for CanAdvance.
    /// </summary>
    IEnumerator WaitBeforeShowExit(TutorialManager manager)
    {
      yield return new WaitForSeconds(WaitBeforeShowExitSecs);

      var cameraMovement = Service.Services.UI.CameraMovementScript;

      var mainCameraTransform = cameraMovement.transform;
      manager.MainCameraClone.transform.SetPositionAndRotation(mainCameraTransform.position, mainCameraTransform.rotation);
      manager.MainCameraClone.enabled = true;

      yield return new WaitForSeconds(0.1f);
      TransitionCamera.enabled = true;
      yield return new WaitForSeconds(3f);
      manager.Dialog.ForceChangePage((int)Section.Exploration);
      ExitLevelZoneIndicator.SetActive(true);

      manager.MainCameraClone.enabled = false;
      TransitionCamera.enabled = false;

      cameraMovement.LockToCurrentLocation(TransitionCamera.transform, TransitionCamera.LookAt);

      mExploreStartCameraData = Service.Services.UI.CameraMovementScript.GetSaveData();
    }

    void OnStartSection(TutorialManager manager, Section section)
    {
      mCurrentSection = section;
      var cameraMovement = Service.Services.UI.CameraMovementScript;

      switch (section)
      {
        case Section.ObjectivesPanel:
          manager.Dialog.ForceChangePage((int)section);
          // The tab group is optional, and it is only switched when a different tab is open.
          if (ObjectivesTab != null && ObjectivesTab.GetOpenedTabIndex() != ObjectivesTabIndex)
          {
            ObjectivesTab.OpenTab(ObjectivesTabIndex);
          }
          manager.Focus.FocusOnTransform(ObjectivesFocusTransform, ObjectivesFocusOffset, ObjectivesFocusSize);

          mTimeStartObjectivesSection = Time.unscaledTime;
          break;
        case Section.Exploration:
          manager.Focus.ClearFocus();

          StartCoroutine(WaitBeforeShowExit(manager));
          break;

        case Section.FinishObjectives:
          manager.Dialog.ForceChangePage((int)section);
          break;

        case Section.Complete:
          break;
      }
    }

    public override bool CanAdvance(TutorialManager manager)
    {
      if (manager.Dialog.IsAnimating)
      {
        return false;
      }

      var cameraMovement = Service.Services.UI.CameraMovementScript;
      switch (mCurrentSection)
      {
        case Section.ObjectivesPanel:
          // With the default of 3, this fires on the first call more than 3 unscaled seconds after
          // the section began.
          if (Time.unscaledTime - mTimeStartObjectivesSection > ShowObjectivesFocusTimeOut)
          {
            OnStartSection(manager, Section.Exploration);
          }
          break;

        case Section.Exploration:
          if (mExploreStartCameraData != null)
          {
            // Yaw difference folded into 0–180. For example, saved 350 and current 10 give |−340|
            // = 340, and 360 − 340 = 20 degrees.
            var deltaRot = Mathf.Abs(mExploreStartCameraData.Rotation.y - cameraMovement.transform.eulerAngles.y) % 360f;
            var dRot = deltaRot > 180f ? 360f - deltaRot : deltaRot;
            var dZoom = Mathf.Abs(mExploreStartCameraData.ZoomDistance - cameraMovement.CurrentZoomDistance);
            var dPos = Vector3.SqrMagnitude(mExploreStartCameraData.LookAtPos - cameraMovement.CurrentCameraLookAtPos);
            // Any one is enough: more than 30 degrees of turn, more than 5 of zoom, or a look-at
            // move above about 7.07 units, since dPos is squared and compared with 50.
            if (dRot > 30f || dZoom > 5f || dPos > 50)
            {
              OnStartSection(manager, Section.FinishObjectives);
            }
          }
          break;
        case Section.FinishObjectives:
          if (Service.Services.Objectives.IsCompletingLevel)
          {
            OnStartSection(manager, Section.Complete);
          }
          break;

        case Section.Complete:
          return true;
      }

      return false;
    }
  }
}
