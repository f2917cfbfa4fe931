/*
 * Runs a witch character's quest at a hut as a persisted step machine: introduction, talk, an
 * item-collection objective, a reward, and an undead turn on the kSeigedObjectDestroyed event.
 * OnLevelLoaded spawns or restores the witch's description. StartCurrentQuestStep puts the speech
 * for the current step into mDialog and shows it. The speech dialog calls back through
 * OnOptionButtonClicked into OnDialogComplete, which picks the next step and may schedule the next
 * speech after a delay. Objective events feed UpdateObjectiveIsMet, and OnSuccess or OnTimeOut
 * hand the result back to the dialog flow.
 */
using Assets.Scripts.Components.Catalog;
using Assets.Scripts.Components.CharacterDescription;
using Assets.Scripts.Components.Objectives.Definitions;
using Assets.Scripts.Components.Tuning;
using Assets.Scripts.HelperClasses;
using Assets.Scripts.LevelInitialization;
using Assets.Scripts.Service;
using Assets.Scripts.Service.Events;
using Assets.Scripts.Service.Objectives;
using Assets.Scripts.Service.Objectives.Definitions;
using Assets.Scripts.Service.Persistence;
using Assets.Scripts.UI.Widgets.Dialog;
using Assets.Scripts.UI.Widgets.Objectives;
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Serialization;

namespace Assets.Scripts.Components.Scenarios
{
  public class WitchHutController : ScenarioController, IPersistable, IGlobalEventHandler, ILevelLoadedListener, CharacterSpeechDialog.IController, IObjectiveOwner
  {

    /// <summary>
    /// Steps with negative values lie off the main flow; the step is persisted, and OnLevelLoaded
    /// replays it without showing a dialog.
    /// </summary>
    private enum QuestStep
    {
      Dead = -4,
      Failed = -3,
      Rejected = -2,
      NotStarted = -1,
      Introduced,
      OfferObjective,
      GatheringItems,
      Complete,
      WaitingForNextObjective,
      Killed
    }

    [PersistedField]
    private Guid mWitchDescriptionId = Guid.Empty;

    public CharacterSpawnPoint WitchSpawner;
    public Sprite WitchThumbnail;

    [Header( "Objective Stuff" )]
    public float TimeBetweenDialogs = 0.1f;
    public ObjectiveAssetDefinition CollectionObjective;
    public CatalogInfo RewardCatalog;
    public int RewardCount = 3;

    [Header( "Dialog Strings" )]
    public CharacterSpeechDialog.Tuning IntroductionSpeech;
    [FormerlySerializedAs( "TalkAboutPotionsSpeech" )]
    public CharacterSpeechDialog.Tuning TalkAboutSelfSpeech;
    public CharacterSpeechDialog.Tuning ObjectiveRequestSpeech;
    public CharacterSpeechDialog.Tuning WaitingForObjectiveComplete;
    public CharacterSpeechDialog.Tuning ObjectiveTimedOut;
    public CharacterSpeechDialog.Tuning ObjectiveComplete;
    public CharacterSpeechDialog.Tuning ObjectiveItemsWithheld;
    public CharacterSpeechDialog.Tuning GiveReward;
    public CharacterSpeechDialog.Tuning Killed;
    public CharacterSpeechDialog.Tuning AfterRewardGiven;


    [Header( "Killed" )]
    public WeatherDefinition.WeatherTypes ForcedWeather = WeatherDefinition.WeatherTypes.Rain;
    public float HoursInForcedWeather = 300f;


    [PersistedField]
    private QuestStep mCurrentQuestStep = QuestStep.NotStarted;

    private CharacterDescriptionComponent mWitchDescription = null;

    /// <summary>
    /// The speech to show next; null means the witch has nothing to say, so CanTalkToMember returns
    /// false. It is not persisted, so a restore rebuilds it from the step.
    /// </summary>
    private CharacterSpeechDialog.Tuning mDialog;

    [PersistedField]
    private long mObjectiveStartTime = -1;

    public bool IsUIBlocking => true;
    public ObjectiveAssetDefinition CurrentlyAvailableObjective => CollectionObjective;
    public string RewardAssetPath
    {
      get
      {
        return null;
      }
    }

    public GameObject CharacterObject
    {
      get
      {
        return mWitchDescription.gameObject;
      }
    }

    public GameObject TrackedObject
    {
      get
      {
        return gameObject;
      }
    }

    #region ScenarioObject interface overrides

