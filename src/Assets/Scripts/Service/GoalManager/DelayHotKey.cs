/*
 * Hotkey definitions: a restriction to keyboard, mouse or neither, and hotkey types banded by
 * value.
 */
namespace Assets.Scripts.Service
{
    public enum HotKeyRestriction
    {
        None,
        KeyboardOnly,
        MouseOnly
    }

    public enum HotKeyType
    {
        None,

        // Keyboard hotkeys
        Keyboard_CameraRotateCW = 1,
        /// <summary>
        /// Implicit values count up from the member before, so this is 2 and Keyboard_CameraZoomOut
        /// is 8.
        /// </summary>
        Keyboard_CameraRotateCCW,
        Keyboard_CameraPanUp,
        Keyboard_CameraPanDown,
        Keyboard_CameraPanLeft,
        Keyboard_CameraPanRight,
        Keyboard_CameraZoomIn,
        Keyboard_CameraZoomOut,

        // Mouse controls
        Mouse_CameraPan = 50,
        Mouse_CameraZoom,
        Mouse_CameraRotate,

        Mouse_GameplaySelect = 101,
        Mouse_GameplayInteract,

        /// <summary>
        /// Follows 102, so the values run 103 to GameplayToggleUI at 108; adding a third member
        /// here would duplicate GameplayGroup1 at 111, which C# allows silently.
        /// </summary>
        GameplaySpeedPause,
        GameplaySpeed1,
        GameplaySpeed2,
        GameplaySpeed3,

        GameplayTogglePause,
        GameplayToggleUI,

        GameplayGroup1 = 111,
        GameplayGroup2,
        GameplayGroup3,
        GameplayGroup4,
        GameplayGroup5,

        BuildRotateLeft = 201,
        BuildRotateRight,
        BuildCancelConstruction,
        BuildToggleMenu,
        BuildToggleWalls
    }
}
