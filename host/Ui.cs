// The level's UI as its scene and prefabs hold it: the canvases UIService instantiates, the dialogs and the four input states.
using System;
using Assets.Scripts.Components.Stats;
using Assets.Scripts.Service;
using Assets.Scripts.UI;
using Assets.Scripts.UI.Helpers;
using Assets.Scripts.UI.StateMachine;
using Assets.Scripts.UI.Widgets;
using Assets.Scripts.UI.Widgets.Citizens;
using Assets.Scripts.UI.Widgets.Dialog;
using Assets.Scripts.UI.Widgets.Objectives;
using ModelShark;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.Headless;
using UnityEngine.UI;
using static Catizens.Host.Content;
using Object = UnityEngine.Object;

namespace Catizens.Host
{
    public static partial class Ui
    {
        // The scene's part: the scene loader, the event system, the tooltip manager and the UI canvas (an instance of its prefab
        // whose escape menu loads scenes through the scene's loader); UIService gets the prefabs it instantiates.
        public static void Build(GameObject services)
        {
            // These are the same scene objects the level select scene creates: a loader with its
            // loading screen and an EventSystem, so UI clicks are received.
            AsyncSceneLoader loader = new GameObject("SceneLoader").AddComponent<AsyncSceneLoader>();
            loader.LoadingScreenPrefab = Unity.Prefab("LoadingScreen", typeof(RectTransform), typeof(Canvas));
            new GameObject("EventSystem", typeof(EventSystem), typeof(StandaloneInputModule));
            // The tooltip manager is a scene object; UIService receives the reference at the end
            // of this method.
            TooltipManager tooltips = new GameObject("TooltipManager").AddComponent<TooltipManager>();

            // The canvas is built as a prefab, and UIService keeps that prefab, while one instance
            // of it goes into the scene right away.
            Canvas canvasPrefab = UiCanvas();
            Canvas canvas = Object.Instantiate(canvasPrefab);
            // Instantiate appends (Clone) to the name; copying the prefab's name keeps the scene
            // object named UICanvas.
            canvas.name = canvasPrefab.name;
            // This is set on the instance only. The loader is a scene object, so the prefab handed
            // to UIService keeps no loader on its escape menu. GetComponentInChildren takes the
            // first BlockingDialogContainer it finds under the canvas.
            canvas.GetComponentInChildren<BlockingDialogContainer>().EscMenu.SceneLoader = loader;

            // The debug and overlay canvases stay prefabs; only their Canvas references reach
            // UIService.
            GameObject debug = Unity.Prefab("DebugCanvas", typeof(RectTransform), typeof(Canvas));
            Text(debug, "MousePointDebugger");
            // UiHelpDebug is a partial method; if no part of Ui implements it, this call does
            // nothing.
            UiHelpDebug(debug);
            GameObject overlay = Unity.Prefab("OverlayCanvas", typeof(RectTransform), typeof(Canvas));
            // Instruction adds the dialog component to the node it is given, here a child of the
            // overlay. The dialog manager gets a separate instruction dialog on its own prefab.
            Instruction(Node(overlay, "InstructionDialog"));

            // services must already carry a UIService; otherwise GetComponent returns null and the
            // next line throws a NullReferenceException.
            UIService ui = services.GetComponent<UIService>();
            // The headlines canvas is an empty canvas prefab; nothing is built into it here.
            ui.HeadlinesCanvasPrefab = Unity.Prefab("HeadlinesCanvas", typeof(RectTransform), typeof(Canvas)).GetComponent<Canvas>();
            ui.CanvasPrefab = canvasPrefab;
            ui.DebugCanvasPrefab = debug.GetComponent<Canvas>();
            ui.OverlayCanvasPrefab = overlay.GetComponent<Canvas>();
            ui.TooltipManager = tooltips;
        }

