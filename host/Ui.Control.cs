// The player's controls on the level's canvas: the selection groups panel with its hotkeys, the details of the selected citizens or
// object with their ability bar, the town directives and the town messages.
using System;
using Assets.Scripts.Service;
using Assets.Scripts.UI.Helpers;
using Assets.Scripts.UI.StateMachine;
using Assets.Scripts.UI.Widgets;
using Assets.Scripts.UI.Widgets.Abilities;
using Assets.Scripts.UI.Widgets.Details;
using Assets.Scripts.UI.Widgets.Dialog;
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
        /// Wires the level's control widgets in order: the pet interaction on the RTS controls, the
        /// group buttons, the details manager with its two widgets, then directives and messages.
        /// InWorldStateRTSControls is looked up with includeInactive true, so it is found even on
        /// an inactive child of root.
        /// </summary>
        static partial void UiControl(GameObject root, DialogManager manager)
        {
            root.GetComponentInChildren<InWorldStateRTSControls>(true).BePetInteraction = BePet;
            Groups(root);

            // The details of the selection: the group's when several citizens are selected, else the selected citizen's or object's.
            DetailsWidgetManager details = Node(root, "Details", typeof(DetailsWidgetManager)).GetComponent<DetailsWidgetManager>();
            MultiCharacterDetailsWidget group = Details<MultiCharacterDetailsWidget>(details.gameObject, "GroupDetails");
            // Four portrait buttons, Citizen0 to Citizen3, each with the SetFocusOnly click
            // behaviour.
            group.FocusButtons = new SelectableCharacterButton[4];
            for (int i = 0; i < group.FocusButtons.Length; i++)
            {
                GameObject button = Node(group.gameObject, "Citizen" + i, typeof(SelectableCharacterButton));
                group.FocusButtons[i] = button.GetComponent<SelectableCharacterButton>();
                group.FocusButtons[i].ThumbnailImage = Image(button, "Portrait");
                group.FocusButtons[i].OnClickAction = SelectableCharacterButton.ClickBehavior.SetFocusOnly;
            }
            // Index 0 is the group widget and index 1 the object widget, a plain BaseDetailsWidget
            // built through the same Details helper.
            details.DetailWidgets = new BaseDetailsWidget[] { group, Details<BaseDetailsWidget>(details.gameObject, "ObjectDetails") };

            TownDirectives(root);
            TownMessages(root);
        }

        // The selection groups 1-5: a button each (its count, or a flag to make it from the selection); Ctrl+number makes the group
        // from the selection, the number selects it.
        private static void Groups(GameObject root)
        {
            GameObject go = Node(root, "Groups", typeof(GroupsPanel), typeof(HotkeyListener));
            GroupsPanel panel = go.GetComponent<GroupsPanel>();
            panel.GroupButtons = new SelectionGroupButton[5];
            // Two mappings per group, so ten for five groups: even slots hold Ctrl+number, odd
            // slots the bare number.
            HotkeyListener.HotKeyMapping[] keys = new HotkeyListener.HotKeyMapping[panel.GroupButtons.Length * 2];
            for (int i = 0; i < panel.GroupButtons.Length; i++)
            {
                GameObject node = Node(go, "Group" + (i + 1), typeof(Image), typeof(Button), typeof(SelectionGroupButton));
                SelectionGroupButton button = node.GetComponent<SelectionGroupButton>();
                // GroupIndex counts from 1 while the array counts from 0: i = 2 gives node Group3,
                // GroupIndex 3 and GroupButtons[2].
                button.GroupIndex = i + 1;
                button.SelectButton = node.GetComponent<Button>();
                button.SelectButton.targetGraphic = node.GetComponent<Image>();
                button.FlagBackground = Image(node, "Flag");
                button.FlagForeground = Image(node, "FlagColor");
                button.AddIcon = Image(node, "Add");
                button.AddIcon.sprite = Art("add group");
                button.CountText = Text(node, "Count");
                panel.GroupButtons[i] = button;
                // Adding i to GameplayGroup1 relies on GameplayGroup1 to GameplayGroup5 being
                // consecutive values of HotKeyType; for i = 2, keys[4] maps Ctrl+GameplayGroup3 to
                // AssignGroup and keys[5] maps the bare key to OnGroupSelectClicked.
                HotKeyType hotKey = HotKeyType.GameplayGroup1 + i;
                keys[i * 2] = Hotkey(hotKey, EventModifiers.Control, button.AssignGroup);
                keys[i * 2 + 1] = Hotkey(hotKey, EventModifiers.None, button.OnGroupSelectClicked);
            }
            go.GetComponent<HotkeyListener>().HotKeys = keys;
        }

        /// <summary>
        /// Builds one mapping from a hotkey, its modifiers and a call, giving each mapping its own
        /// new event so a listener added to one mapping never lands on another; UiBuilding also
        /// uses it for the Build tab and walls keys.
        /// </summary>
        internal static HotkeyListener.HotKeyMapping Hotkey(HotKeyType key, EventModifiers modifiers, UnityEngine.Events.UnityAction call)
        {
            HotkeyListener.HotKeyMapping mapping = new HotkeyListener.HotKeyMapping { HotKey = key, Modifiers = modifiers, Event = new HotkeyListener.HotKeyEvent() };
            UnityEventTools.AddPersistentListener(mapping.Event, call);
            return mapping;
        }

        private static T Details<T>(GameObject parent, string name) where T : BaseDetailsWidget
        {
            // Every details widget gets a Name text, a Description text and its own ability bar
            // under its node; T is added as the node's component, so the group widget is a
            // MultiCharacterDetailsWidget itself.
            T widget = Node(parent, name, typeof(T)).GetComponent<T>();
            widget.Name = Text(widget.gameObject, "Name");
            widget.Description = Text(widget.gameObject, "Description");
            widget.AbilitiesPanel = AbilityBar(widget.gameObject);
            return widget;
        }

        // The ability bar: a button per ability of the shown citizen, group or object (its icon; greyed while it can't be used).
        internal static AbilitiesGrid AbilityBar(GameObject parent)
        {
            // The grid's own transform holds the buttons, and each call builds a separate
            // AbilityButton object, so each of the two details widgets has its own.
            AbilitiesGrid grid = Node(parent, "Abilities", typeof(AbilitiesGrid)).GetComponent<AbilitiesGrid>();
            grid.ButtonContainer = grid.transform;
            GameObject go = Unity.Prefab("AbilityButton", typeof(RectTransform), typeof(Image), typeof(Button), typeof(TooltipTrigger), typeof(AbilityButton));
            AbilityButton button = go.GetComponent<AbilityButton>();
            button.ButtonComponent = go.GetComponent<Button>();
            button.BackgroundImage = go.GetComponent<Image>();
            // The background image is the button's target graphic, so the Button's color
            // transitions tint it.
            button.ButtonComponent.targetGraphic = button.BackgroundImage;
            button.Icon = Image(go, "Icon");
            button.Overlay = Image(go, "Cooldown");
            grid.ButtonPrefab = button;
            return grid;
        }

        // The town directive: the current one's picture opens the four to choose from.
        private static void TownDirectives(GameObject root)
        {
            GameObject go = Node(root, "TownDirectives", typeof(TownDirectivesWidget));
            TownDirectivesWidget widget = go.GetComponent<TownDirectivesWidget>();
            Button current = PictureButton(go, "Current");
            UnityEventTools.AddPersistentListener(current.onClick, widget.ToggleExpandCollapse);
            widget.DirectiveImage = current.image;
            widget.ExpandCollapseImage = Image(current.gameObject, "Arrow");
            widget.ExpandedSprite = Art("close");
            widget.CollapsedSprite = Art("open");
            widget.ButtonsContainer = Node(go, "Choices");
            // Enum.GetNames returns the names ordered by their values, so button i, its sprite
            // from Art(name) and the index i its click sends all refer to the same directive; the
            // third name's button, for example, sends 2.
            string[] directives = Enum.GetNames(typeof(TownManager.WorkDirective));
            widget.AllButtons = Array.ConvertAll(directives, name => PictureButton(widget.ButtonsContainer, name));
            for (int i = 0; i < directives.Length; i++)
            {
                widget.AllButtons[i].image.sprite = Art(directives[i]);
                // The index is stored as the persistent call's argument, so no captured loop
                // variable is needed here.
                UnityEventTools.AddIntPersistentListener(widget.AllButtons[i].onClick, widget.OnTownDirectiveButtonClicked, i);
            }
        }

        private static Button PictureButton(GameObject parent, string name)
        {
            Button button = Node(parent, name, typeof(Image), typeof(Button)).GetComponent<Button>();
            button.targetGraphic = button.GetComponent<Image>();
            return button;
        }

        // The town's latest messages, each with a button to dismiss it, and the button that lists them all.
        private static void TownMessages(GameObject root)
        {
            GameObject go = Node(root, "TownMessages", typeof(TownMessagesWidget));
            TownMessagesWidget widget = go.GetComponent<TownMessagesWidget>();
            widget.MessagesContainer = Node(go, "Messages").transform;
            widget.ShowAllMessagesButton = Button(go, "ShowAll");
            Caption(widget.ShowAllMessagesButton, "All messages");
            // The all-messages dialog reuses the confirm dialog: its accept button reads Dismiss
            // and its cancel button Dismiss all.
            widget.ShowAllMessagesDialogTuning = new ConfirmDialog.Tuning { Title = L("Town messages"), AcceptText = L("Dismiss"), CancelText = L("Dismiss all") };

            // Each message row is sized 300 by 40 on this object.
            GameObject message = Unity.Prefab("TownMessage", typeof(RectTransform), typeof(CanvasGroup), typeof(TownMessageButton));
            ((RectTransform)message.transform).sizeDelta = new Vector2(300f, 40f);
            TownMessageButton button = message.GetComponent<TownMessageButton>();
            // The CanvasGroup on the row's root is handed to the button as its Group.
            button.Group = message.GetComponent<CanvasGroup>();
            button.MessageTypeIcon = Image(message, "Icon");
            button.MessageText = Text(message, "Text");
            button.ClickButton = Button(message, "Show");
            Caption(button.ClickButton, "Show");
            button.DismissButton = Button(message, "Dismiss");
            Caption(button.DismissButton, "Dismiss");
            widget.MessagePrefab = button;
        }
    }
}
