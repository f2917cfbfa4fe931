/*
 * Runs a peace-negotiation scenario as a persisted step machine keyed on mScenarioQuestIndex.
 * SetEnvoy starts at SentToTown, and an accepted intro dialog leads to Negotiating, where the UI
 * switches to character select with this class as controller. A negotiation result passed to
 * OnDialogComplete moves the step to GatheringItems or Failed. GatheringItems gives the envoy an
 * objective and listens for its events, which lead to Complete (faction reaction applied) or
 * Failed. mDialog is shared state that picks which speech dialog SetupDialog fills and whether
 * button clicks advance the step. OnLevelLoaded replays the current step with fromRestore set,
 * which re-registers listeners without showing dialogs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Assets.Scripts.Components.Abilities;
using Assets.Scripts.Components.Abilities.AssetDefinitions;
using Assets.Scripts.Components.Combat;
using Assets.Scripts.Components.Scenarios;
using Assets.Scripts.Components.Tuning;
using Assets.Scripts.HelperClasses;
using Assets.Scripts.Interactions;
using Assets.Scripts.Service;
using Assets.Scripts.Service.Events;
using static Assets.Scripts.Service.FactionManager;
using Assets.Scripts.Service.Objectives;
using Assets.Scripts.Service.Objectives.Definitions;
using Assets.Scripts.Service.Persistence;
using Assets.Scripts.UI.StateMachine;
using Assets.Scripts.UI.Widgets.Dialog;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Localization;

namespace Assets.Scripts.Components.Scenarios {
  [DisallowMultipleComponent]
  public class PeaceScenarioController : MonoBehaviour, IPersistable, IGlobalEventHandler, ILevelLoadedListener,
    CharacterSpeechDialog.IController, InCharacterSelectState.ICardSelectController {
    public ConfirmDialog.Tuning IntroductionConfirmDialog;
    public CharacterSpeechDialog.Tuning IntroductionDialog;
    public LocalizedString SelectNegotiatorInstructionDesc;
    public InteractionAssetDefinition NegotiateInteraction;
    public CharacterSpeechDialog.Tuning NegotiationSuccess;
    public CharacterSpeechDialog.Tuning NegotiationFailure;
    public CharacterSpeechDialog.Tuning ObjectiveExplanationDialog;
    public UserlessAbility[] AddedTownAbilities;
    public ObjectiveAssetDefinition Objective;
    public CharacterSpeechDialog.Tuning CompleteDialog;
    public CharacterSpeechDialog.Tuning FailDialog;
    public CharacterSpeechDialog.Tuning KilledDialog;
    [Header("Faction Reward")] public FactionType SuccessFactionA;
    public FactionType SuccessFactionB;
    public FactionReaction SuccessFactionReaction;
    /// <summary>
    /// Null means no active scenario: Start clears it when the envoy object is gone, and
    /// OnLevelLoaded restores only when it is set.
    /// </summary>
    [PersistedField] GameObjectRef mEnvoyRef = null;
    /// <summary>
    /// Persisted separately so SetupDialog can look up the envoy's description without the
    /// GameObject reference.
    /// </summary>
    [PersistedField] Guid mEnvoyGuid = Guid.Empty;
    /// <summary>
    /// Not persisted; null means no speech dialog is pending, which also makes
    /// OnOptionButtonClicked ignore non-close buttons.
    /// </summary>
    CharacterSpeechDialog.Tuning mDialog = null;
    /// <summary>
    /// Guards the GatheringItems step so the objective is assigned to the envoy only once,
    /// including across restores.
    /// </summary>
    [PersistedField] bool mAddedObjective = false;

    /// <summary>
    /// Persisted step; the enum order matters because OnEvent treats any value below Complete as
    /// still in progress.
    /// </summary>
    [PersistedField] QuestStep mScenarioQuestIndex = QuestStep.NotStarted;

    public bool IsUIBlocking {
      get { return true; }
    }

    /// <summary>
    /// After a load, re-subscribes to the envoy's death event; a dangling reference is dropped so
    /// the scenario is not restored.
    /// </summary>
    void Start() {
      if (mEnvoyRef != null) {
        GameObject envoy = mEnvoyRef.Get();
        if (envoy != null) {
          Services.EventsManager.AddListener(GlobalEventType.kCharacterDied, gameObject, envoy.GetInstanceID());
        } else {
          mEnvoyRef = null;
        }
      }
    }

    /// <summary>
    /// The envoy must carry a CharacterInstanceComponent. This only sets the step; a caller still
    /// has to call StartCurrentQuestStep to show the intro.
    /// </summary>
    public void SetEnvoy(GameObject envoy) {
      mEnvoyRef = new GameObjectRef(envoy);
      mEnvoyGuid = envoy.GetComponent<CharacterInstanceComponent>().Description.GuidId;
      mScenarioQuestIndex = QuestStep.SentToTown;
      Services.EventsManager.AddListener(GlobalEventType.kCharacterDied, gameObject,
                                         envoy.GetInstanceID());
    }

    public bool CanTalkToPeaceNegotiator(GameObject character) {
      QuestStep step = mScenarioQuestIndex;
      if (step == QuestStep.SentToTown || step == QuestStep.Negotiating || step == QuestStep.GatheringItems) {
        return true;
      }

      return false;
    }

    public bool CanNegotiateWith(GameObject catizen) {
      return mScenarioQuestIndex == QuestStep.Negotiating;
    }

    public void StartCurrentQuestStep() {
      StartCurrentQuestStep(false);
    }

    /// <summary>
    /// Requires mEnvoyRef to be set, since it is dereferenced unconditionally. Each case chooses
    /// mDialog, and the shared tail shows it unless restoring.
    /// </summary>
    public void StartCurrentQuestStep(bool fromRestore) {
      LevelAttackScheduler scheduler = GetComponent<LevelAttackScheduler>();
      GameObject envoy = mEnvoyRef.Get();

      switch (mScenarioQuestIndex) {
        case QuestStep.SentToTown:
          if (!fromRestore) {
            // The confirm dialog's accept callback is OnIntroAccepted, which advances to
            // Negotiating; no speech dialog is used here.
            IntroductionConfirmDialog.Show(OnIntroAccepted);
          }

          mDialog = null;
          break;
        case QuestStep.Negotiating:
          if (scheduler != null) {
            // The attack scheduler stays paused while the player picks a negotiator.
            scheduler.SetStatus(LevelEventScheduler.Status.Paused);
          }

          mDialog = null;
          Services.UI.TransitionToState(StateType.IN_CHAR_SELECT);
          ((InCharacterSelectState) Services.UI.GetCurrentState()).SetController(this);
          break;
        case QuestStep.GatheringItems:
          // Entering from Negotiating, mDialog still holds NegotiationSuccess, so that dialog is
          // shown first. Closing it nulls mDialog and re-enters here, which then assigns the
          // objective and shows the explanation.
          if (mDialog == null || fromRestore) {
            mDialog = ObjectiveExplanationDialog;
            if (!mAddedObjective) {
              CharacterObjectivesComponent objectives = envoy.GetComponent<CharacterObjectivesComponent>();
              objectives.SetCurrentObjective(Objective);
              objectives.AcceptCurrentObjective(true);
              mAddedObjective = true;
            }
          }

          // Listeners are registered every time this step starts with the objective assigned,
          // including on restore.
          if (mAddedObjective) {
            Services.EventsManager.AddListener(GlobalEventType.kCharacterObjectiveCompleted, gameObject, envoy.GetInstanceID());
            Services.EventsManager.AddListener(GlobalEventType.kCharacterObjectivesChanged, gameObject, envoy.GetInstanceID());
          }


          break;
        case QuestStep.Complete:
          // Reached from OnEvent once the objective completes; the scheduler ends its scenario and
          // the faction reaction is applied.
          mDialog = CompleteDialog;
          if (scheduler != null) {
            scheduler.SetStatus(LevelEventScheduler.Status.Ended);
            scheduler.ForceEndCurrentScenario();
          }
          Services.Factions.SetFactionReaction(SuccessFactionA, SuccessFactionB, SuccessFactionReaction);
          break;
        case QuestStep.Failed:
          if (scheduler != null) {
            scheduler.SetStatus(LevelEventScheduler.Status.Active);
            scheduler.ForceEndCurrentScenario();
          }

          // Keeps a dialog chosen earlier, such as NegotiationFailure or KilledDialog; otherwise
          // the generic FailDialog is used.
          if (mDialog == null) {
            mDialog = FailDialog;
          }

          break;
      }

      // When restoring, mDialog is set but nothing is shown.
      if (mDialog != null && !fromRestore) {
        Services.UI.DialogManager.ShowCharacterSpeechDialog(this);
      }
    }

    void OnIntroAccepted() {
      OnDialogComplete(true);
    }

    /// <summary>
    /// Computes the next step from the current one. When startStep is set, StartCurrentQuestStep
    /// runs 0.25 seconds later through CoroutineUtils.InvokeInRealtime.
    /// </summary>
    public void OnDialogComplete(bool success) {
      QuestStep step = mScenarioQuestIndex;
      QuestStep nextStep = step;
      bool startStep = false;
      switch (step) {
        case QuestStep.SentToTown:
          if (success) {
            nextStep = QuestStep.Negotiating;
            startStep = true;
          }
          break;
        case QuestStep.Negotiating:
          // The negotiation outcome also chooses the dialog that the next step will show.
          nextStep = success ? QuestStep.GatheringItems : QuestStep.Failed;
          mDialog = success ? NegotiationSuccess : NegotiationFailure;
          startStep = true;
          break;
        case QuestStep.GatheringItems:
          // Runs after the NegotiationSuccess dialog closes: mDialog is cleared so the next start
          // assigns the objective.
          if (!mAddedObjective) {
            mDialog = null;
            startStep = true;
          }
          // Closing the objective explanation fails this test, so the step waits for objective
          // events instead.
          if (mAddedObjective && mDialog != ObjectiveExplanationDialog) {
            nextStep = success ? QuestStep.Complete : QuestStep.Failed;
            startStep = true;
          }
          break;
        case QuestStep.Failed:
          // Without an envoy reference, OnLevelLoaded will not restore this scenario.
          mEnvoyRef = null;
          mScenarioQuestIndex = QuestStep.NotStarted;
          break;
        default:
          mDialog = null;
          break;
      }

      mScenarioQuestIndex = nextStep;
      if (startStep) {
        StartCoroutine(
            CoroutineUtils.InvokeInRealtime(() => StartCurrentQuestStep(), 0.25f)
        );
      }
    }

    /// <summary>
    /// Always reports the click as handled. ACCEPT counts as success and any other non-close option
    /// counts as failure.
    /// </summary>
    public bool OnOptionButtonClicked(CharacterSpeechDialog dialog, ButtonOptionType option) {
      if (option == ButtonOptionType.CLOSE) {
        return true;
      }

      if (mDialog != null) {
        OnDialogComplete(option == ButtonOptionType.ACCEPT);
      }

      return true;
    }

    public void SetupDialog(CharacterSpeechDialog dialog) {
      if (mDialog != null) {
        // The envoy is looked up by its persisted GUID rather than through mEnvoyRef.
        CharacterDescriptionComponent envoyDesc = Services.CharacterManager.GetCharacterDescription(mEnvoyGuid);
        mDialog.SetupDialog(envoyDesc, dialog);
      }
    }

    public string InstructionBodyStr {
      get { return Localization.LocalizeString(SelectNegotiatorInstructionDesc); }
    }

    public bool CanSelect(GameObject target) {
      // Every character may be picked as negotiator.
      return true;
    }

    /**
      * Gets called when we've finalized our choice to move the selected character
      * into the building
      */
    public void OnFinalizeSelect(GameObject target) {

      // The chosen character is the interaction's actor and the envoy its target.
      var interactionData = new InteractionData(target, mEnvoyRef.Get(),
        Interaction.InteractionPriority.USER_DIRECTED);

      // push send to be negotiator interaction on the given char
      NegotiateInteraction.Queue(interactionData, true);
      
      // Let's set the dude as the only catizen on the team
      Services.CharacterManager.SetAsOnlySelectedCharacter(target);
    }

    /**
      * Gets called when we've exited this state and are going back to the previous
      * one
      */
    public void OnExit() {
    }

    public void OnEvent(GlobalEventType eventType, BaseEventData eventData) {
      GameObject envoy = mEnvoyRef != null ? mEnvoyRef.Get() : null;
      switch (eventType) {
        case GlobalEventType.kCharacterObjectiveCompleted:
          // Advances only from GatheringItems. For inventory-count objectives, the counted items
          // are removed from the inventory before the Complete step runs 0.5 seconds later.
          if (mScenarioQuestIndex == QuestStep.GatheringItems) {
            mScenarioQuestIndex = QuestStep.Complete;
            if (Objective is InventoryCountObjective countObjective) {
              Services.InventoryManager.RemoveCanonical(countObjective.Catalog, countObjective.Count);
            }

            StartCoroutine(
                CoroutineUtils.InvokeInRealtime(() => StartCurrentQuestStep(), 0.5f)
            );
          }
          break;
        case GlobalEventType.kCharacterObjectivesChanged:
          // If the envoy's available objective is no longer this scenario's objective, the quest
          // fails. mDialog is cleared so FailDialog is shown.
          if (envoy != null && mScenarioQuestIndex != QuestStep.Complete &&
              envoy.GetComponent<CharacterObjectivesComponent>().CurrentlyAvailableObjective != Objective) {
            mDialog = null;
            mScenarioQuestIndex = QuestStep.Failed;
            StartCoroutine(
                CoroutineUtils.InvokeInRealtime(() => StartCurrentQuestStep(), 0.5f)
            );
          }

          break;
        case GlobalEventType.kCharacterDied:
          GameObject characterDied =
            (eventData as GameObjectEventData).TriggeringGameObject;
          // Applies to any step below Complete. The step restarts immediately, with no delay, to
          // show KilledDialog.
          if (characterDied == envoy && mScenarioQuestIndex < QuestStep.Complete) {
            mDialog = KilledDialog;
            mScenarioQuestIndex = QuestStep.Failed;
            StartCurrentQuestStep();
          }
          break;
      }
    }

    /**
      * Called when we load the level and restore from serialized data
      */
    public void OnLevelLoaded() {
      // Replays the saved step only when an envoy was set.
      if (mEnvoyRef != null) {
        StartCurrentQuestStep(true);
      }
    }

    /**
     * Get the controller for an item, if it has one
     */
    public static PeaceScenarioController GetController(GameObject actor) {
      var scenarioMember = actor.GetComponent<ScenarioMemberComponent>();
      // Returns null when the actor is not a scenario member or has no scheduler. Even past this
      // check, the result is null if the scheduler's object lacks this component.
      if (scenarioMember == null || scenarioMember.ScenarioScheduler == null || scenarioMember.ScenarioScheduler.gameObject == null) return null;
      
      return scenarioMember.ScenarioScheduler.gameObject.GetComponent<PeaceScenarioController>();
    }

    /// <summary>
    /// Negative values are non-active states; only their order relative to Complete is compared.
    /// </summary>
    enum QuestStep {
      Failed = -3,
      Rejected = -2,
      NotStarted = -1,
      SentToTown = 0,
      Negotiating = 1,
      GatheringItems = 2,
      Complete = 3
    }
  }
}
