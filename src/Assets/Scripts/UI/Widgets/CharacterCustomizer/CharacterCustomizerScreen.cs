using Assets.Scripts.Service;
using Assets.Scripts.Service.Events;
using Assets.Scripts.UI.Widgets.Dialog;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Assets.Scripts.UI.Widgets.CharacterCustomizer
{
    public class CharacterCustomizerScreen : MonoBehaviour, IGlobalEventHandler
    {
        public GameObject LoadingScreen;

        /// <summary>
        /// Shown in Awake so the screen is covered before the first frame; OnEvent hides it once a
        /// playable character is added.
        /// </summary>
        void Awake()
        {
            LoadingScreen.SetActive(true);
        }

        void Start()
        {
            Services.EventsManager.AddListener(GlobalEventType.kPlayerControllableCharacterAdded, gameObject);

            Services.UI.SetUIVisible(false);
            Services.UI.SetHeadlinesVisible(false);
            Services.UI.UserInteractionState = UIService.UserInteractionStateType.AllowSelectionsOnly;
            Services.UI.CameraMovementScript.SetLock(true);

            // Cache save info for custom character
            GlobalGameData.Instance.GetAllSaveFiles(true);
            
            // Can't upload or load saves until at Main Menu, so start blocking from the beginning
            Services.UI.IsUserInteractionLocked = true;
        }

        /// <summary>
        /// Save the game and load the tutorial game
        /// </summary>
        public void SaveAndGoToTutorial()
        {
            Services.Analytics.SendEvent(AnalyticsService.Event.kLevelObjectivesCompleted, null);

            LoadingScreen.SetActive(true);

            // Subscribe before starting the save so a save that completes inside UpdateScratch
            // still reaches the callback.
            GlobalGameData.Instance.SaveCallbacks += GoToTutorialPostSave;
            GlobalGameData.Instance.UpdateScratch(true, true);
        }

        /// <summary>
        /// Callback function after save complete, changes scene through level changer
        /// </summary>
        /// <param name="isSuccess"></param>
        private void GoToTutorialPostSave(bool isSuccess)
        {
            // Unsubscribe first so each save attempt is handled once; the retry subscribes again,
            // and a leftover subscription would run this twice.
            GlobalGameData.Instance.SaveCallbacks -= GoToTutorialPostSave;

            if (isSuccess)
            {
                Services.UI.SceneLoader.LoadSceneAsync("Tutorial", true);
            }
            else
            {
                // Restores the UI hidden in Start before the failure dialog is shown.
                Services.UI.SetUIVisible(true);
                
                Services.UI.ShowConfirmDialog(GlobalGameData.Tuning.CreateFailedToSaveDialogController(OnGoToTutorialFail), true);
            }
        }

        /// <summary>
        /// Retries the save whether or not the dialog was accepted.
        /// </summary>
        private void OnGoToTutorialFail (GameObject user, bool isAccepted)
        {
            GlobalGameData.Instance.SaveCallbacks += GoToTutorialPostSave;
            GlobalGameData.Instance.UpdateScratch(true, true);
        }

        /// <summary>
        /// Return to the main menu without saving
        /// </summary>
        public void OnReturnToMainMenu()
        {
            Services.Analytics.SendEvent(AnalyticsService.Event.kLevelAbandoned, null);
            LoadingScreen.SetActive(true);
            Services.UI.EscMenu.OnReturnToMainMenu();
        }

        /// <summary>
        /// Only kPlayerControllableCharacterAdded is registered, so any event received means the
        /// character is ready.
        /// </summary>
        public void OnEvent(GlobalEventType eventType, BaseEventData eventData)
        {
            LoadingScreen.SetActive(false);
        }
    }
}
