// The title screen scene as the build's first scene holds it: the GlobalGameData prefab, the scene loader, the event system and the
// title canvas with TitleScreen, its menus (game mode, then difficulty), the continue panel, the welcome panel and the load dialog
// (LoadSaveDialogOwner). Buttons call the game's handlers as the scene's click events do.
using Assets.Scripts.Service;
using Assets.Scripts.UI.Helpers;
using Assets.Scripts.UI.Widgets;
using Assets.Scripts.UI.Widgets.Dialog;
using ModelShark;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using static Catizens.Host.Content;
using static Catizens.Host.Ui;

namespace Catizens.Host
{
    /// <summary>
    /// Builds the title scene in code. The parts are created before the handlers that capture them,
    /// and the scene loader is shared by the title screen and the load dialog.
    /// </summary>
    public static class TitleScene
    {
        /// <summary>
        /// Shares TitleScreen's constant, so the start scene's name matches what TitleScreen uses.
        /// </summary>
        public const string Name = TitleScreen.kTitleScreenSceneName;

        /// <summary>
        /// Handed to TitleScreen as the contents of its update notes file.
        /// </summary>
        private const string kUpdateNotes = "- Cats, a meadow and a town to build.\n";

        public static void Build()
        {
            // Instantiate adds "(Clone)" to the name, so the copy is renamed to the prefab's own
            // name.
            Object.Instantiate(GlobalGameDataPrefab).name = GlobalGameDataPrefab.name;
            AsyncSceneLoader loader = new GameObject("SceneLoader").AddComponent<AsyncSceneLoader>();
            loader.LoadingScreenPrefab = Unity.Prefab("LoadingScreen", typeof(RectTransform), typeof(Canvas));
            new GameObject("EventSystem", typeof(EventSystem), typeof(StandaloneInputModule));

            GameObject canvas = new GameObject("TitleCanvas", typeof(RectTransform), typeof(Canvas));
            ((RectTransform)canvas.transform).sizeDelta = new Vector2(Screen.width, Screen.height);
            TitleScreen title = canvas.AddComponent<TitleScreen>();
            title.SceneLoaderRef = loader;
            title.BackgroundMusic = canvas.AddComponent<AudioSource>();
            // A clip of 22050 × 120 samples at 22050 Hz lasts 120 seconds, with two channels, and
            // is not streamed.
            title.BackgroundMusic.clip = AudioClip.Create("Title Music", 22050 * 120, 2, 22050, false);
            // The notes file is a TextAsset built from the string above, not loaded from disk.
            title.UpdateNotesFile = new TextAsset(kUpdateNotes);

            GameObject menu = Node(canvas, "Menu");
            title.ContinuePanel = Node(menu, "ContinuePanel");
            title.ContinueButton = Button(title.ContinuePanel, "Continue");
            title.ContinueButton.onClick.AddListener(title.OnContinue);
            // The tooltip goes on the continue button itself, so hovering the button shows it.
            title.ContinueTooltip = title.ContinueButton.gameObject.AddComponent<TooltipTrigger>();
            title.ContinueImage = Image(title.ContinueButton.gameObject, "Screenshot");
            title.ContinueTitleLabel = Text(title.ContinueButton.gameObject, "Title");

            Button newGame = Button(menu, "NewGame");
            Caption(newGame, "New Game");
            title.LoadButton = Button(menu, "LoadGame");
            Caption(title.LoadButton, "Load Game");
            title.LoadButton.onClick.AddListener(title.OnLoadGameSelected);
            Button quit = Button(menu, "Quit");
            Caption(quit, "Quit");
            quit.onClick.AddListener(title.OnQuit);
            Button wishlist = Button(menu, "Wishlist");
            Caption(wishlist, "Wishlist on Steam");
            wishlist.onClick.AddListener(title.ShowWishlistBrowser);
            // The options screen is built before the Settings button so that the button's listener
            // can capture it.
            GameObject options = OptionsScreen(canvas);
            Button settings = Button(menu, "Settings");
            Caption(settings, "Settings");
            // Settings only activates the options object; nothing closes it from here.
            settings.onClick.AddListener(() => options.SetActive(true));

            // New Game opens the game mode panel; a mode opens the difficulty panel, whose buttons start the game.
            GameObject modes = Panel(canvas, "GameModePanel", "Choose a game mode");
            // The difficulty panel is made here so that the mode buttons below can capture it and
            // open it.
            GameObject difficulties = Panel(canvas, "DifficultyPanel", "Choose a difficulty");
            newGame.onClick.AddListener(() => modes.SetActive(true));
            string[] modeNames = { "Campaign", "Sandbox" };
            for (int i = 0; i < modeNames.Length; i++)
            {
                // A per-iteration copy is needed because a for loop's variable is shared by every
                // lambda, so without the copy each button would see the final value 2.
                int mode = i;
                Button button = Button(modes, modeNames[i]);
                Caption(button, modeNames[i]);
                button.onClick.AddListener(() =>
                {
                    // Passes the mode index (0 for Campaign, 1 for Sandbox), then swaps the mode
                    // panel for the difficulty panel.
                    title.SetGameMode(mode);
                    modes.SetActive(false);
                    difficulties.SetActive(true);
                });
            }
            string[] difficultyNames = { "Easy", "Normal" };
            string[] descriptions = { "Relaxed: more time for objectives.", "The town as it was meant to be." };
            // The arrays are sized from the names, so index i pairs a button's label, its
            // description and the difficulty passed to OnNewGame.
            title.DifficultyButtonTexts = new TextMeshProUGUI[difficultyNames.Length];
            title.DifficultyDescriptionTexts = new TextMeshProUGUI[difficultyNames.Length];
            for (int i = 0; i < difficultyNames.Length; i++)
            {
                int difficulty = i;
                Button button = Button(difficulties, difficultyNames[i]);
                title.DifficultyButtonTexts[i] = Caption(button, difficultyNames[i]);
                title.DifficultyDescriptionTexts[i] = Text(difficulties, difficultyNames[i] + "Description");
                title.DifficultyDescriptionTexts[i].text = descriptions[i];
                // Each difficulty button starts a new game with its own index, 0 for Easy and 1
                // for Normal.
                button.onClick.AddListener(() => title.OnNewGame(difficulty));
            }

            title.WelcomeMessagePanel = Node(canvas, "WelcomePanel");
            title.WelcomeMessageText = Text(title.WelcomeMessagePanel, "Message");
            // The {feedback_form_link} token stays in the text as written, and the two link fields
            // below hold the same plain phrase.
            title.WelcomeMessageText.text = "Welcome to Catizens! Tell us what you think: {feedback_form_link}";
            title.FeedbackFormLinkA = title.FeedbackFormLinkB = "the feedback form in the menu";
            title.UpdateMessageText = Text(title.WelcomeMessagePanel, "UpdateNotes");
            // The {current_game_build} token likewise stays as written.
            title.UpdateMessageText.text = "Build {current_game_build}:\n";
            Button close = Button(title.WelcomeMessagePanel, "Close");
            Caption(close, "Close");
            close.onClick.AddListener(() => title.WelcomeMessagePanel.SetActive(false));

            GameObject load = Node(canvas, "LoadGameDialog");
            // The dialog's node is inactive before the dialog is built into it.
            load.SetActive(false);
            LoadSaveDialogOwner owner = LoadSaveDialog(load);
            // The same loader as the title screen's, so loading a save uses the scene's one
            // AsyncSceneLoader.
            owner.SceneLoader = loader;
            title.LoadSaveDialog = owner;
        }

        // A menu panel, closed until a button opens it, with a back button that closes it.
        private static GameObject Panel(GameObject parent, string name, string heading)
        {
            // The heading and back button are built first, and the panel is made inactive only at
            // the end, so it starts closed.
            GameObject panel = Node(parent, name);
            Text(panel, "Heading").text = heading;
            Button back = Button(panel, "Back");
            Caption(back, "Back");
            back.onClick.AddListener(() => panel.SetActive(false));
            panel.SetActive(false);
            return panel;
        }
    }
}