        // The main canvas: the HUD widgets the states use, the four states, the dialog container and, drawn over them, the blocking one.
        private static Canvas UiCanvas()
        {
            // Every state, widget and dialog below is a child of this one prefab root.
            GameObject root = Unity.Prefab("UICanvas", typeof(RectTransform), typeof(Canvas), typeof(EscStack));
            ((RectTransform)root.transform).sizeDelta = new Vector2(Screen.width, Screen.height);

            // The citizens list is fixed at 375 by 600 units and holds both card prefabs, the full
            // card and the mini card.
            CitizensCardDisplay citizens = Node(root, "CitizensList", typeof(Image), typeof(CitizensCardDisplay)).GetComponent<CitizensCardDisplay>();
            ((RectTransform)citizens.transform).sizeDelta = new Vector2(375f, 600f);
            citizens.Background = citizens.GetComponent<Image>();
            citizens.Container = Node(citizens.gameObject, "Cards").transform;
            citizens.RowPrefab = CitizenCard();
            citizens.MiniCardPrefab = CitizenCardMini();

            // Tabs are created in argument order, so Tabs[0] is World and Tabs[1] is Build; the
            // new-items indicator goes under the Build tab.
            TabGroup buildButtons = Tabs(root, "BuildButtons", "World", "Build");
            GameObject newItems = Node(buildButtons.Tabs[1].gameObject, "NewItemsAvailable");

            // The world and build states each carry their own TooltipTrigger, which becomes their
            // object tooltip.
            InWorldStateRTSControls world = Node(root, "InWorldState", typeof(InWorldStateRTSControls), typeof(TooltipTrigger)).GetComponent<InWorldStateRTSControls>();
            world.SelectionRectanglePrefab = Unity.Prefab("SelectionRectangle", typeof(RectTransform), typeof(MultiSelectRectangleDrawer)).GetComponent<MultiSelectRectangleDrawer>();
            world.InteractionMenuPrefab = InteractionMenu();
            world.InWorldObjectTooltip = world.GetComponent<TooltipTrigger>();
            // The array is empty, not null, so no element is listed as world-only; build mode
            // below does the same.
            world.InWorldOnlyUIElements = new GameObject[0];
            world.SelectableCharacterTooltip = L("Click to select");
            world.MultipleActionsTooltip = L("Right-click for actions");
            world.SingleActionTooltip = L("Right-click to {0.String}");
            world.NoActionsAvailable = L("Nothing to do here right now");
            world.NoCharacterSelected = L("Select a citizen first");
            world.StringRelationshipStatus = L("Relationship: {0.String}");

            InBuildState build = Node(root, "InBuildState", typeof(InBuildState), typeof(TooltipTrigger)).GetComponent<InBuildState>();
            build.GridProjectorPrefab = Unity.Prefab("GridProjector");
            build.BuildPanelPrefab = BuildPanel();
            build.DustCloudPrefab = Unity.Prefab("DustCloud", typeof(ParticleSystem)).GetComponent<ParticleSystem>();
            // The build state drives the same tab group the HUD shows, along with the indicator
            // made under its Build tab.
            build.BuildButtonTabGroup = buildButtons;
            build.NewItemsAvailable = newItems;
            build.InBuildObjectTooltip = build.GetComponent<TooltipTrigger>();
            build.UIItemsHiddenInBuildMode = new GameObject[0];
            build.MoveSellTooltip = L("Hold to move or sell {0.Name}");
            build.SellConfirmTitle = L("Sell {0.Name}?");
            build.SellConfirmDescription = L("Sell {0.Name} for {1.Number} gold?");
            build.CancelTooltip = L("Right-click to cancel");

            InTargetSelectState target = Node(root, "InTargetSelectState", typeof(InTargetSelectState)).GetComponent<InTargetSelectState>();
            target.InstructionTitle = L("Choose a target");
            target.InstructionDesc = L("Click on a target");

            InCharacterSelectState select = Node(root, "InCharacterSelectState", typeof(InCharacterSelectState)).GetComponent<InCharacterSelectState>();
            // The character select state reads the same citizens list the HUD shows, not a copy of
            // its own.
            select.CitizensList = citizens;
            select.TooltipText = Text(select.gameObject, "Instructions");
            select.TooltipObject = select.TooltipText.gameObject;
            select.TooltipObject.SetActive(false);

            // The manager sits on the dialog container and opens dialogs under that transform. The
            // blocking container is a sibling node, and the manager holds a reference to it as
            // well.
            GameObject dialogs = Node(root, "DialogContainer", typeof(DialogManager));
            GameObject blocking = Node(root, "BlockingDialogContainer", typeof(BlockingDialogContainer));

            DialogManager manager = dialogs.GetComponent<DialogManager>();
            manager.DialogContainer = dialogs.transform;
            manager.BlockingContainer = blocking.GetComponent<BlockingDialogContainer>();
            // SelectItem builds each of these three dialogs on its own prefab root, so each has
            // its own option buttons and row prefab.
            manager.SelectItemPrefab = SelectItem(Unity.Prefab("SelectItemDialog", typeof(RectTransform)));
            manager.SelectIconlessItemPrefab = SelectItem(Unity.Prefab("SelectIconlessItemDialog", typeof(RectTransform)));
            manager.SelectCharacterPrefab = SelectItem(Unity.Prefab("SelectCharacterDialog", typeof(RectTransform)));
            // Only the character dialog swaps its rows for citizen rows, the same rows the level
            // select scene's citizen dialog uses.
            manager.SelectCharacterPrefab.ItemRowPrefab = LevelSelectScene.CitizenRow();
            manager.BuySellPrefab = BuySell();
            manager.ConfirmPrefab = Confirm();
            manager.LevelUpPrefab = LevelUp();
            manager.InputPrefab = InputPrompt();
            manager.ObjectiveCompletePrefab = ObjectiveComplete();
            manager.CharacterSpeechPrefab = CharacterSpeech();
            manager.MiniTutorialPrefab = MiniTutorial();
            // This is a second InstructionDialog on its own prefab, separate from the one built
            // into the overlay canvas in Build.
            manager.InstructionPrefab = Instruction(Unity.Prefab("InstructionDialog", typeof(RectTransform)));

            // The escape menu is built under the blocking container and stored on the prefab's
            // container. Build later gives the scene instance its loader.
            blocking.GetComponent<BlockingDialogContainer>().EscMenu = EscapeMenu(blocking);
            // Each area's widgets and dialogs, in its own file (Ui.<Area>.cs).
            UiSaves(root, manager);
            // Each area builder runs after the manager holds all its shared dialog prefabs, so it
            // can reach them. A partial method with no implementation is not called at all.
            UiControl(root, manager);
            UiBuilding(root, manager);
            UiEconomy(root, manager);
            UiLife(root, manager);
            UiPeople(root, manager);
            UiThreats(root, manager);
            UiHelp(root, manager);
            // The caller gets the Canvas component and reaches the root's other components through
            // it.
            return root.GetComponent<Canvas>();
        }

