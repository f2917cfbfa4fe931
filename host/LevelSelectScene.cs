// The level select scene (no services): the scene loader, the event system and the map canvas with LevelSelectScreen, a LevelButton
// per campaign level, the details panel (LevelDetailsPanel) with the citizens to bring and the dialog to pick them, the message shown
// when every level is complete, and the blocking container with the confirm dialog. Buttons call the game's handlers.
using Assets.Scripts.Components.Stats;
using Assets.Scripts.Components.Tuning;
using Assets.Scripts.Service;
using Assets.Scripts.UI;
using Assets.Scripts.UI.Helpers;
using Assets.Scripts.UI.Widgets;
using Assets.Scripts.UI.Widgets.Dialog;
using Assets.Scripts.UI.Widgets.LevelSelect;
using ModelShark;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using static Catizens.Host.Content;
using static Catizens.Host.Ui;

namespace Catizens.Host
{
    public static class LevelSelectScene
    {
        /// <summary>
        /// The value is the title screen's constant, so the scene the title screen loads by name
        /// and the scene built here carry the same name.
        /// </summary>
        public const string Name = TitleScreen.kLevelSelectSceneName;

        /// <summary>
        /// Creates every object the screen points to and assigns it within this one method. The
        /// loader created first is the one the details panel uses to start a level.
        /// </summary>
        public static void Build()
        {
            AsyncSceneLoader loader = new GameObject("SceneLoader").AddComponent<AsyncSceneLoader>();
            loader.LoadingScreenPrefab = Unity.Prefab("LoadingScreen", typeof(RectTransform), typeof(Canvas));
            // Without an EventSystem and an input module, none of the buttons below would receive
            // clicks.
            new GameObject("EventSystem", typeof(EventSystem), typeof(StandaloneInputModule));

            GameObject canvas = new GameObject("LevelSelectCanvas", typeof(RectTransform), typeof(Canvas), typeof(EscStack));
            ((RectTransform)canvas.transform).sizeDelta = new Vector2(Screen.width, Screen.height);
            LevelSelectScreen screen = canvas.AddComponent<LevelSelectScreen>();
            screen.UICanvas = canvas.GetComponent<Canvas>();
            // The field is named by a string, so if the screen renames it, the compiler will not
            // catch the mismatch.
            screen.Set("m_GlobalGameDataPrefab", GlobalGameDataPrefab);
            screen.NeedsPrereqs = L("Complete first:");
            // Only the first level's scene is listed as a sandbox level.
            screen.SandboxLevels = new System.Collections.Generic.List<string> { Content.Level.SceneNameToLoad };
            // Both links get the same text, so either link reads the same.
            screen.FeedbackFormLinkA = screen.FeedbackFormLinkB = "the feedback form in the menu";

            GameObject map = Node(canvas, "Map");
            // Creates one button per level, in this order. level.name (the object's name) names
            // the node and picks its art, so Art must hold a sprite under each level's object
            // name. level.Name is the value passed to localization for the caption.
            foreach (LevelDefinition level in new[] { Content.Level, SecondLevel })
            {
                // Node adds the listed components in order, and GetComponent then picks out the
                // LevelButton to configure.
                LevelButton button = Node(map, level.name, typeof(Image), typeof(Button), typeof(TooltipTrigger), typeof(LevelButton)).GetComponent<LevelButton>();
                button.GetComponent<Image>().sprite = Art(level.name);
                Caption(button.GetComponent<Button>(), Localization.LocalizeString(level.Name));
                button.LevelDef = level;
                button.DefaultLevelDescription = level.Description;
                button.GlowSpeedMultiplier = 1f;
            }
            // The arrow is a child of the map, beside the level buttons.
            screen.BounceArrow = Image(map, "BounceArrow").gameObject;
            screen.BounceArrow.GetComponent<Image>().sprite = Art("arrow");

            // The details panel is built before its Close button, which goes under the panel's own
            // object.
            screen.LevelDetails = Details(canvas, loader);
            Button close = Button(screen.LevelDetails.gameObject, "Close");
            Caption(close, "Close");
            // A runtime AddListener is enough here because these objects live in the scene and are
            // not instantiated from a prefab.
            close.onClick.AddListener(screen.OnDetailsPanelClosed);

            screen.AllLevelsCompleteMessage = Node(canvas, "AllLevelsComplete");
            screen.MessageText = Text(screen.AllLevelsCompleteMessage, "Message");
            screen.MessageText.text = "Every level is complete! Tell us what you think: {feedback_form_link}";

            screen.BlockingContainer = Node(canvas, "BlockingDialogContainer", typeof(Image), typeof(BlockingDialogContainer)).GetComponent<BlockingDialogContainer>();
            // This is the same confirm dialog builder the in-level dialog manager uses.
            screen.ConfirmDialogPrefab = Confirm();
        }

