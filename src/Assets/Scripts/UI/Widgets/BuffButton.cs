/*
 * Displays one buff instance as an icon button with an alignment-based background, a stack count,
 * a countdown and a tooltip. UpdateData fills all of these from the buff. It also starts or stops
 * a coroutine that refreshes the countdown text while the widget is enabled, and OnEnable and
 * OnDisable resume or halt that coroutine. Clicks try to solve the buff; with cheats enabled and
 * Control held, they remove it from its actor instead.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Assets.Scripts.Service;
using Assets.Scripts.Components.Buff;
using Assets.Scripts.Components;
using ModelShark;
using UnityEngine.EventSystems;
using Assets.Scripts.Components.Motives;

namespace  Assets.Scripts.UI.Widgets
{
	public class BuffButton : MonoBehaviour, IPointerClickHandler
    {
        /// <summary>
        /// The countdown text refreshes twice per second.
        /// </summary>
        const float kTimerUpdateIntervalSecs = 0.5f;

		public Image Icon;
		public TextMeshProUGUI TimeRemainingText;
		public Image TimeRemainingBG;
		public TextMeshProUGUI StacksText;
		public Image BackgroundImage;
        public UnityEngine.UI.Button SolveButton;
		public Sprite PositiveBG;
		public Sprite NegativeBG;
		public Sprite NeutralBG;
		public UnityEngine.Localization.LocalizedString ClickToSolve;
		public UnityEngine.Localization.LocalizedString BuffTypePositive;
		public UnityEngine.Localization.LocalizedString BuffTypeNegative;
		public UnityEngine.Localization.LocalizedString BuffTypeNeutral;

        BuffInstance mDisplayedBuff;
        TooltipTrigger mTooltip;
        Coroutine mTimerTextUpdate;


        void Awake()
        {
            // UpdateData uses this tooltip without a null check, so a TooltipTrigger must sit on
            // the same GameObject.
            mTooltip = GetComponent<TooltipTrigger>();
        }

        void OnEnable()
        {
            // TimeRemainingBG.enabled doubles as the flag that the buff has a positive expire
            // time, so re-enabling resumes the countdown only for timed buffs.
            if (mDisplayedBuff != null && TimeRemainingBG.enabled && mTimerTextUpdate == null)
            {
                mTimerTextUpdate = StartCoroutine(UpdateTimeText());
            }
        }

        void OnDisable()
        {
            // Clearing the handle lets OnEnable or UpdateData start a fresh coroutine later
            // without launching a second one.
            if (mTimerTextUpdate != null)
            {
                StopCoroutine(mTimerTextUpdate);
                mTimerTextUpdate = null;
            }
        }

        public void OnBuffClicked()
        {
            // With cheats enabled, Control plus a click removes the buff's definition from the
            // actor's BuffComponent and skips the solve attempt.
            if (GlobalGameData.Options.CheatsEnabled)
            {
                if (Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl))
                {
                    mDisplayedBuff.Actor.GetComponent<BuffComponent>().RemoveBuff(mDisplayedBuff.Definition);
                    return;
                }
            }

            if (mDisplayedBuff != null)
            {
                mDisplayedBuff.TryToSolve(true);
            }
        }

        public void UpdateData(BuffInstance buff)
        {
            mDisplayedBuff = buff;
            BuffAssetDefinition definition = buff.Definition;
            Icon.sprite = definition.Icon;

            if (SolveButton != null)
            {
                // A buff counts as solvable only when its definition names a motive other than
                // UNKNOWN; cheats keep the button clickable either way.
                bool canInteract = (definition.MotiveToSolve != Motive.UNKNOWN);
                SolveButton.interactable = canInteract || GlobalGameData.Options.CheatsEnabled;
                if (canInteract)
                {
                    Services.Tips.TryTriggerTip("Tip_SolvingDebuffs");
                }
            }

            if (TimeRemainingText != null)
            {
                // ExpireTime is read as remaining milliseconds. A positive value such as 90000
                // shows the formatted countdown, while zero or a negative value hides it.
                long remainingTimeMs = mDisplayedBuff.ExpireTime;
                if (remainingTimeMs > 0)
                {
                    TimeRemainingText.text = Services.AlarmService.GetFormattedRemainingTime(remainingTimeMs);
                    TimeRemainingBG.enabled = true;
                    // StartCoroutine cannot run on an inactive object, so when the widget is
                    // inactive the start is left to OnEnable.
                    if (mTimerTextUpdate == null && isActiveAndEnabled)
                    {
                        mTimerTextUpdate = StartCoroutine(UpdateTimeText());
                    }
                    mTooltip.TurnSectionOn("TimeOutSection");
                    // The tooltip receives the raw millisecond count as text, not the formatted
                    // string.
                    mTooltip.SetText("TimeOut", remainingTimeMs.ToString());
                }
                else
                {
                    TimeRemainingText.text = " ";
                    TimeRemainingBG.enabled = false;
                    if (mTimerTextUpdate != null)
                    {
                        StopCoroutine(mTimerTextUpdate);
                        mTimerTextUpdate = null;
                    }
                    mTooltip.TurnSectionOff("TimeOutSection");
                    mTooltip.SetText("TimeOut", string.Empty);
                }
            }

            string alignment = null;
            BackgroundImage.sprite = GetBGImage(buff.Alignment, out alignment);
			// The stack count appears only when the definition allows more than one stack, so a
			// MaxStacks of 1 always leaves this text blank.
			StacksText.text = (definition.MaxStacks > 1) ? buff.Stacks.ToString() : string.Empty;

            GameObject buffActor = buff.Actor;
            string description = Localization.LocalizeString(definition.Description, buffActor);

            // The click-to-solve hint uses the same solvability test as SolveButton, so the hint
            // and the button agree.
            if (buff.Definition.MotiveToSolve != Motive.UNKNOWN)
            {
                description = description + "\n" + Localization.LocalizeString(ClickToSolve);
            }

            mTooltip.SetText("TitleText", Localization.LocalizeString(definition.Name, buffActor));
            mTooltip.TurnSectionOn("SubTitleSection");
            mTooltip.SetText("SubTitle", alignment);
            // The buff writes its own stat entries into the tooltip before the body text and
            // images are set.
            buff.SetTooltipStats(mTooltip);
            mTooltip.SetText("BodyText", description);
            mTooltip.SetImage("ItemImage", definition.Icon);
            mTooltip.SetImage("ImageBG", BackgroundImage.sprite);
        }

        /// <summary>
        /// The loop waits before each refresh because UpdateData already wrote the first value.
        /// Negative times are clamped to 0, so the text stops at zero instead of vanishing. The
        /// loop exits only when mDisplayedBuff is null; otherwise OnDisable or UpdateData stops it.
        /// </summary>
        System.Collections.IEnumerator UpdateTimeText()
        {
            while (mDisplayedBuff != null)
            {
                yield return new WaitForSeconds(kTimerUpdateIntervalSecs);

                long remainingTimeMs = mDisplayedBuff.ExpireTime;
                if (remainingTimeMs < 0)
                {
                    remainingTimeMs = 0;
                }
                TimeRemainingText.text = Services.AlarmService.GetFormattedRemainingTime(remainingTimeMs);
            }
        }

        /// <summary>
        /// All three mood levels and the Other value of each sign share one sprite and one
        /// localized subtitle. NotYetCalculated and any unlisted value fall through to neutral.
        /// </summary>
        Sprite GetBGImage(BuffInstance.CalculatedAlignment alignment, out string localizedAlignment)
        {
            switch (alignment)
            {
                case BuffInstance.CalculatedAlignment.Mood_Positive_1:
                case BuffInstance.CalculatedAlignment.Mood_Positive_2:
                case BuffInstance.CalculatedAlignment.Mood_Positive_3:
                case BuffInstance.CalculatedAlignment.Other_Positive:
                    localizedAlignment = Localization.LocalizeString(BuffTypePositive);
                    return PositiveBG;
                case BuffInstance.CalculatedAlignment.Mood_Negative_1:
                case BuffInstance.CalculatedAlignment.Mood_Negative_2:
                case BuffInstance.CalculatedAlignment.Mood_Negative_3:
                case BuffInstance.CalculatedAlignment.Other_Negative:
                    localizedAlignment = Localization.LocalizeString(BuffTypeNegative);
                    return NegativeBG;
                case BuffInstance.CalculatedAlignment.NotYetCalculated:
                case BuffInstance.CalculatedAlignment.Other_Neutral:
                default:
                    localizedAlignment = Localization.LocalizeString(BuffTypeNeutral);
                    return NeutralBG;
            }
        }

        /// <summary>
        /// The right-click cheat removal checks only the right Control key, unlike OnBuffClicked,
        /// which accepts either Control key.
        /// </summary>
        public void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Right)
            {
                if (GlobalGameData.Options.CheatsEnabled)
                {
                    if (Input.GetKey(KeyCode.RightControl))
                    {
                        mDisplayedBuff.Actor.GetComponent<BuffComponent>().RemoveBuff(mDisplayedBuff.Definition);
                    }
                }
            }
        }
    }
}
