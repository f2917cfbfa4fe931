/*
 * Holds the player's options: on/off flags, mouse button indices and rebindable hotkeys, all
 * stored in PlayerPrefs. Init must run first, because it loads the flags, starts the DeltaDNA
 * consent check and builds the hotkey map. GetKeyCode and its GetKey, GetKeyDown and GetKeyUp
 * wrappers all read that map, so they find nothing if Init has not run. Flag setters write
 * PlayerPrefs without flushing, while UpdateHotKey writes each new binding and flushes at once.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using UnityEngine.Localization;
using DeltaDNA;

namespace Assets.Scripts.Service
{
    [DisallowMultipleComponent]
    public class OptionsManager : MonoBehaviour
    {
        public const string kCheatsEnabled = "CheatsEnabled";
        public const string kAnalyticsEnabled = "AnalyticsEnabled";
        public const string kUseAmPm = "UseAmPm";
        public const string kUseCameraScreenEdgePan = "CameraScreenEdgePan";
        public const string kShowIntroCutscene = "PlayIntroCutscene";
        /// <summary>
        /// Each hotkey's binding is stored under this prefix plus the HotKeyType name, for example
        /// "Hotkey_" followed by the enum value's name.
        /// </summary>
        private const string kHotKeyPrefix = "Hotkey_";

        [Serializable]
        public class HotKeyTuning
        {
            public HotKeyType HotKey;
            public LocalizedString DisplayName;
            public KeyCode Default;
            /// <summary>
            /// This is the binding in effect. Init fills it from PlayerPrefs or from Default, and
            /// UpdateHotKey changes it.
            /// </summary>
            public KeyCode Current { get; set; }
            public HotKeyRestriction Restriction;
        }
        
        public HotKeyTuning[] AvailableHotKeys;
        /// <summary>
        /// These are Unity mouse button indices (0 left, 1 right, 2 middle). Select and rotate both
        /// default to 0, and zoom and pan share 2.
        /// </summary>
        public int MouseButtonSelect;
        public int MouseButtonInteract = 1;
        public int MouseButtonRotate;
        public int MouseButtonZoom = 2;
        public int MouseButtonPan = 2;
        public bool CheatsEnabled {get; private set;}
        public bool UseCameraScreenEdgePan;
        public bool AnalyticsEnabled { get; private set; }
        public bool ShowIntroCutscene = true;
        /// <summary>
        /// Init fills this from AvailableHotKeys. If two entries share a HotKeyType, the later one
        /// wins.
        /// </summary>
        Dictionary<HotKeyType, HotKeyTuning> mHotKeyMap = new Dictionary<HotKeyType, HotKeyTuning>();



        public void Init()
        {
            // Defaults when no value is stored: cheats off, analytics on, edge pan off, intro
            // cutscene on.
            CheatsEnabled = PlayerPrefs.GetInt(kCheatsEnabled, 0) >= 1;
            AnalyticsEnabled = PlayerPrefs.GetInt(kAnalyticsEnabled, 1) >= 1;
            UseCameraScreenEdgePan = PlayerPrefs.GetInt(kUseCameraScreenEdgePan, 0) >= 1;
            ShowIntroCutscene = PlayerPrefs.GetInt(kShowIntroCutscene, 1) > 0;

            StartDeltaDNA();

            foreach (HotKeyTuning entry in AvailableHotKeys)
            {
                mHotKeyMap[entry.HotKey] = entry;
                // A stored 0, which is KeyCode.None, counts as unset. So a key saved as None reads
                // back as its Default.
                int hotKeyVal = PlayerPrefs.GetInt(kHotKeyPrefix + entry.HotKey.ToString(), 0);
                //if = 0 then user has not set any value, so use default
                entry.Current = hotKeyVal != 0 ? (KeyCode)hotKeyVal : entry.Default;
            }
        }

        /// <summary>
        /// Writes only the four flags and flushes to disk. Hotkeys are not written here because
        /// UpdateHotKey saves them one at a time.
        /// </summary>
        public void SaveAllPrefs()
        {
            PlayerPrefs.SetInt(kCheatsEnabled, CheatsEnabled ? 1: 0);
            PlayerPrefs.SetInt(kAnalyticsEnabled, AnalyticsEnabled ? 1 : 0);
            PlayerPrefs.SetInt(kUseCameraScreenEdgePan, UseCameraScreenEdgePan ? 1 : 0);
            PlayerPrefs.SetInt(kShowIntroCutscene, ShowIntroCutscene ? 1 : 0);
            PlayerPrefs.Save();
        }

        /// <summary>
        /// Updates the PlayerPrefs value but does not call Save. It reaches disk on a later Save,
        /// such as SaveAllPrefs.
        /// </summary>
        public void SetCheatsEnabled(bool isEnabled)
        {
            CheatsEnabled = isEnabled;
            PlayerPrefs.SetInt(kCheatsEnabled, CheatsEnabled ? 1 : 0);
        }

        public void SetAnalyticsEnabled(bool isEnabled)
        {
            AnalyticsEnabled = isEnabled;
            PlayerPrefs.SetInt(kAnalyticsEnabled, AnalyticsEnabled ? 1 : 0);
        }

        public void StartDeltaDNA()
        {
            // We will always need to check for consent
            DDNA.Instance.IsPiplConsentRequired(OnConsentRequired); ;
        }

        /// <summary>
        /// Runs as the callback of IsPiplConsentRequired. When consent is required, both flags are
        /// passed as false, so consent is recorded as not given. Otherwise both are true.
        /// </summary>
        public void OnConsentRequired(bool isRequired)
        {
            bool parentalConsent = false;
            bool hasParentalContact = false;

            if (isRequired)
            {
                Debug.Log("Consent required");

                /** 
                 * Default values are provided, but your app should
                 * show some dialogues to ask the user for permission.
                 */
                DDNA.Instance.SetPiplConsent(parentalConsent, hasParentalContact);
            }
            else
            {
                Debug.Log("No consent needed. ");

                /**
                 * Consent not required (for the moment) but consent
                 * tracking should be switch on.
                 */
                DDNA.Instance.SetPiplConsent(true, true);
            }

            // The SDK is started here, after SetPiplConsent, so it always starts with a consent
            // state already set.
            DDNA.Instance.StartSDK();
        }

        /// <summary>
        /// Returns 0, which is KeyCode.None, for a hotkey missing from the map, for example when
        /// Init has not run. Unity's key queries then report no press.
        /// </summary>
        public KeyCode GetKeyCode(HotKeyType key) 
        {
            if (!mHotKeyMap.ContainsKey(key))
            {
                Debug.LogError("Hotkey " + key + " does not have tuning in optionsManager");
                return 0;
            }
            return mHotKeyMap[key].Current;
        }

        public bool GetKey(HotKeyType hotkey)
        {
            return UnityEngine.Input.GetKey(GetKeyCode(hotkey));
        }

        public bool GetKeyDown(HotKeyType hotkey)
        {
            return UnityEngine.Input.GetKeyDown(GetKeyCode(hotkey));
        }

        public bool GetKeyUp(HotKeyType hotkey)
        {
            return UnityEngine.Input.GetKeyUp(GetKeyCode(hotkey));
        }

        /// <summary>
        /// Throws KeyNotFoundException if the hotkey has no tuning in the map. The binding is saved
        /// and flushed at once.
        /// </summary>
        public void UpdateHotKey(HotKeyType hotkey, KeyCode keyCode)
        {
            mHotKeyMap[hotkey].Current = keyCode;
            PlayerPrefs.SetInt(kHotKeyPrefix + hotkey, (int) keyCode);
            PlayerPrefs.Save();
        }

        /// <summary>
        /// Uses the indexer, so an unknown hotkey throws instead of returning null.
        /// </summary>
        public HotKeyTuning GetHotKeyTuning(HotKeyType hotkey) 
        {
            return mHotKeyMap[hotkey];
        }
    }
}