        // The pause menu, closed until the player opens it (opening it pauses the game).
        private static EscapeMenu EscapeMenu(GameObject parent)
        {
            GameObject go = Node(parent, "EscapeMenu", typeof(EscapeMenu));
            // The menu is inactive on the prefab, so every instance starts closed.
            go.SetActive(false);
            EscapeMenu menu = go.GetComponent<EscapeMenu>();
            menu.ResumeButton = Button(go, "Resume");
            Caption(menu.ResumeButton, "Resume");
            menu.SaveAsButton = Button(go, "Save");
            // The Save caption goes through LocalizedUIText instead of Caption, so its text comes
            // from the localized value rather than a literal string.
            Text(menu.SaveAsButton.gameObject, "Text").gameObject.AddComponent<LocalizedUIText>().Text = L("Save as New");
            menu.LoadSaveButton = Button(go, "Load");
            Caption(menu.LoadSaveButton, "Load Game");
            menu.SettingsButton = Button(go, "Settings");
            Caption(menu.SettingsButton, "Settings");
            menu.QuitButton = Button(go, "Quit");
            Caption(menu.QuitButton, "Quit");
            menu.ReturnToMainMenu = Button(go, "MainMenu");
            Caption(menu.ReturnToMainMenu, "Main Menu");
            // SaveComplete is message text, not a button.
            menu.SaveComplete = L("Saved");
            return menu;
        }

