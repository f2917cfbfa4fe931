/*
 * Builds the keybind settings list from the options' available hot keys, with one row per hot key
 * and category labels between groups. Reopening the options screen reloads every row from the
 * current options. Closing with acceptance saves only the rows the player changed. HasEdits
 * reports whether any row holds an unsaved change.
 */
using System.Collections.Generic;
using Assets.Scripts;
using UnityEngine;
using UnityEngine.Localization;
using TMPro;
using Assets.Scripts.Service;

namespace Assets.Scripts.UI.Widgets.Settings
{
    public class KeybindSettingsWidget : SettingsPage
    {
        public KeybindRow RowPrefab;
        public TextMeshProUGUI CategoryLabelPrefab;
        public GameObject SpacerPrefab;
        public Transform ContentParent;
        public LocalizedString CategoryKeyboardCamera;
        public LocalizedString CategoryMouseCamera;
        public LocalizedString CategoryGameplay;
        public LocalizedString CategoryBuildMenu;
        /// <summary>
        /// Filled once in Start and reused on every later open and close, so rows are never
        /// recreated.
        /// </summary>
        private List<KeybindRow> mRows = new List<KeybindRow>();

        private void Start()
        {
            // spawn the hotkey rows from the data in global game data
            TextMeshProUGUI categoryText;
            // The first category label always goes at the top, before any row.
            categoryText = Instantiate(CategoryLabelPrefab, ContentParent);
            categoryText.text = Localization.LocalizeString(CategoryKeyboardCamera);
            foreach (OptionsManager.HotKeyTuning tuning in GlobalGameData.Options.AvailableHotKeys)
            {
                HotKeyType hotKey = tuning.HotKey;
                // A label is inserted just before each of these three hot keys, so correct
                // grouping depends on the order of AvailableHotKeys.
                if (hotKey == HotKeyType.Mouse_CameraPan)
                {
                    categoryText = Instantiate(CategoryLabelPrefab, ContentParent);
                    categoryText.text = Localization.LocalizeString(CategoryMouseCamera);
                }
                else if (hotKey == HotKeyType.Mouse_GameplaySelect)
                {
                    categoryText = Instantiate(CategoryLabelPrefab, ContentParent);
                    categoryText.text = Localization.LocalizeString(CategoryGameplay);
                }
                else if (hotKey == HotKeyType.BuildRotateLeft)
                {
                    categoryText = Instantiate(CategoryLabelPrefab, ContentParent);
                    categoryText.text = Localization.LocalizeString(CategoryBuildMenu);
                }

                KeybindRow row = Instantiate(RowPrefab, ContentParent);
                row.DisplayForHotKey(hotKey);
                mRows.Add(row);
            }
        }

        public override void OnOptionsScreenOpen()
        {
            foreach (KeybindRow row in mRows)
            {
                // Discards unsaved key text by reloading the stored binding. The row's modified
                // flag is cleared only when the row is enabled, not here.
                row.DisplayForHotKey(row.HotKey);
            }
        }

        public override void OnScreenClose(bool accepted)
        {
            if (accepted)
            {
                // pass to each controller owned by this screen to update global game data
                foreach (KeybindRow kbr in mRows)
                {
                    // Each row writes to the options only if it was changed. On a cancelled close
                    // nothing is written.
                    kbr.ApplyKeyCodeChanges();
                }
            }
        }

        public override bool HasEdits()
        {
            // if we have any rows that have been modified, we should say we have edits
            foreach (KeybindRow kbr in mRows)
            {
                // Returns on the first changed row. With no rows the result is false.
                if (kbr.IsModified)
                {
                    return true;
                }
            }

            return false;
        }
    }
}
