/*
 * Shows a rotating thought-balloon icon above the represented object, cycling between a display
 * phase and a cooldown phase on game ticks. Start places the balloon above the health display,
 * converts the minute settings to ticks and arms the timer. OnUpdate then alternates two calls:
 * ChooseNextBalloon when the balloon is hidden, and ShowBalloon(null) when it is visible.
 * ShowBalloon sets the next deadline each time it runs. A buffs-changed event hides a balloon
 * early if its linked buff is gone.
 */
using Assets.Scripts.Components.Buff;
using Assets.Scripts.Components.Headlines;
using Assets.Scripts.Components.Tuning;
using Assets.Scripts.HelperClasses;
using Assets.Scripts.Interactions;
using Assets.Scripts.Service;
using Assets.Scripts.Service.Events;
using Assets.Scripts.UI.Widgets.Headlines;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Assets.Scripts.Components
{
	public class ThoughtBalloonComponent : HeadlineComponent, IGlobalEventHandler
	{
		public class ThoughtBalloonDefinition
		{
			public Sprite Icon;
			public Color BackgroundColor;
			public bool HasOverlaySymbol;
			public BuffAssetDefinition LinkedBuffDef;
		}

		/// <summary>
		/// Upper bound, exclusive, of the random ticks added to each deadline, so the change times
		/// are not perfectly regular.
		/// </summary>
		public int TickVariance = 5000;
		public float LastUserDirectedInteractionWeight = 50f;
		public float ThoughtBalloonNoneWeight = 100f;

		public ThoughtBalloonDisplayWidget ThoughtPrefab;
		public int BalloonDisplayMinutes;
		public int DisplayCooldownMinutes;

		private long mNextChangeBalloonTime;
		/// <summary>
		/// Replaced in Start by BalloonDisplayMinutes times 60000.
		/// </summary>
		private long mBalloonDisplayTicks = 1000L;
		private long mDisplayCooldownTicks = 1000L;
		private ThoughtBalloonDisplayWidget mCurrentlyDisplayedBalloon;
		private WeightedRandomSelector mThoughtBalloonChooser = new WeightedRandomSelector();
		private BuffComponent mBuffComponent;
		private AutonomyComponent mAutonomyComponent;
		private InteractionQueueComponent mInteractionQueueComponent;
		
		private void Start()
		{
			HeadlineManagerComponent component = RepresentativeObject.GetComponent<HeadlineManagerComponent>();
			Vector3 localPosition = RootTransform.localPosition;
			localPosition.y = component.HealthDisplayHeight + localPosition.y;
			RootTransform.localPosition = localPosition;
			SetVisible(false);
			mBalloonDisplayTicks = BalloonDisplayMinutes * 60000L;
			mDisplayCooldownTicks = DisplayCooldownMinutes * 60000L;
			mBuffComponent = RepresentativeObject.GetComponent<BuffComponent>();
			mAutonomyComponent = RepresentativeObject.GetComponent<AutonomyComponent>();
			mInteractionQueueComponent = RepresentativeObject.GetComponent<InteractionQueueComponent>();
			// A value of -1 turns cycling off for good; OnUpdate checks for it first. A value of 0
			// makes the first update choose a balloon right away.
			mNextChangeBalloonTime = (BalloonDisplayMinutes > 0) ? 0L : -1L;
			// Keyed by the represented object's instance ID, so that object's buff changes reach
			// OnEvent.
			Services.EventsManager.AddListener(GlobalEventType.kBuffsChanged, gameObject, RepresentativeObject.GetInstanceID());
		}

		protected override void OnUpdate()
		{
			if (mNextChangeBalloonTime < 0L)
			{
				return;
			}
			if (Services.DateTime.GameTicksElapsed > mNextChangeBalloonTime)
			{
				if (IsVisible)
				{
					ShowBalloon(null);
				}
				else
				{
					ChooseNextBalloon();
				}
			}
		}

		public void ShowBalloon(ThoughtBalloonDefinition def)
		{
			// A definition with no icon counts as "no balloon". That covers the empty "none"
			// option that ChooseNextBalloon adds.
			if (def != null && def.Icon != null)
			{
				SetVisible(true);
				if (mCurrentlyDisplayedBalloon == null)
				{
					// The widget is taken from the UI headline pool only once, then reused until
					// the balloon is hidden.
					mCurrentlyDisplayedBalloon = Services.UI.GetHeadline(ThoughtPrefab.gameObject).GetComponent<ThoughtBalloonDisplayWidget>();
				}
				mCurrentlyDisplayedBalloon.DisplayThoughtBalloon(RepresentativeObject, RootTransform, def);
			}
			else
			{
				SetVisible(false);
				if (mCurrentlyDisplayedBalloon != null)
				{
					mCurrentlyDisplayedBalloon.DisplayThoughtBalloon(null, null, null);
					// The balloon is cleared before it goes back to the pool, so a reused widget
					// carries no old owner or icon.
					Services.UI.ReturnHeadline(mCurrentlyDisplayedBalloon.gameObject);
					mCurrentlyDisplayedBalloon = null;
				}
			}
			if (BalloonDisplayMinutes > 0)
			{
				// A visible balloon gets the display time and a hidden one gets the cooldown. For
				// example, with BalloonDisplayMinutes at 2 and TickVariance at 5000, the deadline
				// is now plus 120000 plus a value from 0 to 4999.
				mNextChangeBalloonTime = Services.DateTime.GameTicksElapsed + (IsVisible ? mBalloonDisplayTicks : mDisplayCooldownTicks) + Random.Range(0, TickVariance);
			}
			else
			{
				mNextChangeBalloonTime = -1;
			}
		}

		private void ChooseNextBalloon()
		{
			// Candidates are rebuilt from current state on every choice, so buffs or interactions
			// that have ended never carry over.
			mThoughtBalloonChooser.Clear();
			if (mBuffComponent != null)
			{
				foreach (BuffInstance buff in mBuffComponent.Buffs)
				{
					// Hidden buffs and buffs with zero weight are skipped. Each buff balloon is
					// tinted by its alignment and keeps its definition for the check in OnEvent.
					if (buff.Definition.ThoughtBalloonWeight > 0f && !buff.IsHidden)
					{
						ThoughtBalloonDefinition value = new ThoughtBalloonDefinition();
						value.Icon = buff.Definition.Icon;
						value.BackgroundColor = GlobalGameData.Tuning.BuffInstanceAlignmentColors[(int)buff.Alignment];
						value.LinkedBuffDef = buff.Definition;
						mThoughtBalloonChooser.AddWeightedOption(value, buff.Definition.ThoughtBalloonWeight);
					}
				}
			}
			if (mAutonomyComponent != null && mAutonomyComponent.LastQueuedUserDirectedInteraction.Definition != null)
			{
				InteractionAssetDefinition definition = mAutonomyComponent.LastQueuedUserDirectedInteraction.Definition;
				if (definition.ShowThoughtBalloonIfLastUserDirected && definition.Icon != null)
				{
					ThoughtBalloonDefinition value2 = new ThoughtBalloonDefinition();
					value2.Icon = definition.Icon;
					value2.BackgroundColor = GlobalGameData.Tuning.NeutralColor;
					// This option uses the fixed tunable weight, not a weight taken from the
					// interaction.
					mThoughtBalloonChooser.AddWeightedOption(value2, LastUserDirectedInteractionWeight);
				}
			}
			if (mInteractionQueueComponent != null && mInteractionQueueComponent.CurrentVisibleInteraction != null)
			{
				InteractionAssetDefinition definition2 = mInteractionQueueComponent.CurrentVisibleInteraction.Definition;
				if (definition2.ThoughtBalloonWeight > 0 && definition2.Icon != null)
				{
					ThoughtBalloonDefinition value3 = new ThoughtBalloonDefinition();
					value3.Icon = definition2.Icon;
					value3.BackgroundColor = GlobalGameData.Tuning.NeutralColor;
					mThoughtBalloonChooser.AddWeightedOption(value3, definition2.ThoughtBalloonWeight);
				}
			}
			// The icon-less option is always added, so showing nothing can win and simply starts
			// the cooldown.
			mThoughtBalloonChooser.AddWeightedOption(new ThoughtBalloonDefinition(), ThoughtBalloonNoneWeight);
			object obj = mThoughtBalloonChooser.ChooseWeightedRandom();
			if (obj != null)
			{
				ShowBalloon(obj as ThoughtBalloonDefinition);
			}
		}

		public void OnEvent(GlobalEventType eventType, BaseEventData eventData)
		{
			if (eventType == GlobalEventType.kBuffsChanged && mCurrentlyDisplayedBalloon != null)
			{
				BuffAssetDefinition linkedBuffDef = mCurrentlyDisplayedBalloon.ThoughtBalloonDefinition.LinkedBuffDef;
				// Balloons from interactions have no linked buff, so buff changes never hide them.
				if (linkedBuffDef != null && !mBuffComponent.HasBuff(linkedBuffDef))
				{
					ShowBalloon(null);
				}
			}
		}
	}
}
