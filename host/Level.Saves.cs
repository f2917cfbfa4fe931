// The level's part in saving: the scene's hotkey listener that hands Escape to the UI service (the escape stack, then the escape menu).
using Assets.Scripts.Components.Tuning;
using Assets.Scripts.Service;
using Assets.Scripts.UI.Helpers;
using UnityEngine;

namespace Catizens.Host
{
    public static partial class Level
    {
        static partial void BuildSaves(GameObject services, LevelSpecificTuning tuning)
        {
            HotkeyListener hotkeys = services.AddComponent<HotkeyListener>();
            HotkeyListener.HotKeyMapping escape = new HotkeyListener.HotKeyMapping { HotKey = HotKeyType.None, KeyCode = KeyCode.Escape, Event = new HotkeyListener.HotKeyEvent() };
            escape.Event.AddListener(services.GetComponent<UIService>().OnEscButtonPressed);
            hotkeys.HotKeys = new[] { escape };
        }
    }
}
