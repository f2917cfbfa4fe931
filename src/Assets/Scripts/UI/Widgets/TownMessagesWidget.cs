/*
 * Keeps a fixed pool of MaxMessagesDisplayed message rows and fills them in order from the town's
 * message list whenever the messages change. When a row takes a message it was not already
 * showing, a jingle is played according to message type. Dismiss events clear the row whose
 * message id matches, or every active row when no id comes with the event. A show-all button opens
 * a dialog that lists every town message and lets the player dismiss one message or all of them;
 * after each change the dialog refreshes itself until no messages are left.
 */
using Assets.Scripts.Service;
using Assets.Scripts.Service.Events;
using System.Collections.Generic;
using TMPro;
using Assets.Scripts.UI;
using UnityEngine;
using UnityEngine.UI;
using Assets.Scripts.UI.Widgets.Dialog;
using static Assets.Scripts.Service.TownManager;
using UnityEngine.EventSystems;


namespace Assets.Scripts.UI.Widgets
{
	/*
	 * TownMessagesWidget
	 * Container for displaying the Town Messages registered in TownManager
	 */
	public class TownMessagesWidget : MonoBehaviour, IGlobalEventHandler
	{
		public Transform MessagesContainer;
		public TownMessageButton MessagePrefab;
		/// <summary>
		/// Read once in Awake to size the row pool.
		/// </summary>
		public int MaxMessagesDisplayed = 3;
        public AudioClip NewMessageAudioPositive;
        public AudioClip NewMessageAudioNegative;
        public AudioClip NewMessageAudioVeryPositive;

        public Button ShowAllMessagesButton;
        [TooltipAttribute("Cancel button text is used for the delete all button")]
        public ConfirmDialog.Tuning ShowAllMessagesDialogTuning;

        List<TownMessageButton> mTownMessages = new List<TownMessageButton>();

		private void Awake()
		{
			for (int i = 0; i < MaxMessagesDisplayed; ++i)
			{
				TownMessageButton widget = Instantiate(MessagePrefab, MessagesContainer);
				mTownMessages.Add(widget);
				// Hides the fresh row; it has no message yet, so nothing is sent to the town for
				// dismissal.
				widget.ClearMessage();
			}

			ShowAllMessagesButton.onClick.AddListener(ViewMessageHistory);
		}

		private void Start()
		{
			Services.EventsManager.AddListener(GlobalEventType.kTownMessagesChanged, this.gameObject);
			Services.EventsManager.AddListener(GlobalEventType.kTownMessageDismissed, this.gameObject);
            Services.EventsManager.AddListener(GlobalEventType.kUIStateChanged, gameObject);
            UpdateShowAllMessagesButton();
        }

        private void UpdateShowAllMessagesButton()
        {
            // The button shows only when the UI is not in the IN_BUILD state and the town has at
            // least one message.
            bool isInLocalTown = Services.UI.CurrentStateType != UI.StateMachine.StateType.IN_BUILD;
            ShowAllMessagesButton.gameObject.SetActive(isInLocalTown && Services.Town.GetMessageCount() > 0);
        }

        public bool IsShowingAnyMessages()
		{
			foreach (TownMessageButton message in mTownMessages)
			{
				if (message.isActiveAndEnabled)
				{
					return true;
				}
			}

			return false;
		}

		private void UpdateTownMessages()
		{
            int index = 0;
            long currentGameTime = Services.DateTime.GameTicksElapsed;
			bool newMessageDisplayed = false;
            TownMessage.MessageType newMessageType = TownMessage.MessageType.Neutral;

            // Expired messages are skipped without taking a row. With 3 rows and messages
            // [expired, A, B, C, D], the rows show A, B and C. A negative TimeOutTime never
            // expires, while a TimeOutTime of 0 counts as expired once elapsed ticks reach 0.
            foreach (TownMessage message in Services.Town.GetMessages())
			{
				// Display messages that are not timed out
				if (message.TimeOutTime > currentGameTime || message.TimeOutTime < 0)
				{
					if (mTownMessages[index].DisplayMessage(message)) { newMessageDisplayed = true; }
                    // The jingle type comes from the last message placed in a row, whether or not
                    // that message was the new one.
                    newMessageType = message.Type;
                    ++index;
				}

				if (index >= MaxMessagesDisplayed)
				{
					break;
				}
			}

			if (newMessageDisplayed)
			{
				// Play a sound for new messages
				switch (newMessageType)
				{
					// Neutral, and any type not listed here, plays no sound.
					case TownMessage.MessageType.Positive:
                    case TownMessage.MessageType.TownApplication:
                        GlobalGameData.Instance.PlayUIJingle(NewMessageAudioPositive);
						break;
					case TownMessage.MessageType.Negative:
					case TownMessage.MessageType.Combat:
					case TownMessage.MessageType.Death:
                        GlobalGameData.Instance.PlayUIJingle(NewMessageAudioNegative);
						break;
					case TownMessage.MessageType.VeryPositive:
                        GlobalGameData.Instance.PlayUIJingle(NewMessageAudioVeryPositive);
						break;
				}
			}
		}

