// People's widgets on the level's UI canvas: the citizen card's level-up button and request panel, and the town status panel
// with the applicants button that opens the add-citizen dialog.
using System;
using Assets.Scripts.Components.Stats;
using Assets.Scripts.UI.Widgets;
using Assets.Scripts.UI.Widgets.Citizens;
using Assets.Scripts.UI.Widgets.Dialog;
using Assets.Scripts.UI.Widgets.Objectives;
using ModelShark;
using TMPro;
using UnityEngine;
using UnityEngine.Headless;
using UnityEngine.UI;
using static Catizens.Host.Content;

namespace Catizens.Host
{
    public static partial class Ui
    {
        /// <summary>
        /// The canvas must already contain a CitizensCardDisplay, since the result is used without
        /// a null check; both of its card prefabs then get the same request wiring.
        /// </summary>
        static partial void UiPeople(GameObject root, DialogManager manager)
        {
            CitizensCardDisplay citizens = root.GetComponentInChildren<CitizensCardDisplay>(true);
            // The setup goes into the prefabs, so every row and mini card made from them later
            // carries it.
            RequestCard(citizens.RowPrefab);
            RequestCard(citizens.MiniCardPrefab);
            TownStatus(root);
        }

        // The card's level-up button and the citizen's request: its balloon opens the request panel, where the player accepts or declines it.
        private static void RequestCard(CardBase card)
        {
            Caption(card.LevelUpButton, "Level Up");
            CharacterObjectiveBalloon balloon = card.ObjectivesBalloon;
            balloon.ObjectiveBalloonBackground.sprite = Art("request");
            // The balloon's background image gets a Button of its own, which makes a click
            // anywhere on it toggle the request panel.
            Button open = balloon.ObjectiveBalloonBackground.gameObject.AddComponent<Button>();
            Caption(open, "Request");
            // The listener is added before RequestInfoPanel is set further down; this works
            // because it is only called on a later click, by which time the panel has been
            // assigned.
            UnityEventTools.AddPersistentListener(open.onClick, balloon.TogglePanel);

            // The request panel is a child of the card, so each card instance has its own panel.
            GameObject go = Node(card.gameObject, "RequestPanel", typeof(CharacterRequestInfoPanel));
            CharacterRequestInfoPanel panel = go.GetComponent<CharacterRequestInfoPanel>();
            panel.TitleText = Text(go, "Title");
            panel.DescriptionText = Text(go, "Description");
            panel.AdditionalInfoText = Text(go, "Reward");
            panel.DifficultyText = Text(go, "Difficulty");
            panel.TimeRemainingText = Text(go, "TimeRemaining");
            panel.NewRequestIndicator = Node(go, "New");
            panel.AcceptButton = Button(go, "Accept");
            Caption(panel.AcceptButton, "Accept");
            UnityEventTools.AddPersistentListener(panel.AcceptButton.onClick, panel.OnAcceptButtonClicked);
            // The decline button is not stored on the panel; its only link to it is this click
            // listener.
            Button decline = Button(go, "Decline");
            Caption(decline, "Decline");
            UnityEventTools.AddPersistentListener(decline.onClick, panel.OnDeclineObjective);
            // The error tooltip sits on the accept button itself, so the reason accepting is
            // refused is shown where the player clicks.
            panel.ErrorTooltip = panel.AcceptButton.gameObject.AddComponent<TooltipTrigger>();
            panel.ObjectiveTitle = L("Request: {0.String}");
            panel.ObjectiveDescription = L("{0.Name}: \"{1.String}\"");
            panel.TooManyActiveRequests = L("Too many requests accepted already");
            panel.ObjectiveRewardWrapper = L("Reward: {0.String}");
            // The three difficulty labels are separate fields, one for each difficulty from 0 to
            // 2.
            panel.RequestDifficulty0 = L("Easy");
            panel.RequestDifficulty1 = L("Medium");
            panel.RequestDifficulty2 = L("Hard");
            balloon.RequestInfoPanel = panel;
        }

        // The town status panel: its rating, name and tabs, and the button to the day's applicants (shown while there are any).
        private static void TownStatus(GameObject root)
        {
            // Unlike the citizen cards, the status panel is always created here as a new node
            // under the root rather than looked up.
            GameObject go = Node(root, "TownStatus", typeof(TownStatusPanel));
            TownStatusPanel status = go.GetComponent<TownStatusPanel>();
            status.AddCharacterDialogPrefab = AddCitizenDialog();
            Button applicants = Button(go, "Applicants");
            Caption(applicants, "Applicants");
            UnityEventTools.AddPersistentListener(applicants.onClick, status.ViewTownApplicants);
            // The applicants button's GameObject is handed to the status panel, which can then
            // show or hide the whole button and not just its Button component.
            status.TownApplicantsButton = applicants.gameObject;
            // The new-applicants marker is a child of the applicants button, so hiding the button
            // hides the marker as well.
            status.NewApplicantsAvailableVisual = Node(applicants.gameObject, "New", typeof(Image));
            status.NewApplicantsAvailableVisual.GetComponent<Image>().sprite = Art("new applicants");

            TownRatingWidget rating = Node(go, "Rating", typeof(TownRatingWidget)).GetComponent<TownRatingWidget>();
            // Exactly three star images, named Star1 to Star3.
            rating.Stars = new[] { Image(rating.gameObject, "Star1"), Image(rating.gameObject, "Star2"), Image(rating.gameObject, "Star3") };
            rating.TownRatingTooltipTitle = L("Popularity {0.Number}/{1.Number}");
            status.TownRating = rating;
            status.TownNameText = Text(go, "TownName");
            status.EditNameButton = Button(go, "EditName");
            TMP_InputField nameInput = Node(go, "TownNameInput", typeof(TMP_InputField)).GetComponent<TMP_InputField>();
            // The input field's placeholder is a text node created under the field itself.
            nameInput.placeholder = Text(nameInput.gameObject, "Placeholder");
            status.TownNameInput = nameInput;
            status.AllTabs = Node(go, "Tabs");
            // The crafting tab is the town crafting panel when the canvas has one.
            status.CraftingPanel = root.GetComponentInChildren<TownCraftingPanel>(true);
            // When the canvas has no crafting panel, a minimal one is built inside the Tabs node.
            if (status.CraftingPanel == null)
            {
                TownCraftingPanel crafting = Node(status.AllTabs, "Crafting", typeof(TownCraftingPanel)).GetComponent<TownCraftingPanel>();
                crafting.MaxQueueItems = 0;
                // The crafting tab button sits in Tabs beside the crafting panel, not inside it.
                crafting.CraftingTabButton = Button(status.AllTabs, "CraftingTab");
                crafting.Container = Node(crafting.gameObject, "Recipes").transform;
                crafting.CraftQueueContainer = Node(crafting.gameObject, "Queue").transform;
                status.CraftingPanel = crafting;
            }
        }

