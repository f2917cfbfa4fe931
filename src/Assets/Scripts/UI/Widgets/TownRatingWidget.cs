using Assets.Scripts.Service;
using Assets.Scripts.Service.Events;
using ModelShark;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.UI;


namespace Assets.Scripts.UI.Widgets
{
	/*
	 * TownRatingWidget
	 * Container for 'star' images that should update the fillAmount of the image based on the Town's popularity value.
	 * 0 popularity should be 0% and 1 from one star to the next.
	 */
	public class TownRatingWidget : MonoBehaviour
	{
		public Image[] Stars;
		public Sprite StarFilled;
		public Sprite StarEmpty;

		public float RoundFactor = 5.0f;

		public TooltipTrigger TownRatingTooltip;
		public LocalizedString TownRatingTooltipTitle;

		public void UpdateVisuals()
		{
			float popularity = Services.Town.Popularity;
			int popularity0To5 = Services.Town.GetPopularity0To5();

			int[] thresholds = Services.LevelTuning.DifficultyAdjustedPopularityThresholds;
			int start = 0;
			float currentPopValue = 0;
			int nextStarThreshold = 0;

			for (int i = 0; i < Stars.Length; ++i)
			{
				if (popularity0To5 > i) // below our current popularity threshold, mark full
				{
					Stars[i].fillAmount = 1.0f;
				}
				else if (i == popularity0To5) // at our current pop threshold
				{
					currentPopValue = popularity - start; // subtract from our current pop value our lower end
					nextStarThreshold = thresholds[i]; // the full amount to reach our next star
					float fillAmount = Mathf.Clamp01(currentPopValue / nextStarThreshold); // clamp for usage as a fill amount
					fillAmount = Mathf.FloorToInt(fillAmount * RoundFactor) / RoundFactor; // round down - hack for 1.0f issues
					Stars[i].fillAmount = fillAmount;
				}
				else // above our current popularity threshold, mark empty
				{
					Stars[i].fillAmount = 0;
				}

				start += thresholds[i]; // add this count to our start for the next star
			}

			if (TownRatingTooltip != null)
			{
				TownRatingTooltip.SetText("TitleText", Localization.LocalizeString(TownRatingTooltipTitle, (int)currentPopValue, nextStarThreshold));
			}
		}
	}
}
