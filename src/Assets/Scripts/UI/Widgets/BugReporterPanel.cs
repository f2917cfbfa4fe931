using System.Collections;
using System.Collections.Generic;
using Unity.Cloud.UserReporting;
using Unity.Cloud.UserReporting.Plugin;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;
using Assets.Scripts.Service;

namespace Assets.Scripts.UI.Widgets
{
    public class BugReporterPanel : MonoBehaviour
    {
        /// <summary>
        /// Gets the current user report.
        /// </summary>
        /// <value>
        /// The current user report.
        /// </value>
        public UserReport CurrentUserReport { get; private set; }

        /// <summary>
        /// The user report button used to create a user report.
        /// </summary>
        [Tooltip("The user report button used to create a user report.")]
        public Button UserReportButton;

        /// <summary>
        /// The user report button used to submit the report
        /// </summary>
        [Tooltip("The user report button used to submit the report")]
        public Button ReportSubmitButton;
        
        /// <summary>
        /// The UI for the user report form. Shown after a user report is created.
        /// </summary>
        [Tooltip("The UI for the user report form. Shown after a user report is created.")]
        public Canvas UserReportForm;

        /// <summary>
        /// The UI shown when there's an error.
        /// </summary>
        [Tooltip("The UI shown when there's an error.")]
        public Canvas ErrorPopup;


        private bool mIsCreatingUserReport;

        /// <summary>
        /// A value indicating whether the user report client reports metrics about itself.
        /// </summary>
        [Tooltip("A value indicating whether the user report client reports metrics about itself.")]
        public bool IsSelfReporting;

        private bool mIsShowingError;

        private bool mIsSubmitting;

        /// <summary>
        /// The display text for the progress text.
        /// </summary>
        [Tooltip("The display text for the progress text.")]
        public Text ProgressText;

        /// <summary>
        /// A value indicating whether the user report client send events to analytics.
        /// </summary>
        [Tooltip("A value indicating whether the user report client send events to analytics.")]
        public bool SendEventsToAnalytics;

        /// <summary>
        /// The UI shown while submitting.
        /// </summary>
        [Tooltip("The UI shown while submitting.")]
        public Canvas SubmittingPopup;

        /// <summary>
        /// The category dropdown.
        /// </summary>
        [Tooltip("The category dropdown.")]
        public Dropdown CategoryDropdown;

        /// <summary>
        /// The description input on the user report form.
        /// </summary>
        [Tooltip("The description input on the user report form.")]
        public InputField DescriptionInput;

        /// <summary>
        /// The summary input on the user report form.
        /// </summary>
        [Tooltip("The summary input on the user report form.")]
        public InputField SummaryInput;

        /// <summary>
        /// The thumbnail viewer on the user report form.
        /// </summary>
        [Tooltip("The thumbnail viewer on the user report form.")]
        public Image ThumbnailViewer;

        /// <summary>
        /// Whether to attach a save file.
        /// </summary>
        [Tooltip("Whether to attach a save file.")]
        public Toggle AttachSaveFileToggle;

        /// <summary>
        /// The user reporting updater.
        /// </summary>
        private UnityUserReportingUpdater mUnityUserReportingUpdater;

        /// <summary>
        /// Gets the current state.
        /// </summary>
        /// <value>
        /// The state.
        /// </value>
        public UserReportingState State
        {
            get
            {
                if (CurrentUserReport != null)
                {
                    if (mIsSubmitting)
                    {
                        return UserReportingState.SubmittingForm;
                    }

                    return UserReportingState.ShowingForm;
                }

                if (mIsCreatingUserReport)
                {
                    return UserReportingState.CreatingUserReport;
                }

                return UserReportingState.Idle;
            }
        }

        private void Awake()
        {
            mUnityUserReportingUpdater = new UnityUserReportingUpdater();
        }

        /// <summary>
        /// Cancels the user report.
        /// </summary>
        public void CancelUserReport()
        {
            CurrentUserReport = null;
            ClearForm();
        }

        private IEnumerator ClearError()
        {
            yield return new WaitForSecondsRealtime(10f);
            mIsShowingError = false;
        }

        private void ClearForm()
        {
            SummaryInput.text = null;
            DescriptionInput.text = null;
            AttachSaveFileToggle.isOn = true;
        }

        /// <summary>
        /// Creates the user report from current player activity.
        /// </summary>
        public void CreateUserReport()
        {
            if (mIsCreatingUserReport)
            {
                return;
            }

            mIsCreatingUserReport = true;

            // Warmup the screenshot feature
            UnityUserReporting.CurrentClient.TakeScreenshot(2048, 2048, screenshot => {});
            UnityUserReporting.CurrentClient.TakeScreenshot(256, 256, (UserReportScreenshot screenshot) => {});

            UnityUserReporting.CurrentClient.CreateUserReport(userReport =>
            {
                if (string.IsNullOrEmpty(userReport.ProjectIdentifier))
                {
                    Debug.LogWarning("The user report's project identifier is not set. Please setup cloud services using the Services tab or manually specify a project identifier when calling UnityUserReporting.Configure().");
                }

                string platform = "Unknown";
                string version = "0.0";
                foreach (UserReportNamedValue item in userReport.DeviceMetadata)
                {
                    if (item.Name == "Platform")
                    {
                        platform = item.Value;
                    }

                    if (item.Name == "Version")
                    {
                        version = item.Value;
                    }
                }

                userReport.Dimensions.Add(new UserReportNamedValue("Platform.Version", string.Format("{0}.{1}", platform, version)));

                CurrentUserReport = userReport;
                mIsCreatingUserReport = false;
                SetThumbnail(userReport);

                if (Services.DateTime != null)
                {
                    DateTimeService.GameSpeed curSpeed = DateTimeService.GameSpeed.Paused;
                    Services.DateTime.RequestGameSpeed(curSpeed);
                }
            });
        }

