/*
 * A text console that maps command words to callbacks. Start registers every command in a
 * dictionary keyed by its lowercased name. OnConsoleTextEntered splits the input on single spaces,
 * looks up the first token without regard to case, and passes the whole token array to the
 * callback, so args[0] is always the command word and real arguments begin at args[1]. Each
 * callback returns a string, which is appended to ConsoleText next to the entered line; any
 * exception a callback throws is caught and its message is shown there instead. The console joins
 * the UI escape stack when toggled on and leaves it in OnEsc.
 */
using Assets.Scripts.Components.Abilities.AssetDefinitions;
using Assets.Scripts.Components.Catalog;
using Assets.Scripts.Components.Professions;
using Assets.Scripts.Components.Trait;
using Assets.Scripts.Components.Tuning;
using Assets.Scripts.HelperClasses;
using Assets.Scripts.Service;
using Assets.Scripts.UI.Helpers;
using Assets.Scripts.UI.Tutorial;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using TMPro;
using UnityEngine;

namespace Assets.Scripts.UI.DebugTools
{
    public class DebugConsole : MonoBehaviour, IEscStackElement
    {
        /// <summary>
        /// Callbacks get the full split input, with the command word at index 0, and return the
        /// text to print.
        /// </summary>
        public delegate string OnCommand(string[] args);

        public TextMeshProUGUI ConsoleText;
        public TMP_InputField Input;

        /// <summary>
        /// Shown only while cheats are enabled; OnToggledOn and the cheats command both match its
        /// active state to that option.
        /// </summary>
        public GameObject AdditionalDebugOptions;

        [Header("Command items")]
        public CatalogInfo AddedForTuna;
        /// <summary>
        /// Every entry here gets the same amount from the yarn command.
        /// </summary>
        public CatalogInfo[] ItemsForYarn;

        /// <summary>
        /// Splitting on a single space means repeated spaces give empty tokens: "tuna  5" splits
        /// into "tuna", "", "5", so args[1] is empty and its parse throws.
        /// </summary>
        public static char[] kSpaceSeparator = new char[] { ' ' };

        /// <summary>
        /// Keys are lowercased command names, and a later registration under the same key replaces
        /// the earlier one.
        /// </summary>
        private Dictionary<string, DebugCommand> mRegisteredCommands = new Dictionary<string, DebugCommand>();
        /// <summary>
        /// Holds only the most recent submitted line, so SetTextToLastInput recalls one step back,
        /// not a history.
        /// </summary>
        private string mLastEnteredText = string.Empty;

        /// <summary>
        /// Matches the cheat-only options to the current setting, puts keyboard focus in the input
        /// field, and pushes this console onto the escape stack so OnEsc can close it.
        /// </summary>
        private void OnToggledOn()
        {
            AdditionalDebugOptions.gameObject.SetActive(GlobalGameData.Options.CheatsEnabled);

            FocusInput();
            Service.UIService.PushEscStack(this);
        }

