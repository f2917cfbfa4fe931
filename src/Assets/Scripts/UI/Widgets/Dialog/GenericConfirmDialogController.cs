/*
 * Confirm-dialog controller built from plain strings, which passes both outcomes to a callback
 * together with a GameObject given at construction. The object is held through GameObjectRef and
 * resolved only when the callback fires. Button labels stay at the dialog's defaults unless
 * OverrideAcceptText or OverrideCancelText is called before the dialog is shown.
 */
using Assets.Scripts.Service.Persistence;
using UnityEngine;

namespace Assets.Scripts.UI.Widgets.Dialog
{
  public class GenericConfirmDialogController : ConfirmDialog.IController
  {
    private GameObjectRef mUserRef;
    private GenericConfirmDialogController.OnConfirm mCallback;
    public bool mIsCancelOverriden;
    public string mCancelOverrideText;
    private string mDialogTitle;
    private string mDialogDescription;
    private bool mIsAcceptOverriden;
    private string mAcceptOverrideText;

    public GenericConfirmDialogController(GameObject user, string title, string description, GenericConfirmDialogController.OnConfirm callback)
    {
      this.mUserRef = new GameObjectRef(user);
      this.mDialogTitle = title;
      this.mDialogDescription = description;
      this.mCallback = callback;
    }

    public string GetTitle()
    {
      return this.mDialogTitle;
    }

    public string GetDescription()
    {
      return this.mDialogDescription;
    }

    public void OverrideAcceptText(string overrideText)
    {
      this.mIsAcceptOverriden = true;
      this.mAcceptOverrideText = overrideText;
    }

    public void OverrideCancelText(string overrideText)
    {
      this.mIsCancelOverriden = true;
      // Overriding with an empty string makes ConfirmDialog hide its cancel button and ignore Esc.
      this.mCancelOverrideText = overrideText;
    }

    public void OnOptionButtonClicked(ConfirmDialog dialog, bool accepted)
    {
      if (this.mCallback == null)
        return;
      // Runs for accept and cancel alike; isAccepted tells them apart.
      this.mCallback(this.mUserRef.Get(), accepted);
    }

    public string GetAcceptButtonText(string defaultText)
    {
      return !this.mIsAcceptOverriden ? defaultText : this.mAcceptOverrideText;
    }

    public string GetCancelButtonText(string defaultText)
    {
      return !this.mIsCancelOverriden ? defaultText : this.mCancelOverrideText;
    }

    public delegate void OnConfirm(GameObject user, bool isAccepted);
  }
}
