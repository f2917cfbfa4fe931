/*
 * Tutorial step that teaches gathering resources. SetUp turns autonomy off, locks input and
 * camera, queues an uncancellable walk for villager 1 and starts WaitForVillagersToWalkIn. That
 * coroutine activates the storage if needed, plays a camera transition at Faster speed, waits for
 * the walk to end, then shows the dialog and enters SelectVillagers. CanAdvance then moves on:
 * selecting villager 1 leads to GatherResources, or straight to FinishGathering when there is no
 * tree. A visible chop interaction leads to FinishGathering, and at least 10 wood leads to
 * Complete, which returns true.
 */
using Cinemachine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.UI.Tutorial
{
  public class Tutorial_HarvestingResources : TutorialStep
  {
    public CinemachineVirtualCamera TransitionCamera;
    public Transform VillagerWalkLocation;
    public GameObject StorageLocation;
    public GameObject GatherableTree;
    /// <summary>
    /// Definition compared against villager 1's visible interaction to detect that the chop order
    /// was given.
    /// </summary>
    public Interactions.InteractionAssetDefinition ChopTreeInteraction2;
    public GameObject ResourcesTooltip;

    Components.InteractionQueueComponent mVillager1Queue;
    long mVillager1Id;

    /// <summary>
    /// OnStartSection passes these values to ForceChangePage for every section, so they are dialog
    /// page indices 0 to 3.
    /// </summary>
    enum Section
    {
      None = -1,
      SelectVillagers,
      GatherResources,
      FinishGathering,
      Complete = 3,
    }

    Section mCurrentSection = Section.None;

    public override void SetUp(TutorialManager manager)
    {
      // Autonomy stays off until FinishGathering turns it back on.
      Service.Services.AutonomyScheduler.RunAutonomy = false;
      Service.Services.UI.IsUserInteractionLocked = true;

      manager.EnsureCharactersSpawned();
      manager.EnsureVillagersSpawned();

      // walk right villager to collect spot
      mVillager1Queue = manager.Villager1.GetComponent<Components.InteractionQueueComponent>();
      var data = new Interactions.InteractionData(manager.Villager1, Service.Services.Terrain.TerrainObject, Interactions.Interaction.InteractionPriority.MAX_DEATH, VillagerWalkLocation.position);
      var interaction = Service.GlobalGameData.Tuning.GoHere2.CreateAndSetupInstance(data);
      interaction.IsCancellable = false;
      mVillager1Queue.Add(interaction);
      mVillager1Id = manager.Villager1.GetObjectId();

      Service.Services.UI.CameraMovementScript.SetLock(true);

      StartCoroutine(WaitForVillagersToWalkIn(manager));    
    }

    IEnumerator WaitForVillagersToWalkIn(TutorialManager manager)
    {
      var loadStorage = false;
      // The storage is activated only if it was inactive, and the flag remembers that this
      // coroutine did it.
      if (!StorageLocation.activeInHierarchy)
      {
        StorageLocation.SetActive(true);
        loadStorage = true;
      }
      Service.Services.DateTime.RequestGameSpeed(Service.DateTimeService.GameSpeed.Faster);

      yield return new WaitForSeconds(2f);

      // Only when the storage was activated here are OnLevelLoaded calls made, after the 2 s wait,
      // on its active and enabled listeners.
      if (loadStorage)
      {
        var loadedListeners = StorageLocation.GetComponents<Service.Persistence.ILevelLoadedListener>();
        foreach (var listener in loadedListeners)
        {
          if (((listener as MonoBehaviour).isActiveAndEnabled))
          {
            listener.OnLevelLoaded();
          }
        }
      }

      var cameraMovement = Service.Services.UI.CameraMovementScript;
      var mainCameraTransform = cameraMovement.transform;
      manager.MainCameraClone.transform.SetPositionAndRotation(mainCameraTransform.position, mainCameraTransform.rotation);
      manager.MainCameraClone.enabled = true;

      yield return new WaitForSeconds(0.1f);
      TransitionCamera.enabled = true;
      yield return new WaitForSeconds(3f);


      manager.MainCameraClone.enabled = false;
      // The walk plays at Faster speed; Normal is requested only after villager 1 has no running
      // interaction.
      while (mVillager1Queue.RunningInteraction != null)
      {
        yield return new WaitForSeconds(1f);
      }
      Service.Services.DateTime.RequestGameSpeed(Service.DateTimeService.GameSpeed.Normal);

      TransitionCamera.enabled = false;
      cameraMovement.LockToCurrentLocation(TransitionCamera.transform, TransitionCamera.LookAt);

      cameraMovement.FollowTarget(manager.Villager1);

      manager.Dialog.SetController(this);
      manager.Dialog.Show();         
      OnStartSection(manager, Section.SelectVillagers);
    }

    IEnumerator WaitForFocusTree(TutorialManager manager)
    {
      manager.Focus.ClearFocus();
      yield return new WaitForSeconds(2f);

      // The tree may be null; then the spotlight is skipped.
      if (GatherableTree != null)
      {
        manager.Focus.FocusOnTransform(GatherableTree.transform, new Vector2(0f, -0.1f), 450);
      }
    }

    void OnStartSection(TutorialManager manager, Section section)
    {
      mCurrentSection = section;
      var cameraMovement = Service.Services.UI.CameraMovementScript;
      // The page changes before the switch, so every section, including Complete, shows its own
      // page.
      manager.Dialog.ForceChangePage((int)section);
      switch (section)
      {
        case Section.SelectVillagers:
          Service.Services.UI.IsUserInteractionLocked = false;
          Service.Services.CharacterManager.ClearSelectedList();

          manager.Focus.FocusOnTransform(manager.Villager1.transform, Vector2.zero, 500);
          break;

        case Section.GatherResources:
          // Camera target is 7 units back and 5 left of the tree. For example, a tree at (10, 0,
          // 20) gives (5, 0, 13).
          cameraMovement.GoToLocation(GatherableTree.transform.position + Vector3.back * 7 + Vector3.left * 5);

          StartCoroutine(WaitForFocusTree(manager));
          break;

        case Section.FinishGathering:
          // The player gets camera control, autonomy and the resources tooltip back here, and the
          // spotlight is removed.
          manager.SpeedUpTooltip.SetActive(true);
          Service.Services.UI.CameraMovementScript.SetLock(false);
          manager.Focus.ClearFocus();
          Service.Services.AutonomyScheduler.RunAutonomy = true;
          ResourcesTooltip.SetActive(true);
          break;

        case Section.Complete:
          ResourcesTooltip.SetActive(false);
          manager.SpeedUpTooltip.SetActive(false);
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
        case Section.SelectVillagers:
          if (Service.Services.CharacterManager.IsSelected(mVillager1Id))
          {
            // Without a tree there is nothing to chop, so GatherResources is skipped.
            OnStartSection(manager, (GatherableTree != null ? Section.GatherResources : Section.FinishGathering));
          }
          break;

        case Section.GatherResources:
          // Villager 1 is forced back into the selection so the chop order goes to it.
          if (!Service.Services.CharacterManager.IsSelected(mVillager1Id))
          {
            Service.Services.CharacterManager.ClearSelectedList();
            Service.Services.CharacterManager.AddToSelectedList(mVillager1Id);
          }

          if (GatherableTree == null || (mVillager1Queue.CurrentVisibleInteraction != null && mVillager1Queue.CurrentVisibleInteraction.Definition.Equals(ChopTreeInteraction2)))
          {
            OnStartSection(manager, Section.FinishGathering);
          }
          break;

        case Section.FinishGathering:
          if (Service.Services.DateTime.CurrentGameSpeed != Service.DateTimeService.GameSpeed.Normal)
          {
            manager.SpeedUpTooltip.SetActive(false);
          }

          // The step ends once the inventory holds 10 or more wood.
          if (Service.Services.InventoryManager.GetCount(Components.InventoryItemType.WOOD) >= 10)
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
