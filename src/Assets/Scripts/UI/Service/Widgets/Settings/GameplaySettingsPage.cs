/*
 * Settings page that shows and applies the gameplay options: interface language, run in
 * background, auto save and camera screen edge panning. OnOptionsScreenOpen fills the language
 * dropdown from the available locales and copies the current values into the controls. HasEdits
 * compares the controls with those live values. OnScreenClose writes them back only when the
 * screen is accepted. The language dropdown is turned back into a locale by index, so the option
 * order built on open must match the locale list order used on close.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using Assets.Scripts.Service;
using Assets.Scripts.UI.Tutorial;
using UnityEngine.Localization.Settings;

namespace Assets.Scripts.UI.Widgets.Settings
{
  public class GameplaySettingsPage : SettingsPage
  {
    [Header( "Gameplay" )]
    public Dropdown LanguageDropdown;
    public Toggle   RunInBackground;
    public Toggle   AutoSave;
    public Toggle   CameraScreenEdgePan;

    /// <summary>
    /// Holds -1 until the screen has been opened, then holds the dropdown index shown on open;
    /// HasEdits treats any other dropdown value as an edit.
    /// </summary>
    private int mInitialLanguageIndex = -1;

    public override bool HasEdits()
    {
      if ( LanguageDropdown.value != mInitialLanguageIndex )
      {
        return true;
      }
      if ( Application.runInBackground != RunInBackground.isOn )
      {
        return true;
      }

      if ( GlobalGameData.Tuning.ShouldAutoSave != AutoSave.isOn )
      {
        return true;
      }

      if ( GlobalGameData.Options.UseCameraScreenEdgePan != CameraScreenEdgePan.isOn )
      {
        return true;
      }
      return false;
    }

    public override void OnScreenClose( bool accepted )
    {
      if ( accepted )
      {   
        var selectedLocaleIndex = LanguageDropdown.value;
        // The dropdown index picks the locale directly, which relies on the options having been
        // added in the same order as AvailableLocales.Locales in OnOptionsScreenOpen.
        LocalizationSettings.SelectedLocale = LocalizationSettings.AvailableLocales.Locales[selectedLocaleIndex];

        Application.runInBackground = RunInBackground.isOn;
        // Run in background and auto save are stored in PlayerPrefs as 1 for on and 0 for off.
        PlayerPrefs.SetInt( "RunInBackground", Application.runInBackground ? 1 : 0 );

        GlobalGameData.Tuning.ShouldAutoSave = AutoSave.isOn;
        PlayerPrefs.SetInt("AutoSaveEnabled", 
          GlobalGameData.Tuning.ShouldAutoSave?1:0 );

        GlobalGameData.Options.UseCameraScreenEdgePan = CameraScreenEdgePan.isOn;
        // Edge panning is stored on the options object, and SaveAllPrefs writes it out along with
        // that object's other preferences.
        GlobalGameData.Options.SaveAllPrefs();
      }
    }

    public override void OnOptionsScreenOpen( )
    {
      List<Dropdown.OptionData> optionData = new();
      int selectedIndex = -1;
      int englishIndex  = -1;
      for ( int i = 0; i < LocalizationSettings.AvailableLocales.Locales.Count; i++ )
      {
        var locale = LocalizationSettings.AvailableLocales.Locales[i];
        if ( LocalizationSettings.SelectedLocale == locale )
        {
          selectedIndex = i;
        }
        optionData.Add( new Dropdown.OptionData( locale.LocaleName ) );
      }

      LanguageDropdown.options = optionData;
      LanguageDropdown.value = selectedIndex >= 0 ? selectedIndex : englishIndex;

      // Records the shown language so that HasEdits reports only changes the player makes after
      // opening.
      mInitialLanguageIndex = LanguageDropdown.value;

      RunInBackground.isOn   = Application.runInBackground;
      AutoSave.isOn          = GlobalGameData.Tuning.ShouldAutoSave;
      CameraScreenEdgePan.isOn = GlobalGameData.Options.UseCameraScreenEdgePan;
    }

    public void OnResetTutorial()
    {
      TutorialManager.ResetTutorial();
    }
  }
}