        /// <summary>
        /// Registration order affects neither lookup nor help output, since commands are found by
        /// key and help sorts them by name.
        /// </summary>
        void Start()
        {
            RegisterCommand(new DebugCommand("tuna", "Add fish to the town inventory. Optional: specify the amount to add, default is 10. Usage: tuna 11",
                (string[] args) =>
                {
                    int amount = 10;
                    if (args.Length > 1)
                    {
                        // Int32.Parse throws on text that is not a number, such as "tuna abc";
                        // OnConsoleTextEntered catches the exception and prints its message, and
                        // nothing is added.
                        amount = Int32.Parse(args[1]);
                    }
                    Services.InventoryManager.AddItem(AddedForTuna, amount);
                    return "Added " + amount + " " + AddedForTuna.name + " to town inventory";
                }
            ));

            RegisterCommand(new DebugCommand("yarn", "Add a bunch of building resources to the town inventory. Optional: specify the amount to add, default is 20. Usage: yarn 21", (string[] args) =>
            {
                int amount = 20;
                if (args.Length > 1)
                {
                    amount = Int32.Parse(args[1]);
                }

                // Every configured resource gets the same amount, e.g. "yarn 5" with three
                // ItemsForYarn entries adds 5 of each, 15 items in all.
                foreach (CatalogInfo buildingResource in ItemsForYarn)
                {
                    Services.InventoryManager.AddItem(buildingResource, amount);
                }
                return "Added " + amount + " of building resources to town inventory";
            })
            );

            RegisterCommand(new DebugCommand("addToInventory", "Add a catalog with the specified name and count to the inventory. Case sensitive. Usage: addToInventory GoldBar 5", (string[] args) =>
            {
                if (args.Length < 2)
                {
                    return "Requires at least a string name of the item to add";
                }

                string addName = args[1];

                // The name is joined onto a fixed tuning folder, so "addToInventory GoldBar 5"
                // loads "Tuning/Catalog/GoldBar"; a result that is not a CatalogInfo becomes null
                // through the as-cast and takes the not-found branch.
                var tuningFile = ResourceDB.GetTuning("Tuning/Catalog/" + addName);
                CatalogInfo catalogToAdd = tuningFile as CatalogInfo;

                if (catalogToAdd == null)
                {
                    return "Unable to find data for item name: " + addName;
                }

                // Rejects catalogs that exist but cannot go into the town inventory, before any
                // amount is parsed.
                if (!catalogToAdd.IsInventoryItem)
                {
                    return "Item is not able to be placed in town inventory";
                }

                // With no third token, e.g. "addToInventory GoldBar", 5 is added.
                int amount = 5;
                if (args.Length > 2)
                {
                    amount = Int32.Parse(args[2]);
                }

                Services.InventoryManager.AddItem(catalogToAdd, amount);
                return "Added " + amount + " of " + catalogToAdd.name + " to town inventory";
            })
            );

            RegisterCommand(new DebugCommand("unlockBuildMenu", "Unlocks all available items in the build menu", (string[] args) =>
            {
                // Sets the town's debug learn-all flag first, then also adds each town ability
                // granted by every main profession and every trait.
                Services.Town.Debug_LearnAllAbilities = true;

                IEnumerable<ProfessionAssetDefinition> professions = ProfessionAssetDefinition.GetAllMainProfessions();
                foreach (ProfessionAssetDefinition profession in professions)
                {
                    var townAbilityDefinitions = profession.AddedTownAbilities;
                    // A profession or trait with no added town abilities has a null list and is
                    // skipped instead of iterated.
                    if (townAbilityDefinitions == null)
                    {
                        continue;
                    }

                    foreach (UserlessAbility userlessAbility in townAbilityDefinitions)
                    {
                        Services.Town.AddAbility(userlessAbility);
                    }
                }

                IEnumerable<TraitDefinition> traits = TraitDefinition.GetAllTraits();
                foreach (TraitDefinition trait in traits)
                {
                    var traitTownAbilities = trait.AddedTownAbilities;
                    if (traitTownAbilities == null)
                    {
                        continue;
                    }

                    foreach (var userlessAbility in traitTownAbilities)
                    {
                        Services.Town.AddAbility(userlessAbility);
                    }
                }

                return "unlocked all available buildings/decorations/infrastructure";
            }));

            RegisterCommand(new DebugCommand("cheats", "Turns cheats on or off. Usage: cheats on", (string[] args) =>
            {
                // With an argument, only "on" (any case, outer spaces ignored) enables cheats; any
                // other word, e.g. "off" or "yes", disables them. With no argument the current
                // setting is flipped.
                if (args.Length > 1)
                {
                    bool cheatsOn = false;
                    if (args[1].Trim().ToLower().Equals("on"))
                    {
                        cheatsOn = true;
                    }
                    GlobalGameData.Options.SetCheatsEnabled(cheatsOn);
                }
                else
                {
                    GlobalGameData.Options.SetCheatsEnabled(!GlobalGameData.Options.CheatsEnabled);
                }
                
                // Updates the cheat-only options panel at once, without waiting for the console to
                // be toggled again.
                AdditionalDebugOptions.gameObject.SetActive(GlobalGameData.Options.CheatsEnabled);
                return "Cheats Enabled set to " + GlobalGameData.Options.CheatsEnabled;
            }));

            RegisterCommand(new DebugCommand("analytics", "Turns analytics on or off. Usage: analytics on", (string[] args) =>
            {
                // Unlike cheats, with no argument analytics stay unchanged and the command only
                // reports the current value.
                if (args.Length > 1)
                {
                    bool analyticsOn = false;
                    if (args[1].Trim().ToLower().Equals("on"))
                    {
                        analyticsOn = true;
                    }
                    GlobalGameData.Options.SetAnalyticsEnabled(analyticsOn);
                }
                return "Analytics Enabled set to " + GlobalGameData.Options.AnalyticsEnabled;
            }));

            RegisterCommand(new DebugCommand("fogOfWar", "Turns fog of war on or off. Usage: fogOfWar on", (string[] args) =>
            {
                if (args.Length < 2)
                {
                    return "Please provide arg of either 'on' or 'off'. Ex: fogOfWar off";
                }

                bool fogOfWarOn = false;
                if (args[1].Trim().ToLower().Equals("on"))
                {
                    fogOfWarOn = true;
                }

                // Only the volumetric fog object's active state changes; any word other than "on"
                // turns it off.
                Services.FogOfWar.VolFog2.gameObject.SetActive(fogOfWarOn);

                return "Fog of war is now " + (fogOfWarOn ? "on" : "off");
            }));

            RegisterCommand(new DebugCommand("setCustomSpeed", "Changes game speed to a custom speed. Usage: setCustomSpeed 0.25", (string[] args) =>
            {
                if (args.Length < 2)
                {
                    return "Please provide a float for custom speed. Ex: setCustomSpeed 0.25";
                }

                float customSpeed = 0.25f;

                // A value that does not parse throws and is reported through the catch in
                // OnConsoleTextEntered.
                customSpeed = float.Parse(args[1]);

                Services.DateTime.SetCustomSpeed(customSpeed);

                return "Set game speed to " + customSpeed;
            }));

            RegisterCommand(new DebugCommand("completeObjective", "Marks a town objective as complete. Requires index of the town Objective. Usage: completeObjective 0", (string[] args) =>
            {
                if (args.Length < 2)
                {
                    return "Please provide an int for the index of the objective. Ex: completeObjective 2";
                }

                // The index is passed on without a range check here; what an out-of-range index
                // does is up to ForceCompleteObjective.
                int objectiveIndex = int.Parse(args[1]);
                Services.Objectives.ForceCompleteObjective(objectiveIndex);

                return "Force Completing objective at index " + objectiveIndex;
            }));

            RegisterCommand(new DebugCommand("completeLevel", "Auto completes the level. No Args", (string[] args) =>
            {
                // Calls the all-completed handler directly instead of completing each objective.
                Services.Objectives.OnAllObjectivesCompleted();
                return "Auto completing all objectives. Please wait a few seconds for level to complete.";
            }));

            RegisterCommand(new DebugCommand("toggleAllUI", "Toggles all UI to be visible or invisible. No Args", (string[] args) =>
            {
                bool newActiveState = Services.UI.Debug_ToggleAllUI();
                return "Setting all UI to on to " + newActiveState;
            }));

            RegisterCommand(new DebugCommand("resetTips", "Clears the list of tips you've seen so you will see all tips again. No Args", (string[] args) =>
            {
                Services.Tips.ClearTipsHistory();
                return "Clearing tips history";
            }));

            RegisterCommand(new DebugCommand("triggerTip", "Triggers the specified tip. Arg 0 is string name of the tip. Ex: triggerTip Tip_Groups", (string[] args) =>
            {
                if (args.Length < 2)
                {
                    return "Please provide the string name of the tip";
                }

                string tipName = args[1];
                Services.Tips.ForceTriggerTip(tipName);

                return "Triggered tip " + tipName;
            }));

            RegisterCommand(new DebugCommand("togglePausedGraphic", "Toggles whether the paused graphic will show when the game is paused", (string[] args) =>
            {
                // Flips a static flag on TimeControlWidget, so the change applies to every
                // instance of that widget.
                Assets.Scripts.UI.Widgets.TimeControlWidget.sShowPausedGraphic = !Assets.Scripts.UI.Widgets.TimeControlWidget.sShowPausedGraphic;

                return "Setting show paused graphic to " + Assets.Scripts.UI.Widgets.TimeControlWidget.sShowPausedGraphic;
            }));

            RegisterCommand(new DebugCommand("resetFirstInteraction", "Resets whether you've had your first interaction with the game", (string[] args) =>
            {
                // Stores 0 under the HadFirstInteraction player preference key, which the returned
                // text reports as false.
                PlayerPrefs.SetInt("HadFirstInteraction", 0);
                return "Reset Had First Interaction to false";
            }));

            RegisterCommand(new DebugCommand("resetTutorial", "Resets whether you've completed the tutorial. Will allow players to replay the tutorial", (string[] args) =>
            {
                TutorialManager.ResetTutorial();
                return "Reset Finished Tutorial to false";
            }));

            RegisterCommand(new DebugCommand("setWeather", "Changes the weather. Usage: setWeather weatherType. Valid WeatherTypes: Sunny, Cloudy, Rain, Snow", (string[] args) =>
            {
                if (args.Length < 2)
                {
                    return "Please provide the string name of the weather. Valid values: Sunny, Cloudy, Rain, Snow";
                }

                WeatherDefinition.WeatherTypes weatherType;
                // Case is ignored, so "rain" and "RAIN" both match Rain.
                if (!Enum.TryParse(args[1], true, out weatherType) )
                {
                    return args[1] + " is not a valid weather type. Valid values: Sunny, Cloudy, Rain, Snow";
                }
                
                // Requests the change 0.1 hours ahead instead of applying it at once, as the
                // returned text says.
                Services.Weather.RequestNextWeather(weatherType, 0.1f);
                return weatherType + " will start in 0.1 hours";
            }));

            RegisterCommand(new DebugCommand("listScenarios", "Lists all the scenarios in the level by name.", (string[] args) =>
            {
                StringBuilder scenarioNames = new StringBuilder();
                IEnumerable<string> scenarioFullNames = Services.Scenarios.DebugGetAllScenarioNames();
                foreach (string fullScenarioName in scenarioFullNames)
                {
                    scenarioNames.AppendLine(fullScenarioName);
                }

                // AppendLine ends each name with a newline, so the output lists one scenario per
                // line after the header.
                return "names: \n" + scenarioNames;
            }));

            RegisterCommand(new DebugCommand("startScenario", "Starts a scenario by name. Use listScenarios to see a list of all the scenarios. Usage: startScenario myScenarioName", (string[] args) =>
            {
                if (args.Length < 2)
                {
                    return "Please provide the string name of the scenario";
                }

                // Trimmed to remove whitespace, such as tabs, that the single-space split leaves
                // on the token.
                string scenarioName = args[1].Trim();
                bool proceeded = Services.Scenarios.DebugStartScenario(scenarioName);
                return scenarioName + (proceeded ? " started" : " failed to start. Check scenario logging Ctrl + N for reason");
            }));

            RegisterCommand(new DebugCommand("seeThrough", "Sets cat see through mode. Usage: seeThrough on", (string[] args) =>
            {
                if (args.Length < 2)
                {
                    return "Please provide arg of either 'on' or 'off'. Ex: seeThrough off";
                }

                bool seeThroughOn = false;
                if (args[1].Trim().ToLower().Equals("on"))
                {
                    seeThroughOn = true;
                }

                Services.HighlightService.SetSeeThrough(seeThroughOn);

                return "Cat See Through is now " + (seeThroughOn ? "on" : "off");
            }));

            RegisterCommand(new DebugCommand("showIntroCutscene", "Sets whether we show the intro cutscene at the start of the game Usage: showIntroCutscene on", (string[] args) =>
            {
                if (args.Length < 2)
                {
                    return "Please provide arg of either 'on' or 'off'. Ex: showIntroCutscene off";
                }

                bool showIntroCutscene = false;
                if (args[1].Trim().ToLower().Equals("on"))
                {
                    showIntroCutscene = true;
                }

                // Saved to preferences right away so the setting lasts past a restart.
                GlobalGameData.Options.ShowIntroCutscene = showIntroCutscene;
                GlobalGameData.Options.SaveAllPrefs();

                return "Intro Cutscene is now " + (showIntroCutscene ? "on" : "off");
            }));

            // help is registered last, and PrintAllCommands leaves it out of its own listing.
            RegisterCommand(new DebugCommand("help", "prints all commands", PrintAllCommands));
        }

