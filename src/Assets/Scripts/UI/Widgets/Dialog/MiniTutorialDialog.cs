/*
 * Shows a MiniTutorial's pages one at a time, each with a title, description, image and page
 * counter. SetController attaches the tutorial, and Show then resets to the first page, renders it
 * and registers the dialog with the UI blocking container. Show reads the controller without a
 * null check, so SetController must come first. The next and previous buttons move the page index
 * and render again through SetPageImageAndDescription. Going past the last page, pressing Esc or
 * calling Close marks the tip as seen, detaches the controller and hides the dialog.
 */
using UnityEngine;
using Assets.Scripts.UI.Tutorial;
using UnityEngine.UI;
using TMPro;
using Assets.Scripts.Service;
using UnityEngine.Localization;
using UnityEngine.Events;
using Assets.Scripts.UI.Helpers;

namespace Assets.Scripts.UI.Widgets.Dialog
{
    public class MiniTutorialDialog : MonoBehaviour, IDialog, IEscStackElement
    {
        public TextMeshProUGUI TitleText;
        public TextMeshProUGUI DescriptionText;
        public Image BackgroundImage;
        public Image Overlay;
        public LocalizedString ButtonNext;
        public LocalizedString ButtonFinished;
        public Button NextButton;
        public Button PreviousButton;
        public LocalizedString PageNumberLabel;
        public TextMeshProUGUI PageText;

        public int CurrentPageIndex { get { return mCurrentPageIndex; } }
        public DialogManager.Layer Layer { get { return DialogManager.Layer.MiniTutorial; } }


        private MiniTutorial mController;
        private int mCurrentPageIndex;
        /// <summary>
        /// Only the page being shown; it is reset to null when the dialog closes with a controller
        /// attached.
        /// </summary>
        private MiniTutorial.TipPage mCurrentPage;

        void Awake()
        {
            PreviousButton.onClick.AddListener(OnPreviousButtonClicked);
            NextButton.onClick.AddListener(OnNextButtonClicked);
        }

        /// <summary>
        /// Replacing an attached controller closes the dialog first, so the old tip is still marked
        /// seen; passing null just detaches the controller without closing.
        /// </summary>
        public void SetController(MiniTutorial controller)
        {
            if (mController != null && controller != null)
            {
                Debug.LogError("Attempting to set new controller on Confirm dialog when old controller is still attached. Closing first. But this should never happening.");
                Close();
            }
            mController = controller;
        }

        public void Close()
        {
            // The tip is marked seen and the paging state reset only when a controller is
            // attached, but the dialog is hidden and removed from the blocking container either
            // way.
            if (mController != null)
            {
                
                Services.Tips.MarkTipSeen(mController);
                mCurrentPage = null;
                mCurrentPageIndex = 0;
                mController = null;
            }
            gameObject.SetActive(false);

            if (Services.UI != null)
                Services.UI.BlockingContainer.RemoveDialog(this);
        }

        public void Show()
        {
            TitleText.text = Localization.LocalizeString(mController.Name);
            mCurrentPageIndex = 0;
            SetPageImageAndDescription();
            gameObject.SetActive(true);

            if (Services.UI != null)
                Services.UI.BlockingContainer.AddDialog(this);
        }

        private void SetPageImageAndDescription()
        {
            // Indexes the pages directly, so callers must keep the index within 0 to Length-1.
            mCurrentPage = mController.DialogPages[mCurrentPageIndex];
            if (PreviousButton != null)
            {
                // The previous button is disabled on the first page, and its bounce animation is
                // turned on or off with it.
                PreviousButton.interactable = mCurrentPageIndex > 0;
                PreviousButton.GetComponent<BounceAnimator>().enabled = PreviousButton.interactable;
            }
            TitleText.text = Localization.LocalizeString(mController.Name);
            DescriptionText.text = Localization.LocalizeString(mCurrentPage.Description);
            BackgroundImage.sprite = mCurrentPage.Image;
            int numPages = mController.DialogPages.Length;
            // With 3 pages and index 2, the label receives 3 and 3, and the next button is
            // disabled because 2 < 2 is false.
            PageText.text = Localization.LocalizeString(PageNumberLabel, mCurrentPageIndex + 1, numPages);
            NextButton.interactable = mCurrentPageIndex < numPages - 1;
            NextButton.GetComponent<BounceAnimator>().enabled = NextButton.interactable;
        }

        public void OnNextButtonClicked()
        {
            if (mController != null)
            {
                // Stepping past the last page closes the dialog; this path is reached only by a
                // direct call, because the next button is disabled on the last page.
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

        public void OnPreviousButtonClicked()
        {
            if (mController != null)
            {
                mCurrentPageIndex--;
                // Clamps at the first page rather than wrapping around.
                if (mCurrentPageIndex < 0)
                {
                    mCurrentPageIndex = 0;
                }
                SetPageImageAndDescription();
            }

        }

        public bool OnEsc()
        {
            Close();
            // Returning true reports the Esc press as handled after closing.
            return true;
        }
    }
}
