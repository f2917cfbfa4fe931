/*
 * Tutorial step that teaches selecting and moving a character. SetUp queues uncancellable walk
 * orders for both characters, locks the camera and player input, and starts
 * WaitForCharacter1Arrive. That coroutine plays a camera transition, waits for character 2's walk
 * to end, then enters SelectCharacter. After that, each call to CanAdvance checks the current
 * section and may move it on: selecting character 2 leads to GoHere, and character 2 coming within
 * 2 units of the visualizer leads to Complete, where CanAdvance returns true. OnStartSection
 * stores the section and does its UI, focus and camera work, using enum values as dialog page
 * indices.
 */
using Cinemachine;
using System.Collections;
using UnityEngine;

namespace Assets.Scripts.UI.Tutorial
{
  public class Tutorial_CharacterControls : TutorialStep
  {
    /// <summary>
    /// Offset and size passed to Focus.FocusOnTransform when SelectCharacter spotlights character
    /// 2.
    /// </summary>
    public Vector2 SelectCharFocusOffset = Vector2.zero;
    public int SelectCharFocusSize;
    public float SelectCharacterCameraZoomMult = 0.3f;
    public int GoHereFocusSize = 600;
    public CinemachineVirtualCamera TransitionCamera;
    public Transform CameraLookAt;
    public float CameraAngle = 30f;
    public Transform GoToTransform1;
    public Transform GoToTransform2;
    public GameObject GoHereVisualizer;
    public Vector2 GoHereFocusOffset = Vector2.zero;

    /// <summary>
    /// Cached in SetUp; mCharacter2Queue is read by both WaitForCharacter1Arrive and CanAdvance.
    /// </summary>
    Components.InteractionQueueComponent mCharacter1Queue;
    Components.InteractionQueueComponent mCharacter2Queue;
    /// <summary>
    /// Id used with CharacterManager's selection checks and to force character 2 back into the
    /// selection.
    /// </summary>
    long mCharacter2ObjectId;

    /// <summary>
    /// The casts in OnStartSection use these values as dialog page indices. Complete is pinned to
    /// 3, so that section opens page 3. None marks the time before the coroutine starts the first
    /// section; in that state CanAdvance matches no case and returns false.
    /// </summary>
    enum Section
    {
      None = -1,
      SelectCharacter,
      GoHere,
      Complete = 3
    }

    Section mCurrentSection = Section.None;

    public override void SetUp(TutorialManager manager)
    {
      // The whole camera stays locked while the scripted walks run. CanAdvance's GoHere branch
      // later clears the zoom, pan and rotate locks individually.
      Service.Services.UI.CameraMovementScript.SetLock(locked: true);
      manager.EnsureCharactersSpawned();

      // direct character 1 to walk towards character 2
      var data = new Interactions.InteractionData(manager.Character1, Service.Services.Terrain.TerrainObject, Interactions.Interaction.InteractionPriority.MAX_DEATH, GoToTransform1.position);
      mCharacter1Queue = manager.Character1.GetComponent<Components.InteractionQueueComponent>();
      var interaction = Service.GlobalGameData.Tuning.GoHere2.CreateAndSetupInstance(data);
      interaction.IsCancellable = false;
      mCharacter1Queue.Add(interaction);

      // direct character 2 to go to a position in the level
      var data2 = new Interactions.InteractionData(manager.Character2, Service.Services.Terrain.TerrainObject, Interactions.Interaction.InteractionPriority.MAX_DEATH, GoToTransform2.position);
      mCharacter2Queue = manager.Character2.GetComponent<Components.InteractionQueueComponent>();
      var interaction2 = Service.GlobalGameData.Tuning.GoHere2.CreateAndSetupInstance(data2);
      interaction2.IsCancellable = false;
      mCharacter2Queue.Add(interaction2);

      mCharacter2ObjectId = manager.Character2.GetObjectId();

      // The rest of the setup runs over several seconds. Until it calls OnStartSection,
      // mCurrentSection stays None and the step cannot advance.
      StartCoroutine(WaitForCharacter1Arrive(manager));

      // Input stays locked until SelectCharacter unlocks it.
      Service.Services.UI.IsUserInteractionLocked = true;
    }

