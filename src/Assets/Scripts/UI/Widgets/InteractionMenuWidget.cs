/*
 * Shows a menu of interaction buttons near a screen point and closes it once one is picked.
 * ShowInteractions clears the menu, fills buttons with the interactions that pass their test,
 * places the widget and marks it showing. OnInteractionSelected queues the chosen interaction and
 * hides the menu.
 */
using System.Collections.Generic;
using Assets.Scripts.Components.Autonomy;
using Assets.Scripts.Service;
using UnityEngine;

namespace Assets.Scripts.UI.Widgets
{
  public class InteractionMenuWidget : MonoBehaviour
  {
    public float EdgeClipX = 0.3f;
    public float EdgeClipY = 0.3f;
    public AudioClip OnShowMenu;
    public AudioClip OnInteractionSelectedSound;
    public InteractionMenuItem[] MenuButtons;
    private bool mIsShowing;
    private float mLastShowTime;

    /// <summary>
    /// Every set, whether showing or hiding, stamps Time.unscaledTime, so ShownTime is the real
    /// time since the last change of state, ignoring time scale.
    /// </summary>
    public bool IsShowing
    {
      get => mIsShowing;
      protected set
      {
        mIsShowing = value;
        mLastShowTime = Time.unscaledTime;
      }
    }

    public float ShownTime => Time.unscaledTime - mLastShowTime;

    private void Start() => Hide();

    public virtual void ShowInteractions(
      List<InteractionDefData> interactions,
      Vector3 showLocation)
    {
      Hide();
      int index1 = 0;
      foreach (InteractionDefData interaction in interactions)
      {
        // Interactions beyond the button count are dropped, and only those passing
        // ComprehensiveTest take a slot.
        if (index1 >= MenuButtons.Length)
          break;
        if (interaction.Def.ComprehensiveTest(interaction.Data))
        {
          MenuButtons[index1].SetInteraction(interaction);
          ++index1;
        }
      }
      Vector3 vector3 = Services.UI.MainCamera.ScreenToViewportPoint(showLocation);
      Vector2 canvasSize = Services.UI.CanvasSize;
      // Viewport coordinates run 0 to 1, so subtracting 0.5 centres them and the clamp keeps the
      // menu off the edges. Example: viewport x 0.95 gives 0.45, clamped to 0.3, which on a
      // 1920-wide canvas is an x of 576.
      float x = Mathf.Clamp(vector3.x - 0.5f, -EdgeClipX, EdgeClipX);
      float y = Mathf.Clamp(vector3.y - 0.5f, -EdgeClipY, EdgeClipY);
      ((RectTransform) transform).anchoredPosition = new(x * canvasSize.x, y * canvasSize.y);
      GlobalGameData.Instance.PlayUISound(OnShowMenu);
      IsShowing = true;
    }

    public virtual void Hide()
    {
      if (MenuButtons != null)
      {
        for (int index = 0; index < MenuButtons.Length; ++index)
          MenuButtons[index].Deactivate();
      }
      IsShowing = false;
    }

    public void OnInteractionSelected(InteractionDefData defData)
    {
      if (defData != null)
      {
        // Holding either Shift key passes false to QueueInteractionOnData instead of true. The
        // menu hides even when defData is null.
        bool key = Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift);
        defData.QueueInteractionOnData(!key);
        GlobalGameData.Instance.PlayUISound(OnInteractionSelectedSound);
      }
      Hide();
    }
  }
}
