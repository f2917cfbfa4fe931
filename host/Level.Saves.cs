// The level's part in saving and starting a town: the scene's hotkey listener that hands Escape to the UI service (the escape
// stack, then the escape menu) and the hide-UI key (U), the starting camp's focus point (a new game waits in build mode until the player places the
// camp; the point's marker sees the fog around it meanwhile), the town's placer for it, the level's objectives with the old
// oak's zone, and the dialog shown when they are all met.
using Assets.Scripts.Components.Tuning;
using Assets.Scripts.Service;
using Assets.Scripts.Service.Objectives;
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
            hotkeys.HotKeys = new[] { escape, Ui.Hotkey(HotKeyType.GameplayToggleUI, EventModifiers.None, services.GetComponent<UIService>().ToggleHideUI) };

            services.GetComponent<TownManager>().StartingCampPlacer = Content.PlaceStartingCamp;
            GameObject focus = new GameObject("StartingCampFocus");
            focus.transform.position = new Vector3(12f, 0f, 14f);
            focus.AddComponent<FoW.FogOfWarUnit>().radius = 15f;
            focus.SetActive(false);
            tuning.StartingCampFocusPos = focus.transform;

            tuning.ObjectiveDefinitions = Content.MeadowObjectives;
            GameObject oak = new GameObject("OldOak");
            oak.transform.position = new Vector3(-12f, 0f, -14f);
            BoxCollider zone = oak.AddComponent<BoxCollider>();
            zone.isTrigger = true;
            zone.size = new Vector3(4f, 2f, 4f);
            EnterZoneTrigger trigger = oak.AddComponent<EnterZoneTrigger>();
            trigger.ZoneName = Content.OldOakZone;
            trigger.RequiredFaction = FactionManager.FactionType.PLAYER;
            ObjectiveManager objectives = services.GetComponent<ObjectiveManager>();
            objectives.AllObjectivesCompletedDialogTitle = Content.L("Level complete!");
            objectives.AllObjectivesCompletedDialogDescription = Content.L("Every objective of this level is met. The next level is open in level select.");
            objectives.GoToLevelSelectText = Content.L("Level Select");
            objectives.StayAndPlayText = Content.L("Keep Playing");
        }
    }
}
