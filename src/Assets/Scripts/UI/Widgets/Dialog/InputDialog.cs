/*
 * Text-entry popup whose title, description, accept label, starting text and cancel permission
 * come from an InputController. SetController must come before Show, which fills the fields,
 * focuses the input and registers with the Esc stack and, when blocking, with the blocking
 * container. Accept and cancel clicks notify the controller and drop it before calling Close;
 * Close on its own reports a cancel, so the controller hears one outcome per attachment.
 */
using Assets.Scripts.Service;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Assets.Scripts.UI.Widgets.Dialog
{
  public class InputDialog : MonoBehaviour, IDialog, IEscStackElement
  {
    public TextMeshProUGUI TitleText;
    public TextMeshProUGUI DescriptionText;
    public TextMeshProUGUI AcceptButtonText;
    public TMP_InputField InputTextField;
    public Button CancelButton;
    private bool mAllowCancel = true;
    private InputDialog.InputController mController;
    private bool mIsUIBlocking;
    private string mDefaultAcceptText;

    public DialogManager.Layer Layer
    {
      get
      {
        return DialogManager.Layer.Popup;
      }
    }

    private void Awake()
    {
      // Saved once so that each Show offers the prefab's label as the default, even after a
      // controller replaced it.
      this.mDefaultAcceptText = this.AcceptButtonText.text;
    }

    public void SetController(InputDialog.InputController controller)
    {
      // Replacing a live controller closes the dialog first, giving the old controller its cancel
      // notification.
      if (this.mController != null && controller != null)
      {
        Debug.LogError((object) "Attempting to set new controller on Input dialog when old controller is still attached. Closing first. But this should never happening.");
        this.Close();
      }
      this.mController = controller;
    }

    public void Close()
    {
      if (this.mController != null)
      {
        this.mController.OnButtonClicked(this, false);
        this.mController = (InputDialog.InputController) null;
      }
      this.gameObject.SetActive(false);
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
      string acceptText = this.mController.GetAcceptButtonText(this.mDefaultAcceptText);
      // Read before the dialog is shown: false hides the cancel button and makes OnEsc leave the
      // dialog open.
      this.mAllowCancel = this.mController.AllowCancel();
      this.AcceptButtonText.text = acceptText;
      this.InputTextField.text = this.mController.GetInitialText();
      // Focuses the field so that typing starts without a click.
      this.InputTextField.ActivateInputField();
      this.CancelButton.gameObject.SetActive(this.mAllowCancel);
      this.gameObject.SetActive(true);
      if (!((UnityEngine.Object) Services.UI != (UnityEngine.Object) null))
        return;
      if (this.mIsUIBlocking)
        Services.UI.BlockingContainer.AddDialog((IDialog) this);
      UIService.PushEscStack((IEscStackElement) this);
    }

    public void OnAcceptButtonClicked()
    {
      if (this.mController == null)
        return;
      this.mController.OnButtonClicked(this, true);
      // Cleared before Close so that Close does not report a second, cancelled outcome.
      this.mController = (InputDialog.InputController) null;
      this.Close();
    }

    public void OnCancelButtonClicked()
    {
      if (this.mController == null)
        return;
      this.mController.OnButtonClicked(this, false);
      this.mController = (InputDialog.InputController) null;
      this.Close();
    }

    public bool OnEsc()
    {
      // Esc closes the dialog, reporting a cancel, only when the controller allowed cancelling.
      if (!this.mAllowCancel)
        return false;
      this.Close();
      return true;
    }

    public interface InputController
    {
      string GetTitle();

      string GetDescription();

      void OnButtonClicked(InputDialog dialog, bool accepted);

      string GetAcceptButtonText(string defaultText);

      string GetInitialText();

      bool AllowCancel();
    }
  }
}
