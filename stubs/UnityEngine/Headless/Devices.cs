// Part of the UnityEngine stand-in: the mouse and keyboard a host drives. The host says what the player does before a frame;
// Input answers from it during the frame, OnGUI hears it as Events, and the frame's presses, releases and typing end with it.
using System.Collections.Generic;

namespace UnityEngine.Headless
{
    public static class Devices
    {
        internal static readonly HashSet<int> sButtonsHeld = new HashSet<int>();
        internal static readonly HashSet<int> sButtonsDown = new HashSet<int>();
        internal static readonly HashSet<int> sButtonsUp = new HashSet<int>();
        internal static readonly HashSet<KeyCode> sKeysHeld = new HashSet<KeyCode>();
        internal static readonly HashSet<KeyCode> sKeysDown = new HashSet<KeyCode>();
        internal static readonly HashSet<KeyCode> sKeysUp = new HashSet<KeyCode>();
        internal static readonly List<Event> sEvents = new List<Event>();
        internal static string sTyped = "";

        public static Vector3 MousePosition { get; set; }

        // The UI object under the pointer (what Unity's UI raycast would find there), or null when the pointer is over the world.
        public static GameObject PointerTarget { get; set; }

        internal static EventModifiers Modifiers
        {
            get
            {
                EventModifiers m = EventModifiers.None;
                m |= sKeysHeld.Contains(KeyCode.LeftShift) || sKeysHeld.Contains(KeyCode.RightShift) ? EventModifiers.Shift : 0;
                m |= sKeysHeld.Contains(KeyCode.LeftControl) || sKeysHeld.Contains(KeyCode.RightControl) ? EventModifiers.Control : 0;
                m |= sKeysHeld.Contains(KeyCode.LeftAlt) || sKeysHeld.Contains(KeyCode.RightAlt) ? EventModifiers.Alt : 0;
                m |= sKeysHeld.Contains(KeyCode.LeftCommand) || sKeysHeld.Contains(KeyCode.RightCommand) ? EventModifiers.Command : 0;
                return m;
            }
        }

        public static void PressButton(int button)
        {
            sButtonsHeld.Add(button);
            sButtonsDown.Add(button);
            AddEvent(EventType.MouseDown, button, KeyCode.None);
        }

        public static void ReleaseButton(int button)
        {
            sButtonsHeld.Remove(button);
            sButtonsUp.Add(button);
            AddEvent(EventType.MouseUp, button, KeyCode.None);
        }

        // Backspace and Enter also type, as Input.inputString shows them.
        public static void PressKey(KeyCode key)
        {
            sKeysHeld.Add(key);
            sKeysDown.Add(key);
            AddEvent(EventType.KeyDown, 0, key);
            sTyped += key == KeyCode.Backspace ? "\b" : key == KeyCode.Return || key == KeyCode.KeypadEnter ? "\n" : "";
        }

        public static void ReleaseKey(KeyCode key)
        {
            sKeysHeld.Remove(key);
            sKeysUp.Add(key);
            AddEvent(EventType.KeyUp, 0, key);
        }

        // Text typed this frame, as Input.inputString gives it ("\n" is Enter, "\b" is Backspace).
        public static void Type(string text)
        {
            sTyped += text;
        }

        // An input field's text after this frame's typing: the first character typed replaces a text selected whole (as on focus),
        // Backspace erases one; true when Enter ended the edit.
        public static bool ApplyTyping(ref string text, ref bool selectedWhole)
        {
            foreach (char c in sTyped)
            {
                if (c == '\n' || c == '\r')
                {
                    return true;
                }
                if (selectedWhole)
                {
                    text = "";
                    selectedWhole = false;
                }
                text = c == '\b' ? (text.Length > 0 ? text.Substring(0, text.Length - 1) : text) : text + c;
            }
            return false;
        }

        private static void AddEvent(EventType type, int button, KeyCode key)
        {
            Vector3 p = MousePosition;
            // IMGUI measures the mouse from the top of the screen.
            sEvents.Add(new Event { type = type, button = button, keyCode = key, modifiers = Modifiers, mousePosition = new Vector2(p.x, Screen.height - p.y) });
        }

        internal static void EndFrame()
        {
            sButtonsDown.Clear();
            sButtonsUp.Clear();
            sKeysDown.Clear();
            sKeysUp.Clear();
            sEvents.Clear();
            sTyped = "";
        }

        public static void Reset()
        {
            EndFrame();
            sButtonsHeld.Clear();
            sKeysHeld.Clear();
            MousePosition = Vector3.zero;
            PointerTarget = null;
        }
    }
}
