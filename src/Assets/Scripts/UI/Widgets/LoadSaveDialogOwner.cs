using System;
using Assets.Scripts.Components.Tuning;
using Assets.Scripts.Service;
using Assets.Scripts.Service.Persistence;
using Assets.Scripts.UI.Helpers;
using Assets.Scripts.UI.Widgets.Dialog;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.Localization;

namespace Assets.Scripts.UI.Widgets
{
    /// <summary>
    /// Add this component to the same game object that has a select item dialog on it, and it will serve
    /// as the controller that populate a a select item dialog with items describing each save data file
    /// </summary>
    public class LoadSaveDialogOwner: MonoBehaviour, SelectItemDialog.IController
    {
        [Header("Localization")] 
        public LocalizedString LoadGameDialogTitle;
        public LocalizedString GameTitle;
        public LocalizedString AutoSaveName;
        public LocalizedString LevelPlayTimeDescription;
        public AsyncSceneLoader SceneLoader;

        // Which save should be loaded when the player confirms they want to proceed
        public SaveFileMetaData ChosenSaveToLoad { get; private set; }

        /// <summary>
        /// Null when the game object has no SelectItemDialog, which makes OnEnable and OnDisable do
        /// nothing.
        /// </summary>
        private SelectItemDialog mDialogInstance;

        // Use this for initialization
        private void Awake()
        {
            mDialogInstance = GetComponent<SelectItemDialog>();
        }

        /// <summary>
        /// Called when the game object this component is a part of is made active
        /// </summary>
        public void OnEnable()
        {
            if (mDialogInstance == null)
                return;

            mDialogInstance.SetController(this);
            // Cleared on every enable so a save chosen during an earlier opening is not loaded by
            // mistake.
            ChosenSaveToLoad = null;

            // Finally, show it
            mDialogInstance.Show();
        }

        /// <summary>
        /// Called when the game object this component is a part of is deactivated
        /// </summary>
        public void OnDisable()
        {
            if (mDialogInstance != null)
            {
                mDialogInstance.Close();
            }
        }

        #region SelectItemDialog.IController implementation

        /// <summary>
        /// The user selected the item that was displaying this tag - hold onto which save should be loaded
        /// </summary>
        public void MarkItemAsChosen(SelectItemDialog dialog, object tag)
        {
            // A null tag clears the choice. A tag that is not a SaveFileMetaData throws
            // InvalidCastException, so every item added must carry one.
            ChosenSaveToLoad = (SaveFileMetaData)tag;
        }

        /// <summary>
        /// Populate the supplied dialog with all existing save data
        /// </summary>
        public void PopulateDialog(SelectItemDialog dialog)
        {
            // Copied into a new list so sorting never reorders the source. List.Sort without a
            // comparer needs SaveFileMetaData to be comparable, otherwise it throws
            // InvalidOperationException.
            List<SaveFileMetaData> allSaves = new List<SaveFileMetaData>(GlobalGameData.Instance.GetAllSaveFiles(true));
            allSaves.Sort();
            foreach (SaveFileMetaData saveData in allSaves)
            {
                string title = GetSaveFileTitle(saveData);
                string desc = GetSaveFileDescription(saveData);
                // If the save has a screenshot, show that. Otherwise, it's just an iconless item
                Sprite saveScreenShot = saveData.GetScreenShot();
                if (saveScreenShot != null)
                {
                    dialog.AddItem(saveScreenShot, title, desc, null, saveData);
                }
                else
                {
                    dialog.AddIconlessItem(title, desc, saveData, true);
                }
            }

            // Select the first save, so that it shows up as the selected one
            dialog.SelectFirstInteractableItem();
        }

        public string GetSaveFileTitle(SaveFileMetaData saveData)
        {
            // Precedence is town name, then localized level name, then the user-entered name. A
            // known difficulty then wraps whichever one won.
            string title = saveData.UserEnteredName;
            // First, see if we can get the level we'll be loading (we'll display the info about that level instead of the general save info)
            if (!string.IsNullOrEmpty(saveData.CurrentlyActiveLevelName))
            {
                LevelMetaData levelMetaData = saveData.GetLevelMetaData(saveData.CurrentlyActiveLevelName, false);
                if (levelMetaData != null)
                {
                    if (!string.IsNullOrEmpty(levelMetaData.TownName))
                    {
                        title = levelMetaData.TownName;
                    }
                    else
                    {
                        title = LevelDefinition.GetLocalizedLevelName(levelMetaData.LevelName);
                    }
                }
            }

            // If it's a special save, decorate the name with anything we need to for that category
            if (GameDifficultyDefinition.sAllDefs.TryGetValue(saveData.Difficulty, out GameDifficultyDefinition gameDifficulty))
            {
                title = Localization.LocalizeString(GameTitle, title, Localization.LocalizeString(gameDifficulty.Name));
            }

            return title;
        }