        /// <summary>
        /// Lowercasing the key here and the typed word in OnConsoleTextEntered makes commands
        /// case-insensitive; registering a name again, in any case, replaces the earlier command.
        /// </summary>
        public void RegisterCommand(DebugCommand command)
        {
            mRegisteredCommands[command.Command.ToLower()] = command;
        }

        private string PrintAllCommands(string[] args)
        {
            StringBuilder allCommands = new StringBuilder();
            allCommands.AppendLine("Printing all Available console commands: ");

            List<DebugCommand> commands = new List<DebugCommand>(mRegisteredCommands.Values);
            // Sorted by the original-case name, so the listing is alphabetical whatever order the
            // dictionary returns.
            commands.Sort((DebugCommand x, DebugCommand y) => { return x.Command.CompareTo(y.Command); });

            foreach (DebugCommand command in commands)
            {
                // Compares exact case against the stored name, which works because help is
                // registered in lowercase.
                if (command.Command.Equals("help"))
                {
                    continue;
                }

                allCommands.AppendLine(command.Command + " - " + command.Description);
            }
            return allCommands.ToString();
        }

        private void FocusInput()
        {
            Input.Select();
            Input.ActivateInputField();
            Input.GetComponent<KeyboardInputConsumer>().OnSelect(null); //hacky, sorry, but we just want enter to submit not deselect the input field
        }