        // The chosen level: its name and description, the citizens who come (the hero's slot and the ones picked in the dialog), start.
        private static LevelDetailsPanel Details(GameObject canvas, AsyncSceneLoader loader)
        {
            GameObject go = Node(canvas, "LevelDetails", typeof(LevelDetailsPanel));
            LevelDetailsPanel details = go.GetComponent<LevelDetailsPanel>();
            details.LevelTitleText = Text(go, "Title");
            details.LevelDescriptionText = Text(go, "Description");
            // This is the loader that Build created, so starting a level goes through the scene's
            // single loader.
            details.SceneLoader = loader;
            details.ClickToStart = L("Start");
            details.VisitCompletedObjective = L("Visit");

            details.CitizensLoadOutParent = Node(go, "Citizens");
            SelectedCharactersPanel panel = Node(details.CitizensLoadOutParent, "Bringing", typeof(SelectedCharactersPanel)).GetComponent<SelectedCharactersPanel>();
            panel.ButtonPrefab = CharacterButton();
            panel.ButtonParent = Node(panel.gameObject, "Buttons").transform;
            // The slot count comes from the panel type's own constant, so the bring list and the
            // details panel agree on how many citizens can come.
            panel.MaxButtons = LevelDetailsPanel.kMaxCharactersToBringForVisit;
            details.CharacterPanel = panel;
            // SelectItem gives the dialog generic item rows; the next line replaces them with
            // citizen rows.
            details.SelectCitizensDialog = SelectItem(Node(details.CitizensLoadOutParent, "SelectCitizens"));
            details.SelectCitizensDialog.ItemRowPrefab = CitizenRow();
            // Dialogs open under the Citizens node, next to the bring list.
            details.DialogParent = details.CitizensLoadOutParent.transform;

            details.StartButton = Button(go, "Start");
            details.StartButtonText = Caption(details.StartButton, "Start");
            return details;
        }

        // A citizen in the dialog: name, profession level, stats, and a check mark when chosen (a lock when the level brings the citizen).
        internal static CharacterItemDialogRow CitizenRow()
        {
            // This is internal because the in-level character dialog in Ui uses the same row.
            GameObject go = Unity.Prefab("CitizenRow", typeof(RectTransform), typeof(Image), typeof(Button), typeof(TooltipTrigger), typeof(CharacterItemDialogRow));
            CharacterItemDialogRow row = go.GetComponent<CharacterItemDialogRow>();
            row.Button = go.GetComponent<Button>();
            row.BackgroundImage = go.GetComponent<Image>();
            row.Tooltip = go.GetComponent<TooltipTrigger>();
            row.Icon = Image(go, "Portrait");
            row.NameText = Text(go, "Name");
            row.DescriptionText = Text(go, "Level");
            row.ProfessionIcon = Image(go, "Profession");
            row.DisplayedStats = new[] { StatType.STRENGTH, StatType.STAMINA, StatType.LUCK, StatType.INTELLECT, StatType.SPEED };
            // ConvertAll keeps the order, so StatValueTexts[i] shows DisplayedStats[i]. Each
            // text's child is named after its stat; for example, index 3 is the child INTELLECT.
            row.StatValueTexts = System.Array.ConvertAll(row.DisplayedStats, stat => Text(go, stat.ToString()));
            row.ValidityIcon = Image(go, "Validity");
            row.CheckMark = Art("chosen");
            row.Locked = Art("locked");
            return row;
        }

        // A citizen's portrait in the list of those who come (an empty slot shows the blank portrait).
        private static GameObject CharacterButton()
        {
            GameObject go = Unity.Prefab("CharacterButton", typeof(RectTransform), typeof(TooltipTrigger), typeof(SelectableCharacterButton));
            SelectableCharacterButton button = go.GetComponent<SelectableCharacterButton>();
            button.ThumbnailImage = Image(go, "Portrait");
            button.ThumbnailImage.sprite = Art("portrait");
            button.Tooltip = go.GetComponent<TooltipTrigger>();
            // Clicking a portrait in the bring list does nothing; citizens are picked through the
            // dialog instead.
            button.OnClickAction = SelectableCharacterButton.ClickBehavior.Nothing;
            return go;
        }
    }
}
