using Assets.Scripts.Components.Tuning;
using Assets.Scripts.Service;
using Assets.Scripts.UI.Helpers;
using Assets.Scripts.UI.Widgets.Dialog;
using TMPro;
using UnityEngine.Localization;

#if UNITY_EDITOR
using UnityEditor;
#endif
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.UI.Widgets
{
    public class EscapeMenu : MonoBehaviour, IEscStackElement
    {
        public Button ResumeButton;
        public Button SaveAsButton;
        public Button LoadSaveButton;
        public SelectItemDialog SelectSaveDialog;
        public Button SettingsButton;
        public Button QuitButton;
        public Button RestartLevelButton;
        public Button ReturnToLevelSelect;
        public Button ReturnToMainMenu;
        public AsyncSceneLoader SceneLoader;
        public LocalizedString SaveComplete;

        private bool mHasHadOneSave;

        private void Awake()
        {
            SaveAsButton.onClick.AddListener(OnCreateNewSaveGame);
            ResumeButton.onClick.AddListener(OnResume);
            QuitButton.onClick.AddListener(OnQuit);

            if (ReturnToLevelSelect != null)
            {
                ReturnToLevelSelect.onClick.AddListener(OnReturnToLevelSelect);
            }

            if (RestartLevelButton != null)
            {
                RestartLevelButton.onClick.AddListener(OnRestartLevel);
            }

            ReturnToMainMenu.onClick.AddListener(OnReturnToMainMenu);
            SettingsButton.onClick.AddListener(OnShowSettingsMenu);
        }

        private void OnEnable()
        {
            if (Services.DateTime != null)
            {
                Services.DateTime.IncGameplayPauseRequest();
            }

            if (SaveAsButton != null)
            {
                SaveAsButton.GetComponentInChildren<LocalizedUIText>().SetToLocalizedText(null);
            }

            mHasHadOneSave = false;
        }

        private bool CanSave()
        {
            if (GlobalGameData.Instance.SaveInProgress)
            {
                return false;
            }

            if (Services.Persistence != null &&
                Services.Persistence.IsSavingDisabled())
            {
                return false;
            }

            return true;
        }

        private void Update()
        {
            var canSave = CanSave();

            SaveAsButton.interactable = canSave && !mHasHadOneSave;
            ResumeButton.interactable = !GlobalGameData.Instance.SaveInProgress;
            QuitButton.interactable = !GlobalGameData.Instance.SaveInProgress;
            LoadSaveButton.interactable = GlobalGameData.Instance.HasAnySaveFiles();
            if (ReturnToLevelSelect != null)
            {
                ReturnToLevelSelect.interactable = CanReturnToLevelSelect();
            }

            if (RestartLevelButton != null)
            {
                var canRestartLevel = !GlobalGameData.Instance.SaveInProgress &&
                                      !Services.Objectives.CalculateAreAllObjectivesCompleted() &&
                                      string.Equals(GlobalGameData.Instance.CurrentSaveMetaData.RestartLevelName, Services.Persistence.LevelName);
                RestartLevelButton.interactable = canRestartLevel;
            }
        }

        private bool CanReturnToLevelSelect()
        {
            if (GlobalGameData.Instance.SaveInProgress)
            {
                return false;
            }

            if (GlobalGameData.Instance.CurrentSaveMetaData.Mode == GameMode.Sandbox)
            {
                return false;
            }

            if (!Services.Objectives.CalculateAreAllObjectivesCompleted())
            {
                return false;
            }

            return true;
        }

        public void ShowMenu()
        {
            gameObject.SetActive(true);
            if (Services.UI != null)
            {
                Services.UI.BlockingContainer.AddDialog(this);
                UIService.PushEscStack(this);
            }
            else
            {
                // For testing
                transform.parent.gameObject.SetActive(true);
            }
        }

        public void ToggleMenu()
        {
            if (!isActiveAndEnabled)
            {
                ShowMenu();
            }
            else
            {
                OnResume();
            }
        }

        private void OnDisable()
        {
            if (Services.DateTime != null)
                Services.DateTime.DecGameplayPauseRequest();
        }
        
        public void OnOverrideSaveGame()
        {
            GlobalGameData.Instance.SaveCallbacks += OnSaveComplete;
            GlobalGameData.Instance.OverrideCurrentSave();
        }

        public void OnCreateNewSaveGame()
        {
            GlobalGameData.Instance.SaveCallbacks += OnSaveComplete;
            GlobalGameData.Instance.SaveAsNewFile();
        }

        public void OnResume()
        {
            gameObject.SetActive(false);
            if (Services.UI != null)
            {
                UIService.RemoveFromEscStack(this);
                Services.UI.BlockingContainer.RemoveDialog(this);
            }
            else
            {
                transform.parent.gameObject.SetActive(false);
            }
        }

        public void OnQuit()
        {
            Services.ShutDown();
#if UNITY_EDITOR
            EditorApplication.isPlaying = false;
#else
            Application.Quit();
#endif
        }

        public void OnReturnToLevelSelect()
        {
            GlobalGameData.Instance.SaveCallbacks += ReturnToLevelSelectPostSave;
            // so we don't automatically load back into this level with no objective done after or if it's not complete
            GlobalGameData.Instance.CurrentSaveMetaData.RestartLevelName = null;
            GlobalGameData.Instance.UpdateScratch(false, true);
        }

        void OnSaveComplete(bool isSuccess)
        {
            if (isSuccess)
            {
                mHasHadOneSave = true;
                SaveAsButton.GetComponentInChildren<TextMeshProUGUI>().text = Localization.LocalizeString(SaveComplete);
            }

            GlobalGameData.Instance.SaveCallbacks -= OnSaveComplete;
        }

        void ReturnToLevelSelectPostSave(bool isSuccess)
        {
            GlobalGameData.Instance.SaveCallbacks -= ReturnToLevelSelectPostSave;

            if (isSuccess)
            {
                // in this case the level override has to be empty so it doesn't auto go to the new level on return
                GlobalGameData.Instance.CurrentSaveMetaData.CurrentlyActiveLevelName = string.Empty;
                
                SceneLoader.LoadSceneAsync("LevelSelect", true);
            }
            else
            {
                Services.UI.SetUIVisible(true);
                Services.UI.ShowConfirmDialog(GlobalGameData.Tuning.CreateFailedToSaveDialogController(null), true);
            }
        }
        public void OnRestartLevel()
        {
            Services.Analytics.SendEvent(AnalyticsService.Event.kLevelAbandoned, null);
            SaveAndRestartLevel();
        }

        public void RestartLevelFromGameOver()
        {
            SaveAndRestartLevel();
        }

        private void SaveAndRestartLevel()
        {
            if (!GlobalGameData.Instance.PreRestartCurrentLevel())
            {
                return;
            }

            if (!GlobalGameData.Instance.PostRestartCurrentLevel())
            {
                return;
            }

            GlobalGameData.Instance.SaveCallbacks += ReturnToLevelSelectPostSave;
            Services.ShutDown();
            GlobalGameData.Instance.UpdateScratch(false, false);
        }

        public void OnReturnToMainMenu()
        {
            SceneLoader.LoadSceneAsync("TitleScreen", true);
        }

        public void OnShowSettingsMenu()
        {
        }

        public bool OnEsc()
        {
            OnResume();
            return true;
        }
    }
}
