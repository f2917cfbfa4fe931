/*
 * Shows one objective as a list row and refreshes itself whenever its tracker reports a change.
 * SetTracker registers OnTrackerChanged as the listener and calls it once right away, so the row
 * is correct before the first change.
 */
using Assets.Scripts.Service.Objectives;
using ModelShark;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.UI.Widgets
{
  public class ObjectiveListItem : MonoBehaviour
  {
    public TextMeshProUGUI Label;
    public Image ToggleObject;
    public TooltipTrigger Tooltip;
    public Color TextColorActive;
    public Color TextColorCompleted;
    public Sprite IconCompleted;
    public Sprite IconInProgress;
    private ObjectiveTracker mTracker;

    public void SetTracker(ObjectiveTracker objectiveTracker)
    {
      mTracker = objectiveTracker;
      mTracker.SetChangeListener(OnTrackerChanged);
      OnTrackerChanged();
    }

    public void OnTrackerChanged()
    {
      // The label is rebuilt from the localized name each time, so strike-through tags do not pile
      // up over repeated updates.
      Label.text = mTracker.Tuning.GetLocalizedName();
      bool currentlyMet = mTracker.CurrentlyMet;
      ToggleObject.sprite = currentlyMet ? IconCompleted : IconInProgress;
      Label.color = currentlyMet ? TextColorCompleted : TextColorActive;
      if (currentlyMet)
        Label.text = "<s>" + Label.text + "</s>";
      if (!(Tooltip != null))
        return;
      string completionText = mTracker.Tuning.GetLocalizedDescription();
      Tooltip.SetText("BodyText", completionText);
      // The tooltip is enabled only for unmet objectives with a non-empty description.
      Tooltip.enabled = !currentlyMet && !string.IsNullOrEmpty(completionText);
    }
  }
}