    private void Start()
    {
      Services.EventsManager.AddListener( GlobalEventType.kSeigedObjectDestroyed, gameObject, gameObject.GetInstanceID() );
    }

    public override void EndScenarioImmediately()
    {
    }

    #endregion //ScenarioObjectInterfaceOverrides

    #region EventHandlerOverrides

    /// <summary>
    /// The destroyed event turns the witch undead at the hut's position under forced weather and
    /// moves to the Killed speech. Every event is also checked against the objective's
    /// UpdateOnEvent.
    /// </summary>
    public void OnEvent( GlobalEventType eventType, UnityEngine.EventSystems.BaseEventData eventData )
    {
      // check for kill death
      if (eventType == GlobalEventType.kSeigedObjectDestroyed && mCurrentQuestStep != QuestStep.Dead)
      {
        /// force the weather on the witch
        Services.Weather.ForceSetCurrentWeather( ForcedWeather, HoursInForcedWeather );
        if(mWitchDescription != null)
        {
          mWitchDescription.ChangeFaction( FactionManager.FactionType.UNDEAD );
          mWitchDescription.InstantiateCharacter( transform.position, transform.rotation );
        }


        mCurrentQuestStep = QuestStep.Killed;

        StartCurrentQuestStep();
      }

      ObjectiveAssetDefinition def = CurrentlyAvailableObjective;
      if (def != null && def.UpdateOnEvent == eventType)
      {
        UpdateObjectiveIsMet( eventData );
      }

    }

    public void OnLevelLoaded()
    {
      // With no stored id, the witch is spawned from the spawner's premade id and saved globally,
      // so a later load can fetch it by the persisted id.
      if (mWitchDescriptionId == Guid.Empty)
      {
        mWitchDescription = WitchSpawner.SpawnDescription( WitchSpawner.GetPremadeId() );

        mWitchDescription.DefaultThumbnail = WitchThumbnail;
        Services.CharacterManager.SaveCharacterDescriptionInGlobalData( mWitchDescription );

        // store the registered character description so we can get it again post save
        mWitchDescriptionId = mWitchDescription.GuidId;
        mCurrentQuestStep = QuestStep.NotStarted;

        mDialog = IntroductionSpeech;
      }
      else
      {
        mWitchDescription = GlobalGameData.Instance.CharactersData.GetCharacterDescription( mWitchDescriptionId );

        mWitchDescription.DefaultThumbnail = WitchThumbnail;

        // Restoring sets mDialog for the saved step and, for GatheringItems, resumes objective
        // tracking, but shows no dialog.
        StartCurrentQuestStep( true );
      }

      // A description flagged DEAD overrides any restored step and leaves no speech.
      if (mWitchDescription.SimpleDescription.HasFlag( SimpleCharacterDescription.CharacterFlags.DEAD ))
      {
        mCurrentQuestStep = QuestStep.Dead;

        mDialog = null;
      }
    }

    private void OnDestroy()
    {
      // Removes the listener and quest objective added by StartTrackingObjective together with the
      // hut.
      if (mObjectiveStartTime > 0)
      {
        mObjectiveStartTime = -1;
        StopTrackingCurrentObjective();
      }
    }

    #endregion //EventHandlerOverrides

    #region CharacterDialogInterfaceOverrides

    public bool OnOptionButtonClicked( CharacterSpeechDialog dialog, ButtonOptionType option )
    {
      // Closing leaves the step and mDialog unchanged, so talking again offers the same speech.
      if (option == ButtonOptionType.CLOSE)
      {
        // 'maybe later' just gets sent immediately to SCC
        return true;
      }

      if (mDialog != null)
      {
        // ACCEPT counts as success; any other option that is not close counts as failure.
        OnDialogComplete( option == ButtonOptionType.ACCEPT );
      }

      return true;
    }

    public void SetupDialog( CharacterSpeechDialog dialog )
    {
      if (mDialog != null)
      {
        mDialog.SetupDialog( mWitchDescription, dialog );
      }
    }

    #endregion //CharacterDialogInterfaceOverrides

    #region QuestStepFlow

    private void StartCurrentQuestStep()
    {
      StartCurrentQuestStep( false );
    }

