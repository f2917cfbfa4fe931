/*
 * Sets each tooltip's title and body once at Start from the tuning UI info of the stat at the same
 * index in DisplayedStats; TooltipTriggers needs at least as many entries, and stats without info
 * keep their text.
 */
using ModelShark;
using UnityEngine;
using UnityEngine.UI;
using Assets.Scripts.Components.Stats;
using Assets.Scripts.Service;

namespace Assets.Scripts.UI.Widgets
{
  public class StatTooltipWidget : MonoBehaviour
  {
    public StatType[] DisplayedStats;

    public TooltipTrigger[] TooltipTriggers;

    void Start()
    {
      for (int i = 0; i < DisplayedStats.Length; ++i)
      {
        TooltipTrigger trigger = TooltipTriggers[i];
        StatUIInfo statInfo = GlobalGameData.Tuning.GetStatUIInfo(DisplayedStats[i]);
        if (statInfo != null)
        {
          trigger.SetText("TitleText", statInfo.GetLocalizedName());
          trigger.SetText("BodyText", statInfo.GetLocalizedDescription());
        }
      }
    }
  }
}
