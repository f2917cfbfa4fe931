// Help, settings and tools on the level's canvases, wired as their prefabs are: the tip dialog's close button, the debug console
// (debug canvas, BackQuote opens and closes it; tuna adds the town's food, yarn its building resources), the options screen
// behind the escape menu's Settings button (and the title's), the bug reporter.
using System;
using Assets.Scripts.HelperClasses;
using Assets.Scripts.UI.DebugTools;
using Assets.Scripts.UI.Helpers;
using Assets.Scripts.UI.Widgets;
using Assets.Scripts.UI.Widgets.Dialog;
using Assets.Scripts.UI.Widgets.Settings;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Headless;
using UnityEngine.UI;
using static Catizens.Host.Content;

namespace Catizens.Host
{
    public static partial class Ui
    {
        /// <summary>
        /// Finishes the help objects the dialog manager holds: captions and a close listener on the
        /// tip dialog, then builds the options screen under root and opens it from the escape
        /// menu's Settings button, then the bug reporter. The options screen must exist before the
        /// Settings listener is added, since that listener targets its ToggleableObject.
        /// </summary>
        static partial void UiHelp(GameObject root, DialogManager manager)
        {
            MiniTutorialDialog tip = manager.MiniTutorialPrefab;
            Caption(tip.PreviousButton, "Back");
            Caption(tip.NextButton, "Next");
            // HelpButton returns the new button, so its click is wired to tip.Close in the same
            // statement.
            UnityEventTools.AddPersistentListener(HelpButton(tip.gameObject, "Close", "Got it").onClick, tip.Close);

            GameObject options = OptionsScreen(root);
            Button settings = manager.BlockingContainer.EscMenu.SettingsButton;
            // The Settings button only expands the screen; no collapse listener is added to it
            // here.
            UnityEventTools.AddPersistentListener(settings.onClick, options.GetComponent<ToggleableObject>().Expand);

            BugReporter(root);
        }

        // The console, closed until its hotkey opens it; its input hands each entered line to the console.
        static partial void UiHelpDebug(GameObject debugCanvas)
        {
            GameObject go = Node(debugCanvas, "DebugConsole", typeof(DebugConsole), typeof(ToggleableObject));
            // Starts inactive; the BackQuote mapping set up below toggles it.
            go.SetActive(false);
            DebugConsole console = go.GetComponent<DebugConsole>();
            console.ConsoleText = Text(go, "ConsoleText");
            console.Input = Node(go, "Input", typeof(TMP_InputField)).GetComponent<TMP_InputField>();
            // onEndEdit passes the entered string, and the persistent listener forwards it to
            // OnConsoleTextEntered.
            UnityEventTools.AddPersistentListener(console.Input.onEndEdit, console.OnConsoleTextEntered);
            console.AdditionalDebugOptions = Node(go, "CheatOptions");
            Text(console.AdditionalDebugOptions, "Hint").text = "Cheats on: Ctrl + right click for debug interactions";
            // Tuna adds Berries and yarn adds Wood and Stone, items taken from Content.
            console.AddedForTuna = Berries;
            console.ItemsForYarn = new[] { Wood, Stone };

            // The listener sits on the debug canvas rather than on the console node, which starts
            // inactive.
            HotkeyListener hotkeys = debugCanvas.AddComponent<HotkeyListener>();
            hotkeys.IgnoreKeyboardConsume = true;
            // Unlike the mappings built by Hotkey, this one names a fixed KeyCode and no
            // HotKeyType or modifiers.
            HotkeyListener.HotKeyMapping toggle = new HotkeyListener.HotKeyMapping { KeyCode = KeyCode.BackQuote, Event = new HotkeyListener.HotKeyEvent() };
            UnityEventTools.AddPersistentListener(toggle.Event, go.GetComponent<ToggleableObject>().ToggleActive);
            hotkeys.HotKeys = new[] { toggle };
        }