    /// <summary>
    /// fromRestore only restarts tracking for GatheringItems and suppresses the dialog. Failed has
    /// no case, so the ObjectiveTimedOut speech set by OnTimeOut stays.
    /// </summary>
    private void StartCurrentQuestStep( bool fromRestore )
    {
      switch (mCurrentQuestStep)
      {
        case QuestStep.NotStarted:
          {
            mDialog = IntroductionSpeech;
            break;
          }

        case QuestStep.Introduced:
          {
            mDialog = TalkAboutSelfSpeech;
            break;
          }

        case QuestStep.OfferObjective:
          {
            mDialog = ObjectiveRequestSpeech;
            break;
          }

        // Outside a restore this keeps mDialog, which OnSuccess may have set to ObjectiveComplete
        // before this delayed call.
        case QuestStep.GatheringItems:
          {
            if (fromRestore)
            {
              if (mObjectiveStartTime < 0)
              {
                mObjectiveStartTime = Services.DateTime.GameTicksElapsed;
              }

              StartTrackingObjective();

              mDialog = WaitingForObjectiveComplete;
            }

            break;
          }

        case QuestStep.Complete:
          {
            mDialog = GiveReward;
            break;
          }

        case QuestStep.Rejected:
          {
            mDialog = ObjectiveItemsWithheld;
            break;
          }

        case QuestStep.Killed:
          {
            mDialog = Killed;
            break;
          }


        case QuestStep.WaitingForNextObjective:
          {
            // Keeps the AfterRewardGiven speech set by OnDialogComplete; only a restore, where
            // mDialog starts null, needs it filled in.
            if (mDialog == null)
            {
              mDialog = AfterRewardGiven;
            }

            break;
          }
      }

      if (mDialog != null && fromRestore == false)
      {
        Services.UI.DialogManager.ShowCharacterSpeechDialog( this );
      }
    }

    private void StopTrackingCurrentObjective()
    {
      ObjectiveAssetDefinition def = CurrentlyAvailableObjective;
      if (def != null)
      {
        Services.EventsManager.RemoveListener( def.UpdateOnEvent, gameObject.GetInstanceID() );
        Services.Objectives.RemoveQuestObjective( this );
      }
    }

    private void StartTrackingObjective()
    {
      ObjectiveAssetDefinition def = CurrentlyAvailableObjective;
      if (def != null && def.UpdateOnEvent != GlobalEventType.kUnknown)
      {
        // With ListenToEventOnCharacterOnly the listener is registered with this object's instance
        // id, otherwise with 0.
        CharacterSpecificObjective charDef = def as CharacterSpecificObjective;
        int characterOnly = charDef != null && charDef.ListenToEventOnCharacterOnly ? gameObject.GetInstanceID() : 0;
        Services.EventsManager.AddListener( def.UpdateOnEvent, gameObject, characterOnly );
      }

      // The quest objective is added even when the objective has no UpdateOnEvent to listen for.
      Services.Objectives.AddQuestObjective( this );
    }

    private void UpdateObjectiveIsMet( BaseEventData eventData )
    {
      ObjectiveAssetDefinition def = CurrentlyAvailableObjective;

      if (def == null)
      {
        return;
      }

      if (def.IsMet( gameObject, eventData ))
      {
        OnSuccess();
      }
      else
      {
        // While the objective is not yet met, a delayed kCharacterObjectiveUpdated is raised for
        // this object.
        Services.EventsManager.TriggerDelayedEvent( GlobalEventType.kCharacterObjectiveUpdated, gameObject.GetInstanceID() );
      }
    }

