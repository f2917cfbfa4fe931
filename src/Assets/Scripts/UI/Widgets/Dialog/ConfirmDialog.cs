/*
 * Shows a yes/no popup whose title, description and button labels come from an IController, and
 * reports the choice back to that controller at most once per attached controller. The caller sets
 * a controller and then calls Show; a button click, Esc or a direct Close ends the showing. Accept
 * and cancel clicks notify the controller and drop it before calling Close, so Close itself only
 * sends a cancel notification when the dialog is closed any other way. Close also restores each
 * button's saved label and visibility, and leaves the blocking container and the Esc stack.
 */
using Assets.Scripts.Service;
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using TMPro;
using UnityEngine.Localization;

namespace Assets.Scripts.UI.Widgets.Dialog
{
  public class ConfirmDialog : MonoBehaviour, IDialog, IEscStackElement
  {
    public TextMeshProUGUI TitleText;
    public TextMeshProUGUI DescriptionText;
    public ButtonOptionPair[] OptionButtons;
    public int MinButtonWidth = 100;
    /// <summary>
    /// Set in Show from the non-accept button's label: an empty label hides that button and makes
    /// OnEsc refuse to close the dialog.
    /// </summary>
    private bool mHasCancel = true;
    private ConfirmDialog.IController mController;
    private bool mIsUIBlocking;

    public DialogManager.Layer Layer
    {
      get
      {
        return DialogManager.Layer.Popup;
      }
    }

    private void Awake()
    {
      for (int index = 0; index < this.OptionButtons.Length; ++index)
      {
        ButtonOptionPair option = this.OptionButtons[index];
        option.SaveDefaultText();
        // The lambda captures this iteration's own copy of the pair, so each button reports its
        // own option type.
        option.LinkedButton.onClick.AddListener((UnityAction) (() => this.OnOptionButtonClicked(option.Option)));
        option.LinkedButton.gameObject.SetActive(option.DefaultEnabled);
      }
    }

    public void SetController(ConfirmDialog.IController controller)
    {
      // Replacing a live controller closes the dialog first, so the old controller still receives
      // its cancel notification.
      if (this.mController != null && controller != null)
      {
        Debug.LogError((object) "Attempting to set new controller on Confirm dialog when old controller is still attached. Closing first. But this should never happening.");
        this.Close();
      }
      this.mController = controller;
    }

    public void Close()
    {
      if (this.mController != null)
      {
        this.mController.OnOptionButtonClicked(this, false);
        this.mController = (ConfirmDialog.IController) null;
      }
      this.gameObject.SetActive(false);
      // Reset puts back the text saved in Awake, so the next Show passes the original label to the
      // controller as the default.
      for (int index = 0; index < this.OptionButtons.Length; ++index)
        this.OptionButtons[index].Reset();
      // Without a UI service only the visual state is reset; the blocking and Esc-stack
      // bookkeeping is skipped.
      if (!((UnityEngine.Object) Services.UI != (UnityEngine.Object) null))
        return;
      if (this.mIsUIBlocking)
        Services.UI.BlockingContainer.RemoveDialog((IDialog) this);
      UIService.RemoveFromEscStack((IEscStackElement) this);
    }

    public void SetUIBlocking(bool isUIBlocking)
    {
      this.mIsUIBlocking = isUIBlocking;
    }