        // The add-citizen dialog: a card an applicant, the chosen one's card, and the button that takes them in.
        private static AddNewCharacterDialog AddCitizenDialog()
        {
            GameObject go = Unity.Prefab("AddCitizenDialog", typeof(RectTransform), typeof(AddNewCharacterDialog));
            AddNewCharacterDialog dialog = go.GetComponent<AddNewCharacterDialog>();
            // The type is written in full because, inside Ui, the simple name Text refers to the
            // Text helper method and not to the UI class.
            dialog.ApplicationExpireText = Node(go, "Expires", typeof(UnityEngine.UI.Text)).GetComponent<UnityEngine.UI.Text>();
            dialog.TownPopulationText = Text(go, "Population");
            dialog.CharacterInfoParent = Node(go, "Applicants").transform;
            dialog.SelectApplicantText = Text(go, "SelectApplicant");
            // This text is assigned directly as a literal instead of going through L like the
            // other strings.
            dialog.SelectApplicantText.text = "Choose an applicant";
            // One layout serves two roles: here it fills a node inside the dialog that shows the
            // chosen applicant.
            dialog.SelectedApplicantDisplay = ApplicantCard(Node(go, "Chosen"));
            // Here the same layout goes onto a separate prefab, which the dialog copies once for
            // each applicant.
            dialog.ApplicantCardPrefab = ApplicantCard(Unity.Prefab("ApplicantCard", typeof(RectTransform)));
            dialog.AcceptButton = Button(go, "Accept");
            Caption(dialog.AcceptButton, "Accept");
            UnityEventTools.AddPersistentListener(dialog.AcceptButton.onClick, dialog.OnAcceptButtonClicked);
            Button close = Button(go, "Close");
            Caption(close, "Close");
            UnityEventTools.AddPersistentListener(close.onClick, dialog.Close);
            return dialog;
        }

        /// <summary>
        /// The panel is added to whatever object the caller passes in, either a scene node or a
        /// prefab, and the same object is wired up and returned.
        /// </summary>
        private static SimpleCharacterDefinitionPanel ApplicantCard(GameObject go)
        {
            SimpleCharacterDefinitionPanel card = go.AddComponent<SimpleCharacterDefinitionPanel>();
            Button select = Button(go, "Choose");
            Caption(select, "Choose");
            UnityEventTools.AddPersistentListener(select.onClick, card.OnSelectButtonClicked);
            card.AcceptButton = Button(go, "TakeIn");
            Caption(card.AcceptButton, "Take in");
            UnityEventTools.AddPersistentListener(card.AcceptButton.onClick, card.AcceptApplicant);
            card.Name = Text(go, "Name");
            card.Description = Text(go, "Profession");
            card.Requirements = Text(go, "Requirements");
            // SelectBG is the card's own background image, and SelectedBG is the sprite kept for a
            // chosen card.
            card.SelectBG = go.AddComponent<Image>();
            card.SelectedBG = Art("chosen");
            card.ProfessionInfoContainer = Node(go, "ProfessionInfo");
            card.ProfessionIcon = Image(card.ProfessionInfoContainer, "Icon");
            card.Tooltip = go.AddComponent<TooltipTrigger>();
            card.NewIndicator = Node(go, "New");
            // Five stats, without the MOOD entry that the citizen details widget shows.
            card.StatDisplays = Array.ConvertAll(new[] { StatType.STRENGTH, StatType.STAMINA, StatType.LUCK, StatType.INTELLECT, StatType.SPEED }, stat =>
            {
                // Here TooltipTrigger is requested along with the display when the node is made
                // and then fetched, whereas the details widget adds its tooltip afterwards.
                SingleStatDisplay display = Node(go, stat.ToString(), typeof(SingleStatDisplay), typeof(TooltipTrigger)).GetComponent<SingleStatDisplay>();
                display.Stat = stat;
                display.Thumbnail = Image(display.gameObject, "Icon");
                display.StatName = Text(display.gameObject, "Name");
                display.Value = Text(display.gameObject, "Value");
                display.Tooltip = display.GetComponent<TooltipTrigger>();
                return display;
            });
            // Two trait slots named Trait1 and Trait2, starting at 1, while the details widget has
            // three slots named from Trait0.
            card.TraitIcons = new[] { Image(go, "Trait1"), Image(go, "Trait2") };
            foreach (Image trait in card.TraitIcons)
            {
                trait.gameObject.AddComponent<TooltipTrigger>();
            }
            return card;
        }
    }
}
