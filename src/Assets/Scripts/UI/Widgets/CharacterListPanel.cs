/*
 * Shows character buttons in a scrollable row drawn from a fixed pool. Awake creates MaxButtons
 * buttons from the prefab once and hides them all. UpdateButtons assigns character Guids to the
 * first children in order and clears the rest through HideButtonsAfterIndex. The scroll buttons
 * move the scrollbar by one button's share of the off-screen range.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.UI.Widgets
{
	/// <summary>
	/// A very simple comparison panel widget that displays citizens in a row, and allows for picking one by clicking on their icon.
	/// </summary>
	[DisallowMultipleComponent]
	public class CharacterListPanel : MonoBehaviour
	{
		public GameObject ButtonPrefab;

		public Transform ButtonParent;
		public GameObject HideablePanel;
		public Scrollbar Scrollbar;
		public Button ButtonScrollLeft;
		public Button ButtonScrollRight;

		public int MaxButtons = 14;
		public int MaxButtonsVisibleAtOnce = 6;
		/// <summary>
		/// Counts every Guid passed to UpdateButtons, including any beyond the number of child
		/// buttons.
		/// </summary>
		public int NumVisibleButtons { get; private set; }

		private int mNumButtonsNotVisible;

		protected virtual void Awake()
		{
			for (int i = 0; i < MaxButtons; i++)
			{
				GameObject characterButton = Instantiate(ButtonPrefab, ButtonParent);
				characterButton.name = "CharacterButton_" + i;
				characterButton.transform.SetSiblingIndex(i);
			}
			
			NumVisibleButtons = 0;
			HideButtonsAfterIndex(0);

			if (ButtonScrollLeft != null)
			{
				ButtonScrollLeft.onClick.AddListener(ScrollToLeft);
				ButtonScrollRight.onClick.AddListener(ScrollToRight);
			}
		}

		public void UpdateButtons(IEnumerable<Guid> selectedChars)
		{
			int i = 0;
			foreach (Guid guid in selectedChars)
			{
				if (i < ButtonParent.childCount)
				{
					ButtonParent.GetChild(i).gameObject.GetComponent<SelectableCharacterButton>().SetCharacter(guid, true);
				}

				i++;
			}
			
			NumVisibleButtons = i;
			
			HideButtonsAfterIndex(i);
			
			// Example: ten characters with six visible at once leaves four off screen, so each
			// scroll step moves the scrollbar by 1/4 = 0.25.
			mNumButtonsNotVisible = Mathf.Max(NumVisibleButtons - MaxButtonsVisibleAtOnce, 0);
			if (ButtonScrollLeft != null)
			{
				// Snaps the current position down to a whole button step: with four hidden and a
				// value of 0.6, floor(2.4) = 2 gives 0.5. With nothing hidden, the value becomes
				// 0.
				int numAdjacentOffscreenButtons = Mathf.FloorToInt(mNumButtonsNotVisible * Scrollbar.value);
				UpdateScrollbarValue(numAdjacentOffscreenButtons > 0 ? (float)numAdjacentOffscreenButtons / mNumButtonsNotVisible : 0.0f);
				ButtonScrollLeft.gameObject.SetActive(mNumButtonsNotVisible > 0);
				ButtonScrollRight.gameObject.SetActive(mNumButtonsNotVisible > 0);
			}
		}

		protected void HideButtonsAfterIndex(int i)
		{
			if (HideablePanel != null)
			{
				// The panel is shown only when at least one button is in use.
				HideablePanel.SetActive(i > 0);
			}

			// hide all buttons still active that weren't used
			while (i < ButtonParent.childCount)
			{
				ButtonParent.GetChild(i).gameObject.GetComponent<SelectableCharacterButton>().SetCharacter(Guid.Empty, false);
				i++;
			}
		}
		
		private void ScrollToLeft()
		{
			UpdateScrollbarValue(Scrollbar.value - 1.0f / mNumButtonsNotVisible);
		}
		
		private void ScrollToRight()
		{
			UpdateScrollbarValue(Scrollbar.value + 1.0f / mNumButtonsNotVisible);
		}

		private void UpdateScrollbarValue(float newVal)
		{
			// Clamps the value to 0..1 and disables the scroll button at whichever end has been
			// reached.
			Scrollbar.value = Mathf.Clamp01(newVal);
			ButtonScrollRight.interactable = Scrollbar.value < 1f;
			ButtonScrollLeft.interactable = Scrollbar.value > 0f;
		}
	}
}