        /// <summary>
        /// Adds the dialog to the object it is given, so it works both on a node inside another
        /// canvas (the overlay) and on a bare prefab root. The rotate and cancel buttons get no
        /// captions.
        /// </summary>
        private static InstructionDialog Instruction(GameObject go)
        {
            InstructionDialog dialog = go.AddComponent<InstructionDialog>();
            dialog.TitleLabel = Text(go, "Title");
            dialog.DescriptionLabel = Text(go, "Description");
            dialog.RotateLeftButton = Button(go, "RotateLeft");
            dialog.RotateRightButton = Button(go, "RotateRight");
            dialog.CancelButton = Button(go, "Cancel");
            return dialog;
        }

        /// <summary>
        /// This is internal so the level select scene builds its confirm dialog the same way. The
        /// option buttons are ACCEPT, then CANCEL, and each button's node is named after its
        /// option.
        /// </summary>
        internal static ConfirmDialog Confirm()
        {
            GameObject go = Unity.Prefab("ConfirmDialog", typeof(RectTransform), typeof(ConfirmDialog));
            ConfirmDialog dialog = go.GetComponent<ConfirmDialog>();
            dialog.TitleText = Text(go, "Title");
            dialog.DescriptionText = Text(go, "Description");
            dialog.OptionButtons = new[] { Option(go, ButtonOptionType.ACCEPT, "OK"), Option(go, ButtonOptionType.CANCEL, "Cancel") };
            return dialog;
        }

        /// <summary>
        /// Unlike the option dialogs, this one wires its own buttons: accept and cancel call the
        /// dialog's handlers directly.
        /// </summary>
        private static InputDialog InputPrompt()
        {
            GameObject go = Unity.Prefab("InputDialog", typeof(RectTransform), typeof(InputDialog));
            InputDialog dialog = go.GetComponent<InputDialog>();
            dialog.TitleText = Text(go, "Title");
            dialog.DescriptionText = Text(go, "Description");
            dialog.InputTextField = Node(go, "Input", typeof(TMP_InputField)).GetComponent<TMP_InputField>();
            Button accept = Button(go, "Accept");
            // Persistent listeners are stored with the event, so they carry over when the prefab
            // is instantiated; a runtime AddListener would not.
            UnityEventTools.AddPersistentListener(accept.onClick, dialog.OnAcceptButtonClicked);
            // Only the accept caption is kept on the dialog; the cancel caption stays as set here.
            dialog.AcceptButtonText = Caption(accept, "OK");
            dialog.CancelButton = Button(go, "Cancel");
            Caption(dialog.CancelButton, "Cancel");
            UnityEventTools.AddPersistentListener(dialog.CancelButton.onClick, dialog.OnCancelButtonClicked);
            return dialog;
        }

        /// <summary>
        /// Uses the same OK and Cancel option pair as Confirm, plus the speaker's name, portrait
        /// and line.
        /// </summary>
        private static CharacterSpeechDialog CharacterSpeech()
        {
            GameObject go = Unity.Prefab("CharacterSpeechDialog", typeof(RectTransform), typeof(CharacterSpeechDialog));
            CharacterSpeechDialog dialog = go.GetComponent<CharacterSpeechDialog>();
            dialog.CharacterNameText = Text(go, "Name");
            dialog.SpeechText = Text(go, "Speech");
            dialog.Thumbnail = Image(go, "Thumbnail");
            dialog.OptionButtons = new[] { Option(go, ButtonOptionType.ACCEPT, "OK"), Option(go, ButtonOptionType.CANCEL, "Cancel") };
            return dialog;
        }

