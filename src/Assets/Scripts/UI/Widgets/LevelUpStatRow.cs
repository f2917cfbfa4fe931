/*
 * Drives one stat row of a level-up display: a tooltip set from the stat's UI info, a starting
 * value, and an indicator that appears when the value changes. SetUpInitialValue must run before
 * ShowNewValue, because the comparison reads the text it wrote.
 */
using Assets.Scripts.Components.Stats;
using Assets.Scripts.Service;
using ModelShark;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.UI.Widgets
{
  public class LevelUpStatRow : MonoBehaviour
  {
    public StatType StatTypeShown;
    public TextMeshProUGUI StatInitialValueText;
    public Image StatUpImage;
    public TextMeshProUGUI StatUpValueText;

    private void Start()
    {
      TooltipTrigger componentInChildren = GetComponentInChildren<TooltipTrigger>();
      StatUIInfo statUiInfo = GlobalGameData.Tuning.GetStatUIInfo(StatTypeShown);
      // With no UI info for the stat, the tooltip keeps its existing text.
      if (statUiInfo == null)
        return;
      componentInChildren.SetText("TitleText", statUiInfo.GetLocalizedName());
      componentInChildren.SetText("BodyText", statUiInfo.GetLocalizedDescription());
    }

    public void SetUpInitialValue(int initialValue)
    {
      StatInitialValueText.text = initialValue.ToString();
      StatUpImage.enabled = false;
      StatUpValueText.enabled = false;
    }

    public void ShowNewValue(int newValue)
    {
      string str = newValue.ToString();
      // The check compares displayed strings, so an unchanged value leaves the up image and text
      // hidden.
      if (StatInitialValueText.text.Equals(str))
        return;
      StatUpImage.enabled = true;
      StatUpValueText.enabled = true;
      StatUpValueText.text = str;
    }
  }
}
