/*
 * Base class for scripted play tests that TestRunner drives through a status sequence: SetUp moves
 * to SettingUp, Run to Running, SetSuccess to Done, TearDown through TearingDown to Exited, and
 * Reset back to NotStarted. Subclasses check their goal in OnUpdate and call SetSuccess, and may
 * hook CustomSetup and OnRunStart. Objects created during setup are kept by name in
 * mSpawnedObjects, so subclasses can look them up and TearDown can destroy them.
 */
using Assets.Scripts.Components;
using Assets.Scripts.LevelInitialization;
using Assets.Scripts.Service;
using Assets.Scripts.Service.Persistence;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Scripts.AutoTest
{
  public abstract class BaseTest : MonoBehaviour
  {
    public int TimeOutInSeconds = 60;
    public string TestDescription;
    public TestSetUpObject[] ObjectsToSpawn;
    public TestAddToInventory[] ObjectsToAddToInventory;
    protected Dictionary<string, GameObject> mSpawnedObjects = new Dictionary<string, GameObject>();
    protected TestStatus mStatus;
    private bool mIsSuccess;
    private string mDoneReason;

    public TestStatus Status => this.mStatus;

    public bool IsSuccess => this.mIsSuccess;

    public string DoneReason => this.mDoneReason;

    public abstract void OnUpdate();

    public virtual void SetUp()
    {
      this.mStatus = TestStatus.SettingUp;
      for (int index = 0; index < this.ObjectsToSpawn.Length; ++index)
      {
        GameObject gameObject1 = this.ObjectsToSpawn[index].Spawn();
        // Keys are GameObject names, so two spawns with the same name leave only the later one in
        // the dictionary.
        this.mSpawnedObjects[gameObject1.name] = gameObject1;
        // Spawned objects get OnLevelLoaded here, and only their enabled listeners receive it.
        foreach (ILevelLoadedListener component in gameObject1.GetComponents<ILevelLoadedListener>())
        {
          if (((Behaviour) (component as MonoBehaviour)).isActiveAndEnabled)
            component.OnLevelLoaded();
        }
      }
      // The inventory is emptied before the test's items are added, so counts start from exactly
      // ObjectsToAddToInventory.
      Services.InventoryManager.RemoveAllItems();
      for (int index = 0; index < this.ObjectsToAddToInventory.Length; ++index)
        this.ObjectsToAddToInventory[index].AddToInventory();
      // Each child spawn point creates a character named after the point, which is how subclasses
      // find entries such as "Character1".
      foreach (Transform transform in this.transform)
      {
        CharacterSpawnPoint component1 = transform.GetComponent<CharacterSpawnPoint>();
        if ((Object) component1 != (Object) null)
        {
          string name = component1.name;
          GameObject gameObject2 = component1.Spawn(component1.GetPremadeId(), component1.transform.position, component1.transform.rotation);
          gameObject2.name = name;
          this.mSpawnedObjects[name] = gameObject2;
        }
      }
      this.CustomSetup();
      // Tracking starts after all setup spawns, so TearDown can also destroy objects the game
      // creates while the test runs.
      Services.ObjectManager.StartTrackingObjects();
    }

    public virtual void CustomSetup()
    {
    }

    public virtual void OnRunStart()
    {
    }

    public virtual void Run()
    {
      this.OnRunStart();
      Services.UI.SetWallsUp(false);
      this.mStatus = TestStatus.Running;
    }

    protected void SetSuccess(bool isSuccess, string reason)
    {
      this.mIsSuccess = isSuccess;
      this.mDoneReason = reason;
      this.mStatus = TestStatus.Done;
    }

    public virtual void TearDown()
    {
      this.mStatus = TestStatus.TearingDown;
      Services.UI.SetWallsUp(true);
      foreach (GameObject mSpawnedObject in this.mSpawnedObjects.Values)
        Utils.DestroyObjectSafe(mSpawnedObject);
      this.mSpawnedObjects.Clear();
      this.mStatus = TestStatus.Exited;
      foreach (long trackedObject in Services.ObjectManager.TrackedObjects)
      {
        GameObject gameObject = Services.ObjectManager.GetObject(trackedObject);
        if ((Object) gameObject != (Object) null)
          Utils.DestroyObjectSafe(gameObject);
      }
    }

    public virtual void Reset()
    {
      this.mStatus = TestStatus.NotStarted;
      this.mIsSuccess = false;
      this.mDoneReason = (string) null;
      this.mSpawnedObjects.Clear();
    }

    public virtual void OnTimeOut() => this.SetSuccess(false, this.TestDescription + " failed to complete on time");

    public virtual void OnErrorLog(string logString, string stackTrace, LogType type) => this.SetSuccess(false, this.TestDescription + " logged an " + type.ToString() + ": " + logString + " stacktrace: " + stackTrace);
  }
}
