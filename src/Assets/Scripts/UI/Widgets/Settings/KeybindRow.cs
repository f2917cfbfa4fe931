using System.Collections;
using Assets.Scripts;
using Assets.Scripts.Service;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Color = UnityEngine.Color;

namespace Assets.Scripts.UI.Widgets.Settings
{
    public class KeybindRow : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        public delegate void Remap(KeybindRow keybindRow);
        
        public TextMeshProUGUI KeyNameLabel;
        public TextMeshProUGUI ButtonText;
        public Button RebindButton;
        public bool AllowMouseButtons = true;
        public Color ButtonToggleColor = new Color(0.75f, 0.75f, 0.75f, 1f);
        public static event Remap sKeyRemap;

        private Color mOriginalButtonColor;
        private KeyCode mKeyCode;
        private Image mButtonImage;
        private bool mCanReassignKey;
        private bool mIsMouseHovering;
        private HotKeyType mHotKey;
        private bool mModified;

        public HotKeyType HotKey => mHotKey;

        public bool IsModified => mModified;

        private void OnGUI()
        {
            Event e = Event.current;
            
            if (e.isKey && e.keyCode != KeyCode.None && mCanReassignKey)
            {
                UpdateKeyCode(e.keyCode);
                ToggleReassignButton(false);
            }
            // Special case necessary for shift because the default GUI treats it seperately from LeftShift and RightShift.
            else if (e.shift && mCanReassignKey)
            {
                // Check which of the shift buttons pressed.
                KeyCode newKey = Input.GetKey(KeyCode.LeftShift) ? KeyCode.LeftShift : KeyCode.RightShift;
                
                UpdateKeyCode(newKey);
                ToggleReassignButton(false);
            }
            else if (e.isMouse 
                     && mCanReassignKey 
                     && mIsMouseHovering
                     && AllowMouseButtons)
            {
                StartCoroutine(Wait());

                // GUI mouse codes are 0-6 where Unity mouse codes are 323 -> 329.
                //  therefore we need to add 323 to the keycode to get the unity mouse code.
                KeyCode newKey = KeyCode.Mouse0 + e.button;
                
                UpdateKeyCode(newKey);
                ToggleReassignButton(false);
            }
            else if (e.isMouse
                     && !mIsMouseHovering)
            {
                ToggleReassignButton(false);
            }
        }

        public void OnPointerEnter(PointerEventData data)
        {
            mIsMouseHovering = true;
        }

        public void OnPointerExit(PointerEventData data)
        {
            mIsMouseHovering = false;
        }

        private void Awake()
        {
            mButtonImage = RebindButton.GetComponent<Image>();
            mOriginalButtonColor = mButtonImage.color;

            // assign the rebind button to set this row to modify it's hot key
            RebindButton.onClick.AddListener(() => 
                                             { 
                                                 ToggleReassignButton(true);
                                             });
        }

        private void Start()
        {
        }

        public void DisplayForHotKey(HotKeyType hotKey)
        {
            OptionsManager.HotKeyTuning tuning = GlobalGameData.Options.GetHotKeyTuning(hotKey);

            mHotKey = tuning.HotKey;
            KeyNameLabel.text = Localization.LocalizeString(tuning.DisplayName);
            mKeyCode = tuning.Current;
            ButtonText.text = mKeyCode.ToString();
        }

        /// <summary>
        /// Need to make sure we subscribe to the Static remap event
        /// </summary>
        private void OnEnable()
        {
            sKeyRemap += PreventDoubleAssign;
            mModified = false;
        }

        /// <summary>
        /// Need to make sure we unsubscribe to the Static remap event
        /// </summary>
        private void OnDisable()
        {
            sKeyRemap -= PreventDoubleAssign;
        }

        public void ToggleReassignButton(bool toggle)
        {
            mCanReassignKey = toggle;

            if (toggle)
            {
                //click + /hover highlight colors
                mButtonImage.color = ButtonToggleColor;

                // notify the rest of the keybind rows that we have been updated
                sKeyRemap?.Invoke(this);
            }
            else
            {
                mButtonImage.color = mOriginalButtonColor;
            }
        }

        private void PreventDoubleAssign(KeybindRow kb)
        {
            if (kb != this)
            {
                mCanReassignKey = false;
                mButtonImage.color = mOriginalButtonColor;
            }
        }

        private void UpdateKeyCode(KeyCode newKeyCode)
        {
            mKeyCode = newKeyCode;
            ButtonText.text = mKeyCode.ToString();
            mModified = true;
        }

        public void ApplyKeyCodeChanges()
        {
            if (mModified)
            {
                GlobalGameData.Options.UpdateHotKey(mHotKey, mKeyCode);
            }
        }

        IEnumerator Wait()
        {
            RebindButton.onClick.RemoveAllListeners();
            
            // make sure we release the mouse button
            yield return new WaitUntil(() => Input.GetMouseButton(0) == false );
            
            RebindButton.onClick.AddListener(() => 
                                             { 
                                                 ToggleReassignButton(true);
                                             });
        }
    }
}