		public void OnEvent(GlobalEventType eventType, BaseEventData eventData)
		{
			switch (eventType)
			{
				case GlobalEventType.kTownMessagesChanged:
						UpdateTownMessages();
					break;
				case GlobalEventType.kTownMessageDismissed:
					// The event data is null when the dismissal carries no object id, and then
					// every active row is cleared.
					ObjectIdEventData objectIdEvent = eventData as ObjectIdEventData;

					foreach (TownMessageButton message in mTownMessages)
					{
						if (message.isActiveAndEnabled)
						{
							if (objectIdEvent != null)
							{
								// Only the row whose message Id equals the event's ObjectId, cast
								// to int, is cleared.
								message.ClearIfMessageMatches((int)objectIdEvent.ObjectId);
							}
							else
							{
								message.ClearMessage();
							}
						}
					}
					break;
			}

            // Runs for every event, including kUIStateChanged, which has no case of its own.
            UpdateShowAllMessagesButton();
        }

        public void ViewMessageHistory()
        {
            Services.UI.ShowWideItemDialog(new ShowTownMessagesDialogController(ShowAllMessagesDialogTuning));
        }

        /// <summary>
        /// Records the message ids it last listed and the message the player chose, so the dialog
        /// buttons know what to dismiss.
        /// </summary>
        private class ShowTownMessagesDialogController : SelectItemDialog.IController
        {
            ConfirmDialog.Tuning mTuning;
            /// <summary>
            /// Starts at -1, and ACCEPT acts only on positive ids; resetting it to 0 after a
            /// dismissal stops a second ACCEPT from doing anything until another item is chosen.
            /// </summary>
            int mSelectedMessageId = -1;
            List<int> mDisplayedMessages = new List<int>();

            public ShowTownMessagesDialogController(ConfirmDialog.Tuning tuning)
            {
                mTuning = tuning;
            }

            /// <summary>
            /// Beyond returning true for every option, this selects the linked character if the
            /// player controls it and zooms the camera to any linked object that still exists.
            /// </summary>
            public bool IsOptionEnabledForItem(object tag, SelectItemDialog.Option option)
            {
                TownMessage message = tag as TownMessage;
                if (message != null && message.LinkedObjectId != 0)
                {
                    GameObject obj = Services.ObjectManager.GetObject(message.LinkedObjectId);
                    if (obj != null)
                    {
                        if (Services.CharacterManager.IsPlayerControllableCharacter(message.LinkedObjectId))
                        {
                            Services.CharacterManager.ClearSelectedList();
                            Services.CharacterManager.AddToSelectedList(message.LinkedObjectId);
                        }
                        Services.UI.RequestCameraZoomToTarget(obj);
                    }
                }
                return true;
            }

            public void MarkItemAsChosen(SelectItemDialog dialog, object tag)
            {
                mSelectedMessageId = (tag as TownMessage).Id;
            }

            public bool OnOptionButtonClicked(SelectItemDialog dialog, SelectItemDialog.Option option)
            {
                // If canceled, close without doing anything
                if (option == SelectItemDialog.Option.CLOSE)
                {
                    return true;
                }

                // If delete pressed, remove all messages
                if (option == SelectItemDialog.Option.DELETE)
                {
                    // Despite the variable name, these are message ids saved by the last
                    // PopulateDialog, so DELETE dismisses exactly the messages the list showed.
                    foreach (int index in mDisplayedMessages)
                    {
                        Services.Town.DismissMessage(index);
                    }
                }
                // If accept was pressed, remove the message the player selected
                else if (option == SelectItemDialog.Option.ACCEPT && mSelectedMessageId > 0)
                {
                    Services.Town.DismissMessage(mSelectedMessageId);
                    mSelectedMessageId = 0;
                }

                // If there are no remaining message, close
                if (Services.Town.GetMessageCount() <= 0)
                {
                    return true;
                }

                // Otherwise refresh the list and don't close
                dialog.ClearItems();
                // The list is rebuilt from the town's current messages, and returning false keeps
                // the dialog open.
                PopulateDialog(dialog);
                return false;
            }

            public void OnSortChanged(SelectItemDialog dialog)
            {
            }

            public void PopulateDialog(SelectItemDialog dialog)
            {
                mDisplayedMessages.Clear();

                // Fill the dialog with current messages
                foreach (TownMessage message in Services.Town.GetMessages())
                {
                    // CreatedTimeStamp is read as milliseconds and turned into DateTime ticks
                    // counted from day one. For example, 90,000,000 ms is 25 hours, which gives
                    // the 2nd at 01:00 and shows as "Day 02 1:00 AM". Because "dd" is the day of
                    // the month, the day number starts again at 01 after the month ends.
                    System.DateTime gameTime = new System.DateTime(message.CreatedTimeStamp * System.TimeSpan.TicksPerMillisecond);
                    string dayTime = "Day " + gameTime.ToString("dd h:mm tt");

                    dialog.AddItem(Services.Town.TownMessageTypeIcons[(int)message.Type], dayTime, message.LocalizedText, null, message);
                    mDisplayedMessages.Add(message.Id);
                }
            }

            public void SetupLabels(SelectItemDialog dialog)
            {
                dialog.Title.text = Localization.LocalizeString(mTuning.Title);
                dialog.AcceptButtonData.ButtonText.text = Localization.LocalizeString(mTuning.AcceptText);
                // This turns on the DELETE option, which dismisses every listed message in
                // OnOptionButtonClicked.
                dialog.EnabledOption(SelectItemDialog.Option.DELETE, Localization.LocalizeString(mTuning.CancelText));
            }
        }
    }
}
