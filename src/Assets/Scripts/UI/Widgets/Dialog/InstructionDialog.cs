/*
 * Overhead popup showing instructions from an InstructionProvider, with optional rotate and cancel
 * buttons. SetData must run before Show: it stores the provider, sets the labels and button
 * visibility, and decides whether Show pushes the dialog onto the Esc stack. The rotate buttons
 * forward a direction to the provider, while both cancel and Esc go through OnEsc, which tells the
 * provider it was cancelled and then closes. Close alone does not notify the provider.
 */
using Assets.Scripts.Service;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;

namespace Assets.Scripts.UI.Widgets.Dialog
{
  public class InstructionDialog : MonoBehaviour, IDialog, IEscStackElement
  {
    public TextMeshProUGUI TitleLabel;
    public TextMeshProUGUI DescriptionLabel;
    public Button RotateLeftButton;
    public Button RotateRightButton;
    public Button CancelButton;
    private InstructionDialog.InstructionProvider mInstructionProvider;
    private bool mAddToEscStack;

    public DialogManager.Layer Layer
    {
      get
      {
        return DialogManager.Layer.OverheadPopup;
      }
    }

    private void Awake()
    {
      this.CancelButton.onClick.AddListener(new UnityAction(this.OnCloseButtonClicked));
      this.RotateLeftButton.onClick.AddListener(new UnityAction(this.RotateLeft));
      this.RotateRightButton.onClick.AddListener(new UnityAction(this.RotateRight));
    }

    private void RotateLeft()
    {
      if (this.mInstructionProvider == null || !this.mInstructionProvider.AllowUserRotation)
        return;
      // Left rotation sends +1 to the provider and right rotation sends -1.
      this.mInstructionProvider.Rotate(1);
    }

    private void RotateRight()
    {
      if (this.mInstructionProvider == null || !this.mInstructionProvider.AllowUserRotation)
        return;
      this.mInstructionProvider.Rotate(-1);
    }

    public void SetData(InstructionDialog.InstructionProvider placer)
    {
      this.mInstructionProvider = placer;
      string title = placer.GetTitle();
      // A null title hides the label; an empty string still shows it.
      if (title != null)
      {
        this.TitleLabel.text = title;
        this.TitleLabel.gameObject.SetActive(true);
      }
      else
        this.TitleLabel.gameObject.SetActive(false);
      this.DescriptionLabel.text = placer.GetInstructions();
      this.RotateLeftButton.gameObject.SetActive(placer.AllowUserRotation);
      this.RotateRightButton.gameObject.SetActive(placer.AllowUserRotation);
      this.CancelButton.gameObject.SetActive(placer.Cancellable);
      // Stored so that Close removes from the Esc stack only what Show pushed.
      this.mAddToEscStack = placer.AddToEscStack;
    }

    public void Close()
    {
      this.mInstructionProvider = (InstructionDialog.InstructionProvider) null;
      this.gameObject.SetActive(false);
      if ((UnityEngine.Object) Services.UI != (UnityEngine.Object) null && this.mAddToEscStack)
        UIService.RemoveFromEscStack((IEscStackElement) this);
      // Reset so that a later Show without a new SetData does not push onto the Esc stack.
      this.mAddToEscStack = false;
    }

    public void Show()
    {
      this.gameObject.SetActive(true);
      if (!((UnityEngine.Object) Services.UI != (UnityEngine.Object) null) || !this.mAddToEscStack)
        return;
      UIService.PushEscStack((IEscStackElement) this);
    }

    private void OnCloseButtonClicked()
    {
      this.OnEsc();
    }

    public bool OnEsc()
    {
      // A non-cancellable provider keeps the dialog open; with no provider at all, the dialog just
      // closes.
      if (this.mInstructionProvider != null && !this.mInstructionProvider.Cancellable)
        return false;
      if (this.mInstructionProvider != null)
      {
        this.mInstructionProvider.OnCancelButtonClicked();
        this.mInstructionProvider = (InstructionDialog.InstructionProvider) null;
      }
      this.Close();
      return true;
    }

    public interface InstructionProvider
    {
      string GetTitle();

      string GetInstructions();

      bool AllowUserRotation { get; }

      bool AddToEscStack { get; }

      void Rotate(int direction);

      void OnCancelButtonClicked();

      bool Cancellable { get; }
    }
  }
}