        // The options screen, closed until opened: a tab per settings page, Accept applies and saves, Cancel reverts.
        internal static GameObject OptionsScreen(GameObject parent)
        {
            // Builds the options screen with four pages, audio, gameplay, graphics and keys, each
            // with its own ToggleableObject, plus a TabGroup whose tabs switch between them; the
            // caller gets the inactive root and decides what opens it. Every slider and toggle on
            // the pages reports changes to screen.OnTabsChanged.
            GameObject go = Node(parent, "OptionsScreen", typeof(OptionsScreen), typeof(ToggleableObject));
            go.SetActive(false);
            OptionsScreen screen = go.GetComponent<OptionsScreen>();

            AudioSettingsPage audio = Node(go, "Audio", typeof(AudioSettingsPage), typeof(ToggleableObject)).GetComponent<AudioSettingsPage>();
            // Four sliders, each reporting moves to OnTabsChanged through SettingSlider.
            audio.MusicSlider = SettingSlider(audio.gameObject, "Music", screen);
            audio.AmbienceSlider = SettingSlider(audio.gameObject, "Ambience", screen);
            audio.SoundEffectsSlider = SettingSlider(audio.gameObject, "SoundEffects", screen);
            audio.UISlider = SettingSlider(audio.gameObject, "Interface", screen);

            GameplaySettingsPage gameplay = Node(go, "Gameplay", typeof(GameplaySettingsPage), typeof(ToggleableObject)).GetComponent<GameplaySettingsPage>();
            gameplay.LanguageDropdown = Node(gameplay.gameObject, "Language", typeof(Dropdown)).GetComponent<Dropdown>();
            gameplay.RunInBackground = SettingToggle(gameplay.gameObject, "RunInBackground", "Run in background", screen);
            gameplay.AutoSave = SettingToggle(gameplay.gameObject, "AutoSave", "Autosave", screen);
            gameplay.CameraScreenEdgePan = SettingToggle(gameplay.gameObject, "EdgePan", "Pan at the screen's edge", screen);
            // Replay the tutorial calls the gameplay page's OnResetTutorial, while Reset on the
            // graphics page calls the screen's OnResetGraphics instead.
            UnityEventTools.AddPersistentListener(HelpButton(gameplay.gameObject, "ResetTutorial", "Replay the tutorial").onClick, gameplay.OnResetTutorial);

            GraphicsSettingsPage graphics = Node(go, "Graphics", typeof(GraphicsSettingsPage), typeof(ToggleableObject)).GetComponent<GraphicsSettingsPage>();
            // One localized name per entry of QualitySettings.names, kept in the same order, so
            // index i names quality level i.
            graphics.LocalizedQualityLevels = Array.ConvertAll(QualitySettings.names, L);
            graphics.QualityDropdown = Node(graphics.gameObject, "Quality", typeof(Dropdown)).GetComponent<Dropdown>();
            graphics.ScreenResDropDown = Node(graphics.gameObject, "Resolution", typeof(Dropdown)).GetComponent<Dropdown>();
            graphics.WindowedModeToggle = SettingToggle(graphics.gameObject, "Windowed", "Windowed", screen);
            graphics.DeviceInfoText = Text(graphics.gameObject, "DeviceInfo");
            graphics.RecommendedQualityText = Text(graphics.gameObject, "Recommended");
            // RecommendedText and DefaultText each take one string argument for their {0.String}
            // placeholder.
            graphics.RecommendedText = L("Recommended: {0.String}");
            graphics.DefaultResText = Text(graphics.gameObject, "DefaultResolution");
            graphics.DefaultText = L("Default: {0.String}");
            UnityEventTools.AddPersistentListener(HelpButton(graphics.gameObject, "ResetGraphics", "Reset").onClick, screen.OnResetGraphics);

            KeybindSettingsWidget keys = Node(go, "Keys", typeof(KeybindSettingsWidget), typeof(ToggleableObject)).GetComponent<KeybindSettingsWidget>();
            keys.ContentParent = Node(keys.gameObject, "Content").transform;
            keys.RowPrefab = KeybindRow();
            // The keys page gets objects for its rows, category labels and spacers, plus four
            // localized category names.
            keys.CategoryLabelPrefab = Unity.Prefab("Category", typeof(RectTransform), typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>();
            keys.SpacerPrefab = Unity.Prefab("Spacer", typeof(RectTransform));
            keys.CategoryKeyboardCamera = L("Camera (keyboard)");
            keys.CategoryMouseCamera = L("Camera (mouse)");
            keys.CategoryGameplay = L("Gameplay");
            keys.CategoryBuildMenu = L("Build menu");

            // This order fixes the tab order: tab i opens pages[i], and each tab button's name and
            // label key come from the page's GameObject name.
            SettingsPage[] pages = { audio, gameplay, graphics, keys };
            screen.Tabs = pages;
            TabGroup tabs = Node(go, "Tabs", typeof(TabGroup)).GetComponent<TabGroup>();
            tabs.TabChangeEvent = new UnityEvent();
            UnityEventTools.AddPersistentListener(tabs.TabChangeEvent, screen.OnTabsChanged);
            tabs.Tabs = new ToggleButton[pages.Length];
            for (int i = 0; i < pages.Length; i++)
            {
                Button tab = Button(tabs.gameObject, pages[i].name);
                tabs.Tabs[i] = tab.gameObject.AddComponent<ToggleButton>();
                TextMeshProUGUI label = Text(tab.gameObject, "Label");
                // The tab's label gets a LocalizedUIText whose text is the page name passed
                // through L, so the Audio tab shows L("Audio").
                pages[i].TabLabelText = label.gameObject.AddComponent<LocalizedUIText>();
                pages[i].TabLabelText.Text = L(pages[i].name);
                // Each tab click runs OpenTab(i) and then one Expand or Collapse per page, five
                // listeners per tab and twenty in all; clicking the Graphics tab (i = 2) expands
                // graphics and collapses audio, gameplay and keys.
                UnityEventTools.AddIntPersistentListener(tab.onClick, tabs.OpenTab, i);
                foreach (SettingsPage page in pages)
                {
                    ToggleableObject shown = page.GetComponent<ToggleableObject>();
                    UnityEventTools.AddPersistentListener(tab.onClick, page == pages[i] ? shown.Expand : shown.Collapse);
                }
                // Only the audio page starts active, matching tab 0.
                pages[i].gameObject.SetActive(i == 0);
            }
            UnityEventTools.AddPersistentListener(HelpButton(go, "Accept", "Accept").onClick, screen.OnAccept);
            UnityEventTools.AddPersistentListener(HelpButton(go, "Cancel", "Cancel").onClick, screen.Close);
            return go;
        }

        // A key binding: the hotkey's name and a button showing its key; click it, then press the new key. The click that starts
        // a rebinding ends over the row, so the row takes keys only (a mouse button would bind to that very click).
        private static KeybindRow KeybindRow()
        {
            GameObject go = Unity.Prefab("KeybindRow", typeof(RectTransform), typeof(KeybindRow));
            KeybindRow row = go.GetComponent<KeybindRow>();
            row.AllowMouseButtons = false;
            row.KeyNameLabel = Text(go, "Name");
            row.RebindButton = Node(go, "Key", typeof(Image), typeof(Button)).GetComponent<Button>();
            row.ButtonText = Text(row.RebindButton.gameObject, "Text");
            return row;
        }

        // The bug report button on the HUD and its form: summary, description, category, the save to attach, submit or cancel.
        private static void BugReporter(GameObject root)
        {
            // Builds the report button on the reporter's node and a hidden form canvas under it,
            // then two hidden popup canvases for sending and for failure.
            GameObject go = Node(root, "BugReporter", typeof(BugReporterPanel));
            BugReporterPanel panel = go.GetComponent<BugReporterPanel>();
            panel.UserReportButton = HelpButton(go, "ReportBug", "Report a bug");
            GameObject form = Node(go, "ReportForm", typeof(Canvas));
            form.SetActive(false);
            // The panel gets the Canvas of the ReportForm node, which was just made inactive.
            panel.UserReportForm = form.GetComponent<Canvas>();
            Text(form, "Title").text = "Report a bug";
            panel.ThumbnailViewer = Image(form, "Screenshot");
            panel.SummaryInput = Node(form, "Summary", typeof(InputField)).GetComponent<InputField>();
            panel.DescriptionInput = Node(form, "Description", typeof(InputField)).GetComponent<InputField>();
            panel.CategoryDropdown = Node(form, "Category", typeof(Dropdown)).GetComponent<Dropdown>();
            // The options go in as Bug then Suggestion, so index 0 is Bug.
            panel.CategoryDropdown.AddOptions(new System.Collections.Generic.List<string> { "Bug", "Suggestion" });
            // A null screen keeps this toggle out of the options screen's change tracking; it
            // starts on.
            panel.AttachSaveFileToggle = SettingToggle(form, "AttachSave", "Attach my save", null);
            panel.AttachSaveFileToggle.isOn = true;
            panel.ReportSubmitButton = HelpButton(form, "Submit", "Send");
            UnityEventTools.AddPersistentListener(HelpButton(form, "Cancel", "Cancel").onClick, panel.CancelUserReport);
            panel.SubmittingPopup = ReportPopup(go, "Submitting", "Sending the report...");
            // The progress text is a UnityEngine.UI.Text under the sending popup, not a
            // TextMeshPro text like those from the Text helper.
            panel.ProgressText = Node(panel.SubmittingPopup.gameObject, "Progress", typeof(UnityEngine.UI.Text)).GetComponent<UnityEngine.UI.Text>();
            panel.ErrorPopup = ReportPopup(go, "NotSent", "The report could not be sent; it was kept.");
        }

        /// <summary>
        /// Returns an inactive canvas node carrying one fixed message.
        /// </summary>
        private static Canvas ReportPopup(GameObject parent, string name, string message)
        {
            GameObject go = Node(parent, name, typeof(Canvas));
            Text(go, "Message").text = message;
            go.SetActive(false);
            return go.GetComponent<Canvas>();
        }

        // A setting's slider; moving it marks its page as edited.
        private static Slider SettingSlider(GameObject parent, string name, OptionsScreen screen)
        {
            Slider slider = Node(parent, name, typeof(Slider)).GetComponent<Slider>();
            UnityEventTools.AddPersistentListener(slider.onValueChanged, screen.OnTabsChanged);
            return slider;
        }

        /// <summary>
        /// Sets the toggle's label to the caption; with a null screen no change listener is added,
        /// which is how the bug form's toggle is made.
        /// </summary>
        private static Toggle SettingToggle(GameObject parent, string name, string caption, OptionsScreen screen)
        {
            Toggle toggle = Node(parent, name, typeof(Toggle)).GetComponent<Toggle>();
            Text(toggle.gameObject, "Label").text = caption;
            if (screen != null)
            {
                UnityEventTools.AddPersistentListener(toggle.onValueChanged, screen.OnTabsChanged);
            }
            return toggle;
        }

        /// <summary>
        /// A button with its caption, returned so the caller can wire its click.
        /// </summary>
        private static Button HelpButton(GameObject parent, string name, string caption)
        {
            Button button = Button(parent, name);
            Caption(button, caption);
            return button;
        }
    }
}
