// The citizen details widget as the level's UI prefab holds it: who the selected cat is (name, traits, mood, stats, profession),
// its buffs, its interaction queue, its relationships (each opens the interaction menu on that cat) and its accessory (unequip).
using System;
using System.Collections.Generic;
using Assets.Scripts.Components.Stats;
using Assets.Scripts.UI.Widgets;
using Assets.Scripts.UI.Widgets.Citizens;
using Assets.Scripts.UI.Widgets.Details;
using Assets.Scripts.UI.Widgets.Dialog;
using Assets.Scripts.UI.Widgets.InteractionQueue;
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
        /// Fills the level's selection details with a citizen widget built in code, then wires each
        /// part of it to child nodes named after that part, so the names passed to Node, Text,
        /// Image and Button fix the hierarchy the widget reads from.
        /// </summary>
        static partial void UiLife(GameObject root, DialogManager manager)
        {
            // One of the details of the selection: a citizen's come before a plain object's (which every object passes).
            DetailsWidgetManager details = root.GetComponentInChildren<DetailsWidgetManager>(true);
            // The search includes inactive children, so a details manager under a hidden panel is
            // still found; only when none exists anywhere under root is a new one made directly
            // under it.
            if (details == null)
            {
                details = Node(root, "Details", typeof(DetailsWidgetManager)).GetComponent<DetailsWidgetManager>();
            }
            GameObject go = Node(details.gameObject, "CharacterDetails", typeof(CharacterDetailsWidget));
            CharacterDetailsWidget widget = go.GetComponent<CharacterDetailsWidget>();
            // Works on a copy of the current array, or on an empty list when the array is null, so
            // the insertion below needs no special case for a manager that has no widgets yet.
            List<BaseDetailsWidget> widgets = new List<BaseDetailsWidget>(details.DetailWidgets ?? new BaseDetailsWidget[0]);
            // Matches the exact base type only, so subclasses of BaseDetailsWidget are skipped and
            // the first plain one marks the insertion point.
            int objects = widgets.FindIndex(w => w.GetType() == typeof(BaseDetailsWidget));
            // For example, with widgets [A, Base, C] the index is 1 and the result is [A, citizen,
            // Base, C]; with no plain widget the index is -1 and the citizen widget is appended.
            widgets.Insert(objects < 0 ? widgets.Count : objects, widget);
            // Arrays have a fixed length, so the grown list is written back as a new array rather
            // than edited in place.
            details.DetailWidgets = widgets.ToArray();

            widget.Name = Text(go, "Name");
            widget.Description = Text(go, "Description");
            // The portrait is built on its own prefab object first and only then parented to the
            // widget.
            widget.FocusButton = CharacterButton<SelectableCharacterButton>(Unity.Prefab("Portrait", typeof(RectTransform))).GetComponent<SelectableCharacterButton>();
            // Passing false keeps the portrait's local position, rotation and scale instead of
            // preserving its world placement under the new parent.
            widget.FocusButton.transform.SetParent(go.transform, false);

            // Three trait slots whose nodes are named Trait0, Trait1 and Trait2 after the loop
            // index.
            widget.TraitIcons = new Image[3];
            for (int i = 0; i < widget.TraitIcons.Length; i++)
            {
                widget.TraitIcons[i] = Image(go, "Trait" + i);
                widget.TraitIcons[i].gameObject.AddComponent<TooltipTrigger>();
            }
            widget.MoodIcon = Image(go, "Mood");
            widget.MoodTooltip = widget.MoodIcon.gameObject.AddComponent<TooltipTrigger>();

            GameObject stats = Node(go, "Stats");
            widget.HealthSlider = Node(stats, "Health", typeof(Slider)).GetComponent<Slider>();
            widget.HealthValue = Text(widget.HealthSlider.gameObject, "Value");
            // The order of this array fixes the order of StatDisplays; it includes MOOD, which the
            // applicant card's stat list leaves out.
            StatType[] shown = { StatType.STRENGTH, StatType.STAMINA, StatType.LUCK, StatType.INTELLECT, StatType.SPEED, StatType.MOOD };
            // ConvertAll keeps the order of the stats, and each display's node is named after the
            // enum value's ToString, for example "STRENGTH".
            widget.StatDisplays = Array.ConvertAll(shown, stat =>
            {
                SingleStatDisplay display = Node(stats, stat.ToString(), typeof(SingleStatDisplay)).GetComponent<SingleStatDisplay>();
                display.Stat = stat;
                display.Thumbnail = Image(display.gameObject, "Icon");
                display.StatName = Text(display.gameObject, "Name");
                display.Value = Text(display.gameObject, "Value");
                display.Tooltip = display.gameObject.AddComponent<TooltipTrigger>();
                return display;
            });
            // Armor has no SingleStatDisplay; it is a plain node whose Value text is set
            // separately.
            widget.ArmorStatDisplay = Node(stats, "Armor");
            widget.ArmorText = Text(widget.ArmorStatDisplay, "Value");

            GameObject profession = Node(go, "Profession");
            widget.ProfessionContainer = profession;
            widget.ProfessionIcon = Image(profession, "Icon");
            widget.ProfessionIcon.gameObject.AddComponent<TooltipTrigger>();
            widget.ProfessionLevelText = Text(Node(profession, "Level"), "Text");
            // The experience bar's slider sits one level deeper, on a Bar node inside the
            // Experience node.
            widget.ExperienceSlider = Node(Node(profession, "Experience"), "Bar", typeof(Slider)).GetComponent<Slider>();
            widget.ExperienceValue = Text(widget.ExperienceSlider.gameObject, "Value");
            widget.LevelUpButton = Button(profession, "LevelUp");
            widget.LevelUpAvailableIndicator = Node(widget.LevelUpButton.gameObject, "Available");

            widget.ViewApprenticeButton = Button(go, "Apprentice");
            widget.ApprenticeThumbnail = Image(widget.ViewApprenticeButton.gameObject, "Thumbnail");
            widget.ApprenticeTooltip = widget.ViewApprenticeButton.gameObject.AddComponent<TooltipTrigger>();
            // These strings are templates: {0.Name} stands for the Name of the first argument they
            // are filled with.
            widget.SelectApprenticeInstructionDesc = L("Choose an apprentice for {0.Name}");
            widget.NoApprenticeTooltipTitle = L("No apprentice");
            widget.NoApprenticeTooltipDesc = L("Click to choose an apprentice");
            widget.HasApprenticeTooltipTitle = L("Apprentice: {0.Name}");
            widget.HasApprenticeTooltipDesc = L("Click to see the apprentice");
            widget.IsApprenticeTooltipTitle = L("Apprentice of {0.Name}");
            widget.IsApprenticeTooltipDesc = L("Click to see the master");
            widget.RemoveApprenticeDialog = new ConfirmDialog.Tuning { Title = L("End the apprenticeship?"), Description = L("End the apprenticeship?") };

            widget.BuffList = Node(go, "Buffs", typeof(BuffListWidget)).GetComponent<BuffListWidget>();
            widget.BuffList.BuffButtonPrefab = BuffButton();

            InteractionQueuePanel queue = Node(go, "Queue", typeof(InteractionQueuePanel)).GetComponent<InteractionQueuePanel>();
            // The queue's container is the panel's own transform, not a separate child node.
            queue.Container = queue.transform;
            queue.InteractionVisualPrefab = QueuedInteraction();
            // The route destination visual is a bare prefab with no components requested here,
            // unlike the queued interaction prefab.
            queue.RouteDestinationVisualizerPrefab = Unity.Prefab("RouteDestination");
            widget.InteractionQueue = queue;

            widget.ShowRelationshipsButton = Button(go, "ShowRelationships");
            Caption(widget.ShowRelationshipsButton, "Relationships");
            CharacterListPanel relationships = Node(go, "Relationships", typeof(CharacterListPanel)).GetComponent<CharacterListPanel>();
            // Relationship buttons are parented directly to the panel, and no more than MaxButtons
            // (six) of them are set up.
            relationships.ButtonParent = relationships.transform;
            relationships.MaxButtons = 6;
            relationships.ButtonPrefab = RelationshipButton();
            widget.RelationshipPanel = relationships;
            // An empty array rather than null, so the field is always set even though it lists no
            // objects.
            widget.ExclusiveWithRelationshipsPanel = new GameObject[0];

            widget.AccessoryButton = Button(go, "Accessory");
            Caption(widget.AccessoryButton, "Unequip");
            // Added as a persistent listener, the kind a prefab stores with the button's event,
            // rather than through onClick.AddListener.
            UnityEventTools.AddPersistentListener(widget.AccessoryButton.onClick, widget.OnAccessoryButtonClicked);
            widget.AccessoryIcon = Image(widget.AccessoryButton.gameObject, "Icon");
            widget.AccessoryTooltip = widget.AccessoryButton.gameObject.AddComponent<TooltipTrigger>();
            widget.AccessoryDescription = L("Click to unequip");

            // The abilities bar is built by its own helper under the same widget node.
            widget.AbilitiesPanel = AbilityBar(go);
        }

        // A cat's portrait button: its thumbnail, profession and tooltip.
        private static GameObject CharacterButton<T>(GameObject go) where T : SelectableCharacterButton
        {
            // The generic parameter lets subclasses such as RelationshipCharacterButton reuse this
            // setup while adding their own component type; the caller gets back the same object it
            // passed in.
            T button = go.AddComponent<T>();
            button.ThumbnailImage = Image(go, "Thumbnail");
            button.ThumbnailImage.sprite = Art("Portrait");
            button.ProfessionIcon = Image(go, "Profession");
            button.Tooltip = go.AddComponent<TooltipTrigger>();
            // Both colours are white, so a selected portrait and an unselected one are tinted
            // alike.
            button.SelectedCharacterColor = Color.white;
            button.NotSelectedCharacterColor = Color.white;
            return go;
        }

        // One relationship: the other cat's portrait and the relationship's type; a click opens the interaction menu on that cat.
        private static GameObject RelationshipButton()
        {
            // Starts from the shared portrait button, then adds the status icon, status text and
            // status tooltip on top of it.
            GameObject go = CharacterButton<RelationshipCharacterButton>(Unity.Prefab("RelationshipButton", typeof(RectTransform)));
            RelationshipCharacterButton button = go.GetComponent<RelationshipCharacterButton>();
            button.RelStatusImage = Image(go, "StatusIcon");
            button.RelStatusText = Text(go, "Status");
            button.RelStatusTooltip = button.RelStatusImage.gameObject.AddComponent<TooltipTrigger>();
            button.InteractDirection = L("Click for actions");
            return go;
        }

        /// <summary>
        /// The returned component serves as the buff list's button prefab and is not placed in the
        /// scene here.
        /// </summary>
        private static BuffButton BuffButton()
        {
            GameObject go = Unity.Prefab("BuffButton", typeof(RectTransform), typeof(TooltipTrigger), typeof(BuffButton));
            BuffButton button = go.GetComponent<BuffButton>();
            // The background image sits on the root; the positive, negative and neutral sprites
            // are kept beside it, one per buff type.
            button.BackgroundImage = go.AddComponent<Image>();
            button.Icon = Image(go, "Icon");
            button.TimeRemainingBG = Image(go, "TimeLeft");
            button.TimeRemainingText = Text(button.TimeRemainingBG.gameObject, "Text");
            button.StacksText = Text(go, "Stacks");
            button.PositiveBG = Art("positive");
            button.NegativeBG = Art("negative");
            button.NeutralBG = Art("neutral");
            button.ClickToSolve = L("Click to solve");
            button.BuffTypePositive = L("Positive");
            button.BuffTypeNegative = L("Negative");
            button.BuffTypeNeutral = L("Neutral");
            return button;
        }

        /// <summary>
        /// Builds the prefab for one queued interaction, with its Container set to its own root.
        /// </summary>
        private static InteractionVisualButton QueuedInteraction()
        {
            GameObject go = Unity.Prefab("QueuedInteraction", typeof(RectTransform), typeof(InteractionVisualButton));
            InteractionVisualButton button = go.GetComponent<InteractionVisualButton>();
            button.Container = go;
            button.NextArrow = Image(go, "Next");
            button.InteractionName = Text(go, "Name");
            button.CancelButton = Button(go, "Cancel");
            button.Tooltip = go.AddComponent<TooltipTrigger>();
            button.CanceledOverlay = Node(go, "Cancelled");
            // The template takes two arguments and shows the Name of each, separated by a colon.
            button.InteractionTooltip = L("{0.Name}: {1.Name}");
            return button;
        }
    }
}
