/*
 * Counts, in a shared static, how many input fields are currently taking typed text;
 * HotkeyListener skips hotkeys while the count is above zero. Each instance adds at most one to
 * the count when selected. It removes that one on deselect, on disable, or, when
 * ShouldConsumeInput is set, when editing ends on an attached InputField or TMP_InputField.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;

namespace Assets.Scripts.UI.Helpers
{
  public class KeyboardInputConsumer : MonoBehaviour, ISelectHandler, IDeselectHandler
  {
    public bool ShouldConsumeInput = true;

    public static int sKeyboardConsumeRequests = 0;

    /// <summary>
    /// Guards the shared count, so repeated select or release calls never add or remove twice for
    /// one instance.
    /// </summary>
    private bool mConsumingInput;

    private void Awake()
    {
      if (ShouldConsumeInput)
      {
        InputField inputField = GetComponent<InputField>();
        if (inputField != null)
        {
          inputField.onEndEdit.AddListener(ReleaseKeyboardConsume);
        }

        TMP_InputField textMeshInputField = GetComponent<TMP_InputField>();
        if (textMeshInputField != null)
        {
          textMeshInputField.onEndEdit.AddListener(ReleaseKeyboardConsume);
        }
      }
    }

    public void ReleaseKeyboardConsume(string unused)
    {
      if (mConsumingInput)
      {
        sKeyboardConsumeRequests--;
        mConsumingInput = false;
      }
    }

    private void OnDisable()
    {
      ReleaseKeyboardConsume(null);
    }

    public void OnDeselect(BaseEventData eventData)
    {
      ReleaseKeyboardConsume(null);
    }

    public void OnSelect(BaseEventData eventData)
    {
      // ShouldConsumeInput is not checked here; it only decides whether end-of-edit releases are
      // hooked up in Awake.
      if (!mConsumingInput && isActiveAndEnabled)
      {
        mConsumingInput = true;
        sKeyboardConsumeRequests++;
      }
    }
  }
}
