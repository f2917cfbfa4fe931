// The character customizer's canvas as its scene holds it: CharacterCustomizerScreen with its loading screen, and the widget with a
// part selector per body part, the hero's name, traits and stat points, the trait, part and library dialogs and the buttons that call
// the game's handlers (randomize, library, rotate, done, back).
using Assets.Scripts.Components.Stats;
using Assets.Scripts.LevelInitialization;
using Assets.Scripts.UI.Widgets.CharacterCustomizer;
using Assets.Scripts.UI.Widgets.Citizens;
using Assets.Scripts.UI.Widgets.Dialog;
using ModelShark;
using TMPro;
using UnityEngine;
using UnityEngine.Headless;
using UnityEngine.UI;
using static Assets.Scripts.Components.CharacterDescription.SimpleCharacterDescription;
using static Catizens.Host.Content;

namespace Catizens.Host
{
    public static partial class Ui
    {
        internal static void Customizer(CharacterSpawnPoint.KnownCharacterPremadeId hero)
        {
            // The canvas takes the screen's width and height once, at the moment this runs.
            GameObject canvas = new GameObject("CustomizerCanvas", typeof(RectTransform), typeof(Canvas));
            ((RectTransform)canvas.transform).sizeDelta = new Vector2(Screen.width, Screen.height);
            CharacterCustomizerScreen screen = canvas.AddComponent<CharacterCustomizerScreen>();

            GameObject go = Node(canvas, "Customizer", typeof(CharacterCustomizerWidget));
            CharacterCustomizerWidget widget = go.GetComponent<CharacterCustomizerWidget>();
            widget.RequiredPremade = hero;
            widget.PartTuning = Customization;
            // PartList and PartNames pair up by index, so the pattern texture is labelled Pattern,
            // the base color Fur and the eye color Eyes; a part added to one array needs its name
            // at the same position in the other.
            widget.PartList = new[] { VariablePartType.BODY_PATTERN_TEXTURE, VariablePartType.BODY_BASE_COLOR, VariablePartType.EYE_COLOR };
            widget.PartNames = new[] { L("Pattern"), L("Fur"), L("Eyes") };
            // One PartSelection object is shared by all three parts in PartList.
            widget.PartSelectionPrefab = PartSelection();
            widget.SelectionParent = Node(go, "Parts").transform;

            GameObject name = Node(go, "Name");
            widget.CharacterNameText = Text(name, "Label");
            widget.CharacterNameText.text = "Your hero";
            widget.EditNameButton = Button(name, "EditName");
            Caption(widget.EditNameButton, "Edit name");
            widget.CharacterNameInput = Node(name, "NameInput", typeof(TMP_InputField)).GetComponent<TMP_InputField>();
            // The lambda drops the entered string, since UpdateCharacterName takes no argument;
            // the input itself starts hidden, as the next line deactivates it.
            widget.CharacterNameInput.onEndEdit.AddListener(text => widget.UpdateCharacterName());
            widget.CharacterNameInput.gameObject.SetActive(false);

            GameObject traits = Node(go, "Traits");
            // TraitTexts and TraitImages are both sized 3 and filled by one loop bounded by
            // TraitTexts.Length, so the two lengths must stay equal or the loop writes past
            // TraitImages.
            widget.TraitTexts = new TextMeshProUGUI[3];
            widget.TraitImages = new Image[3];
            for (int i = 0; i < widget.TraitTexts.Length; i++)
            {
                // A fresh copy of i per iteration: a for loop's variable is shared by all the
                // lambdas, so without this copy every trait button would call ShowTraitOptions(3),
                // the value i holds after the loop; with it, Trait1 calls ShowTraitOptions(1).
                int index = i;
                GameObject trait = Node(traits, "Trait" + i, typeof(Button), typeof(TooltipTrigger));
                widget.TraitTexts[i] = Text(trait, "Name");
                widget.TraitImages[i] = Image(trait, "Icon");
                trait.GetComponent<Button>().onClick.AddListener(() => widget.ShowTraitOptions(index));
            }
            widget.TraitSelectionDialog = SelectItem(Node(go, "TraitDialog"));

            GameObject stats = Node(go, "Stats");
            StatType[] statTypes = { StatType.STRENGTH, StatType.STAMINA, StatType.LUCK, StatType.INTELLECT, StatType.SPEED };
            // ConvertAll keeps the order of statTypes, so StatDisplays[0] is strength and
            // StatDisplays[4] speed, each node named after its StatType.
            widget.StatDisplays = System.Array.ConvertAll(statTypes, stat => Stat(stats, stat));
            widget.PointsRemainingText = Text(stats, "PointsRemaining");
            widget.PointsRemaining = L("{0.Number} points to spend");

            widget.RotateButtons = (RectTransform)Node(go, "Rotate").transform;
            Button left = Button(widget.RotateButtons.gameObject, "Left");
            Caption(left, "Turn left");
            // Left and right pass -45 and 45, the same step in opposite directions.
            left.onClick.AddListener(() => widget.Rotate(-45));
            Button right = Button(widget.RotateButtons.gameObject, "Right");
            Caption(right, "Turn right");
            right.onClick.AddListener(() => widget.Rotate(45));

            widget.CustomizationSelectionDialog = SelectItem(Node(go, "PartDialog"));
            widget.CustomizationSelectionDialog.gameObject.SetActive(false);

            // The library: the heroes saved to the export folder; its Save button saves this one under the file name typed above the list.
            GameObject library = Node(go, "LibraryDialog");
            widget.LibrarySelectionDialog = SelectItem(library);
            // Keeps the first two option buttons SelectItem made and appends Save and Delete; this
            // needs SelectItem to have created at least two, or the indexing throws.
            widget.LibrarySelectionDialog.OptionButtons = new[]
            {
                widget.LibrarySelectionDialog.OptionButtons[0], widget.LibrarySelectionDialog.OptionButtons[1],
                SelectOption(library, SelectItemDialog.Option.SAVE, "Save"), SelectOption(library, SelectItemDialog.Option.DELETE, "Delete"),
            };
            widget.LibraryFileNameInput = Node(library, "FileName", typeof(TMP_InputField)).GetComponent<TMP_InputField>();

            Button randomParts = Button(go, "RandomizeParts");
            Caption(randomParts, "Random look");
            randomParts.onClick.AddListener(widget.RandomizeParts);
            Button randomTraits = Button(go, "RandomizeTraits");
            Caption(randomTraits, "Random traits");
            randomTraits.onClick.AddListener(widget.RandomizeTraits);
            Button libraryButton = Button(go, "Library");
            Caption(libraryButton, "Library");
            libraryButton.onClick.AddListener(widget.ShowLibraryDialog);
            Button done = Button(go, "Done");
            Caption(done, "Done");
            done.onClick.AddListener(screen.SaveAndGoToTutorial);
            Button back = Button(go, "Back");
            Caption(back, "Main menu");
            back.onClick.AddListener(screen.OnReturnToMainMenu);

            screen.LoadingScreen = Node(canvas, "LoadingScreen");
            Text(screen.LoadingScreen, "Text").text = "Loading...";
        }

