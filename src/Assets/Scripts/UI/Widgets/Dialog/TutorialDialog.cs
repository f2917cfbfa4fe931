using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Localization;
using Assets.Scripts.Service;
using TMPro;
using Assets.Scripts.UI.Tutorial;

namespace Assets.Scripts.UI.Widgets.Dialog
{ 
  /// <summary>
  /// Displays images and text for various tutorial steps, with managed
  /// transition to the gameplay part of the tutorial.
  /// </summary>
  public class TutorialDialog : MonoBehaviour, IDialog
  {
    [Header("Element Links")]
    public TextMeshProUGUI TitleText;
    public TextMeshProUGUI DescriptionText;
    public Image BackgroundImage;
    public Image Overlay;

    [Header("Button Text")]
    public LocalizedString ButtonNext;
    public LocalizedString ButtonFinished;
    public TextMeshProUGUI NextButtonText;
    public Button PreviousButton;

    [Header("Animation Values")]
    public float FadeInSpeed = 0.5f;
    public float FadeOutSpeed = 1f;
    public float WaitBetweenFades = 0.1f; // optional pause between fade out and fade in of the alpha channel.

    /// <summary>
    /// The view's controller (closes the dialog if its canceled).
    /// </summary>
    private TutorialStep mController;

    /// <summary>
    /// The index of the currently displayed page.
    /// </summary>
    private int mCurrentPageIndex;

    /// <summary>
    /// The actual displayed page (indexed by mCurrentPageIndex).
    /// </summary>
    private TutorialStep.TutorialPage mCurrentPage;

    /// <summary>
    /// The coroutine to handle animation between showing a page.
    /// </summary>
    private Coroutine mAnimation;

    public DialogManager.Layer Layer { get { return DialogManager.Layer.OverheadPopup; } }

    public int CurrentPageIndex
    {
      get { return mCurrentPageIndex;  }
    }

    public bool IsAnimating
    {
      get { return mAnimation != null;  }
    }
    #region Non-Monobehaviour Methods

    /// <summary>
    /// Sets the controller for the view controller to use, typically the TutorialStep on the
    /// in-world tutorial controller.
    /// </summary>
    /// <param name="controller">Typically the TutorialStep that gives the step name and pages of text/image.</param>
    public void SetController(TutorialStep controller)
    {
      // Controller is already set.
      if (mController != null && controller != null)
      {
        Debug.LogError("Attempting to set new controller on Confirm dialog when old controller is still attached. Closing first. But this should never happening.");
        // Reports the close to the old controller and hides the dialog before the new controller
        // replaces it.
        Close();
      }

      mController = controller;
    }

    /// <summary>
    /// Hides the dialog immediately and reports that it was closed.
    /// </summary>
    public void Close()
    {
      if (mController != null)
      {
        // The page is cleared and the controller dropped only after its callback runs. Without a
        // controller, Close only hides the dialog.
        mCurrentPage = null;
        mController.OnDialogClosed();
        mController = null;
      }

      gameObject.SetActive(false);
    }

    /// <summary>
    /// Shows the dialog immediately and sets its values to the first page.
    /// </summary>
    public void Show()
    {
      TitleText.text = Localization.LocalizeString(mController.Name);
      mCurrentPageIndex = 0;
      SetPageImageAndDescription();

      // Activated last so OnEnable fades in a page whose text is already set. Show needs a
      // controller to be set beforehand.
      gameObject.SetActive(true);
    }

    /// <summary>
    /// Unity MonoBehaviour OnEnable method -- coroutines will not run if dialog is inactive.
    /// </summary>
    private void OnEnable()
    {
      // Overlays don't run unless they're visible.
      // Fade in when we're enabled.
      if (mController != null)
      {
        // SetActive(true) in Show triggers this after page 0 is already filled. With fadePrevious
        // false the alpha drops to 0 at once and then page 0 fades in.
        mAnimation = StartCoroutine(AnimateInOut(fadePrevious: false, next: 0));
      }
    }

    /// <summary>
    /// Sets the alpha of the dialog. Does not affect child components.
    /// </summary>
    /// <param name="alpha">The alpha to set the dialog alpha to.</param>
    /// <param name="fadeSpeed">How long it takes to set the alpha.</param>
    private void AnimateAlpha(float alpha, float fadeSpeed)
    {
      // The true argument ignores time scale, matching the real-time waits. Only these four
      // graphics fade, so the buttons stay visible.
      Overlay.CrossFadeAlpha(alpha, fadeSpeed, true);
      BackgroundImage.CrossFadeAlpha(alpha, fadeSpeed, true);
      TitleText.CrossFadeAlpha(alpha, fadeSpeed, true);
      DescriptionText.CrossFadeAlpha(alpha, fadeSpeed, true);
    }