        /// <summary>
        /// Returns a value indicating whether this instance is submitting.
        /// </summary>
        /// <returns><c>true</c> if this instance is submitting; otherwise, <c>false</c>.</returns>
        public bool IsSubmitting()
        {
            return mIsSubmitting;
        }

        /// <summary>
        /// Sets the user report thumbnail.
        /// </summary>
        /// <param name="userReport">User report.</param>
        private void SetThumbnail(UserReport userReport)
        {
            if (userReport != null && ThumbnailViewer != null)
            {
                byte[] bytes = System.Convert.FromBase64String(userReport.Thumbnail.DataBase64);
                Texture2D texture = new Texture2D(1, 1);
                texture.LoadImage(bytes);
                ThumbnailViewer.sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
                ThumbnailViewer.preserveAspect = true;
            }
        }

        private void Start()
        {
            if (Application.isPlaying && FindObjectOfType<EventSystem>() == null)
            {
                GameObject gameObject = new GameObject("EventSystem");
                gameObject.AddComponent<EventSystem>();
                gameObject.AddComponent<StandaloneInputModule>();
            }

            if (UnityUserReporting.CurrentClient == null)
            {
                UnityUserReporting.Configure();
            }

            if (UserReportButton != null)
            {
                UserReportButton.onClick.AddListener(CreateUserReport);
            }

            if (ReportSubmitButton != null)
            {
                ReportSubmitButton.onClick.AddListener(SubmitUserReport);
            }
        }

        /// <summary>
        /// Submits the current user report.
        /// </summary>
        public void SubmitUserReport()
        {
            if (mIsSubmitting || CurrentUserReport == null)
            {
                return;
            }

            mIsSubmitting = true;

            if (SummaryInput != null)
            {
                CurrentUserReport.Summary = SummaryInput.text;
            }

            if (this.CategoryDropdown != null)
            {
                string selectedCategory = this.CategoryDropdown.options[this.CategoryDropdown.value].text;
                CurrentUserReport.Dimensions.Add(new UserReportNamedValue("Category", selectedCategory));
                CurrentUserReport.Fields.Add(new UserReportNamedValue("Category", selectedCategory));
            }

            if (this.DescriptionInput != null)
            {
                CurrentUserReport.Fields.Add(new UserReportNamedValue() { Name = "Description", Value = this.DescriptionInput.text });
            }

            CurrentUserReport.Fields.Add(new UserReportNamedValue("Build", BuildNumberDisplay.GetBuildAndPlatformString()));

            if (AttachSaveFileToggle != null && AttachSaveFileToggle.isOn)
            {
                GlobalGameData.Instance.AttachScratchSaveToUserReport(CurrentUserReport);
            }

            ClearForm();

            UnityUserReporting.CurrentClient.SendUserReport(this.CurrentUserReport,
                (uploadProgress, downloadProgress) =>
                {
                    if (ProgressText != null)
                    {
                        string progressString = string.Format("{0:P}", uploadProgress);
                        ProgressText.text = progressString;
                    }
                },
                (success, report) =>
                {
                    if (!success)
                    {
                        mIsShowingError = true;
                        StartCoroutine(ClearError());
                    }

                    CurrentUserReport = null;
                    mIsSubmitting = false;
                });
        }

        private void SetState(UserReportingState newState)
        {
        }

        private void Update()
        {
            UnityUserReporting.CurrentClient.IsSelfReporting = IsSelfReporting;
            UnityUserReporting.CurrentClient.SendEventsToAnalytics = SendEventsToAnalytics;

            if (UserReportButton != null)
            {
                UserReportButton.interactable = State == UserReportingState.Idle;
            }

            if (UserReportForm != null)
            {
                UserReportForm.gameObject.SetActive(State == UserReportingState.ShowingForm);
            }

            if (SubmittingPopup != null)
            {
                SubmittingPopup.gameObject.SetActive(State == UserReportingState.SubmittingForm);
            }

            if (ErrorPopup != null)
            {
                ErrorPopup.gameObject.SetActive(mIsShowingError);
            }

            if (ReportSubmitButton != null)
            {
                ReportSubmitButton.interactable = SummaryInput != null && !string.IsNullOrEmpty(SummaryInput.text.Trim());
            }

            mUnityUserReportingUpdater.Reset();

            StartCoroutine(mUnityUserReportingUpdater);
        }
    }
}
