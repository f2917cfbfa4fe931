// The escape menu's save buttons as its prefab holds them: save as a new file (wired by the menu itself), save over the current
// save, restart the level and return to level select.
using Assets.Scripts.UI.Widgets;
using Assets.Scripts.UI.Widgets.Dialog;
using UnityEngine;
using UnityEngine.Headless;
using UnityEngine.UI;

namespace Catizens.Host
{
    public static partial class Ui
    {
        static partial void UiSaves(GameObject root, DialogManager manager)
        {
            EscapeMenu menu = root.GetComponentInChildren<EscapeMenu>(true);
            Button save = Button(menu.gameObject, "SaveGame");
            Caption(save, "Save Game");
            UnityEventTools.AddPersistentListener(save.onClick, menu.OnOverrideSaveGame);
            menu.RestartLevelButton = Button(menu.gameObject, "RestartLevel");
            Caption(menu.RestartLevelButton, "Restart Level");
            menu.ReturnToLevelSelect = Button(menu.gameObject, "LevelSelect");
            Caption(menu.ReturnToLevelSelect, "Return to Level Select");
        }
    }
}
