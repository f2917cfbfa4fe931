// Building's widgets on the level's UI canvas: the town's population and housing, the Build tab that opens build mode
// (InBuildState, or B), the Walls Up/Down button (or V), and the build panel's buttons: build the chosen row, move or sell a decoration, close.
using Assets.Scripts.Service;
using Assets.Scripts.UI.Helpers;
using Assets.Scripts.UI.StateMachine;
using Assets.Scripts.UI.Widgets;
using Assets.Scripts.UI.Widgets.Citizens;
using Assets.Scripts.UI.Widgets.Dialog;
using UnityEngine;
using UnityEngine.Headless;
using UnityEngine.UI;

namespace Catizens.Host
{
    public static partial class Ui
    {
        static partial void UiBuilding(GameObject root, DialogManager manager)
        {
            InBuildState build = root.GetComponentInChildren<InBuildState>(true);
            UnityEventTools.AddPersistentListener(Clickable(build.BuildButtonTabGroup.Tabs[1].gameObject, "Build").onClick, build.ToggleBuildStateFromButton);
            build.BuildButtonTabGroup.gameObject.AddComponent<HotkeyListener>().HotKeys = new[] { Hotkey(HotKeyType.BuildToggleMenu, EventModifiers.None, build.ToggleBuildStateFromButton) };

            // Walls Up/Down on the HUD: lowers or raises every house's walls (V), its caption and picture telling which.
            GameObject walls = Node(root, "WallsUpDown", typeof(Image), typeof(Button), typeof(WallsUpDownButton), typeof(HotkeyListener));
            WallsUpDownButton wallsButton = walls.GetComponent<WallsUpDownButton>();
            wallsButton.OpenByDefault = true;
            wallsButton.WallsToggleButton = walls.GetComponent<Button>();
            wallsButton.WallsToggleButton.targetGraphic = walls.GetComponent<Image>();
            wallsButton.WallsUp.disabledSprite = Content.Art("walls up");
            wallsButton.WallsDown.disabledSprite = Content.Art("walls down");
            wallsButton.ButtonText = Text(walls, "Text");
            wallsButton.WallsUpText = Content.L("Walls Up");
            wallsButton.WallsDownText = Content.L("Walls Down");
            UnityEventTools.AddPersistentListener(wallsButton.WallsToggleButton.onClick, wallsButton.ToggleWallsUpDown);
            walls.GetComponent<HotkeyListener>().HotKeys = new[] { Hotkey(HotKeyType.BuildToggleWalls, EventModifiers.None, wallsButton.ToggleWallsUpDown) };

            // How many citizens the town has and houses.
            PopulationDisplay population = Node(root, "Population", typeof(PopulationDisplay)).GetComponent<PopulationDisplay>();
            population.Population = Content.L("Citizens {0.Number} / {1.Number}");
            population.PopulationCount = Text(population.gameObject, "Count");

            BuildPanel panel = build.BuildPanelPrefab;
            BuildItemRow row = BuildRow();
            foreach (BuildAbilityList list in panel.Lists)
            {
                list.ItemRowPrefab = row;
            }
            panel.BuildButton = Button(panel.gameObject, "BuildButton");
            Caption(panel.BuildButton, "Build");
            panel.MoveOrSellItemAbility = Content.MoveOrSellDecoration;
            Button move = Button(panel.gameObject, "MoveDecoration");
            Caption(move, "Move or sell");
            UnityEventTools.AddPersistentListener(move.onClick, panel.OnMoveDecoButtonClicked);
            Button close = Button(panel.gameObject, "Close");
            Caption(close, "Close");
            UnityEventTools.AddPersistentListener(close.onClick, panel.OnCloseButtonClicked);
        }

        // A row of the build panel: what the ability builds, its cost (red when the storage lacks it), build time, popularity and
        // housing; greyed out and not clickable when the town can't pay for it.
        private static BuildItemRow BuildRow()
        {
            GameObject go = Unity.Prefab("BuildItemRow", typeof(RectTransform), typeof(Image), typeof(Button), typeof(BuildItemRow));
            BuildItemRow row = go.GetComponent<BuildItemRow>();
            row.Button = go.GetComponent<Button>();
            row.BackgroundImage = go.GetComponent<Image>();
            row.Icon = Image(go, "Icon");
            row.NameText = Text(go, "Name");
            row.DescriptionText = Text(go, "Description");
            GameObject cost = Node(go, "Cost");
            row.CostImages = new[] { Image(cost, "Icon") };
            row.CostTexts = new[] { Text(cost, "Count") };
            row.LinkedProfessionImage = Image(go, "Profession");
            row.TimeToBuildImage = Image(go, "BuildTime");
            row.TimeToBuild = Text(row.TimeToBuildImage.gameObject, "Hours");
            row.PopularityImage = Image(go, "Popularity");
            row.Popularity = Text(row.PopularityImage.gameObject, "Value");
            row.HousingImage = Image(go, "Housing");
            row.HousingProvided = Text(row.HousingImage.gameObject, "Residents");
            row.LockedIcon = Node(go, "Locked");
            row.NewItemIcon = Node(go, "New");
            return row;
        }

        // A tab that shows its caption and takes clicks.
        private static Button Clickable(GameObject tab, string caption)
        {
            Button button = tab.AddComponent<Button>();
            Caption(button, caption);
            return button;
        }
    }
}