        /// <summary>
        /// This dialog has no buttons, only its two line images and the objective text.
        /// </summary>
        private static ObjectiveCompleteDialog ObjectiveComplete()
        {
            GameObject go = Unity.Prefab("ObjectiveCompleteDialog", typeof(RectTransform), typeof(ObjectiveCompleteDialog));
            ObjectiveCompleteDialog dialog = go.GetComponent<ObjectiveCompleteDialog>();
            dialog.LineLeft = Image(go, "LineLeft");
            dialog.LineRight = Image(go, "LineRight");
            dialog.ObjectiveText = Text(go, "Objective");
            return dialog;
        }

        /// <summary>
        /// The dialog is paged: the page label format takes two numbers, and both page buttons
        /// carry a BounceAnimator.
        /// </summary>
        private static MiniTutorialDialog MiniTutorial()
        {
            GameObject go = Unity.Prefab("MiniTutorialDialog", typeof(RectTransform), typeof(MiniTutorialDialog));
            MiniTutorialDialog dialog = go.GetComponent<MiniTutorialDialog>();
            dialog.TitleText = Text(go, "Title");
            dialog.DescriptionText = Text(go, "Description");
            dialog.BackgroundImage = Image(go, "Picture");
            dialog.PageText = Text(go, "Page");
            dialog.PageNumberLabel = L("{0.Number} / {1.Number}");
            dialog.PreviousButton = Button(go, "Previous");
            dialog.PreviousButton.gameObject.AddComponent<BounceAnimator>();
            dialog.NextButton = Button(go, "Next");
            dialog.NextButton.gameObject.AddComponent<BounceAnimator>();
            return dialog;
        }

        private static LevelUpPanel LevelUp()
        {
            GameObject go = Unity.Prefab("LevelUpPanel", typeof(RectTransform), typeof(LevelUpPanel));
            LevelUpPanel panel = go.GetComponent<LevelUpPanel>();
            panel.CharacterNameText = Text(go, "Name");
            panel.CharacterThumbnail = Image(go, "Thumbnail");
            panel.LevelUpSummaryTextRight = Text(go, "Summary");
            panel.LevelUpSummaryRight = L("Level {0.Number}");
            panel.StatLevelUpFormula = L("{0.Number} + {1.Number} = {2.Number}");
            // Uses the same stat order as the citizen row. ConvertAll keeps it, so StatRows[i]
            // shows StatDisplayOrder[i]; for example, StatRows[0] is the child STRENGTH.
            panel.StatDisplayOrder = new[] { StatType.STRENGTH, StatType.STAMINA, StatType.LUCK, StatType.INTELLECT, StatType.SPEED };
            panel.StatRows = Array.ConvertAll(panel.StatDisplayOrder, stat => Text(go, stat.ToString()));
            panel.TalentTreeContainer = Node(go, "TalentTree").transform;
            panel.CloseButton = Button(go, "Close");
            return panel;
        }

        // A list of items to pick from: its rows go under the content panel.
        internal static SelectItemDialog SelectItem(GameObject go)
        {
            // Adds the dialog to the object given instead of making a prefab, so the caller
            // decides whether it is a prefab root or a node inside another widget.
            SelectItemDialog dialog = go.AddComponent<SelectItemDialog>();
            dialog.Title = Text(go, "Title");
            dialog.ItemColumnTitleLabel = Text(go, "ItemColumn");
            dialog.CountColumnTitleLabel = Text(go, "CountColumn");
            dialog.ScrollViewContentPanel = Node(go, "Content");
            // Each call makes a fresh generic row prefab; callers that need other rows replace it
            // afterwards.
            dialog.ItemRowPrefab = ItemRow();
            // CLOSE sits at index 0 and ACCEPT at index 1; LoadSaveDialog depends on that order.
            dialog.OptionButtons = new[] { SelectOption(go, SelectItemDialog.Option.CLOSE, "Close"), SelectOption(go, SelectItemDialog.Option.ACCEPT, "OK") };
            return dialog;
        }

