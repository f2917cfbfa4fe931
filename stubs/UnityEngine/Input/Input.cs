// Stand-in for UnityEngine.Input, Cursor and CursorMode: the game's input queries answered from the mouse and keyboard the host drives
// (UnityEngine.Headless.Devices). Mouse buttons are also keys Mouse0-Mouse6, as in Unity.
using UnityEngine.Headless;

namespace UnityEngine
{
    public static class Input
    {
        public static Vector3 mousePosition
        {
            get { return Devices.MousePosition; }
        }

        /// <summary>
        /// This is always zero in this stub, so wheel movement is never seen, where Unity reports
        /// how far the wheel moved this frame.
        /// </summary>
        public static Vector2 mouseScrollDelta
        {
            get { return Vector2.zero; }
        }

        public static bool mousePresent
        {
            get { return true; }
        }

        public static bool anyKey
        {
            get { return Devices.sKeysHeld.Count > 0 || Devices.sButtonsHeld.Count > 0; }
        }

        public static string inputString
        {
            get { return Devices.sTyped; }
        }

        private static bool IsMouse(KeyCode key)
        {
            return key >= KeyCode.Mouse0 && key <= KeyCode.Mouse6;
        }

        public static bool GetKey(KeyCode key)
        {
            return IsMouse(key) ? GetMouseButton(key - KeyCode.Mouse0) : Devices.sKeysHeld.Contains(key);
        }

        public static bool GetKeyDown(KeyCode key)
        {
            return IsMouse(key) ? GetMouseButtonDown(key - KeyCode.Mouse0) : Devices.sKeysDown.Contains(key);
        }

        public static bool GetKeyUp(KeyCode key)
        {
            return IsMouse(key) ? GetMouseButtonUp(key - KeyCode.Mouse0) : Devices.sKeysUp.Contains(key);
        }

        public static bool GetMouseButton(int button)
        {
            return Devices.sButtonsHeld.Contains(button);
        }

        public static bool GetMouseButtonDown(int button)
        {
            return Devices.sButtonsDown.Contains(button);
        }

        public static bool GetMouseButtonUp(int button)
        {
            return Devices.sButtonsUp.Contains(button);
        }
    }

    public enum CursorMode
    {
        Auto = 0,
        ForceSoftware = 1
    }

    public class Cursor
    {
        public static bool visible { get; set; } = true;

        public static void SetCursor(Texture2D texture, Vector2 hotspot, CursorMode cursorMode)
        {
        }
    }
}
