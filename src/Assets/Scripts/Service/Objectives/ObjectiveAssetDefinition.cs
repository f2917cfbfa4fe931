using Assets.Scripts.Components.Tuning;
using Assets.Scripts.Service.Events;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Localization;

namespace Assets.Scripts.Service.Objectives
{
	public abstract class ObjectiveAssetDefinition : AssetTuningDefinition
	{
		public LocalizedString Name;
		public LocalizedString Description;
		public Sprite Icon;

		/// <summary>
		/// When this is set the objective is met when the goal has been met once, even if its not met now.
		/// </summary>
		public bool UseHasEverBeenMet;

		public GlobalEventType UpdateOnEvent;

		/// <summary>
		/// How hard is this objective.
		/// Negative one indicates an objective hasn't been set to a specific difficulty rating, and should be skipped for Hard levels.
		/// </summary>
		public int DifficultyRating;

		public abstract bool IsMet(GameObject owner, BaseEventData eventData);

		public virtual string GetLocalizedName()
		{
			return Localization.LocalizeString(Name);
		}

		public virtual string GetLocalizedDescription()
		{
			return Localization.LocalizeString(Description);
		}

		/// <summary>
		/// Returns the progress text to use to update the UI.
		/// Returns null is fine if no update is required.
		/// </summary>
		/// <returns>The progress text.</returns>
		public virtual string GetProgressText(GameObject owner)
		{
			return null;
		}
	}
}
