/*
 * A speech dialog that shows a character's name, portrait and line together with option buttons,
 * handing its content and button handling to an IController. A controller is attached with
 * SetController and must be present before Show, which asks it to fill the dialog, activates it,
 * and registers it with the blocking container and the Esc stack. Button clicks go to the
 * controller, which decides whether the dialog closes. Close and controller replacement send the
 * controller a CLOSE option, and the buttons are then reset to their saved defaults.
 */
using Assets.Scripts.Service;
using Assets.Scripts.UI.Widgets;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.UI;

namespace Assets.Scripts.UI.Widgets.Dialog
{
    public class CharacterSpeechDialog : MonoBehaviour, IDialog, IEscStackElement
    {
        //UI references
        public TextMeshProUGUI CharacterNameText;
        public TextMeshProUGUI SpeechText;
        public Image Thumbnail;
        public ButtonOptionPair[] OptionButtons;

        private IController mController;
        private bool mIsUIBlocking;

        public DialogManager.Layer Layer => DialogManager.Layer.Exclusive;

        [Serializable]
        public class Tuning
        {
            public LocalizedString Speech;

            public LocalizedString AcceptText;
            public LocalizedString CancelText;

            // This should get set by the controller driving the dialog,
            // used when interacting with CharacterSpeechDialog script
            [Tooltip("Has to be used by controller, not used by SetupDialog at the moment")]
            public bool IsUIBlocking;

            /// <summary>
            /// Fills the dialog for a given speaker. A button's label is only replaced when its
            /// localized string is non-empty, and IsUIBlocking is not read here.
            /// </summary>
            public void SetupDialog(Components.CharacterDescriptionComponent speaker, CharacterSpeechDialog dialog)
            {
                dialog.CharacterNameText.text = speaker.FullName;

                // The generated portrait is used when thumbnails exist; otherwise the speaker's
                // default sprite is used.
                dialog.Thumbnail.sprite = speaker.AreThumbnailsGenerated()
                    ? speaker.GetThumbnail(ThumbnailService.ThumbnailType.Portrait)
                    : speaker.DefaultThumbnail;

                dialog.SpeechText.text = Localization.LocalizeString(Speech, speaker);

                if (!AcceptText.IsEmpty)
                {
                    dialog.SetButtonText(ButtonOptionType.ACCEPT, Localization.LocalizeString(AcceptText, speaker));
                }

                if (!CancelText.IsEmpty)
                {
                    dialog.SetButtonText(ButtonOptionType.CANCEL, Localization.LocalizeString(CancelText, speaker));
                }
            }
        }

        // Set up this way in case we want more options in the future in broader context.
        // Right now the controllers for this dialog just use ACCEPT, CANCEL and CLOSE
        public interface IController
        {
            void SetupDialog(CharacterSpeechDialog dialog);
            bool IsUIBlocking { get; }
            // Return true if the button cause a close
            bool OnOptionButtonClicked(CharacterSpeechDialog dialog, ButtonOptionType option);
        }

        private void Awake()
        {
            // Hook up our buttons.
            for (int i = 0; i < OptionButtons.Length; ++i)
            {
                ButtonOptionPair option = OptionButtons[i];
                option.SaveDefaultText();
                // option is declared inside the loop, so each listener captures its own pair
                // rather than the last one.
                option.LinkedButton.onClick.AddListener(() => OnOptionButtonClicked(option.Option));

                option.LinkedButton.gameObject.SetActive(option.DefaultEnabled);
            }
        }

        public void OnOptionButtonClicked(ButtonOptionType option)
        {
            if (mController != null && mController.OnOptionButtonClicked(this, option))
            {
                // The controller is cleared before Close so it does not also receive a CLOSE call
                // for a click it already handled.
                mController = null;
                Close();
            }
        }

        public void SetController(IController controller)
        {
            if (mController != null && controller != null)
            {
                Debug.LogError(
                    "Attempting to set new controller on character speech dialog when old controller is still attached. This should never happening.");
                // The outgoing controller is told the dialog closed, and the buttons are reset,
                // before the new controller takes over. Passing null simply detaches the old
                // controller without this notice.
                mController.OnOptionButtonClicked(this, ButtonOptionType.CLOSE);
                mController = null;
                ResetValues();
            }

            mController = controller;
        }

        public void SetUIBlocking(bool isUIBlocking)
        {
            mIsUIBlocking = isUIBlocking;
        }

        private void ResetValues()
        {
            for (int i = 0; i < OptionButtons.Length; ++i)
            {
                OptionButtons[i].Reset();
            }

            EscCloseable = true;
        }

        public void Close()
        {
            //Clear any set but unclicked "Click to close event", called if player presses esc
            if (mController != null)
            {
                mController.OnOptionButtonClicked(this, ButtonOptionType.CLOSE);
                mController = null;
            }

            gameObject.SetActive(false);

            ResetValues();

            // Removal uses the current mIsUIBlocking, so changing it between Show and Close
            // changes whether this removal happens.
            if (Services.UI != null && mIsUIBlocking)
            {
                Services.UI.BlockingContainer.RemoveDialog(this);
            }

            UIService.RemoveFromEscStack(this);
        }
        
        public void SetButtonText(ButtonOptionType desiredOption, string optionText)
        {
            for (int i = 0; i < OptionButtons.Length; ++i)
            {
                ButtonOptionPair option = OptionButtons[i];
                // Only the first pair with the requested option is changed, and its button is
                // shown even if it starts disabled by default.
                if (option.Option == desiredOption)
                {
                    option.LinkedButton.gameObject.SetActive(true);
                    option.ButtonText.text = optionText;
                    return;
                }
            }
        }

        public bool EscCloseable { get; set; } = true;

        public bool OnEsc()
        {
            // Returning false leaves the dialog open when Esc closing has been turned off;
            // ResetValues turns it back on at every close.
            if (EscCloseable)
            {
                Close();
                return true;
            }
            return false;
        }

        public void Show()
        {
            // A controller must be attached first, since Show calls it without a null check to
            // fill the dialog before it becomes visible.
            mController.SetupDialog(this);
            gameObject.SetActive(true);

            if (Services.UI != null && mIsUIBlocking)
            {
                Services.UI.BlockingContainer.AddDialog(this);
            }

            UIService.PushEscStack(this);
        }
    }
}
