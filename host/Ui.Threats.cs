// Threats' widgets on the level's UI canvas: the time widget (date, time, day/night, weather, the speed buttons and their hotkeys).
using Assets.Scripts.Service;
using Assets.Scripts.UI.Helpers;
using Assets.Scripts.UI.Widgets;
using ModelShark;
using UnityEngine;
using UnityEngine.Headless;
using UnityEngine.UI;
using static Catizens.Host.Content;

namespace Catizens.Host
{
    public static partial class Ui
    {
        /// <summary>
        /// Every widget of the time area hangs off one node that carries four components. The date
        /// display, the speed controls, the hotkeys and the tooltip therefore share one GameObject,
        /// and each field below points at a child made under it by Image, Text or Button.
        /// </summary>
        static partial void UiThreats(GameObject root, DialogManager manager)
        {
            GameObject go = Node(root, "TimeWidget", typeof(DateTimeWidget), typeof(TimeControlWidget), typeof(HotkeyListener), typeof(TooltipTrigger));
            DateTimeWidget date = go.GetComponent<DateTimeWidget>();
            date.DayNightBackground = Image(go, "Background");
            date.DayBG = Art("Day");
            date.NightBG = Art("Night");
            date.SunMoonImage = Image(go, "SunMoon");
            date.Sun = Art("Sun");
            date.Moon = Art("Moon");
            date.OverlayImage = Image(go, "Weather");
            // The weather child starts disabled, so no overlay is drawn over the day or night
            // background when the canvas first appears.
            date.OverlayImage.enabled = false;
            date.Overlay_Cloudy = Art("Cloudy");
            date.Overlay_Raining = Art("Raining");
            date.Overlay_Snowing = Art("Snowing");
            date.TimeText = Text(go, "Time");
            date.DateText = Text(go, "Date");
            date.Days = L("Day {0.Number}");
            date.DaysTextColorDay = Color.black;
            date.DaysTextColorNight = Color.white;
            date.Tooltip = go.GetComponent<TooltipTrigger>();
            // The weather tooltip format takes three string arguments, one each for the
            // placeholders {0}, {1} and {2}.
            date.WeatherTooltip = L("{0.String}, then {1.String} in {2.String}");

            // The speed buttons in GameSpeed order: pause, custom (slow), normal, faster, fastest.
            TimeControlWidget control = go.GetComponent<TimeControlWidget>();
            // ConvertAll keeps the array's order, so ControlButtons[0] is the Pause button and
            // ControlButtons[4] is the Fastest one. Reordering these names changes which button
            // sits at each index.
            string[] speeds = { "Pause", "Slow", "Play", "Faster", "Fastest" };
            control.ControlButtons = System.Array.ConvertAll(speeds, speed => Button(go, speed));
            // The paused and saving graphics are stored as GameObjects, so their sprites are set
            // through the Image component that the Image helper put on the same object.
            control.PausedGraphic = Image(go, "Paused").gameObject;
            control.PausedGraphic.GetComponent<Image>().sprite = Art("Paused");
            control.SavingGraphic = Image(go, "Saving").gameObject;
            control.SavingGraphic.GetComponent<Image>().sprite = Art("Saving");

            // GameplaySpeed1, 2 and 3 pass Normal, Faster and Fastest to OnTimeButtonClicked as
            // ints, and the toggle calls the parameterless TimeControlPauseUnpause. No key in this
            // list selects the slow speed.
            HotkeyListener hotkeys = go.GetComponent<HotkeyListener>();
            hotkeys.HotKeys = new[]
            {
                SpeedKey(HotKeyType.GameplaySpeedPause, e => UnityEventTools.AddIntPersistentListener(e, control.OnTimeButtonClicked, (int)DateTimeService.GameSpeed.Paused)),
                SpeedKey(HotKeyType.GameplaySpeed1, e => UnityEventTools.AddIntPersistentListener(e, control.OnTimeButtonClicked, (int)DateTimeService.GameSpeed.Normal)),
                SpeedKey(HotKeyType.GameplaySpeed2, e => UnityEventTools.AddIntPersistentListener(e, control.OnTimeButtonClicked, (int)DateTimeService.GameSpeed.Faster)),
                SpeedKey(HotKeyType.GameplaySpeed3, e => UnityEventTools.AddIntPersistentListener(e, control.OnTimeButtonClicked, (int)DateTimeService.GameSpeed.Fastest)),
                SpeedKey(HotKeyType.GameplayTogglePause, e => UnityEventTools.AddPersistentListener(e, control.TimeControlPauseUnpause)),
            };
        }

        // A hotkey whose event calls the widget's handler (a persistent listener, as the prefab's inspector sets it).
        private static HotkeyListener.HotKeyMapping SpeedKey(HotKeyType key, System.Action<HotkeyListener.HotKeyEvent> listen)
        {
            // A fresh HotKeyEvent is made before listen runs, so the callback always has an event
            // to add its persistent listener to. The caller gets the mapping back with that
            // listener already attached.
            HotkeyListener.HotKeyMapping mapping = new HotkeyListener.HotKeyMapping { HotKey = key, Event = new HotkeyListener.HotKeyEvent() };
            listen(mapping.Event);
            return mapping;
        }
    }
}