    IEnumerator WaitForCharacter1Arrive(TutorialManager manager)
    {
      var cameraMovement = Service.Services.UI.CameraMovementScript;
      var mainCameraTransform = cameraMovement.transform;
      // The clone is placed at the main camera's current pose and enabled first. The transition
      // camera is enabled 0.1 s later, so the view moves from where the player was looking.
      manager.MainCameraClone.transform.SetPositionAndRotation(mainCameraTransform.position, mainCameraTransform.rotation);
      manager.MainCameraClone.enabled = true;

      yield return new WaitForSeconds(0.1f);
      TransitionCamera.enabled = true;
      Service.Services.UI.SetUIVisible(true);
      yield return new WaitForSeconds(3f);

      // Checks once per second until character 2 has no running interaction, meaning its scripted
      // walk is no longer running.
      while (mCharacter2Queue.RunningInteraction != null)
      {
        yield return new WaitForSeconds(1f);
      }

      Service.Services.DateTime.RequestGameSpeed(Service.DateTimeService.GameSpeed.Normal);
      manager.MainCameraClone.enabled = false;
      yield return new WaitForSeconds(0.1f);
      TransitionCamera.enabled = false;
      // Anchors the player camera at the transition camera's final pose and look target, then has
      // it follow character 2.
      cameraMovement.LockToCurrentLocation(TransitionCamera.transform, TransitionCamera.LookAt);

      cameraMovement.FollowTarget(manager.Character2);

      OnStartSection(manager, Section.SelectCharacter);
    }

    /// <summary>
    /// Locks zoom, waits half a second, stops following, then shows the visualizer and spotlights
    /// it with GoHereFocusOffset and GoHereFocusSize.
    /// </summary>
    IEnumerator FocusGoHereLocation(TutorialManager manager)
    {
      var cameraMovement = Service.Services.UI.CameraMovementScript;
      cameraMovement.ZoomLocked = true;
      yield return new WaitForSeconds(0.5f);
      cameraMovement.FollowTarget(null);

      GoHereVisualizer.SetActive(true);
      manager.Focus.FocusOnTransform(GoHereVisualizer.transform, GoHereFocusOffset, GoHereFocusSize);
    }

    void OnStartSection(TutorialManager manager, Section section)
    {
      mCurrentSection = section;
      var cameraMovement = Service.Services.UI.CameraMovementScript;
      switch (section)
      {
        case Section.SelectCharacter:
          Service.Services.UI.IsUserInteractionLocked = false;
          Service.Services.CharacterManager.ClearSelectedList();
          // The dialog gets its controller and is shown only here; later sections only change its
          // page.
          manager.Dialog.SetController(this);
          manager.Dialog.Show();         

          manager.Focus.FocusOnTransform(manager.Character2.transform, SelectCharFocusOffset, SelectCharFocusSize);
          break;

        case Section.GoHere:
          manager.Dialog.ForceChangePage((int)section);
          manager.Dialog.ForceChangePage((int)Section.GoHere);

          StartCoroutine(FocusGoHereLocation(manager));
          break;

        case Section.Complete:
          // note: these use the dialog text, so dialog should be emptied before focusing on other widgets
          manager.Focus.ClearFocus();
          manager.Dialog.ForceChangePage((int)Section.Complete);
          break;
      }
    }

    /// <summary>
    /// Returns false while the dialog is animating, so no section changes mid-animation. Returns
    /// true only in Complete.
    /// </summary>
    public override bool CanAdvance(TutorialManager manager)
    {
      if (manager.Dialog.IsAnimating)
      {
        return false;
      }
      var cameraMovement = Service.Services.UI.CameraMovementScript;
      switch (mCurrentSection)
      {
        case Section.SelectCharacter:
          if (Service.Services.CharacterManager.IsSelected(mCharacter2ObjectId))
          {
            OnStartSection(manager, Section.GoHere);
          }
          break;
        case Section.GoHere:
          // This block is gated on the focus having a positive desired size. The checks therefore
          // wait for a spotlight, such as the one FocusGoHereLocation sets after its delay.
          if (manager.Focus.DesiredSize > 0)
          {
            var currentInteraction = mCharacter2Queue.CurrentVisibleInteraction;
            // The player has given character 2 a GoHere order, so the spotlight is removed, the
            // camera is freed and the speed-up tooltip is shown.
            if (currentInteraction is Interactions.AssetDefinitions.GoHere.GoHereInteraction)
            {
              manager.Focus.ClearFocus();
              cameraMovement.ZoomLocked = false;
              cameraMovement.PanLocked = false;
              cameraMovement.RotateLocked = false;

              manager.SpeedUpTooltip.SetActive(true);
            }
            else if (!Service.Services.CharacterManager.IsSelected(mCharacter2ObjectId))
            {
              Service.Services.CharacterManager.ClearSelectedList();
              Service.Services.CharacterManager.AddToSelectedList(mCharacter2ObjectId);
            }
          }
          // The tooltip is hidden as soon as the speed is anything other than Normal.
          if (Service.Services.DateTime.CurrentGameSpeed != Service.DateTimeService.GameSpeed.Normal)
          {
            manager.SpeedUpTooltip.SetActive(false);
          }

          var dist = Vector3.Distance(manager.Character2.transform.position, GoHereVisualizer.transform.position);
          // For example, 1.5 units away passes and enters Complete, so the next call returns true;
          // 2.0 units does not.
          if (dist < 2f)
          {
            GoHereVisualizer.SetActive(false);
            OnStartSection(manager, Section.Complete);
          }
          break;

        case Section.Complete:
          manager.SpeedUpTooltip.SetActive(false);
          return true;
      }

      return false;
    }
  }
}