        public void SetTextToLastInput()
        {
            // Restores the last submitted line without raising the field's change events.
            Input.SetTextWithoutNotify(mLastEnteredText);
        }

        public void OnConsoleTextEntered()
        {
            string enteredText = Input.text;
            mLastEnteredText = enteredText; //save for prior input recall
            // e.g. "addToInventory GoldBar 5" gives ["addToInventory", "GoldBar", "5"]; the
            // callback receives this full array, command word included.
            string[] splitText = enteredText.Split(kSpaceSeparator);
            if (splitText.Length == 0)
            {
                return;
            }

            string command = splitText[0].Trim().ToLower();

            // A blank line, or one that starts with a space, gives an empty first token and is
            // ignored without clearing the input.
            if (command.Length <= 0)
            {
                return;
            }

            if (splitText.Length == 0 || !mRegisteredCommands.ContainsKey(command))
            {
                ConsoleText.text += "\n"+ command + " : unknown command ";
            }
            else
            {
                string returnValue;
                try
                {
                    // Callback exceptions, including parse failures from bad arguments, are caught
                    // so a failing command does not stop the console; the message is printed and
                    // the stack trace goes to the Unity log.
                    returnValue = mRegisteredCommands[command].Callback(splitText);
                }
                catch (Exception e)
                {
                    returnValue = "Exception ocurred while executing command: " + e.Message;
                    Debug.LogError(e.StackTrace);
                }
                // Echoes the text as entered, not the lowercased command, before the result.
                ConsoleText.text += "\n" + enteredText + " - " + returnValue;
            }

            // Cleared without notification so the clearing does not trigger the field's own
            // listeners.
            Input.SetTextWithoutNotify("");
            if (Input.isActiveAndEnabled)
            {
                // Focus returns after a 0.1 delay through a coroutine instead of at once; this
                // step is skipped when the input field is not active and enabled.
                StartCoroutine(CoroutineUtils.InvokeInRealtime(FocusInput, 0.1f));
            }            
        }

        public bool OnEsc()
        {
            // Undoes OnToggledOn: leaves the escape stack, clears the input, hides the console,
            // then returns true.
            UIService.RemoveFromEscStack(this);
            Input.SetTextWithoutNotify("");
            gameObject.SetActive(false);
            return true;
        }

        /// <summary>
        /// Command is the name shown in help; the dictionary key is its lowercased form.
        /// </summary>
        public class DebugCommand
        {
            public string Command;
            public string Description;
            public OnCommand Callback;
            public DebugCommand(string name, string description, OnCommand callback)
            {
                Command = name;
                Description = description;
                Callback = callback;
            }
        }
    }
}