        public string GetSaveFileDescription(SaveFileMetaData saveData)
        {
            // TimeStamp is read as DateTime ticks, and no time zone conversion is applied.
            DateTime time = new DateTime(saveData.TimeStamp);
            StringBuilder descSb = new StringBuilder();
            // "scratch" is the autosave folder. The comparison is ordinal and case-sensitive.
            if (saveData.FolderName.Equals("scratch"))
            {
                descSb.AppendLine("(" + Localization.LocalizeString(AutoSaveName) + ")");
            }
            else
            {
                descSb.AppendLine("(" + saveData.FolderName + ")");
            }

            // In a custom format "/" and ":" become the current culture's separators, so the text
            // differs by culture. The hour is 24-hour with no leading zero.
            descSb.Append(time.ToString("MM/dd/yy H:mm"));

            // show how long we spent on that level, if any
            if (!string.IsNullOrEmpty(saveData.CurrentlyActiveLevelName))
            {
                LevelMetaData levelMetaData = saveData.GetLevelMetaData(saveData.CurrentlyActiveLevelName, false);
                if (levelMetaData != null)
                {
                    descSb.Append(" ");
                    // Mathf.Round rounds halves to even, so 12.5 shows as 12 and 13.5 as 14.
                    descSb.Append(Localization.LocalizeString(LevelPlayTimeDescription, Mathf.Round(levelMetaData.TotalPlayTime)));
                }
            }

            return descSb.ToString();
        }

        /// <summary>
        /// Called when the user presses an option button - deletes the chosen save file, or loads it and
        /// moves on to the level select scene.
        /// </summary>
        public bool OnOptionButtonClicked(SelectItemDialog dialog, SelectItemDialog.Option option)
        {
            if (option == SelectItemDialog.Option.DELETE)
            {
                if (ChosenSaveToLoad != null)
                {
                    GlobalGameData.Instance.DeleteSaveFile(ChosenSaveToLoad.FolderName);
                    dialog.ClearItems();
                    // The list is rebuilt from disk so the deleted save disappears at once.
                    PopulateDialog(dialog);
                }

                // Don't close the dialog after pressing the delete button
                return false;
            }
            else if (option == SelectItemDialog.Option.ACCEPT && ChosenSaveToLoad != null)
            {
                // If they're loading a save not in the backup list, they're doing so from the scratch list, so back it up before
                // loading the new save to overwrite it
                if (GlobalGameData.Instance.GetMatchingSaveFile(ChosenSaveToLoad) == null)
                {
                    GlobalGameData.Instance.BackUpScratchSave();
                }
                
                if (GlobalGameData.Instance.LoadSaveFile(ChosenSaveToLoad.FolderName))
                {
                    // The component's own loader comes first, and the UI service's loader is the
                    // fallback.
                    if (SceneLoader != null)
                    {
                        SceneLoader.LoadSceneAsync("LevelSelect", true);
                    }
                    else if (Services.UI != null)
                    {
                        Services.UI.SceneLoader.LoadSceneAsync("LevelSelect", true);
                    }
                    else
                    {
                        Debug.LogError("Could not load save because there was no useable scene loader");
                    }
                }
            }

            // Close the dialog after loading
            return true;
        }

        /// <summary>
        /// Setup the labels one time for the entire dialog - since this is only for the load game dialog,
        /// we only need to set one text
        /// </summary>
        public void SetupLabels(SelectItemDialog dialog)
        {
            dialog.Title.text = Localization.LocalizeString(LoadGameDialogTitle);
        }

        /// <summary>
        /// Every option is enabled for every save file.
        /// </summary>
        public bool IsOptionEnabledForItem(object tag, SelectItemDialog.Option option)
        {
            return true;
        }

        /// <summary>
        /// Sort changes need no work here, since PopulateDialog always orders saves by their own
        /// comparison.
        /// </summary>
        public void OnSortChanged(SelectItemDialog dialog)
        {
        }

        #endregion
    }
}
