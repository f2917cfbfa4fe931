/*
 * Runs the level-select screen. Awake registers every child LevelButton by scene name and makes
 * sure a global game data instance exists. Start prepares the dialogs and details panel, then
 * reads the current save. A save with an active level skips the map: sandbox saves load a scene
 * directly, choosing a random sandbox level if needed, and normal saves resume through the details
 * panel. Otherwise each button is positioned and its availability and tooltip are refreshed, and
 * the all-complete message appears when every non-debug level is done.
 */
using Assets.Scripts.Components.Tuning;
using Assets.Scripts.LevelInitialization;
using Assets.Scripts.Service;
using Assets.Scripts.Service.Persistence;
using Assets.Scripts.UI.Helpers;
using Assets.Scripts.UI.Widgets.Dialog;
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Localization;

namespace Assets.Scripts.UI.Widgets.LevelSelect
{
    public class LevelSelectScreen : UIBehaviour
    {
        public Canvas UICanvas;
        public LevelDetailsPanel LevelDetails;

        [SerializeField]
        private GlobalGameData m_GlobalGameDataPrefab;

        public LocalizedString NeedsPrereqs;


        /// <summary>
        /// This token in MessageText is replaced by one of the two feedback links in
        /// UpdateAllLevels.
        /// </summary>
        public string FeedbackFormLinkReplace = "{feedback_form_link}";
        public string FeedbackFormLinkA = "";
        public string FeedbackFormLinkB = "";
        public string WishlistURL = "https://store.steampowered.com/app/YOUR_STEAM_APP_ID/Catizens/";

        /// <summary>
        /// Keyed by each button's scene name, which is the same name save metadata uses. Two
        /// buttons with one scene name make Dictionary.Add throw in Awake.
        /// </summary>
        private Dictionary<string, LevelButton> mLevels = new Dictionary<string, LevelButton>();
        public GameObject BounceArrow;
        /// <summary>
        /// Holds the button currently carrying the bounce arrow; it is cleared when that button is
        /// selected.
        /// </summary>
        private LevelButton mBounceArrowParent;

        [Header("Message Panel")]
        public GameObject AllLevelsCompleteMessage;
        public TextMeshProUGUI MessageText;

        [Header("Dialogs")]
        public BlockingDialogContainer BlockingContainer;

        public ConfirmDialog ConfirmDialogPrefab;
        /// <summary>
        /// A single dialog instance that ShowConfirmDialog reuses.
        /// </summary>
        private ConfirmDialog mConfirmDialog;

        [Header("Sandbox Mode")]
        public List<string> SandboxLevels;

        protected override void Awake()
        {
            base.Awake();
            BounceArrow.SetActive(false);

            // When no instance exists yet, one is created from the prefab so later reads of
            // Instance find it. Outside the editor this case is also logged as an error.
            if (GlobalGameData.Instance == null)
            {
                if (!Application.isEditor)
                {
                    Debug.LogError("GlobalGameData did not exist while running not in editor mode! This is dangerous!");
                }
                Instantiate(m_GlobalGameDataPrefab);
            }

            LevelButton[] levels = GetComponentsInChildren<LevelButton>();
            foreach (LevelButton level in levels)
            {
                level.SetOwner(this);
                mLevels.Add(level.LevelDef.SceneNameToLoad, level);
            }

            // Scaled time resumes at normal speed here; button animations use unscaled time in any
            // case.
            Time.timeScale = 1;
        }

        protected override void Start()
        {
            base.Start();
            LevelDetails.SetOwner(this);

            // The container is set up before the confirm dialog is created inside it.
            BlockingContainer.OnInitFromUIService();

            mConfirmDialog = Instantiate(ConfirmDialogPrefab, BlockingContainer.transform);
            mConfirmDialog.Close();

            // A null texture restores the default cursor.
            Cursor.SetCursor(null, Vector2.zero, CursorMode.Auto);

            // The details panel starts hidden; UpdateAllLevels may reopen it to resume a level.
            OnDetailsPanelClosed();
            UpdateAllLevels();
        }