        // The saves to load, with Delete, as the title screen and the escape menu show them.
        internal static LoadSaveDialogOwner LoadSaveDialog(GameObject go)
        {
            SelectItemDialog dialog = SelectItem(go);
            // Rebuilds the array so Close and OK keep their indices and DELETE is added as the
            // third option.
            dialog.OptionButtons = new[] { dialog.OptionButtons[0], dialog.OptionButtons[1], SelectOption(go, SelectItemDialog.Option.DELETE, "Delete") };
            LoadSaveDialogOwner owner = go.AddComponent<LoadSaveDialogOwner>();
            owner.LoadGameDialogTitle = L("Load Game");
            owner.GameTitle = L("{0.String} ({1.String})");
            owner.AutoSaveName = L("Autosave");
            owner.LevelPlayTimeDescription = L("{0.Number} h played");
            return owner;
        }

        private static BuySellDialog BuySell()
        {
            GameObject go = Unity.Prefab("BuySellDialog", typeof(RectTransform), typeof(BuySellDialog));
            BuySellDialog dialog = go.GetComponent<BuySellDialog>();
            // Buy and sell are two full SelectItem dialogs inside one prefab, each with its own
            // options and rows; only the buy side has a gold text.
            dialog.BuyDialog = SelectItem(Node(go, "Buy"));
            dialog.SellDialog = SelectItem(Node(go, "Sell"));
            dialog.BuyGoldText = Text(go, "Gold");
            return dialog;
        }

        /// <summary>
        /// A generic row with an icon, name, description and count, where the row itself is the
        /// button.
        /// </summary>
        private static ItemDialogRow ItemRow()
        {
            GameObject go = Unity.Prefab("ItemDialogRow", typeof(RectTransform), typeof(Image), typeof(Button), typeof(ItemDialogRow));
            ItemDialogRow row = go.GetComponent<ItemDialogRow>();
            row.Button = go.GetComponent<Button>();
            row.BackgroundImage = go.GetComponent<Image>();
            row.Icon = Image(go, "Icon");
            row.NameText = Text(go, "Name");
            row.DescriptionText = Text(go, "Description");
            row.CountText = Text(go, "Count");
            return row;
        }

        // The right-click menu of interactions around the pointer.
        private static InteractionMenuWidget2 InteractionMenu()
        {
            GameObject go = Unity.Prefab("InteractionMenu", typeof(RectTransform), typeof(InteractionMenuWidget2));
            InteractionMenuWidget2 menu = go.GetComponent<InteractionMenuWidget2>();
            // The array length sets the count: exactly six item slots, named Item0 to Item5.
            menu.MenuButtons = new InteractionMenuItem[6];
            for (int i = 0; i < menu.MenuButtons.Length; i++)
            {
                GameObject item = Node(go, "Item" + i, typeof(Button), typeof(TooltipTrigger), typeof(InteractionMenuItem));
                InteractionMenuItem menuItem = item.GetComponent<InteractionMenuItem>();
                menuItem.Button = item.GetComponent<Button>();
                menuItem.TooltipTrigger = item.GetComponent<TooltipTrigger>();
                menuItem.Icon = Image(item, "Icon");
                menuItem.Label = Text(item, "Label");
                // Each item's click goes to that item's own handler, wired persistently so
                // instances keep it.
                UnityEventTools.AddPersistentListener(menuItem.Button.onClick, menuItem.OnClick);
                menu.MenuButtons[i] = menuItem;
            }
            Button back = Button(go, "Back");
            UnityEventTools.AddPersistentListener(back.onClick, menu.OnBack);
            // The menu keeps the Back and More buttons as GameObjects, not Buttons.
            menu.BackMenuButton = back.gameObject;
            Button more = Button(go, "More");
            UnityEventTools.AddPersistentListener(more.onClick, menu.OnShowMore);
            menu.MoreMenuButton = more.gameObject;
            menu.MiddlePanel = Node(go, "Middle");
            menu.MiddleIcon = Image(menu.MiddlePanel, "Icon");
            menu.MiddleText = Text(menu.MiddlePanel, "Name");
            return menu;
        }

