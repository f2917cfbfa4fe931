/*
 * Shows one town message in a row that grows from MinHeight to its laid-out height when displayed.
 * If the message has a timeout, an alarm starts a fade toward MinAlpha, after which the row hides
 * itself. Hovering during the fade pauses it at full opacity, and leaving the row resumes it.
 * Clearing the row, from the dismiss button or by a matching id, cancels any pending alarm, hides
 * the object and asks the town to dismiss the message.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using static Assets.Scripts.Service.TownManager;
using Assets.Scripts.Service;
using Assets.Scripts.Service.Events;


namespace Assets.Scripts.UI.Widgets
{
	/*
	 * TownMessageButton
	 * Widget for displaying a town message and interacting with the object associated with it.
	 */
	public class TownMessageButton : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
	{
		public float AnimateSpeed = 400.0f;
		public float MinHeight = 20.0f;
		/// <summary>
		/// Alpha lost per unscaled second, so at 0.001 a fade from 1.0 to a MinAlpha of 0.2 takes
		/// 800 seconds.
		/// </summary>
		public float FadeSpeed = 0.001f;
		public float MinAlpha = 0.2f;
		public CanvasGroup Group;
        public Image MessageTypeIcon;
		public Button ClickButton;
		public Button DismissButton;
		public TextMeshProUGUI MessageText;

		TownMessage mMessage;
		float mMaxHeight = 100;
		int mAutoDismissAlarmHandle;
		RectTransform mRectTransform;
		AnimateOutState mAnimateOutState;
		float mAlpha;

		/// <summary>
		/// NotAnimating also works as a cancel flag: ClearMessage or a new DisplayMessage resets
		/// it, which ends a running AnimateOut without hiding the row.
		/// </summary>
		enum AnimateOutState
		{
			NotAnimating,
			Animating,
			Paused
		}

		void Awake()
		{
			ClickButton.onClick.AddListener(OnButtonClicked);
			DismissButton.onClick.AddListener(ClearMessage);
			mRectTransform = base.transform as RectTransform;
			// This runs before DisplayMessage shrinks sizeDelta, so it records the full height
			// that AnimateIn grows back to.
			mMaxHeight = mRectTransform.rect.height;

			SetAlpha(1.0f);
		}

		public void ClearIfMessageMatches(int messageId)
		{
			if (mMessage != null && messageId == mMessage.Id)
			{
				ClearMessage();
			}
		}

		public void ClearMessage()
		{
			MessageText.text = string.Empty;
			// Zero means there is nothing to dismiss, so a message whose Id is 0 is never passed
			// to DismissMessage.
			int idToDismiss = 0;

			if (mMessage != null)
			{
				idToDismiss = mMessage.Id;
				mMessage = null;
			}

			if (mAutoDismissAlarmHandle != 0)
			{
				Services.AlarmService.CancelAlarm(mAutoDismissAlarmHandle);
				mAutoDismissAlarmHandle = 0;
			}

			// Deactivating the object also stops any AnimateIn or AnimateOut coroutine running on
			// it.
			gameObject.SetActive(false);
			mAnimateOutState = AnimateOutState.NotAnimating;

			if (idToDismiss != 0)
			{
				Services.Town.DismissMessage(idToDismiss);
			}
		}

		public bool DisplayMessage(TownMessage message)
		{
			// Re-showing the message already in this row returns false, so the caller does not
			// treat it as new and the animation and alarm are not restarted.
			if (mMessage != null && mMessage.Id == message.Id)
			{
				return false;
			}

            MessageTypeIcon.sprite = Services.Town.TownMessageTypeIcons[(int)message.Type];
            mAnimateOutState = AnimateOutState.NotAnimating;

			mMessage = message;
			MessageText.text = mMessage.LocalizedText;

			// A TimeOutTime of zero or less schedules no alarm, so the message stays until it is
			// dismissed.
			if (message.TimeOutTime > 0)
			{
				mAutoDismissAlarmHandle = Services.AlarmService.AddAlarmForExactTriggerTime(gameObject, "Message dismiss timer", Services.DateTime.StartingGameTicks + message.TimeOutTime, OnMessageTimedOut);
			}

			SetAlpha(1.0f);
			gameObject.SetActive(true);

			// Start closed and animate open
			Vector2 size = mRectTransform.sizeDelta;
			size.y = MinHeight;
			mRectTransform.sizeDelta = size;
			// Unscaled time keeps the opening animation running while the game is paused; at 400
			// per second, growing from 20 to 100 takes 0.2 seconds.
			StartCoroutine(AnimateIn());
			return true;
		}

		IEnumerator AnimateIn()
		{
			Vector2 size = mRectTransform.sizeDelta;

			while (size.y < mMaxHeight)
			{
				size.y = Mathf.Min(size.y + Time.unscaledDeltaTime * AnimateSpeed, mMaxHeight);
				mRectTransform.sizeDelta = size;
				yield return null;
			}
		}

		void OnMessageTimedOut()
		{
			mAnimateOutState = AnimateOutState.Animating;
			mAutoDismissAlarmHandle = 0;

			// If the row is already inactive, no fade starts and the state stays Animating.
			if (gameObject.activeSelf)
			{
				StartCoroutine(AnimateOut());
			}
		}

		IEnumerator AnimateOut()
		{
			// While the fade is paused the loop keeps yielding without changing alpha, so the fade
			// picks up where it stopped.
			while (mAnimateOutState != AnimateOutState.NotAnimating && mAlpha > MinAlpha)
			{
				if (mAnimateOutState != AnimateOutState.Paused)
				{
					float newAlpha = Mathf.Max(mAlpha - Time.unscaledDeltaTime * FadeSpeed, MinAlpha);
					SetAlpha(newAlpha);
				}

				yield return null;
			}

			// The row is hidden only if the fade reached MinAlpha, not if it was cancelled.
			if (mAnimateOutState != AnimateOutState.NotAnimating)
			{
				mAnimateOutState = AnimateOutState.NotAnimating;
				this.gameObject.SetActive(false);
			}
		}

		void OnButtonClicked()
		{
			if (mMessage != null)
			{
				// A linked object takes priority, so an application message with a linked object
				// zooms to that object instead of opening the applicants widget.
				if (mMessage.LinkedObjectId != 0)
				{
					GameObject obj = Services.ObjectManager.GetObject(mMessage.LinkedObjectId);
					if (obj != null)
					{
						if (Services.CharacterManager.IsPlayerControllableCharacter(mMessage.LinkedObjectId))
						{
							Services.CharacterManager.ClearSelectedList();
							Services.CharacterManager.AddToSelectedList(mMessage.LinkedObjectId);
						}
						Services.UI.RequestCameraZoomToTarget(obj);
					}
				}
				else if (mMessage.Type == TownMessage.MessageType.TownApplication)
				{
					Services.EventsManager.TriggerDelayedEvent(GlobalEventType.kShowTownApplicantsWidget);
				}
			}
		}

		void SetAlpha(float alpha)
		{
			mAlpha = alpha;
			Group.alpha = mAlpha;
		}

		public void OnPointerEnter(PointerEventData eventData)
		{
			if (mAnimateOutState == AnimateOutState.Animating)
			{
				mAnimateOutState = AnimateOutState.Paused;
				SetAlpha(1.0f);
			}
		}

		public void OnPointerExit(PointerEventData eventData)
		{
			if (mAnimateOutState == AnimateOutState.Paused)
			{
				mAnimateOutState = AnimateOutState.Animating;
			}
		}
	}

}