    /// <summary>
    /// Animates between pages with fade in and fade out, supporting going forwards in the tutorial --
    /// setting fadePrevious to true -- and going backward in the tutorial (fadePrevious set false).
    /// The value "next" is the next tutorial page to show.
    /// </summary>
    /// <param name="fadePrevious">Whether we are fading out the current page (true) or are currently
    /// no page shown at all (false).</param>
    /// <param name="next">The next page in mController.DialogPages to show after fading in.</param>
    /// <returns>Coroutine that just waits in realtime while animating</returns>
    private IEnumerator AnimateInOut(bool fadePrevious, int next)
    {
      // When next is at or past the last page, the coroutine only fades out and then reports
      // completion. A negative next would fail when the page is indexed.
      bool hasNextPage = next < mController.DialogPages.Length;

      if (fadePrevious)
      {
        // When fading out we have to watch how many pages there will be with the next index.
        // We don't want to use a slow fade speed and wait for a fade on the final window (nothing) to finish.
        float fadeSpeed = hasNextPage ? FadeInSpeed : FadeOutSpeed;

        // Fade out the current page.
        AnimateAlpha(0f, fadeSpeed);
        // Real-time wait, so a paused Time.timeScale does not stall it. With the defaults a fade
        // between pages waits 0.5 + 0.1 = 0.6 seconds.
        yield return new WaitForSecondsRealtime(fadeSpeed + WaitBetweenFades);
      }
      else
      {
        // A window might be animated from an already faded in state.
        AnimateAlpha(0f, 0f);
      }

      // Fade in the next page.
      if (hasNextPage)
      {
        mCurrentPageIndex = next;
        SetPageImageAndDescription();
        AnimateAlpha(1f, FadeInSpeed);

        // Keeps the page up for at least its MinDisplayTime after the fade. For example, 0.5 + 2 =
        // 2.5 seconds when MinDisplayTime is 2.
        yield return new WaitForSecondsRealtime(FadeInSpeed + mCurrentPage.MinDisplayTime);
      }

      // Cleared before the callback so that OnDialogAnimationComplete can start another change
      // through ForceChangePage, which does nothing while mAnimation is set.
      mAnimation = null;

      if (mController != null)
        mController.OnDialogAnimationComplete();
    }

    /// <summary>
    /// Sets the image and description to the textual contents of the current page.
    /// </summary>
    private void SetPageImageAndDescription()
    {
      mCurrentPage = mController.DialogPages[mCurrentPageIndex];

      if (PreviousButton != null)
      {
        PreviousButton.interactable = mCurrentPageIndex > 0;
      }

      // Leave out page title when absent.
      if (mCurrentPage.Title.IsEmpty)
      {
        TitleText.text = Localization.LocalizeString(mController.Name);
      }
      else
      {
        TitleText.text = Localization.LocalizeString(mController.Name)
          + " : " + Localization.LocalizeString(mCurrentPage.Title);
      }
      
      DescriptionText.text = Localization.LocalizeString(mCurrentPage.Description);
      Overlay.sprite = mCurrentPage.Overlay;
      // The overlay is hidden when the page has no sprite.
      Overlay.enabled = mCurrentPage.Overlay != null;

      if (NextButtonText != null)
      {
        // The last page shows the finished label instead of the next label.
        if (mCurrentPageIndex == mController.DialogPages.Length - 1)
        {
          NextButtonText.text = Localization.LocalizeString(ButtonFinished);
        }
        else
        {
          NextButtonText.text = Localization.LocalizeString(ButtonNext);
        }
      }
    }
    #endregion

    /// <summary>
    /// Allows forcing the current page to fade out and switch to the specified page.
    /// Typically hooked up to an event in the controller.
    /// </summary>
    /// <param name="pageIndex">The index of the page to switch to.</param>
    public void ForceChangePage(int pageIndex)
    {
      // Only do this when not animating.
      if (mAnimation == null && mCurrentPageIndex != pageIndex)
      {
        // A request made during an animation, or for the page already shown, is dropped rather
        // than queued.
        mAnimation = StartCoroutine(AnimateInOut(fadePrevious: true, next: pageIndex));
      }
    }

    /// <summary>
    /// Hooked up to the next or finish button for setting the current tutorial to the next page.
    /// </summary>
    public void OnNextButtonClicked()
    {
      if (mController != null)
      {
        // Moves forward without animation and does not check mAnimation. Stepping past the last
        // page closes the dialog.
        mCurrentPageIndex++;

        if (mCurrentPageIndex < mController.DialogPages.Length)
        {
          SetPageImageAndDescription();
        }
        else
        {
          Close();
        }
      }
    }

    /// <summary>
    /// Hooked up to the "previous" button optionally displayed with the dialog,
    /// going backwards to the previous tutorial page. Note this is instant, not
    /// animated.
    /// </summary>
    public void OnPreviousButtonClicked()
    {
      if (mController != null)
      {
        mCurrentPageIndex--;
        // Clamped so that pressing Previous on the first page just redraws page 0.
        if (mCurrentPageIndex < 0)
        {
          mCurrentPageIndex = 0;
        }
        SetPageImageAndDescription();
      }
    }

    /// <summary>
    /// Hooked up to the skip button to close the dialog.
    /// </summary>
    public void OnSkipButtonClicked()
    {
      Close();
    }
  }
}