        private void UpdateAllLevels()
        {
            SaveFileMetaData saveFile = null;
            if (GlobalGameData.Instance != null)
            {
                saveFile = GlobalGameData.Instance.CurrentSaveMetaData;
                string activeLevel = saveFile.CurrentlyActiveLevelName;
                // In sandbox mode, the saved level loads if it appears in SandboxLevels or among
                // the map buttons. Otherwise a random sandbox level is started with every
                // character and recorded in the save before loading. Returning here skips the map
                // refresh.
                if (saveFile.Mode == GameMode.Sandbox)
                {
                    if (!string.IsNullOrEmpty(activeLevel))
                    {
                        if (SandboxLevels.Contains(activeLevel) || mLevels.ContainsKey(activeLevel))
                        {
                            LevelDetails.SceneLoader.LoadSceneAsync(activeLevel);
                            return;
                        }
                        else
                        {
                            Debug.LogError("Could not find level to load. Save file set to sandbox mode with level " + activeLevel);
                        }
                    }
                    activeLevel = SandboxLevels[UnityEngine.Random.Range(0, SandboxLevels.Count)];
                    GlobalGameData.Instance.OnFirstStartLevel(GlobalGameData.Instance.CharactersData.GetAllCharacterGuids(), activeLevel);
                    saveFile.CurrentlyActiveLevelName = activeLevel;

                    LevelDetails.SceneLoader.LoadSceneAsync(activeLevel);
                    return;
                }

                // In normal mode, a known active level resumes through the details panel without
                // refreshing any buttons.
                if (!string.IsNullOrEmpty(activeLevel) && mLevels.ContainsKey(activeLevel))
                {
                    LevelDetails.ShowDetailsForLevel(mLevels[activeLevel]);
                    LevelDetails.StartOrResumeLevel();
                    return;
                }
                else
                {
                    // Metadata entries with no matching button are ignored.
                    foreach (LevelMetaData metaData in saveFile.LevelMetaData)
                    {
                        LevelButton button;
                        if (mLevels.TryGetValue(metaData.LevelName, out button))
                        {
                            button.SetMetaData(metaData);
                        }
                    }
                }
            }

            bool isAllDone = true;
            foreach (LevelButton button in mLevels.Values)
            {
                button.UpdateRenderPosition();
                button.UpdateAvailability(saveFile);
                button.UpdateTooltip(saveFile, Localization.LocalizeString(NeedsPrereqs));
                // Debug levels never hold back the all-complete message.
                if (!button.LevelDef.IsDebug && !button.IsComplete)
                {
                    isAllDone = false;
                }
            }

            string message;

            message = MessageText.text;
            // A build version ending in "A" selects link A; any other version selects link B.
            bool useA = Application.version.EndsWith("A");
            
            message = message.Replace(FeedbackFormLinkReplace, useA ? FeedbackFormLinkA : FeedbackFormLinkB);
            MessageText.text = message;
            AllLevelsCompleteMessage.SetActive(isAllDone);
        }

        /// <summary>
        /// Selecting the button that carries the bounce arrow hides the arrow. A null selection is
        /// ignored.
        /// </summary>
        public void OnLevelSelected(LevelButton level)
        {
            if (level != null)
            {
                if (mBounceArrowParent == level)
                {
                    mBounceArrowParent = null;
                    BounceArrow.SetActive(false);
                }
                LevelDetails.ShowDetailsForLevel(level);
                LevelDetails.gameObject.SetActive(true);
            }
        }

        public void OnDetailsPanelClosed()
        {
            LevelDetails.gameObject.SetActive(false);
        }


        /// <summary>
        /// An open dialog is closed first so the new controller replaces the old one. The dialog is
        /// then re-parented under the blocking container and set to block UI before it is shown.
        /// </summary>
        public void ShowConfirmDialog(ConfirmDialog.IController controller)
        {
            if (mConfirmDialog.isActiveAndEnabled)
            {
                mConfirmDialog.Close();
            }

            mConfirmDialog.SetController(controller);
            mConfirmDialog.transform.SetParent(BlockingContainer.transform);

            mConfirmDialog.SetUIBlocking(true);
            mConfirmDialog.Show();
        }

        /// <summary>
        /// Debug levels never receive the arrow. Only one arrow exists, so a new request moves it
        /// from any previous button, placing it 30 units above the new button's anchor in local
        /// space.
        /// </summary>
        public void DisplayBounceArrow(LevelButton levelRequester)
        {
            if (levelRequester.LevelDef.IsDebug)
            {
                return;
            }

            mBounceArrowParent = levelRequester;
            BounceArrow.transform.SetParent(mBounceArrowParent.transform, false);
            var rect = ((RectTransform)BounceArrow.transform);
            rect.anchoredPosition = new Vector2(0, 30);
            BounceArrow.SetActive(true);
        }

        /// <summary>
        /// Canvas resizes re-run positioning so buttons stay over their markers. This is skipped in
        /// edit mode and while the screen is inactive.
        /// </summary>
        protected override void OnRectTransformDimensionsChange()
        {
            base.OnRectTransformDimensionsChange();
            if (Application.isPlaying && gameObject.activeInHierarchy)
            {
                foreach (LevelButton level in mLevels.Values)
                {
                    level.UpdateRenderPosition();
                }
            }
        }

        /// <summary>
        /// Opens WishlistURL with the platform's default URL handler.
        /// </summary>
        public void ShowWishlistBrowser()
        {
            Application.OpenURL(WishlistURL);
        }
    }
}
