/*
 * Runs a festive quest line with one spawned quest-giver character. TryStartStatic creates this
 * controller at a setup building's slot once enough in-game days have passed, and the new copy
 * spawns the character through MainScenario. Accepting the introduction dialog advances
 * mCurrentQuestLineIndex, which is mirrored into mCurrentQuestStep. Each step gives the character
 * an objective and listens for its completion, and that event advances the index again after a
 * realtime delay. The final step shows the completion dialog and shifts the weather toward snow.
 * OnLevelLoaded re-enters the persisted step without repeating dialogs and spawns the character if
 * no id was recorded.
 */
using Assets.Scripts.Components.Catalog;
using Assets.Scripts.Components.CharacterDescription;
using Assets.Scripts.Components.Relationships;
using Assets.Scripts.HelperClasses;
using Assets.Scripts.LevelInitialization;
using Assets.Scripts.Service;
using Assets.Scripts.Service.Events;
using Assets.Scripts.Service.Objectives;
using Assets.Scripts.Service.Persistence;
using Assets.Scripts.UI.Widgets.Dialog;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Assets.Scripts.Components.Scenarios
{
  public class CatmasScenarioController : ScenarioController, IPersistable, IGlobalEventHandler, ILevelLoadedListener, CharacterSpeechDialog.IController
  {

    /// <summary>
    /// The values line up with mCurrentQuestLineIndex (-1 introduction, 0 build, 1 decorate, 2
    /// complete), so the index is cast straight to a step.
    /// </summary>
    enum QuestStep
    {
      NotStarted = -1,
      BuildTree,
      DecorateTree,
      Complete
    }

    public Combat.Scenario MainScenario;  // used to pick a random character to spawn as the quest giver

    public float MinDaysBeforeTrigger = 1.0f;

    // mostly just need need triggered when the player builds a festive tree
    public CatalogInfo[] SetupBuildings;
    public SlotComponent.SlotName[] SetupSlotNames;
    public CharacterSpeechDialog.Tuning IntroductionDialog;
    public CharacterSpeechDialog.Tuning[] QuestStartDialogs;          // quest progresses to next dialog on accept
    public ObjectiveAssetDefinition BuildTreeObjective;
    public ObjectiveAssetDefinition DecorateTreeObjective;
    public CharacterSpeechDialog.Tuning CompleteDialog;
    public int SnowWeight = 30;
    public float HoursAfterCompleteDialogForSnow = 0.25f;

    /// <summary>
    /// Selects the dialog: -1 is the introduction, otherwise it indexes QuestStartDialogs, and past
    /// the end of that array no dialog is shown.
    /// </summary>
    [PersistedField]
    int mCurrentQuestLineIndex = -1;
    [PersistedField]
    QuestStep mCurrentQuestStep = QuestStep.NotStarted;
    /// <summary>
    /// Object id of the spawned quest giver. 0 means none has been spawned yet, which
    /// SpawnCatmasRepIfNecessary checks.
    /// </summary>
    [PersistedField]
    long mSpawnedId = 0;
    /// <summary>
    /// Every object this controller spawned. They are destroyed together with the controller unless
    /// the game is shutting down.
    /// </summary>
    [PersistedField]
    List<long> mAllSpawnedItems;

    /// <summary>
    /// False while no dialog is active; otherwise the current dialog tuning decides.
    /// </summary>
    public bool IsUIBlocking 
    { 
      get 
      {
        return mCurrentDialog == null ? false : mCurrentDialog.IsUIBlocking;
      } 
    }

    /// <summary>
    /// The dialog tuning most recently handed to the dialog manager; SetupDialog reads it when the
    /// dialog is built.
    /// </summary>
    CharacterSpeechDialog.Tuning mCurrentDialog;

    /// <summary>
    /// Refuses before MinDaysBeforeTrigger days have passed. Otherwise it scans placed setup
    /// buildings in order and starts at the first one with a SlotComponent, creating a new copy of
    /// this object's catalog entry at the slot named first in SetupSlotNames. goRef is null on
    /// failure.
    /// </summary>
    public override bool TryStartStatic(out GameObject goRef)
    {
      if (Services.DateTime.Days < MinDaysBeforeTrigger)
      {
        goRef = null;
        return false;
      }

      foreach(var cat in SetupBuildings)
      {
        var placed = Services.Town.GetPlacedObjects(cat.AssetPath);
        if (placed != null)
        {
          foreach (var id in placed)
          {
            var buildingObj = Services.ObjectManager.GetObject(id);
            if (buildingObj != null)
            {
              var slotComp = buildingObj.GetComponent<SlotComponent>();
              if (slotComp != null)
              {
                var slot = SetupSlotNames[0];
                var catInfo = Services.Catalog.GetCatalog(gameObject);
                goRef = catInfo.CreateNewObject(null, slotComp.GetSlotWorldPosition(slot), slotComp.GetSlotWorldRotation(slot), true, true);
                // The new copy, not this instance, spawns and owns the quest giver.
                goRef.GetComponent<CatmasScenarioController>().SpawnCatmasRepIfNecessary();
                return true;
              }
            }
          }
        }
      }

      goRef = null;
      return false;
    }

    void Start()
    {
      // The step is derived from the restored index rather than taken from its own saved value.
      mCurrentQuestStep = (QuestStep)mCurrentQuestLineIndex;
      // Reapplies the snow weights on start once the quest is complete and a character has been
      // spawned.
      if (mSpawnedId != 0 && mCurrentQuestStep >= QuestStep.Complete)
      {
        EnableSnow();
      }
    }

    void SpawnCatmasRep()
    {
      // Resets the spawned list, so only the character spawned here is tracked. An early return
      // leaves it empty and mSpawnedId unchanged.
      mAllSpawnedItems = new List<long>();
      // The spawner is picked at random from MainScenario's spawners, and the location is chosen
      // by MainScenario relative to this transform.
      var spawnPoint = MainScenario.PossibleSpawners[UnityEngine.Random.Range(0, MainScenario.PossibleSpawners.Length)];
      var spawnTransform = MainScenario.ChooseSpawnLocation(transform);
      if (spawnTransform == null)
      {
        Debug.LogError("Unable to spawn catmas rep");
        return;
      }
      var spawned = spawnPoint.Spawn((int)spawnPoint.PremadeId, spawnTransform.position, spawnTransform.rotation);
      Services.UI.SetDebugText(UIService.DebuggerMessageType.LEVEL_EVENT_SCHEDULER, "Catmas Spawn successful: Adding character " + spawned, true);
      mSpawnedId = spawned.GetObjectId();
      // add message that premade spawned
      MainScenario.TriggerTownMessage(spawned);

      // start local scenario
      List<long> newSpawn = new List<long>();
      newSpawn.Add(mSpawnedId);
      mAllSpawnedItems.Add(mSpawnedId);
      // Makes the new character an owner of this controller's object.
      GetComponent<OwnableObjectComponent>().AddOwner(spawned);

      // The id goes in a one-element list so that MainScenario starts its interaction at this
      // object's position for this character alone.
      MainScenario.PushInteractionOnSpawnedCharacters(transform.position, newSpawn);
    }

    void OnDestroy()
    {
      // Cleanup is skipped during shutdown. Nulling the list afterwards prevents a second pass.
      if (!Services.IsShuttingDown && mAllSpawnedItems != null)
      {
        foreach (var itemId in mAllSpawnedItems)
        {
          var item = Services.ObjectManager.GetObject(itemId);
          if (item != null)
          {
            Utils.DestroyObjectSafe(item);
          }
        }
        mAllSpawnedItems = null;
      }
    }

    /// <summary>
    /// If the character still exists, it is flagged UNINSTANTIATED before the controller is
    /// destroyed. OnDestroy then removes the tracked spawns.
    /// </summary>
    public override void EndScenarioImmediately()
    {
      // event is over just destroy everything and move on - even though it didn't play to completion obviously
      var spawnObj = Services.ObjectManager.GetObject(mSpawnedId);
      if (spawnObj != null)
      {
        Services.CharacterManager.GetCharacterDescription(mSpawnedId).SimpleDescription.Flags |= SimpleCharacterDescription.CharacterFlags.UNINSTANTIATED;
      }
      Utils.DestroyObjectSafe(gameObject);
    }

    public CharacterSpeechDialog.Tuning GetNextDialog()
    {
      // index -1 is introduction and does not require an accepted objective
      if (mCurrentQuestLineIndex < 0)
        return IntroductionDialog;
      // Once the index passes the end of QuestStartDialogs, null means that no dialog is shown.
      if (mCurrentQuestLineIndex < QuestStartDialogs.Length)
        return QuestStartDialogs[mCurrentQuestLineIndex];
      
      return null;
    }

    /// <summary>
    /// Advances the index and the step together, starts the new step, then shows the matching
    /// dialog 0.1 realtime seconds later. Example: accepting the introduction moves -1 to 0,
    /// assigns BuildTreeObjective and shows QuestStartDialogs[0].
    /// </summary>
    void IncrementQuestLineIndex()
    {
      mCurrentQuestLineIndex++;
      mCurrentQuestStep = (QuestStep)mCurrentQuestLineIndex;

      StartQuestStep(false);
      StartCoroutine(CoroutineUtils.InvokeInRealtime(ShowNextDialog, 0.1f));
    }

    /// <summary>
    /// With fromRestore true, objectives are assigned again but the completion dialog and weather
    /// request are not repeated. NotStarted has no case and does nothing; the objective cases do
    /// nothing without a character.
    /// </summary>
    void StartQuestStep(bool fromRestore)
    {
      var character = Services.CharacterManager.GetCharacterDescription(mSpawnedId);
      switch(mCurrentQuestStep)
      {
        case QuestStep.BuildTree:
          if (character != null)
          {
            var profession = character.GetComponent<ProfessionComponent>();
            // Grants the first town ability listed by the character's current profession.
            Services.Town.AddAbility(profession.CurrentProfessionTuning.AddedTownAbilities[0]);
            var comp = character.Instantiated.GetComponent<CharacterObjectivesComponent>();
            comp.SetCurrentObjective(BuildTreeObjective);
            comp.AcceptCurrentObjective(true);
            // The listener is registered against the objectives component's instance id, and its
            // completion event advances the quest through OnEvent.
            Services.EventsManager.AddListener(GlobalEventType.kCharacterObjectiveCompleted, gameObject, comp.gameObject.GetInstanceID());
          }
          break;

        case QuestStep.DecorateTree:
          if (character != null)
          {
            var comp = character.Instantiated.GetComponent<CharacterObjectivesComponent>();
            comp.SetCurrentObjective(DecorateTreeObjective);
            comp.AcceptCurrentObjective(true);
            Services.EventsManager.AddListener(GlobalEventType.kCharacterObjectiveCompleted, gameObject, comp.gameObject.GetInstanceID());
          }
          break;

        case QuestStep.Complete:
          if (!fromRestore)
          {
            mCurrentDialog = CompleteDialog;
            Services.UI.DialogManager.ShowCharacterSpeechDialog(this);
            EnableSnow();
            // Asks the weather service to switch to snow after HoursAfterCompleteDialogForSnow
            // hours.
            Services.Weather.RequestNextWeather(Components.Tuning.WeatherDefinition.WeatherTypes.Snow, HoursAfterCompleteDialogForSnow);
          }
          break;
      }
    }

    public void ShowNextDialog()
    {
      var dialog = GetNextDialog();
      if (dialog != null)
      {
        mCurrentDialog = dialog;
        Services.UI.DialogManager.ShowCharacterSpeechDialog(this);
      }
    }

    /// <summary>
    /// Sets every rain entry's weight to 0 and every snow entry's weight to SnowWeight, leaving
    /// other weather types unchanged.
    /// </summary>
    void EnableSnow()
    {
      foreach(var entry in Services.Weather.WeatherData)
      {
        if(entry.Def.WeatherType == Components.Tuning.WeatherDefinition.WeatherTypes.Rain)
        {
          entry.Weight = 0;
        }
        if(entry.Def.WeatherType == Components.Tuning.WeatherDefinition.WeatherTypes.Snow)
        {
          entry.Weight = SnowWeight;
        }
      }
    }

    /////// IGlobalEventHandler
    public void OnEvent(GlobalEventType eventType, BaseEventData eventData)
    {
      // Each objective completion event advances the quest by exactly one step.
      if (eventType == GlobalEventType.kCharacterObjectiveCompleted)
      {
        // show next dialog a little after the event - for some reason too many dialogs in a row appear silently without at least a delay of 0.1 seconds...
        StartCoroutine(CoroutineUtils.InvokeInRealtime(IncrementQuestLineIndex, 2.0f));        
      }
    }

    // ILevelLoadedListener
    public void OnLevelLoaded()
    {
      // The restored step runs first; without a recorded character its cases do nothing, and the
      // character is spawned afterwards.
      StartQuestStep(true);
      SpawnCatmasRepIfNecessary();
    }

    void SpawnCatmasRepIfNecessary()
    {
      // Spawns only when no id is recorded; ownership is added again whenever the character is
      // found.
      if (mSpawnedId == 0)
      {
        SpawnCatmasRep();
      }
      var npc = Services.CharacterManager.GetCharacter(mSpawnedId);
      if (npc != null)
      {
        GetComponent<OwnableObjectComponent>().AddOwner(npc);
      }
    }

    // dialog ISetup interface
    public void SetupDialog(CharacterSpeechDialog dialog)
    {
      // Setup is ignored while no dialog has been chosen.
      if(mCurrentDialog != null)
      { 
        mCurrentDialog.SetupDialog(Services.CharacterManager.GetCharacterDescription(mSpawnedId), dialog);
      }
    }

    // dialog IController interface
    public bool OnOptionButtonClicked(CharacterSpeechDialog dialog, UI.Widgets.Dialog.ButtonOptionType option)
    {
      // Only accepting the introduction advances the quest here; later steps advance on objective
      // completion. Always returns true.
      if (option == ButtonOptionType.ACCEPT && mCurrentQuestLineIndex < 0)
      {
        IncrementQuestLineIndex();
      }
      return true;
    }
  }

}