    /// <summary>
    /// Advances the step after a speech closes, with success meaning the accept choice. Rejected,
    /// Killed and Dead have no case: they clear mDialog and keep the step, so CanTalkToMember turns
    /// false. Example: accepting the request in OfferObjective records the tick, starts tracking
    /// and moves to GatheringItems without starting another speech.
    /// </summary>
    private void OnDialogComplete( bool success )
    {
      QuestStep nextStep = mCurrentQuestStep;
      QuestStep holdStep = nextStep;
      bool startImmediately = false;

      switch (mCurrentQuestStep)
      {
        case QuestStep.NotStarted:
          {
            if (success)
            {
              nextStep = QuestStep.Introduced;
              startImmediately = true;
            }

            break;
          }

        case QuestStep.Introduced:
          {
            // Declining the talk still moves on to the request, but it waits until the witch is
            // talked to again.
            nextStep = QuestStep.OfferObjective;

            if (success)
            {
              startImmediately = true;
            }

            break;
          }

        case QuestStep.OfferObjective:
          {
            if (success)
            {
              mDialog = WaitingForObjectiveComplete;
              nextStep = QuestStep.GatheringItems;

              if (mObjectiveStartTime < 0)
              {
                mObjectiveStartTime = Services.DateTime.GameTicksElapsed;
              }

              StartTrackingObjective();
            }

            break;
          }

        case QuestStep.GatheringItems:
          {
            // if they don't have to the items, this gets passed false
            if (mDialog != WaitingForObjectiveComplete)
            {
              if (success)
              {
                // !!! this probably should get removed from the tracker earlier - when the objective is complete,
                // the tracker updates when the widget opens - it is removed here instead because we can't guarantee the
                // widget will open yet... so it may not disappear otherwise
                InventoryCountObjective def = CollectionObjective as InventoryCountObjective;
                if (def != null)
                {
                  // A failed removal turns the outcome into Rejected, so no reward follows without
                  // the items.
                  if (Services.InventoryManager.RemoveCanonical( def.Catalog, def.Count ) == false)
                  {
                    // shouldn't ever happen - they must have the items to progress the objective
                    success = false;
                  }
                }
              }

              // we should be tracking this any more because it is either completed or failed
              if (mObjectiveStartTime > 0)
              {
                mObjectiveStartTime = -1;
                StopTrackingCurrentObjective();
              }

              // record result and send into next diaolog
              nextStep = (success ? QuestStep.Complete : QuestStep.Rejected);
              startImmediately = true;
            }

            break;
          }

        case QuestStep.Complete:
          {
            // this has to happen after we show the dialog, otherwise both dialogs
            // (the the Waiting dialog and the Thanks dialog) will be visible- we wait for 
            // them to show one TIMEBETWEENDIALOGS and then change
            // it to AfterRewardGiven, so the Waiting dialog should get closed
            Services.InventoryManager.AddItem( RewardCatalog, RewardCount );

            mDialog = AfterRewardGiven;
            // No delayed start here: AfterRewardGiven is shown the next time the witch is talked
            // to.
            nextStep = QuestStep.WaitingForNextObjective;

            break;
          }

        case QuestStep.WaitingForNextObjective:
          {
            mDialog = AfterRewardGiven;
            break;
          }

        case QuestStep.Failed:
          {
            // nothing happens after fail here, so reset the quest state
            nextStep = QuestStep.NotStarted;
            break;
          }

        default:
          {
            // since we don't come through here on startup we don't need to initalize mDialog
            mDialog = null;
            return;
          }
      }

      mCurrentQuestStep = nextStep;

      if (startImmediately)
      {
        // Only steps that set startImmediately chain straight into the next speech after
        // TimeBetweenDialogs; the others wait for OnTalkToMember.
        StartCoroutine( CoroutineUtils.InvokeInRealtime( StartCurrentQuestStep, TimeBetweenDialogs ) );
      }
    }

    #endregion //QuestStepFlow

    #region PlayMakerImplementations

    public override bool TryStartStatic( out GameObject go )
    {
      // !!! this should never pass true thanks to OnLevelLoaded
      go = null;
      return false;
    }

    public override bool CanTalkToMember( GameObject member )
    {
      return mDialog != null;
    }

    public override void OnTalkToMember( GameObject member )
    {
      StartCurrentQuestStep();
    }


    /// <summary>
    /// Returns the accept tick, or -1 when no objective is tracked.
    /// </summary>
    public long GetAcceptTime()
    {
      return mObjectiveStartTime;
    }

    /// <summary>
    /// Ends the objective as Failed and shows ObjectiveTimedOut after a 0.5 realtime delay; closing
    /// that speech resets the quest to NotStarted.
    /// </summary>
    public void OnTimeOut()
    {
      mDialog = ObjectiveTimedOut;

      mCurrentQuestStep = QuestStep.Failed;

      if (mObjectiveStartTime > 0)
      {
        mObjectiveStartTime = -1;
        StopTrackingCurrentObjective();
      }

      StartCoroutine( CoroutineUtils.InvokeInRealtime( StartCurrentQuestStep, 0.5f ) );
    }

    /// <summary>
    /// Leaves the step at GatheringItems and shows ObjectiveComplete after a 2 realtime delay, so
    /// closing it reaches the settling branch of OnDialogComplete.
    /// </summary>
    public void OnSuccess()
    {
      mDialog = ObjectiveComplete;

      StartCoroutine( CoroutineUtils.InvokeInRealtime( StartCurrentQuestStep, 2f ) );
    }
    #endregion //PlayMakerImplementation
  }
}
