/*
 * Shows one stat's icon, localized name, tooltip, value and optional modifier, and can offer plus
 * and minus buttons that change that stat's base value. Start wires up the buttons and calls
 * SetStatType to fill in the static parts. UpdateDisplay must then be called with a statistics
 * component, because it caches the StatData that the buttons act on. Until it is called, the
 * buttons do nothing. The buttons do not refresh the text themselves.
 */
using Assets.Scripts.Components;
using Assets.Scripts.Components.Stats;
using Assets.Scripts.Service;
using ModelShark;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.UI.Widgets.Citizens
{

    /// <summary>
    /// Helper class for displaying a single stat
    /// </summary>
    public class SingleStatDisplay : MonoBehaviour
    {
        public StatType Stat;

        public Image Thumbnail;

        public TextMeshProUGUI StatName;
        public TextMeshProUGUI Value;
        public TextMeshProUGUI ModifiedValue;

        /// <summary>
        /// Shows or hides both buttons at Start; they are wired only when both are assigned.
        /// </summary>
        public bool AllowChanging = false;
        public int  MaxValue      = 10;
        public Button Increase;
        public Button Decrease;
        
        public TooltipTrigger Tooltip;

        /// <summary>
        /// Cached by UpdateDisplay; null when that has not run yet or the component has no data for
        /// this stat.
        /// </summary>
        private StatData mStatData;

        void Start()
        {
            if(Increase != null && Decrease != null)
            {
                Increase.onClick.AddListener(IncreaseStat);
                Decrease.onClick.AddListener(DecreaseStat);
                
                Increase.gameObject.SetActive(AllowChanging);
                Decrease.gameObject.SetActive(AllowChanging);
            }

            if (ModifiedValue != null)
                ModifiedValue.text = string.Empty;
            
            SetStatType(Stat);
        }

        public void SetStatType(StatType newStatType)
        {
            Stat = newStatType;
            
            var statName = GlobalGameData.Tuning.GetStatUIInfo(Stat);

            Thumbnail.sprite = statName.Icon;

            var localizedName = statName.GetLocalizedName();

            if (StatName != null)
                StatName.text = localizedName;

            // The tooltip keys must match the field names the tooltip template expects.
            Tooltip.SetText("TitleText", localizedName);
            Tooltip.SetText("BodyText", statName.GetLocalizedDescription());
        }

        public void UpdateDisplay(StatisticComponent statComp, bool useBaseStat, bool isStatTotalMaxed)
        {
            mStatData = statComp.GetStatData(Stat);
            var value = 0;
            if (mStatData != null)
            {
                // A missing stat displays as 0, which also disables the decrease button.
                value = useBaseStat ? mStatData.BaseValue : mStatData.Value;
            }

            Value.text = value.ToString();
            if (useBaseStat && ModifiedValue != null && mStatData != null)
            {
                // The modifier is the gap between the current value and the base value. For
                // example, base 4 and value 6 shows "+2" in the positive colour, while base 5 and
                // value 3 shows "-2" in the negative colour.
                var modifiedValue = mStatData.Value - mStatData.BaseValue;
                if (modifiedValue != 0)
                {
                    var sign = modifiedValue < 0 ? "-" : "+";
                    ModifiedValue.text = sign + Mathf.Abs(modifiedValue);
                    ModifiedValue.color = modifiedValue > 0 ? 
                        GlobalGameData.Tuning.PositiveColor :
                        GlobalGameData.Tuning.NegativeColor;
                }
                else
                {
                    ModifiedValue.text = string.Empty;
                }
            }

            if(Increase != null && Decrease != null)
            {
                // Increase is allowed only below MaxValue while the overall stat total is not
                // maxed; decrease is allowed only above 1, so the lowest value reachable through
                // the buttons is 1.
                Increase.interactable = value < MaxValue && !isStatTotalMaxed;
                Decrease.interactable = value > 1;
            }
        }

        /// <summary>
        /// Changes only the label, not the cached stat data or the button states.
        /// </summary>
        public void ForceUpdateValue(int newValue)
        {
            Value.text = newValue.ToString();
        }

        public void IncreaseStat()
        {
            if (mStatData != null)
            {
                int currentBaseValue = mStatData.BaseValue;
                // These methods do no range check of their own; the limits come from the
                // interactable states set in UpdateDisplay.
                mStatData.SetBaseValue(currentBaseValue + 1);
            }
        }

        public void DecreaseStat()
        {
            if (mStatData != null)
            {
                int currentBaseValue = mStatData.BaseValue;
                mStatData.SetBaseValue(currentBaseValue - 1);
            }
        }
    }
}
