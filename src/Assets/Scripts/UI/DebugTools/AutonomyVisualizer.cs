/*
 * Shows debug text about the character picked in a shared character dropdown and rewrites it on
 * every GUI pass. The dropdown index chooses one of three log kinds. OnGUI then reads the matching
 * component on the selected character and writes its debug string into m_Text, or a placeholder
 * when that component is missing. Enabling and disabling this panel raises and lowers the
 * dropdown's visibility count, so the dropdown shows while requests are held. Two button handlers
 * switch autonomy on or off and switch automatic screenshots on or off.
 */
using Assets.Scripts.Animation;
using Assets.Scripts.Components;
using Assets.Scripts.Interactions;
using Assets.Scripts.Service;
using TMPro;
using UnityEngine;

namespace Assets.Scripts.UI.DebugTools
{
  public class AutonomyVisualizer : MonoBehaviour
  {
    // Log types of which we can show debug logs on the index of in the dropdown options
    enum LogType
    {
      Autonomy,
      Routing,
      Animation,
    }

    [SerializeField]
    private DebugCharacterDropDown m_CharacterDropDown;
    [SerializeField]
    private TextMeshProUGUI m_Text;

    /// <summary>
    /// Zero is Autonomy, so the first option is used until the dropdown reports a change.
    /// </summary>
    private LogType mLogType = 0;

    private void OnEnable()
    {
      m_CharacterDropDown.IncrementVisibility();
    }

    private void OnDisable()
    {
      m_CharacterDropDown.DecrementVisibility();
    }

    public void OnDropDownChanged(int newIndex)
    {
      mLogType = (LogType)newIndex;
    }

    public void ToggleAutonomy()
    {
      if (Services.AutonomyScheduler.RunAutonomy)
      {
        Services.AutonomyScheduler.RunAutonomy = false;
      }
      else
      {
        Services.AutonomyScheduler.RunAutonomy = true;
      }
    }

    public void ToggleScreenshots()
    {
      // Any positive value counts as on. Toggling from on stores -1, and toggling from any
      // non-positive value stores 5.
      if(Services.UI.AutoTakeScreenshotTime > 0.0f)
      {
        Services.UI.AutoTakeScreenshotTime = -1.0f;
      }
      else
      {
        Services.UI.AutoTakeScreenshotTime = 5.0f;
      }
    }

    private void OnGUI()
    {
      GameObject character = m_CharacterDropDown.Selected;
      // Checked every pass because Selected can change at any time from the dropdown.
      if (character == null)
      {
        m_Text.text = "No Character Selected";
        return;
      }

      switch(mLogType)
      {
        case LogType.Autonomy:
          AutonomyComponent auto = character.GetComponent<AutonomyComponent>();
          InteractionQueueComponent queue = character.GetComponent<InteractionQueueComponent>();
          string autonomyText = auto != null ? auto.DebugAutonomyVisualizerData : "No Autonomy Component";
          string queueText = "no interaction queue comp";
          if (queue != null)
          {
            Interaction running = queue.RunningInteraction;
            Interaction visible = queue.CurrentVisibleInteraction;
            queueText = running != null ? "Running: " + running : "idle";
            // Casting to object compares references and bypasses any overloaded equality on
            // Interaction. The visible line is added only when it is a different instance from the
            // running one, which includes one being null while the other is not.
            if ((object)running != (object)visible)
            {
              queueText += "\n " + (visible != null ? "Visible: " + visible : "no visible interaction");
            }
          }
          m_Text.text = queueText + " \nLast Autonomy Run: \n" + autonomyText;
          break;
        case LogType.Routing:
          RoutingComponent cmp = character.GetComponent<RoutingComponent>();
          m_Text.text = cmp != null ? cmp.GetDebugLog() : "No Routing Component";
          break;

        case LogType.Animation:
          // GetComponentInChildren searches the character object and all of its descendants.
          AnimatorHandler handler = character.GetComponentInChildren<AnimatorHandler>();
          m_Text.text = handler != null ? handler.GetDebugLog() : "No Animator Owner Component";
          break;
        default:
          break;
      }
    }
  }
}
