/*
 * Saves and restores a level. Each persistable component's fields marked PersistedField are copied
 * into a SerializedGameObject by reflection, keyed by component type name and field name.
 * ServiceInit maps persistence parents, gets this level's save data from GlobalGameData and
 * restores the services object first. ServiceStart then hands the rest to ObjectManager, or builds
 * nav meshes for a new level. The FinishLoad coroutine then runs the level-loaded callbacks in a
 * fixed order while gameplay is paused and the loading screen is shown. A game-clock alarm
 * triggers autosaves, and a request counter can hold them off.
 */
using Assets.Scripts.HelperClasses;
using Assets.Scripts.Service.Persistence;
using Assets.Scripts.Components;
using Assets.Scripts.Components.Catalog;
using Assets.Scripts.Components.Tuning;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace Assets.Scripts.Service {
  
  public class PersistenceService : MonoBehaviour, IService
  {
    /// <summary>
    /// Covers public and non-public instance fields. Static fields are never saved.
    /// </summary>
    public const BindingFlags sSavedFieldsBindingFlags = BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance; 
    public string LevelName { get { return gameObject.scene.name; } }
    public int LevelIndex { get; private set; }
    /// <summary>
    /// LoadServiceData clears mLoadedData when restoring the services fails, so the level then
    /// loads as a new level (IsRestore false).
    /// </summary>
    public bool IsRestore { get { return mLoadedData != null; } }
    public bool IsLoading { get; private set; }

    public bool AllowAutoSaveInLevel = true;
    /// <summary>
    /// Autosave times are hours on the game clock. TrySetAutoSaveAlarm picks whichever of the two
    /// is nearer.
    /// </summary>
    public float AutoSaveHour1 = 8.0f;
    public float AutoSaveHour2 = 20.0f;

    private LevelSaveData mLoadedData;
    private System.Collections.Generic.Dictionary<PersistableParentType, PersistableObjectParent> mParentTypeToParentMapping;

    #region IService
    public void ServiceInit()
    {
      // Stays true until FinishLoad reaches its last steps.
      IsLoading = true;

      LevelIndex = LevelDefinition.GetLevelIndex (LevelName);

      mParentTypeToParentMapping = new System.Collections.Generic.Dictionary<PersistableParentType, PersistableObjectParent>();
      // Finds the parent objects in the scene. If two share a ParentType, the last one found wins.
      foreach (PersistableObjectParent persistableObjectParent in FindObjectsOfType<PersistableObjectParent>())
      {
        mParentTypeToParentMapping[persistableObjectParent.ParentType] = persistableObjectParent;
      }

      // Null when this level has no save, which makes this a new level.
      mLoadedData = GlobalGameData.Instance.GetLevelSaveData(LevelName);
      LoadServiceData();
    }

    public void ServiceStart()
    {
      // Show the loading screen through the mid-starts and up until we finish restoring the save.
      Services.UI.SceneLoader.IncLoadingScreenRequests();

      if (mLoadedData != null)
      {
        try
        {
          // A load exception is only logged. The level still finishes loading with whatever
          // objects were restored.
          Services.ObjectManager.Load(mLoadedData);
        }
        catch (Exception e)
        {
          Debug.LogError("Exception while loading game object data: " + e);
        }
      }
      else
      {
        TerrainService.BuildAllLocalNavMeshes();
      }

      StartCoroutine (FinishLoad ());
    }

    /// <summary>
    /// Runs the steps after loading in order. Waits use real time, so game speed and pause do not
    /// stretch them. The pause request and loading-screen request taken here and in ServiceStart
    /// are released only at the end.
    /// </summary>
    IEnumerator FinishLoad() {

      yield return new WaitForSecondsRealtime (0.5f);
      //make sure date time starts paused
      Services.DateTime.IncGameplayPauseRequest();
      // Checks once per frame until the town reports it is ready.
      while (!Services.Town.IsReadyToContinueSceneLoad) {
        yield return null;
      }

      yield return new WaitForSecondsRealtime (0.5f);


      try
      {
        // Characters kept in GlobalGameData are placed both for a restored level and for a new
        // one.
        Services.CharacterManager.LoadGlobalCharactersInLevel(GlobalGameData.Instance.CharactersData);
        Services.CharacterManager.LoadGlobalCharactersTravelingToLevel(GlobalGameData.Instance.CharactersData);
      }
      catch (Exception e)
      {
        Debug.LogError("Exception while loading character object data: " + e.ToString());
      }

      yield return null;

      // Only a new level, or one whose service restore failed, gets the initialize event.
      if (!IsRestore)
      {
        Services.EventsManager.TriggerEvent(Events.GlobalEventType.kInitializeLevel, null);
        yield return null;
      }

      // Each parent in the scene calls its own level-loaded listeners.
      foreach (PersistableObjectParent parent in FindObjectsOfType<PersistableObjectParent>())
      {
        parent.CallOnLevelLoadedListeners();
      }

      Services.Objectives.StartTrackingObjectives();
      Services.CharacterManager.OnCharactersLoaded();
      Services.Town.OnLevelLoaded();

      TrySetAutoSaveAlarm();

      yield return null;

      // Sets normal speed while the pause request from above is still held, so time only starts
      // moving at DecGameplayPauseRequest.
      Services.DateTime.RequestGameSpeed(DateTimeService.GameSpeed.Normal);
      Services.AutonomyScheduler.OnLevelLoaded();
      Services.Scenarios.ResumeSchedulerCallIfNecessary();
      Services.EventsManager.TriggerDelayedEvent(Events.GlobalEventType.kPostLevelLoadComplete);
      IsLoading = false;

      yield return null;

      // In sandbox mode the state is written to the save once the level is up.
      if (GlobalGameData.Instance.CurrentSaveMetaData.Mode == GameMode.Sandbox)
      {
        GlobalGameData.Instance.UpdateScratch(true, true);
        yield return null;
      }

      Services.DateTime.DecGameplayPauseRequest();
      Services.UI.SceneLoader.DecLoadingScreenRequests();
    }

    /// <summary>
    /// Returns null if any step throws, so callers must handle a null result.
    /// </summary>
    public LevelSaveData GetLevelSaveData()
    {
      LevelSaveData levelSaveData = null;
      try
      {
        levelSaveData = new LevelSaveData();
        levelSaveData.LevelName = LevelName;
        // Id -1 marks the services object itself. SaveGameObject skips the missing-catalog warning
        // for it because that check needs an Id above 0.
        levelSaveData.ServicesData = SaveGameObject(-1, gameObject);
        Services.ObjectManager.Save(levelSaveData);
      }
      catch (Exception e)
      {
        Debug.LogError("Exception while trying to generate save game data: " + e);
        levelSaveData = null;
      }

      return levelSaveData;
    }

    public void UpdateCharactersSaveData()
    {
      Services.CharacterManager.SaveGlobalCharacters(GlobalGameData.Instance.CharactersData);
    }

    /// <summary>
    /// Restores the services object's own components and position, then sends OnRestore to its
    /// scripts. DontRequireReceiver means no error is raised if none handles it.
    /// </summary>
    public void LoadServiceData()
    {
      if (mLoadedData != null)
      {
        try
        {
          RestoreGameObject(gameObject, mLoadedData.ServicesData, true, null, true);
          gameObject.SendMessage("OnRestore", SendMessageOptions.DontRequireReceiver);
        }
        catch (Exception e)
        {
          Debug.LogError("Exception while loading service data: " + e);
          mLoadedData = null;
        }
      }
    }

    /// <summary>
    /// Returns null for objects with a NotPersistedComponent, so callers must allow null entries.
    /// </summary>
    public static SerializedGameObject SaveGameObject(long id, GameObject objectToSave)
    {
      if (objectToSave.GetComponent<NotPersistedComponent>() != null)
      {
        return null; // Do not save this game object.
      }

      SerializedGameObject savedObject = new SerializedGameObject();
      savedObject.DebugName = objectToSave.name;
      savedObject.Id = id;
      savedObject.Position = objectToSave.transform.position;
      savedObject.Rotation = objectToSave.transform.eulerAngles;

      // The prefab path from the catalog is what lets the object be spawned again on load.
      CatalogInfo tuningDef = CatalogService.GetCatalogNoCache(objectToSave);
      if (tuningDef != null)
      {
        savedObject.PrefabPath = tuningDef.AssetPath;
        if(string.IsNullOrEmpty(savedObject.PrefabPath))
        {
          Debug.LogError("null prefab path for object " + objectToSave.name, objectToSave);
        }
      }
      else if (savedObject.Id > 0)
      {
        Debug.LogWarning("Attempting to save an object not already present in the level data that doesn't have a catalog. We won't know how to spawn this object on load. " + objectToSave.name, objectToSave);
      }

      IPersistable[] components = objectToSave.GetComponents<IPersistable>();
      if (components.Length > 0)
      {
        foreach (IPersistable component in components)
        {
          ISaveListener listener = component as ISaveListener;
          if (listener != null)
          {
            // Runs before the fields are read, so the listener can update its persisted fields
            // first.
            listener.OnBeforeSave();
          }
          SerializedComponent serializedComponent = new SerializedComponent();
          Type type = component.GetType();
          // Type.ToString gives the namespace-qualified type name. RestoreGameObject matches on
          // this same string.
          serializedComponent.Identifier = type.ToString();

          IEnumerable<FieldInfo> fields = type.GetAllFields(sSavedFieldsBindingFlags);
          // Only fields marked PersistedField are saved. The attribute is looked up with inherit
          // set to true.
          foreach (FieldInfo field in fields.Where(p => p.GetCustomAttributes(typeof(PersistedFieldAttribute), true).Length > 0))
          {
            string typeString = field.FieldType.AssemblyQualifiedName;
            // The assembly-qualified type name is stored with the value so that restore can spot a
            // field whose type has changed.
            FieldNamePair savedField = new FieldNamePair(field.Name, typeString, field.GetValue(component));
            serializedComponent.SavedFields.Add(savedField);
          }

          savedObject.Components.Add(serializedComponent);
        }
      }

      return savedObject;
    }

    /// <summary>
    /// Appends the saved Id to the object's name, so "Crate" with Id 42 becomes "Crate(42)". Each
    /// call appends again. Components or fields with no saved match keep their current values.
    /// </summary>
    public static void RestoreGameObject(GameObject objToRestore, SerializedGameObject savedData, bool restorePosition = true, IPersistable[] componentsToRestore = null, bool restoreObjectIdComp = true)
    {
      objToRestore.name +=  "("+ savedData.Id + ")";
      if (restorePosition)
      {
        objToRestore.transform.position = savedData.Position;
        objToRestore.transform.eulerAngles = savedData.Rotation;
      }

      // When no list is passed, every IPersistable on the object is restored.
      if (componentsToRestore == null)
      {
        componentsToRestore = objToRestore.GetComponents<IPersistable>();
      }

      foreach (IPersistable component in componentsToRestore)
      {
        Type type = component.GetType();
        string typeString = type.ToString();
        SerializedComponent serializedComponent = savedData.GetComponent(typeString);
        if (serializedComponent != null)
        {
          IEnumerable<FieldInfo> fields = type.GetAllFields(sSavedFieldsBindingFlags);
          foreach (FieldInfo field in fields.Where(p => p.GetCustomAttributes(typeof(PersistedFieldAttribute), true).Length > 0))
          {
            FieldNamePair savedField = serializedComponent.GetField(field.Name);
            if (savedField != null)
            {
              string newTypeString = field.FieldType.AssemblyQualifiedName;
              // A field whose type name differs from the saved one is skipped with a warning. That
              // way a saved value of another type is never assigned into it.
              if (newTypeString.Equals(savedField.TypeString))
              {
                field.SetValue(component, savedField.Data);
              }
              else
              {
                Debug.LogWarning("Field type has changed for " + savedField.FieldName + ". Current Type:" + newTypeString + " Saved Type:" + savedField.TypeString);
              }
            }
          }
        }
      }

      // Runs after every field is set, so the ObjectIdComponent sees the restored values.
      if (restoreObjectIdComp)
      {
        ObjectIdComponent objectIdComponent = objToRestore.GetComponent<ObjectIdComponent>();
        if (objectIdComponent != null)
        {
          objectIdComponent.OnRestoreFromPersistence();
        }
      }
    }
    #endregion

    #region Persistence Parent Object
    /// <summary>
    /// Objects with no catalog entry go under the NEVER_IN_WORLD parent.
    /// </summary>
    public Transform GetDefaultPersistenceParent(GameObject obj)
    {
      CatalogInfo catalogEntry = Services.Catalog.GetCatalog(obj);
      if (catalogEntry != null)
      {
        return GetDefaultPersistenceParent(catalogEntry.DefaultParentType);
      }

      return GetDefaultPersistenceParent(PersistableParentType.NEVER_IN_WORLD);
    }

    /// <summary>
    /// NO_PARENT returns null on purpose. Null is also returned, with a warning, when no parent of
    /// that type exists. The null check also covers a parent that has been destroyed.
    /// </summary>
    public Transform GetDefaultPersistenceParent(PersistableParentType persistType)
    {
      if(persistType == PersistableParentType.NO_PARENT)
        return null;

      PersistableObjectParent parent;
      if (mParentTypeToParentMapping.TryGetValue(persistType, out parent) && parent != null)
      {
        return parent.transform;
      }

      Debug.LogWarning("Unable to find a persist parent of type " + persistType.ToString() + " in the scene! all objects of this type will not get IStart called on them.");
      return null;
    }
    #endregion

    #region SaveGame
    /// <summary>
    /// Counts outstanding RequestDisableSave calls. Each one must be matched by RequestEnableSave,
    /// and saving is disabled while the count is above 0.
    /// </summary>
    private int mDisableSaveCount;
    /// <summary>
    /// 0 means no autosave alarm is set. TrySetAutoSaveAlarm checks this, so only one alarm is set
    /// at a time.
    /// </summary>
    private int mAlarmHandle;

    private void TrySetAutoSaveAlarm()
    {
      if (GlobalGameData.Tuning.ShouldAutoSave && AllowAutoSaveInLevel && mAlarmHandle == 0)
      {
        var ticks1 = Services.AlarmService.GetTicksUntilTriggerTime(AutoSaveHour1);
        var ticks2 = Services.AlarmService.GetTicksUntilTriggerTime(AutoSaveHour2);
        // For example, if ticks1 is 5000 and ticks2 is 3000, AutoSaveHour2 (20) is chosen. On a
        // tie, AutoSaveHour2 wins.
        var hour = ticks1 < ticks2 ? AutoSaveHour1 : AutoSaveHour2;
        mAlarmHandle = Services.AlarmService.SetAlarmForTime(gameObject, "AutoSave", hour, OnAutoSaveAlarm);
      }
    }

    public void RequestDisableSave()
    {
      ++mDisableSaveCount;
    }

    public void RequestEnableSave()
    {
      --mDisableSaveCount;
    }

    public bool IsSavingDisabled()
    {
      return mDisableSaveCount > 0;
    }

    private void OnAutoSaveAlarm()
    {
      // Cleared first so TrySetAutoSaveAlarm can set a new alarm. If saving is disabled, the save
      // is skipped until the next autosave hour.
      mAlarmHandle = 0;
      if(!IsSavingDisabled())
      {
        ForceAutoSave();
      }
      else
      {
        TrySetAutoSaveAlarm();
      }
    }

    /// <summary>
    /// Pauses gameplay during the save. The callback is attached before UpdateScratch starts, so it
    /// is in place whenever the save reports back.
    /// </summary>
    private void ForceAutoSave()
    {
      Services.DateTime.IncGameplayPauseRequest();
      GlobalGameData.Instance.SaveCallbacks += OnFinishedAutoSave;
      GlobalGameData.Instance.UpdateScratch(true, true);
    }

    /// <summary>
    /// Detaches itself so each autosave runs it once. It shows a dialog on failure, releases the
    /// pause taken in ForceAutoSave and sets the next alarm.
    /// </summary>
    private void OnFinishedAutoSave(bool isSuccess)
    {
      GlobalGameData.Instance.SaveCallbacks -= OnFinishedAutoSave;
      if(!isSuccess)
      {
        Services.UI.ShowConfirmDialog(GlobalGameData.Tuning.CreateFailedToSaveDialogController(null), true);
      }
      Services.DateTime.DecGameplayPauseRequest();
      TrySetAutoSaveAlarm();
    }

    #endregion
  }
}
