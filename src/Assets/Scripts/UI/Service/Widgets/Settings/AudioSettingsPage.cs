/*
 * Lets the player adjust four volume channels (music, ambience, sound effects and UI) through
 * sliders. On open it reads the saved volumes from PlayerPrefs, maps them to slider positions, and
 * only then subscribes the slider handlers. Those handlers push each change to AudioManager as a
 * live preview and mark the page edited. On close it unsubscribes, then either applies the final
 * slider values with a true flag or restores the volumes captured at open.
 */
using UnityEngine;
using UnityEngine.UI;
using Assets.Scripts.Service;

namespace Assets.Scripts.UI.Widgets.Settings
{
  public class AudioSettingsPage : SettingsPage
  {
    [Header("Audio")]
    public Slider MusicSlider;
    public Slider AmbienceSlider;
    public Slider SoundEffectsSlider;
    public Slider UISlider;

    /// <summary>
    /// Volumes read when the page opens; RevertAudioChanges restores these, and an accepted close
    /// overwrites them with the applied values.
    /// </summary>
    private float mInitialMusicVol;
    private float mInitialAmbienceVol;
    private float mInitialSFXVol;
    private float mInitialUIVol;
    /// <summary>
    /// Set by any slider handler, cleared on open, and reported by HasEdits.
    /// </summary>
    private bool mHasChanges = false;

    public override bool HasEdits()
    {
      return mHasChanges;    
    }
        
    public override void OnOptionsScreenOpen()
    {
      mHasChanges = false;
      // ============ VOLUME ==============
      mInitialMusicVol = PlayerPrefs.GetFloat("MusicVolume", 0);
      mInitialAmbienceVol = PlayerPrefs.GetFloat("AmbientSoundVolume", 0);
      mInitialSFXVol = PlayerPrefs.GetFloat("SFXVolume", 0);
      mInitialUIVol = PlayerPrefs.GetFloat("UIVolume", 0);

      // Volume maps to slider position as (vol + 30) / 48, so -30 gives 0 and 18 gives 1; a
      // missing key's default of 0 gives 0.625.
      float range = 48f;
      float initialMusicSliderPos = (mInitialMusicVol - -30f) / range;
      MusicSlider.value = initialMusicSliderPos;
      float initialAmbienceSliderPos = (mInitialAmbienceVol - -30f) / range;
      AmbienceSlider.value = initialAmbienceSliderPos;
      float initialSFXSliderPos = (mInitialSFXVol - -30f) / range;
      SoundEffectsSlider.value = initialSFXSliderPos;
      float initialUISliderPos = (mInitialUIVol - -30f) / range;
      UISlider.value = initialUISliderPos;
      
      // Subscribing after the values are set keeps the initial assignments from firing handlers
      // and marking the page edited.
      MusicSlider.onValueChanged.AddListener(OnMusicSliderChanged);
      AmbienceSlider.onValueChanged.AddListener(OnAmbienceSliderChanged);
      SoundEffectsSlider.onValueChanged.AddListener(OnSoundEffectsSliderChanged);
      UISlider.onValueChanged.AddListener(OnUISliderChanged);
    }
    
    public override void OnScreenClose( bool accepted )
    {
      // Removing the listeners keeps the next open, which adds them again, from registering each
      // handler twice.
      MusicSlider.onValueChanged.RemoveListener(OnMusicSliderChanged);
      AmbienceSlider.onValueChanged.RemoveListener(OnAmbienceSliderChanged);
      SoundEffectsSlider.onValueChanged.RemoveListener(OnSoundEffectsSliderChanged);
      UISlider.onValueChanged.RemoveListener(OnUISliderChanged);
      if (accepted)
      {
        float sliderValue = MusicSlider.value;
        float ambientSliderValue = AmbienceSlider.value;
        float sfxSliderValue = SoundEffectsSlider.value;
        float uiSliderValue = UISlider.value;
        float range = 48f;
        // Inverse of the open mapping, vol = pos * 48 - 30, so a position of 0.5 gives -6.
        mInitialMusicVol = sliderValue * range + -30f;
        AudioManager.TrySetMusicVol(mInitialMusicVol, true);
        mInitialAmbienceVol = ambientSliderValue * range + -30f;
        AudioManager.TrySetAmbientVol(mInitialAmbienceVol, true);
        mInitialSFXVol = sfxSliderValue * range + -30f;
        AudioManager.TrySetSFXVol(mInitialSFXVol, true);
        mInitialUIVol = uiSliderValue * range + -30f;
        AudioManager.TrySetUIVol(mInitialUIVol, true);
      }
      else
      {
        RevertAudioChanges();
      }
    }

    public void RevertAudioChanges()
    {
      AudioManager.TrySetMusicVol(mInitialMusicVol, false);
      AudioManager.TrySetAmbientVol(mInitialAmbienceVol,  false);
      AudioManager.TrySetSFXVol(mInitialSFXVol, false);
      AudioManager.TrySetUIVol(mInitialUIVol, false);
    }

    /// <summary>
    /// Previews the UI volume with the same mapping as on close, passing false like the revert
    /// path.
    /// </summary>
    private void OnUISliderChanged(float arg0)
    {
      AudioManager.TrySetUIVol(arg0 * 48f + -30f, false);
      mHasChanges = true;
    }

    private void OnSoundEffectsSliderChanged(float arg0)
    {
      AudioManager.TrySetSFXVol(arg0 * 48f + -30f, false);
      mHasChanges = true;
    }

    private void OnAmbienceSliderChanged(float arg0)
    {
      AudioManager.TrySetAmbientVol(arg0 * 48f + -30f, false);
      mHasChanges = true;
    }

    private void OnMusicSliderChanged( float arg0 )
    {
      AudioManager.TrySetMusicVol( arg0 * 48f + -30f, false );
      mHasChanges = true;
    }
  }
}