        // The build panel: one list of build abilities per category tab.
        private static BuildPanel BuildPanel()
        {
            GameObject go = Unity.Prefab("BuildPanel", typeof(RectTransform), typeof(BuildPanel));
            BuildPanel panel = go.GetComponent<BuildPanel>();
            panel.Tabs = Tabs(go, "Tabs", "Buildings", "Infrastructure", "Decorations");
            // These are in the same order as the tab captions above; each list finds its tab by
            // its index here.
            InBuildState.BuildCategory[] categories = { InBuildState.BuildCategory.Building, InBuildState.BuildCategory.Infrastructure, InBuildState.BuildCategory.Decoration };
            // One row prefab is shared by all three lists.
            ItemDialogRow row = ItemRow();
            panel.Lists = Array.ConvertAll(categories, category =>
            {
                // The enum names give the node names; for example, Building gives BuildingList.
                BuildAbilityList list = Node(go, category + "List", typeof(BuildAbilityList)).GetComponent<BuildAbilityList>();
                list.Category = category;
                list.ItemRowPrefab = row;
                list.ItemRowContainer = Node(list.gameObject, "Rows").transform;
                // Infrastructure is at index 1, so its New indicator goes under Tabs[1], the
                // Infrastructure tab.
                list.NewItemsAvailableIndicator = Node(panel.Tabs.Tabs[Array.IndexOf(categories, category)].gameObject, "New");
                return list;
            });
            return panel;
        }

        private static CitizenCard CitizenCard()
        {
            GameObject go = Unity.Prefab("CitizenCard", typeof(RectTransform), typeof(Image), typeof(Button), typeof(CitizenCard));
            CitizenCard card = go.GetComponent<CitizenCard>();
            // Card fills the shared parts first; it needs the Image added with the prefab to use
            // as the background.
            Card(card);
            card.Name = Text(go, "Name");
            // There are three trait slots, Trait0 to Trait2, and each icon has its own tooltip
            // trigger.
            card.TraitDisplays = new Image[3];
            for (int i = 0; i < card.TraitDisplays.Length; i++)
            {
                card.TraitDisplays[i] = Image(Node(go, "Trait" + i), "Icon");
                card.TraitDisplays[i].gameObject.AddComponent<TooltipTrigger>();
            }
            return card;
        }

        private static CitizenCardMini CitizenCardMini()
        {
            GameObject go = Unity.Prefab("CitizenCardMini", typeof(RectTransform), typeof(Image), typeof(Button), typeof(TooltipTrigger), typeof(CitizenCardMini));
            CitizenCardMini card = go.GetComponent<CitizenCardMini>();
            Card(card);
            // Only the mini card has a tooltip on its whole body; the full card puts its tooltips
            // on the trait icons.
            card.Tooltip = go.GetComponent<TooltipTrigger>();
            return card;
        }

        // What both citizen cards show: portrait, profession and level, level-up button, health, mood and the citizen's request.
        private static void Card(CardBase card)
        {
            GameObject go = card.gameObject;
            // The card's object must already have an Image, which both callers add when they
            // create the prefab.
            card.Background = go.GetComponent<Image>();
            card.SelectedOverlay = Art("selected");
            card.Thumbnail = Image(go, "Portrait");
            card.ProfessionInfoParent = Node(go, "Profession", typeof(TooltipTrigger));
            card.ProfessionTooltip = card.ProfessionInfoParent.GetComponent<TooltipTrigger>();
            card.ProfessionIcon = Image(card.ProfessionInfoParent, "Icon");
            // Level is a node with a Text child, nested inside the profession node.
            card.ProfessionLevel = Text(Node(card.ProfessionInfoParent, "Level"), "Text");
            card.LevelUpButton = Button(go, "LevelUp");
            card.HealthSlider = Node(go, "Health", typeof(Slider)).GetComponent<Slider>();
            card.MoodIcon = Image(go, "Mood");
            GameObject balloon = Node(go, "Request", typeof(CharacterObjectiveBalloon));
            CharacterObjectiveBalloon objectives = balloon.GetComponent<CharacterObjectiveBalloon>();
            objectives.ObjectiveBalloonBackground = Image(balloon, "Balloon");
            // The trigger sits on the balloon image, so the tooltip belongs to the balloon rather
            // than the whole card.
            objectives.ObjectiveTooltip = objectives.ObjectiveBalloonBackground.gameObject.AddComponent<TooltipTrigger>();
            objectives.Tooltip = L("{0.Name} asks: {1.String}");
            card.ObjectivesBalloon = objectives;
        }

