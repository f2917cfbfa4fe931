/*
 * Runs the title screen. On Start it picks the save to continue, fills and shows the welcome and
 * update messages, stores the welcome index, resets the current save and starts the music after a
 * delay. The continue and welcome setup run again whenever the locale changes, and OnDestroy
 * removes that subscription. Button handlers continue the picked save, start a new game in the
 * chosen mode and difficulty (backing up an unbacked scratch save and recording analytics events
 * when enabled), open the load dialog, quit or open the wishlist page.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts;
using Assets.Scripts.Components.Tuning;
using Assets.Scripts.Service;
using Assets.Scripts.Service.Persistence;
using Assets.Scripts.UI.Helpers;
using DeltaDNA;
using ModelShark;
using TMPro;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using static Utils;

namespace Assets.Scripts.UI.Widgets
{
  public class TitleScreen : MonoBehaviour
  {
    public const string kLevelSelectSceneName = "LevelSelect";

    public const string kTutorialLevelName = "Tutorial";

    public const string kCustomizeCharacterLevelName = "CharacterCustomizer";

    public const string kTitleScreenSceneName = "TitleScreen";

    private const string kPrefWelcomeMessageKey = "WelcomeMessageIndex";

    public AudioSource BackgroundMusic;

    public float BackgroundMusicPlayDelay = 2.0f;

    public GameObject ContinuePanel;

    public Button ContinueButton;

    public Image ContinueImage;

    public TooltipTrigger ContinueTooltip;

    public TextMeshProUGUI ContinueTitleLabel;

    public Button LoadButton;

    public LoadSaveDialogOwner LoadSaveDialog;

    [Header("Difficulty Panel")]
    public TextMeshProUGUI[] DifficultyButtonTexts;

    public TextMeshProUGUI[] DifficultyDescriptionTexts;

    [Header("Welcome Panel")]
    public GameObject WelcomeMessagePanel;
    public TextMeshProUGUI WelcomeMessageText;
    public string FeedbackFormLinkReplace = "{feedback_form_link}";
    public string FeedbackFormLinkA = "";
    public string FeedbackFormLinkB = "";
    public bool AlwaysShowWelcome;


    public TextMeshProUGUI UpdateMessageText;
    public string CurrentBuildReplace = "{current_game_build}";
    public TextAsset UpdateNotesFile;

    /// <summary>
    /// The welcome panel shows while the stored index is below this value; Start then stores it, so
    /// raising this value shows the message once more.
    /// </summary>
    [SerializeField]
    private int m_WelcomeMessageIndex = 1;

    private SaveFileMetaData mContinueSaveFile;

    private GameMode mNewGameMode = GameMode.Campaign;

    public string WishlistURL = "https://store.steampowered.com/app/957660/Catizens/";

    public const string kPlayerPrefHadFirstInteractionKey = "HadFirstInteraction";
    public bool IsFirstInteraction;
    public AsyncSceneLoader SceneLoaderRef;

    void Start()
    {
      // Stays true until OnNewGame writes the key, which happens only while analytics is enabled,
      // so the first-interaction event is sent once as long as the preference is kept.
      IsFirstInteraction = PlayerPrefs.GetInt(kPlayerPrefHadFirstInteractionKey, 0) == 0;

      // Cursor
      Cursor.SetCursor(null, Vector2.zero, CursorMode.Auto);

      SetupContinueButton();

      // Shown only when SetupContinueButton picked a save file.
      LoadButton.gameObject.SetActive(mContinueSaveFile != null);

      SetupWelcomeDialog();

      // Written after SetupWelcomeDialog has read the stored value, so this run still compares
      // against the old one.
      PlayerPrefs.SetInt(kPrefWelcomeMessageKey, m_WelcomeMessageIndex);

      AudioManager.SetupMainMixer();

      GlobalGameData.Instance.ResetCurrentSave();

      // Start music after a slight delay
      BackgroundMusic.PlayDelayed(BackgroundMusicPlayDelay);

      // listen to locale changing
      LocalizationSettings.Instance.OnSelectedLocaleChanged += OnLocaleChange;
    }

    private void OnLocaleChange(Locale obj)
    {
      Debug.Log("Locale changed");
      // Both setups run again after a locale change, so the save title, tooltip text and
      // placeholder replacements are applied once more.
      SetupContinueButton();
      SetupWelcomeDialog();
    }

    private void OnDestroy()
    {
      LocalizationSettings.Instance.OnSelectedLocaleChanged -= OnLocaleChange;
    }

    private void SetupWelcomeDialog()
    {
      // AlwaysShowWelcome overrides the stored index; e.g. a stored 0 against an index of 1 shows
      // the panel.
      bool showWelcomeDialog = AlwaysShowWelcome || PlayerPrefs.GetInt(kPrefWelcomeMessageKey, 0) < m_WelcomeMessageIndex;

      // update message with feedback form
      var curWelcomeMessage = WelcomeMessageText.text;
      // Build versions ending in A get link A; every other version gets link B.
      bool isAVersion = Application.version.EndsWith("A");
      WelcomeMessageText.text = curWelcomeMessage.Replace(FeedbackFormLinkReplace, isAVersion ? FeedbackFormLinkA : FeedbackFormLinkB);

      // update message with new build version and notes
      var curUpdateMessage = UpdateMessageText.text;
      // The update notes file is appended after the build placeholder is replaced.
      UpdateMessageText.text = curUpdateMessage.Replace(CurrentBuildReplace, BuildInfo.Version) + UpdateNotesFile.text;

      WelcomeMessagePanel.SetActive(showWelcomeDialog);
    }

    private void SetupContinueButton()
    {
      var allFiles = new List<SaveFileMetaData>(GlobalGameData.Instance.GetAllSaveFiles(true));

      SaveFileMetaData mostRecent = null;
      long mostRecentTimeStamp = 0;

      if (allFiles.Count > 0)
      {
        // A scratch folder wins at once and ends the search; otherwise the newest TimeStamp wins,
        // e.g. stamps 100, 300 and 200 pick 300.
        foreach (var saveFile in allFiles)
        {
          // the loader prioritizes scratch, so override to match this behavior here
          if ("scratch".Equals(saveFile.FolderName))
          {
            mostRecent = saveFile;
            mostRecentTimeStamp = -1;
            break;
          }

          if (mostRecentTimeStamp < 0 || saveFile.TimeStamp > mostRecentTimeStamp)
          {
            mostRecentTimeStamp = saveFile.TimeStamp;
            mostRecent = saveFile;
          }
        }

        mContinueSaveFile = mostRecent;

        // A missing screenshot leaves the previous sprite in place.
        var screenshot = mostRecent.GetScreenShot();
        if (screenshot != null)
        {
          ContinueImage.sprite = screenshot;
        }

        var saveFileTitle = LoadSaveDialog.GetSaveFileTitle(mostRecent);
        var sfDescription = LoadSaveDialog.GetSaveFileDescription(mostRecent);

        ContinueTitleLabel.text = saveFileTitle;
        ContinueTooltip.SetText("TitleText", saveFileTitle);
        ContinueTooltip.SetText("BodyText", sfDescription);
      }

      // Hidden when no save was picked.
      ContinuePanel.SetActive(mContinueSaveFile != null);
    }

    public void OnContinue()
    {
      // The level select scene loads only when LoadSaveFile reports success.
      if (mContinueSaveFile != null && GlobalGameData.Instance.LoadSaveFile(mContinueSaveFile.FolderName))
      {
        SceneLoaderRef.LoadSceneAsync(kLevelSelectSceneName, true);
      }
    }

    public void SetGameMode(int gameMode)
    {
      // Only 1 selects Sandbox; any other value means Campaign.
      mNewGameMode = (gameMode == 1) ? GameMode.Sandbox : GameMode.Campaign;
    }

    public void OnNewGame(int difficultyLevel)
    {
      // backup any existing unnamed save
      if (mContinueSaveFile != null &&
          mContinueSaveFile.FolderName.Equals("scratch") && // our existing save is from Scratch
          GlobalGameData.Instance.GetMatchingSaveFile(mContinueSaveFile) == null) // and we don't already have a backup of that scratch
      {
        // Runs before StartNewGame is called, and only for a scratch continue save that has no
        // matching save yet.
        GlobalGameData.Instance.BackUpScratchSave();
      }

      // 0 maps to Easy; every other value maps to Normal.
      GameDifficulty gameDifficulty = (difficultyLevel == 0) ? GameDifficulty.Easy : GameDifficulty.Normal;

      GlobalGameData.Instance.StartNewGame(mNewGameMode, gameDifficulty);

      // With analytics disabled, no events are recorded and the first-interaction key is not
      // written.
      if (GlobalGameData.Options.AnalyticsEnabled)
      {
        if (IsFirstInteraction)
        {
          PlayerPrefs.SetInt(kPlayerPrefHadFirstInteractionKey, 1);
          var uiGameEvent = new GameEvent("uiInteraction")
                                    .AddParam("UIAction", "NewGame")
                                    .AddParam("UIName", "FirstInteraction")
                                    .AddParam("UIType", "Button");

          Debug.Log($"Sending analytics event {uiGameEvent.Name} UIAction NewGame ");
          DDNA.Instance.RecordEvent(uiGameEvent);
        }

        // Read after StartNewGame, so it comes from the new game's save metadata.
        var difficultyLevelString = GlobalGameData.Instance.CurrentSaveMetaData.GetDifficultyString();

        var saveFileStartedEvent = new GameEvent("saveFileStarted")
                                    .AddParam("difficultyLevel", difficultyLevelString);

        Debug.Log($"Sending analytics event {saveFileStartedEvent.Name} with difficultyLevel {difficultyLevelString}");
        DDNA.Instance.RecordEvent(saveFileStartedEvent);
      }

      // The character customizer scene loads whether or not analytics events were sent.
      SceneLoaderRef.LoadSceneAsync(kCustomizeCharacterLevelName, true);
    }

    public void OnLoadGameSelected()
    {
      LoadSaveDialog.gameObject.SetActive(true);
    }

    public void OnQuit()
    {
      Application.Quit();
    }

    public void ShowWishlistBrowser()
    {
      Application.OpenURL(WishlistURL);
    }
  }
}
