/*
 * Runs UnityEvents for configured key presses during OnGUI. It skips them while any text field is
 * taking keyboard input, unless IgnoreKeyboardConsume is set. A mapping with a HotKey uses the key
 * bound for it in the options; a mapping with HotKey None uses its fixed KeyCode. Every matching
 * mapping fires on the same key press, not just the first.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using Assets.Scripts.Service;

namespace Assets.Scripts.UI.Helpers
{
  public class HotkeyListener : MonoBehaviour
  {
    public bool IgnoreKeyboardConsume;

    [Serializable]
    public class HotKeyEvent : UnityEvent
    {
    }

    [Serializable]
    public class HotKeyMapping
    {
      public HotKeyType HotKey;
      public KeyCode KeyCode;
      public HotKeyEvent Event;
      public EventModifiers Modifiers;
    }

    public HotKeyMapping[] HotKeys;

    void OnGUI()
    {
      if (!IgnoreKeyboardConsume && KeyboardInputConsumer.sKeyboardConsumeRequests > 0)
      {
        return;
      }

      Event current = Event.current;
      if (current.type == EventType.KeyDown)
      {
        for (int i = 0; i < HotKeys.Length; i++)
        {
          HotKeyMapping mapping = HotKeys[i];
          if (mapping.HotKey != HotKeyType.None &&
              GlobalGameData.Options.GetKeyCode(mapping.HotKey) != current.keyCode)
          {
            continue;
          }
          else if(mapping.HotKey == HotKeyType.None &&
                   mapping.KeyCode != current.keyCode)
          {
            continue;
          }

          // Modifiers None matches any modifier state. Any other value must equal the event's
          // modifiers exactly, so a Control mapping does not fire for Control+Shift.
          if (mapping.Modifiers == EventModifiers.None || mapping.Modifiers == current.modifiers)
          {
            if (mapping.Event != null)
            {
              mapping.Event.Invoke();
            }
          }
        }
      }
    }
  }
}
