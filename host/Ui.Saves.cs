// The escape menu's save buttons as its prefab holds them: save as a new file (wired by the menu itself), save over the current
// save, restart the level and return to level select, and Load Game opening the saves as on the title screen; and the HUD's objectives panel: the day, the level's objectives (struck
// through when met) and the citizens' requests.
using Assets.Scripts.HelperClasses;
using Assets.Scripts.UI.Widgets;
using Assets.Scripts.UI.Widgets.Dialog;
using Assets.Scripts.UI.Widgets.Objectives;
using ModelShark;
using UnityEngine;
using UnityEngine.Headless;
using UnityEngine.UI;
using static Catizens.Host.Content;

namespace Catizens.Host
{
    public static partial class Ui
    {
        static partial void UiSaves(GameObject root, DialogManager manager)
        {
            EscapeMenu menu = root.GetComponentInChildren<EscapeMenu>(true);
            Button save = Button(menu.gameObject, "SaveGame");
            Caption(save, "Save Game");
            UnityEventTools.AddPersistentListener(save.onClick, menu.OnOverrideSaveGame);
            menu.RestartLevelButton = Button(menu.gameObject, "RestartLevel");
            Caption(menu.RestartLevelButton, "Restart Level");
            menu.ReturnToLevelSelect = Button(menu.gameObject, "LevelSelect");
            Caption(menu.ReturnToLevelSelect, "Return to Level Select");
            GameObject load = Node(menu.gameObject, "LoadGameDialog", typeof(ToggleableObject));
            load.SetActive(false);
            menu.SelectSaveDialog = LoadSaveDialog(load).GetComponent<SelectItemDialog>();
            UnityEventTools.AddPersistentListener(menu.LoadSaveButton.onClick, load.GetComponent<ToggleableObject>().Expand);

            GameObject go = Node(root, "Objectives");
            GameObject day = Node(go, "Day");
            Text(day, "Label").text = "Day";
            ObjectivesPanel panel = go.AddComponent<ObjectivesPanel>();
            panel.Set("m_TimeRemainingText", Text(day, "Number"));
            panel.Set("m_ObjectiveListParent", Node(go, "List").transform);
            panel.Set("m_ListItemPrefab", ObjectiveItem());
            panel.CharacterObjectiveListParent = Node(go, "Requests").transform;
            panel.NumCharObjectivesText = Text(panel.CharacterObjectiveListParent.gameObject, "Title");
            panel.CharObjectivesTitle = L("Requests ({0.Number})");
            panel.CharacterObjectiveItemPrefab = RequestItem();
        }

        // An objective: its name, and a check box ticked when it is met.
        private static ObjectiveListItem ObjectiveItem()
        {
            GameObject go = Unity.Prefab("ObjectiveListItem", typeof(RectTransform), typeof(TooltipTrigger), typeof(ObjectiveListItem));
            ObjectiveListItem item = go.GetComponent<ObjectiveListItem>();
            item.ToggleObject = Image(go, "Check");
            item.Label = Text(go, "Label");
            item.Tooltip = go.GetComponent<TooltipTrigger>();
            item.TextColorActive = Color.white;
            item.TextColorCompleted = Color.grey;
            item.IconCompleted = Art("done");
            item.IconInProgress = Art("to do");
            return item;
        }

        // A citizen's request: what the citizen asks, with the time left to do it.
        private static CharacterObjectiveListItem RequestItem()
        {
            GameObject go = Unity.Prefab("CharacterObjectiveListItem", typeof(RectTransform), typeof(Button), typeof(TooltipTrigger), typeof(CharacterObjectiveListItem));
            CharacterObjectiveListItem item = go.GetComponent<CharacterObjectiveListItem>();
            item.Label = Text(go, "Label");
            item.Tooltip = go.GetComponent<TooltipTrigger>();
            item.TooltipText = L("{0.Name}: {1.String}");
            item.TitleWithProgress = L("{0.Name}: {1.String} ({2.String})");
            item.RewardWrapperText = L("Reward: {0.String}");
            item.TimeOutVisuals = Node(go, "TimeOut");
            item.TimeOutText = Text(item.TimeOutVisuals, "Text");
            item.TimeOutIcon = Image(item.TimeOutVisuals, "Icon");
            item.SliderGradient = new Gradient();
            item.NoTimeOutText = L("No time limit");
            item.CompleteVisuals = Node(go, "Complete");
            item.CompleteImage = Image(item.CompleteVisuals, "Image");
            item.CompleteVisuals.SetActive(false);
            UnityEventTools.AddPersistentListener(go.GetComponent<Button>().onClick, item.OnClick);
            return item;
        }
    }
}
