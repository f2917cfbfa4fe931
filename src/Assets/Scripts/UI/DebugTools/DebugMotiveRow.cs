/*
 * Formats one motive or one stat of a character as a single line and writes it to the row's
 * TextMeshPro label. Each update replaces the whole text, so the same row can be refreshed every
 * time the panel redraws.
 */
using Assets.Scripts.Components.Motives;
using Assets.Scripts.Components.Stats;
using TMPro;
using UnityEngine;

namespace Assets.Scripts.UI.DebugTools
{
    // One line of the MotiveVisualizer debug panel: a motive or a stat of the selected character.
    public class DebugMotiveRow : MonoBehaviour
    {
        public TextMeshProUGUI TextController;

        public void UpdateFromMotive(MotiveIntensityPair motive)
        {
            MotiveDefinition tuning = motive.Tuning;
            // F1 rounds the value and the maximum to one decimal, F0 rounds the percentage to a
            // whole number and F2 rounds the intensity to two decimals. For example, a value of
            // 42.34 shows as 42.3, and the percentage is scaled by 100 before it is printed.
            string text = tuning.DesireType + ": " + motive.Value.ToString("F1") + " / " + motive.MaxValueWithOverride.ToString("F1")
                + " (" + (motive.GetCurrentValuePercentage() * 100f).ToString("F0") + "%)"
                + " intensity " + motive.GetIntensity().ToString("F2");
            if (motive.IsInStressExitRange())
            {
                text += " STRESS";
            }
            TextController.text = text;
        }

        public void UpdateFromStat(StatType type, StatData data)
        {
            string text = type + ": " + data.Value;
            // The unmodified value is added only when modifiers change the stat.
            if (data.Value != data.ValueWithoutModifiers)
            {
                text += " (without modifiers " + data.ValueWithoutModifiers + ")";
            }
            TextController.text = text;
        }
    }
}