        // A row of toggle buttons of which one is open, the first by default.
        private static TabGroup Tabs(GameObject parent, string name, params string[] tabs)
        {
            TabGroup group = Node(parent, name, typeof(TabGroup)).GetComponent<TabGroup>();
            // ConvertAll keeps order, so Tabs[i] is the tab named tabs[i]; with no names given,
            // the group has no tabs.
            group.Tabs = Array.ConvertAll(tabs, tab => Node(group.gameObject, tab, typeof(ToggleButton)).GetComponent<ToggleButton>());
            group.TabChangeEvent = new UnityEvent();
            return group;
        }

        // A dialog's option button with its caption (the text the dialog shows when its controller names none).
        private static ButtonOptionPair Option(GameObject parent, ButtonOptionType option, string caption)
        {
            // The button is named after the option; for example, ButtonOptionType.CANCEL gives a
            // node named CANCEL.
            Button button = Button(parent, option.ToString());
            return new ButtonOptionPair { Option = option, LinkedButton = button, ButtonText = Caption(button, caption) };
        }

        /// <summary>
        /// Does the same as Option, but for SelectItemDialog's own option and pair types.
        /// </summary>
        internal static SelectItemDialog.ButtonOptionPair SelectOption(GameObject parent, SelectItemDialog.Option option, string caption)
        {
            Button button = Button(parent, option.ToString());
            return new SelectItemDialog.ButtonOptionPair { OptionType = option, LinkedButton = button, ButtonText = Caption(button, caption) };
        }

        /// <summary>
        /// Puts the text on a child named Text and returns it, so callers can keep a reference to
        /// the caption.
        /// </summary>
        internal static TextMeshProUGUI Caption(Button button, string caption)
        {
            TextMeshProUGUI text = Text(button.gameObject, "Text");
            text.text = caption;
            return text;
        }

        internal static Button Button(GameObject parent, string name)
        {
            return Node(parent, name, typeof(Button)).GetComponent<Button>();
        }

        internal static Image Image(GameObject parent, string name)
        {
            return Node(parent, name, typeof(Image)).GetComponent<Image>();
        }

        internal static TextMeshProUGUI Text(GameObject parent, string name)
        {
            return Node(parent, name, typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>();
        }

        // A UI object: a child with a RectTransform and its widgets.
        internal static GameObject Node(GameObject parent, string name, params Type[] components)
        {
            // Child gives the object its RectTransform; the listed components are then added in
            // the order given.
            GameObject go = parent.Child(name, typeof(RectTransform));
            foreach (Type t in components)
            {
                go.AddComponent(t);
            }
            return go;
        }

        /// <summary>
        /// These are partial methods, so each area's file can implement one. A call to any that is
        /// not implemented does nothing.
        /// </summary>
        static partial void UiSaves(GameObject root, DialogManager manager);
        static partial void UiLife(GameObject root, DialogManager manager);
        static partial void UiControl(GameObject root, DialogManager manager);
        static partial void UiBuilding(GameObject root, DialogManager manager);
        static partial void UiEconomy(GameObject root, DialogManager manager);
        static partial void UiPeople(GameObject root, DialogManager manager);
        static partial void UiThreats(GameObject root, DialogManager manager);
        static partial void UiHelp(GameObject root, DialogManager manager);
        static partial void UiHelpDebug(GameObject debugCanvas);
    }
}
