/*
 * Runs a tutorial as an ordered array of steps: each step is set up on entry, polled every frame
 * through CanAdvance, and torn down before the next one begins. Nothing advances until the
 * post-level-load event arrives. That event either starts step 0 or, when the finished flag in
 * PlayerPrefs is set and ForceTutorial is off, goes to SkipToLastPart. Start must run before the
 * event, since it registers the listener and presets mCurrentStep to the last index for that
 * check. The skip path marks the tutorial finished, waits for any save in progress, then returns
 * to level select.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using Assets.Scripts.UI.Widgets;
using Localization = UnityEngine.Localization;
using UnityEngine.UI;
using Assets.Scripts.UI.Widgets.Dialog;
using Assets.Scripts.Components;
using Assets.Scripts.LevelInitialization;
using Cinemachine;
using Assets.Scripts.Service;
using Assets.Scripts.Service.Events;
using Assets.Scripts.Components.Relationships;
using Assets.Scripts.Interactions.AssetDefinitions;
using Assets.Scripts.Components.Catalog;

namespace Assets.Scripts.UI.Tutorial
{
    public class TutorialManager : MonoBehaviour, IGlobalEventHandler
    {
        /// <summary>
        /// Key shared by ResetTutorial, AdvanceStep and SkipToLastPart; any nonzero value counts as
        /// finished.
        /// </summary>
        public const string kPlayerPrefFinishedTutorialKey = "FinishedTutorial";

        public bool ForceTutorial = false;

        public TutorialDialog Dialog;
        public Canvas TutorialCanvas;
        public FocusWidget FocusPrefab;

        public string TutorialName = "mainTutorial";

        //Public for inspector
        public TutorialStep[] Steps;

        public FocusWidget Focus { get; private set; }
        public GameObject SpeedUpTooltip;
        /// <summary>
        /// -1 means not started and Steps.Length means past the end; Update polls neither.
        /// </summary>
        private int mCurrentStep = -1;

        public CinemachineVirtualCamera MainCameraClone;

        private bool mStarted;

        //Characters
        public CharacterSpawnPoint Character1Spawner;
        public CharacterSpawnPoint Character2Spawner;
        public CharacterSpawnPoint Character3Spawner;
        public CharacterSpawnPoint OptionalSpawner;

        public GameObject Character1 { get; private set; }
        public GameObject Character2 { get; private set; }
        public GameObject Villager1 { get; private set; }

        public long OptionalVillagerId;

        [ContextMenu("Reset Tutorial")]
        public void ResetTutorialMenuItem()
        {
            ResetTutorial();
        }

        public static void ResetTutorial()
        {
            PlayerPrefs.DeleteKey(kPlayerPrefFinishedTutorialKey);
            PlayerPrefs.Save();
        }

        private void AdvanceStep()
        {
            //Don't log the first one, it means level start, a second logs a complete level start
            if(mCurrentStep > 0)
            {
                Services.Analytics.SendEvent(AnalyticsService.Event.kLevelObjectiveComplete, "Step" + mCurrentStep.ToString());
            } 

            // Moving past the last step sets the finished flag and sets up nothing more; with 5
            // steps, leaving step 4 makes this 5.
            mCurrentStep++;
            if (mCurrentStep >= Steps.Length)
            {
                PlayerPrefs.SetInt(kPlayerPrefFinishedTutorialKey, 1);
                return;
            }

            Services.Analytics.SendEvent(AnalyticsService.Event.kLevelObjectiveStart, "Step" + mCurrentStep.ToString());

            Steps[mCurrentStep].SetUp(this);
        }

        private void Awake()
        {
            Dialog.gameObject.SetActive(false);
        }

        private void Start()
        {
            Services.Persistence.RequestDisableSave();
            Services.Town.TrackNewAbilities = false;
            Services.UI.SetHeadlinesVisible(false);
            Focus = Instantiate(FocusPrefab, Services.UI.CanvasTransform);
            // Putting Focus at the BlockingContainer's sibling index shifts the container one
            // place later, so Focus draws just behind it.
            int templeSiblingIndex = Services.UI.BlockingContainer.transform.GetSiblingIndex();
            Focus.transform.SetSiblingIndex(templeSiblingIndex);
            Focus.ClearFocus();
            Services.EventsManager.AddListener(GlobalEventType.kPostLevelLoadComplete, gameObject);
            
            if (PlayerPrefs.GetInt(kPlayerPrefFinishedTutorialKey, 0) != 0
                && !ForceTutorial)
            {
                //Skip the tutorial. Go to the end
                mCurrentStep = Steps.Length - 1;
                Services.UI.SceneLoader.IncLoadingScreenRequests();
            }
        }

        private void Update()
        {
            // mStarted is set only in OnEvent, so steps are not polled before the level has
            // finished loading.
            if(!mStarted)
                return;

            if (mCurrentStep < 0 || mCurrentStep >= Steps.Length)
                return;

            // At most one step advances per frame, and TearDown runs before AdvanceStep so the old
            // step cleans up before the next SetUp.
            if (Steps[mCurrentStep].CanAdvance(this))
            {
                Steps[mCurrentStep].TearDown(this);
                AdvanceStep();
            }
        }

        public void EnsureCharactersSpawned()
        {
            if (Character1 == null)
            {
                Character1 = Character1Spawner.SpawnAndDestroySelf();
            }
            if (Character2 == null)
            {
                Character2 = Character2Spawner.SpawnAndDestroySelf();

                // The three large positive relationship changes happen only when Character2 is
                // newly spawned, so repeated calls do not stack them.
                for (int i = 0; i < 3; i++)
                {
                    RelationshipComponent.UpdateRelationship(Character1, Character2, RelationshipTuning.RelChangeType.PositiveLarge, null);
                }
            }
        }

        public void EnsureVillagersSpawned()
        {
            if (Villager1 == null)
            {
                Villager1 = Character3Spawner.SpawnAndDestroySelf();
            }
        }

        public void TeleportIfNecessary(GameObject character, Vector3 pos)
        {
            // Only characters more than 3 units away are moved; one 2.5 units away stays put, one
            // 4 units away is queued for teleport.
            if (Vector3.Distance(character.transform.position, pos) > 3)
            {
                TeleportHere.QueueTeleport(character, pos);
            }
        }

        public void OnEvent(GlobalEventType eventType, BaseEventData eventData)
        {
            // When Start preset mCurrentStep to the last index, the load event ends the tutorial
            // here; otherwise mCurrentStep is -1 and AdvanceStep moves to step 0.
            if(eventType == GlobalEventType.kPostLevelLoadComplete
                && mCurrentStep == Steps.Length - 1)
            {
                SkipToLastPart();
                return;
            }

            TutorialCanvas.gameObject.SetActive(true);
            AdvanceStep();
            mStarted = true;
        }

        private Coroutine mReturnToLevelSelect;
        private IEnumerator SaveAndReturnToLevelSelect()
        {
            // Realtime wait, so it still elapses when timeScale is zero; after it, the loop checks
            // once per frame until no save is in progress.
            yield return new WaitForSecondsRealtime(1f);
            while (GlobalGameData.Instance.SaveInProgress)
            {
                yield return null;
            }
            // Cleared before leaving so the guard in SkipToLastPart reflects that the coroutine
            // has ended.
            mReturnToLevelSelect = null;
            Services.UI.EscMenu.OnReturnToLevelSelect();
        }

        public void SkipToLastPart()
        {
            if (mReturnToLevelSelect != null)
                return;// Already in the process of leaving

            // If the tutorial has already run past its end, nothing is torn down or spawned; only
            // the abandon event, the flag and the return still run.
            if (mCurrentStep < Steps.Length)
            {
                //Tear down the current step so the game state is consistent
                Steps[mCurrentStep].TearDown(this);
                // Set to Steps.Length so Update stops polling any step.
                mCurrentStep = Steps.Length;
                //Ensure characters exist, if we don't some expectations will be broken
                EnsureCharactersSpawned();
                EnsureVillagersSpawned();
                // The optional spawner is used only when OptionalVillagerId is 0.
                if (OptionalVillagerId == 0)
                {
                    OptionalSpawner.SpawnAndDestroySelf();
                }
            }
            // Sent on every skip, including the one triggered by an already set finished flag.
            Services.Analytics.SendEvent(AnalyticsService.Event.kLevelAbandoned, null);
            PlayerPrefs.SetInt(kPlayerPrefFinishedTutorialKey, 1);
            //Wait for save to complete, then return to level select
            mReturnToLevelSelect = StartCoroutine(SaveAndReturnToLevelSelect());
        }
    }
}