        // One body part: its name, the chosen value, and buttons for the previous, next or a listed value (saved with the prefab).
        private static PartSelectionPanel PartSelection()
        {
            // These listeners are persistent, so they are part of the object's serialized data and
            // a copy made with Instantiate keeps calling its own panel's DecrementChoice,
            // IncrementChoice and OnShowOptionsDialog; the runtime AddListener calls used in
            // Customizer would not be carried over to such copies.
            GameObject go = Unity.Prefab("PartSelection", typeof(RectTransform), typeof(PartSelectionPanel));
            PartSelectionPanel panel = go.GetComponent<PartSelectionPanel>();
            panel.PartDescriptionLabel = Text(go, "Part");
            panel.SelectedPartLabel = Text(go, "Choice");
            panel.DefaultDialogIcon = Art("swatch");
            // The title's {0.String} placeholder takes one argument; the option column's title
            // takes none.
            panel.DialogTitle = L("Choose the {0.String}");
            panel.DialogColumnTitle = L("Options");
            Button previous = Button(go, "Previous");
            Caption(previous, "<");
            UnityEventTools.AddPersistentListener(previous.onClick, panel.DecrementChoice);
            Button next = Button(go, "Next");
            Caption(next, ">");
            UnityEventTools.AddPersistentListener(next.onClick, panel.IncrementChoice);
            Button list = Button(go, "List");
            Caption(list, "...");
            UnityEventTools.AddPersistentListener(list.onClick, panel.OnShowOptionsDialog);
            return panel;
        }

        // A stat with buttons that move points into or out of it.
        private static SingleStatDisplay Stat(GameObject parent, StatType stat)
        {
            // Each stat node also gets a TooltipTrigger, handed to the display at the end as its
            // Tooltip.
            GameObject go = Node(parent, stat.ToString(), typeof(TooltipTrigger), typeof(SingleStatDisplay));
            SingleStatDisplay display = go.GetComponent<SingleStatDisplay>();
            display.Stat = stat;
            display.Thumbnail = Image(go, "Icon");
            display.StatName = Text(go, "Name");
            display.Value = Text(go, "Value");
            // Changing is on and each stat is capped at 5; the Increase and Decrease buttons are
            // handed to the display without any listener added here.
            display.AllowChanging = true;
            display.MaxValue = 5;
            display.Increase = Button(go, "Increase");
            Caption(display.Increase, "+");
            display.Decrease = Button(go, "Decrease");
            Caption(display.Decrease, "-");
            display.Tooltip = go.GetComponent<TooltipTrigger>();
            return display;
        }
    }
}
