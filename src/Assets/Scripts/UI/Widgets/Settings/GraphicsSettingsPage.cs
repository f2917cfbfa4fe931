/*
 * Fills the graphics options page from the current quality level, screen size and fullscreen
 * state, reports when the player's choices differ from them, and applies them when the screen
 * closes with acceptance. OnOptionsScreenOpen must run first: it builds mResolutions and records
 * mCurrentResolutionIndex, which HasEdits compares against and OnScreenClose indexes into. The
 * recommended quality and the device info come from the AutoQuality script through static fields
 * that SetAutoQualityVariables refreshes on each open.
 */
using System.Collections.Generic;
using Assets.Scripts;
using Assets.Scripts.Service;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.UI;
using TMPro;

namespace Assets.Scripts.UI.Widgets.Settings
{
    public class GraphicsSettingsPage : SettingsPage
    {
        /// <summary>
        /// Raw auto-detected quality level; it is clamped to the range of localized levels before
        /// use.
        /// </summary>
        public static int sAutoQualitySetting = 0;
        public static string sDeviceInfo = string.Empty;
        public LocalizedString[] LocalizedQualityLevels;
        public Dropdown QualityDropdown;
        public Dropdown ScreenResDropDown;
        public Toggle WindowedModeToggle;
        public TextMeshProUGUI DeviceInfoText;
        public TextMeshProUGUI RecommendedQualityText;
        public LocalizedString RecommendedText;
        public TextMeshProUGUI DefaultResText;
        public LocalizedString DefaultText;

        private int mCurrentResolutionIndex;
        private List<Resolution> mResolutions;

        /// <summary>
        /// Copies the auto-detected quality level and the device rating's debug text into the
        /// static fields.
        /// </summary>
        public static void SetAutoQualityVariables(AutoQuality autoQuality)
        {
            sAutoQualitySetting = autoQuality.getSetting();
            sDeviceInfo = autoQuality.GetComponent<eageramoeba.DeviceRating.DeviceRating>().GetDebugInfo();
        }
        
        public override void OnOptionsScreenOpen()
        {
            SetAutoQualityVariables(GlobalGameData.Instance.AutoQualityScript);
            List<Dropdown.OptionData> data = new List<Dropdown.OptionData>();
            for (int i = 0; i < LocalizedQualityLevels.Length; i++)
            {
                data.Add(new Dropdown.OptionData(Localization.LocalizeString(LocalizedQualityLevels[i])));
            }
            QualityDropdown.options = data;
            // Dropdown entries follow the order of the quality levels, so the dropdown index is
            // the quality level.
            QualityDropdown.value = QualitySettings.GetQualityLevel();

            // Keeps the index in range: with 4 levels, a setting of 6 gives index 3 and a setting
            // of -1 gives 0.
            int recommendQualityIndex = Mathf.Clamp(sAutoQualitySetting, 0, LocalizedQualityLevels.Length-1);
            RecommendedQualityText.text =
                Localization.LocalizeString(RecommendedText, Localization.LocalizeString((LocalizedQualityLevels[recommendQualityIndex])));

            // handle some resolution things
            DefaultResText.text = Localization.LocalizeString(DefaultText, Screen.width.ToString() + "x" + Screen.height.ToString());

            // Kept as a list so a 1920x1080 entry can be appended; option i of the dropdown always
            // matches mResolutions[i].
            mResolutions = new List<Resolution>(Screen.resolutions);
            int height = Screen.height;
            int width = Screen.width;
            List<Dropdown.OptionData> resData = new List<Dropdown.OptionData>();
            mCurrentResolutionIndex = 0;
            bool is108020ResInList = false;
            for (int i = 0; i < mResolutions.Count; i++)
            {
                Resolution resolution = mResolutions[i];
                resData.Add(new Dropdown.OptionData(resolution.ToString()));
                // There is no break, so if several entries share the current size (for example at
                // different refresh rates) the last one wins; with no match the index stays 0.
                if (resolution.height == height && resolution.width == width)
                {
                    mCurrentResolutionIndex = i;
                }

                if (resolution.height == 1080 && resolution.width == 1920)
                {
                    is108020ResInList = true;
                }
            }

            // Makes sure 1920x1080 is always offered; it is appended at the end so the earlier
            // indices stay the same.
            if (!is108020ResInList)
            {
                // add in a new option
                Resolution fullHD = default(Resolution);
                fullHD.height = 1080;
                fullHD.width = 1920;
                resData.Add(new Dropdown.OptionData(fullHD.ToString()));
                mResolutions.Add(fullHD);
                if (height == 1080 && width == 1920)
                {
                    // For example, with 5 listed resolutions the added entry is index 5, and it
                    // becomes current when the screen is 1920x1080.
                    mCurrentResolutionIndex = mResolutions.Count - 1;
                }
            }

            // set the resolution drop down
            ScreenResDropDown.options = resData;
            ScreenResDropDown.value = mCurrentResolutionIndex;

            // window mode
            WindowedModeToggle.isOn = !Screen.fullScreen;

            // Display Device info
            DeviceInfoText.text = sDeviceInfo + "\n" + width.ToString() + "x" + height.ToString();
        }

        public override bool HasEdits()
        {
            // if quality settings does not match, then return true
            if (QualityDropdown.value != QualitySettings.GetQualityLevel())
            {
                return true;
            }

            // compare the current settings to the ones on screen
            bool isWindowed = !Screen.fullScreen;
            // Only indices are compared, so picking another entry of the same size still counts as
            // an edit.
            if (ScreenResDropDown.value != mCurrentResolutionIndex
                || WindowedModeToggle.isOn != isWindowed)
            {
                return true;
            }

            return false;
        }

        public override void OnScreenClose(bool accepted)
        {
            // Apply the changes
            if (accepted)
            {
                // Quality Setting
                AutoQuality.writeQuality(QualityDropdown.value);
                // Stored through AutoQuality and also applied immediately.
                QualitySettings.SetQualityLevel(QualityDropdown.value);

                // Resolution
                Resolution res = mResolutions[ScreenResDropDown.value];
                // The dropdown index maps straight into mResolutions; fullscreen is the inverse of
                // the windowed toggle.
                Screen.SetResolution(res.width, res.height, !WindowedModeToggle.isOn);
            }
        }
    }
}