    public void Show()
    {
      this.TitleText.text = this.mController.GetTitle();
      this.DescriptionText.text = this.mController.GetDescription();
      for (int index = 0; index < this.OptionButtons.Length; ++index)
      {
        ButtonOptionPair optionButton = this.OptionButtons[index];
        if (optionButton.Option == ButtonOptionType.ACCEPT)
        {
          // Controllers receive the current label as the default; Tuning returns it unchanged when
          // its localized string is empty.
          optionButton.ButtonText.text = this.mController.GetAcceptButtonText(optionButton.ButtonText.text);
        }
        else
        {
          optionButton.ButtonText.text = this.mController.GetCancelButtonText(optionButton.ButtonText.text);
          // Any non-accept option counts as cancel; with several such buttons, the last one in the
          // array decides mHasCancel.
          this.mHasCancel = !string.IsNullOrEmpty(optionButton.ButtonText.text);
          optionButton.LinkedButton.gameObject.SetActive(this.mHasCancel);
        }
      }
      this.gameObject.SetActive(true);
      if (!((UnityEngine.Object) Services.UI != (UnityEngine.Object) null))
        return;
      if (this.mIsUIBlocking)
        Services.UI.BlockingContainer.AddDialog((IDialog) this);
      UIService.PushEscStack((IEscStackElement) this);
    }

    public void OnOptionButtonClicked(ButtonOptionType option)
    {
      if (option == ButtonOptionType.ACCEPT)
        this.OnAcceptButtonClicked();
      else
        this.OnCancelButtonClicked();
    }

    public void OnAcceptButtonClicked()
    {
      if (this.mController == null)
        return;
      this.mController.OnOptionButtonClicked(this, true);
      // Cleared before Close so that Close does not send a second, negative notification.
      this.mController = (ConfirmDialog.IController) null;
      this.Close();
    }

    public void OnCancelButtonClicked()
    {
      if (this.mController == null)
        return;
      this.mController.OnOptionButtonClicked(this, false);
      this.mController = (ConfirmDialog.IController) null;
      this.Close();
    }

    public bool OnEsc()
    {
      // Returning false leaves the dialog open when no cancel option is visible.
      if (!this.mHasCancel)
        return false;
      this.Close();
      return true;
    }

    /// <summary>
    /// Inspector-editable controller holding localized texts, a blocking flag and a callback that
    /// runs only on accept. Show stores the callback and asks the UI service to open the dialog
    /// with this object as controller; any click then clears the callback so it cannot fire for a
    /// later showing.
    /// </summary>
    [Serializable]
    public class Tuning : ConfirmDialog.IController
    {
      public LocalizedString Title;
      public LocalizedString Description;
      public LocalizedString AcceptText;
      public LocalizedString CancelText;
      public bool IsUIBlocking;
      private ConfirmDialog.Tuning.OnAcceptButtonClicked mCallback;

      public string GetAcceptButtonText(string defaultText)
      {
        // An empty AcceptText keeps the button's default label instead of localizing.
        return this.AcceptText.IsEmpty ? defaultText : Assets.Scripts.Service.Localization.LocalizeString(this.AcceptText);
      }

      public string GetCancelButtonText(string defaultText)
      {
        return this.CancelText.IsEmpty ? defaultText : Assets.Scripts.Service.Localization.LocalizeString(this.CancelText);
      }

      public string GetDescription()
      {
        return Assets.Scripts.Service.Localization.LocalizeString(this.Description);
      }

      public string GetTitle()
      {
        return Assets.Scripts.Service.Localization.LocalizeString(this.Title);
      }

      public void OnOptionButtonClicked(ConfirmDialog dialog, bool accepted)
      {
        if (accepted && this.mCallback != null)
          this.mCallback();
        this.mCallback = (ConfirmDialog.Tuning.OnAcceptButtonClicked) null;
      }

      public void Show(ConfirmDialog.Tuning.OnAcceptButtonClicked acceptCallback)
      {
        this.mCallback = acceptCallback;
        Services.UI.ShowConfirmDialog((ConfirmDialog.IController) this, this.IsUIBlocking);
      }

      public delegate void OnAcceptButtonClicked();
    }

    public interface IController
    {
      string GetTitle();

      string GetDescription();

      void OnOptionButtonClicked(ConfirmDialog dialog, bool accepted);

      string GetAcceptButtonText(string defaultText);

      string GetCancelButtonText(string defaultText);
    }
  }
}
