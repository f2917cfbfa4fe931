/*
 * Drives four AudioSources, created from prefabs in ServiceStart: background music, one-shot
 * ambience, a looping ambient bed and combat music. It also applies the mixer group volumes stored
 * in PlayerPrefs. Each frame, Update works on unscaled time. In the hour before dawn or dusk it
 * pins the schedule timers to the current time and skips everything else. Otherwise it picks new
 * background and ambient clips when their timers run out, then blends combat music by the camera's
 * distance to the nearest combat. Background changes run through one coroutine, tracked in
 * mCurrentBGMusicTransition, which clears the field when it finishes. The day/night event restarts
 * the ambient loop.
 */
using Assets.Scripts.Service.Events;
using Assets.Scripts.Service.Persistence;
using System.Collections;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.EventSystems;

namespace Assets.Scripts.Service
{
  [DisallowMultipleComponent]
  public class AudioManager : MonoBehaviour, IPersistable, IService, IGlobalEventHandler
  {
    /// <summary>
    /// A pool of clips plus the range of silence to insert after one finishes; serializable so it
    /// can be filled in the inspector.
    /// </summary>
    [System.Serializable]
    public class RandomizedAudio
    {
      public AudioClip[] Clips;
      public float MinSecondsOfSilence = 2f;
      public float MaxSecondsOfSilence = 15f;

      public AudioClip GetRandomClip()
      {
        // An empty or missing pool yields null; callers then play nothing and schedule as if the
        // clip had length 0.
        if (Clips == null || Clips.Length == 0)
          return null;

        return Clips[UnityEngine.Random.Range(0, Clips.Length)];
      }

      public float GetRandomSilenceTime()
      {
        return UnityEngine.Random.Range(MinSecondsOfSilence, MaxSecondsOfSilence);
      }
    }

    /// <summary>
    /// Compared with Town.GetPopularity0To5(): a popularity below 4 picks DayTimeBackgroundMusic,
    /// and 4 or more picks DayTimeBackgroundFancyTown.
    /// </summary>
    public float MinPopularityPercentageForFancyMusic = 4; // lower values play fancy town
    public bool TransitionDayAndNightSounds = true;
    public bool PlayOneShotAmbientSounds = true;

    public AudioSource BackgroundMusicPrefab;
    public AudioSource AmbientMusicPrefab;
    public AudioSource LoopingAmbientSoundPrefab;
    public AudioSource CombatMusicPrefab;

    public RandomizedAudio DayTimeBackgroundMusic;
    public RandomizedAudio DayTimeBackgroundFancyTown;
    public RandomizedAudio DayTimeAmbience;

    public RandomizedAudio NightTimeBackgroundMusic;
    public RandomizedAudio NightTimeAmbience;

    public float BGMusicTransitionTime = 5f;
    public float BGDelayBeforeNextMusic = 1f;

    public AudioClip LoopingAmbientSoundDay;
    public AudioClip LoopingAmbientSoundNight;

    [Header("Pitch")]
    public float[] GameSpeedToPitch;

    [Header("Combat Music")]
    public float MaxCombatMusicDistance = 100;
    /// <summary>
    /// Between MaxCombatMusicDistance (100) and this distance (150), Update changes neither volume,
    /// so both keep their last level instead of flipping back and forth at one boundary.
    /// </summary>
    public float DistanceFromCombatToStopCombatMusic = 150;
    public float MinCombatMusicVolMultiplier = .2f;
    public float BGMusicVolMultiplierWhileInCombat = .5f;

    private AudioSource mBackgroundMusicSource = null;
    private AudioSource mAmbientMusicSource = null;
    private AudioSource mLoopingAmbientSource = null;
    private AudioSource mCombatMusicSource = null;

    /// <summary>
    /// ServiceStart replaces this with the background prefab's volume, which then serves as the
    /// full level for every fade.
    /// </summary>
    private float mInitialBackgroundVolume = 0.1f; // pulled out randomly, its updated in start
    private float mInitialCombatMusicVolume = 0.4f; // same deal

    private float mChangeBackgroundMusicTime = 0f;
    private float mChangeAmbientSoundTime = 0f;

    private Coroutine mCurrentBGMusicTransition = null; // used to stop ongoing transitions from conflicting

    // in db
    public const float kDBMin = -30f;
    public const float kDBMax = 18f;
    /// <summary>
    /// SetVol sends this to the mixer for anything at or below kDBMin, so the lowest setting
    /// silences the group while -30 is what gets saved.
    /// </summary>
    private const float kDBMute = -80f;

    public const string kMusicVolumeParameterName = "MusicVolume";
    public const string kAmbientVolumeParameterName = "AmbientSoundVolume";
    public const string kSFXVolumeParameterName = "SFXVolume";
    public const string kUIVolumeParameterName = "UIVolume";

    public const float kDefaultVolumeDB = 0f;

    public static void TrySetMusicVol(float musicVol, bool save = false)
    {
      SetVol(kMusicVolumeParameterName, musicVol, save);
    }

    public static void TrySetAmbientVol(float ambientVol, bool save = false)
    {
      SetVol(kAmbientVolumeParameterName, ambientVol, save);
    }

    public static void TrySetSFXVol(float soundEffectVol, bool save = false)
    {
      SetVol(kSFXVolumeParameterName, soundEffectVol, save);
    }

    public static void TrySetUIVol(float uiVol, bool save = false)
    {
      SetVol(kUIVolumeParameterName, uiVol, save);
    }

    private static void SetVol(string paramName, float vol, bool save)
    {
      // For example, -45 clamps to -30 and the mixer receives -80 while PlayerPrefs stores -30; 25
      // clamps to 18.
      float clampedVol = Mathf.Clamp(vol, kDBMin, kDBMax);
      // AudioMixer.SetFloat returns false when the mixer exposes no parameter by that name, and
      // nothing is saved then.
      if (!GlobalGameData.Tuning.MasterMixer.SetFloat(paramName, clampedVol <= kDBMin ? kDBMute : clampedVol))
      {
        Debug.LogError("Failed To Set Vol of " + paramName);
      }
      else
      {
        Debug.Log("Setting " + paramName + " to " + clampedVol);

        if( save )
        {
          PlayerPrefs.SetFloat(paramName, clampedVol);
        }
      }
    }

    /// <summary>
    /// Reads the four stored volumes, defaulting to 0 dB, and sends each through SetVol with save
    /// set, so clamped values are written back. Stored values above kDBMax are reset to 0 dB rather
    /// than capped at 18.
    /// </summary>
    public static void SetupMainMixer()
    { 
      // load the PlayerPrefs
      float storedMusicVol = PlayerPrefs.GetFloat(kMusicVolumeParameterName, kDefaultVolumeDB);
      float storedAmbientVol = PlayerPrefs.GetFloat(kAmbientVolumeParameterName, kDefaultVolumeDB);
      float storedSFXVol = PlayerPrefs.GetFloat(kSFXVolumeParameterName, kDefaultVolumeDB);
      float storedUIVol = PlayerPrefs.GetFloat(kUIVolumeParameterName, kDefaultVolumeDB);

      if (storedMusicVol > kDBMax) storedMusicVol = kDefaultVolumeDB;
      TrySetMusicVol(storedMusicVol, true);

      if (storedAmbientVol > kDBMax) storedAmbientVol = kDefaultVolumeDB;
      TrySetAmbientVol(storedAmbientVol, true);

      if (storedSFXVol > kDBMax) storedSFXVol = kDefaultVolumeDB;
      TrySetSFXVol(storedSFXVol, true);

      if (storedUIVol > kDBMax) storedUIVol = kDefaultVolumeDB;
      TrySetUIVol(storedUIVol, true);
    }

    public void ServiceInit()
    {
    }

    public void ServiceStart()
    {
      // The source fields stay null until these instantiations, so Update and the coroutines
      // depend on ServiceStart having run.
      mBackgroundMusicSource = Instantiate(BackgroundMusicPrefab);
      mAmbientMusicSource = Instantiate(AmbientMusicPrefab);
      mLoopingAmbientSource = Instantiate(LoopingAmbientSoundPrefab);
      mCombatMusicSource = Instantiate(CombatMusicPrefab);

      SetupMainMixer();

      mInitialBackgroundVolume = mBackgroundMusicSource.volume;
      mInitialCombatMusicVolume = mCombatMusicSource.volume;

      mChangeBackgroundMusicTime = 0f;
      // A background timer of 0 makes the first Update pick music at once, while the first
      // one-shot ambience waits until 4 unscaled seconds.
      mChangeAmbientSoundTime = 4f;  //Make sure it goes off before the end of the first background clip

      // Without this listener the loop clip chosen below stays unchanged for the level.
      if ( TransitionDayAndNightSounds )
        Services.EventsManager.AddListener(GlobalEventType.kDayNightChanged, gameObject, 0);

      StartAmbientLoop();
    }

    void Update()
    {
      // update background music
      float unscaledTime = Time.unscaledTime;

      // While inside a dawn or dusk window, music, ambience and combat handling are all skipped
      // for the frame.
      if( TransitionDayAndNightSounds && TryHandlingDawnDuskTime(unscaledTime) )
      {
        return;
      }

      if (unscaledTime > mChangeBackgroundMusicTime)
      {
        // change to another background music
        ChooseNextBackgroundMusic(unscaledTime);
      }

      // update ambient sound
      if (unscaledTime > mChangeAmbientSoundTime && PlayOneShotAmbientSounds)
      {
        // change to another ambient sound
        ChooseAmbientSound(unscaledTime);
      }

      float closestDist;
      var closestCombat = Services.Combat.GetClosestCombatSituation(Services.UI.MainCamera.transform.position, out closestDist);
      if (closestCombat != null)
      {
        // enter combat music
        if (closestDist < MaxCombatMusicDistance)
        {
          // With Max 100 and Min 0.2: a distance of 50 gives 0.7, 90 gives 0.3, and 10 gives 1.1,
          // which clamps to 1. The result then scales the prefab's combat volume.
          float combatMusicValue = Mathf.Clamp01(1f - (closestDist / MaxCombatMusicDistance) + MinCombatMusicVolMultiplier);
          mCombatMusicSource.volume = combatMusicValue * mInitialCombatMusicVolume;

          // Mute doubles as a "not started" flag, so Play runs only on the first frame in range
          // and the track is not restarted every frame.
          if (mCombatMusicSource.mute)
          {
            mCombatMusicSource.mute = false;
            mCombatMusicSource.Play();
          }

          // Background music is fully silenced while the listener is close to combat.
          mBackgroundMusicSource.volume = 0;
        }
        // exit combat music
        else if (closestDist > DistanceFromCombatToStopCombatMusic)
        {
          mCombatMusicSource.volume = 0;

          // background music must wait for transition to be done
          if (mCurrentBGMusicTransition == null)
          {
            mBackgroundMusicSource.volume = mInitialBackgroundVolume * BGMusicVolMultiplierWhileInCombat;
          }
        }
      }
      else // no combat
      {
        // transition to background - but only if we're in the range, otherwise its going to fade in cause of the value being set to default
        if (mCurrentBGMusicTransition == null && mBackgroundMusicSource.volume < mInitialBackgroundVolume)
        {
          // The fade starts only when the volume is below full, so a source already at full volume
          // is not faded again.
          mCurrentBGMusicTransition = StartCoroutine(FadeInBackgroundSound());
        }

        // mute only after we've transitioned out
        if (!mCombatMusicSource.mute)
        {
          // Stopping and muting means the next combat entry restarts the track from the start
          // through the mute check above.
          mCombatMusicSource.Stop();
          mCombatMusicSource.mute = true;
        }
      }
    }

    // returns true if handling transitioning into or out of night time
    private bool TryHandlingDawnDuskTime(float realTime)
    {
      // The night start is checked before the day start; the first one inside its window decides
      // the result.
      float curHour = Services.DateTime.GetHourOfDay();
      int nightStartHour = Services.DateTime.NightStartHour;

      if( CheckTimeTransition( realTime, curHour, nightStartHour ) )
      {
        return true;
      }

      int dayStartHour = Services.DateTime.DayStartHour;

      if (CheckTimeTransition(realTime, curHour, dayStartHour))
      {
        return true;
      }

      return false;
    }

    private bool CheckTimeTransition( float currentRealTime, float currentHour, float transitionStart )
    {
      // Converts the transition time plus one real second into game hours. With a 5 s transition
      // and a multiplier of 60, this gives 6 * 60 / 3600 = 0.1 hours.
      float overshootAllowanceInHours = (BGMusicTransitionTime + 1) * Services.DateTime.RealTimeToGameTimeMultiplier / 3600f;
      float earlyTransitionHour = transitionStart - overshootAllowanceInHours;

      // True for the whole game hour before the transition: with transitionStart 20, any hour from
      // 19.0 up to but not including 20.
      if ((currentHour < transitionStart) && (currentHour + 1f >= transitionStart))
      {
        // The loop is stopped only in the last slice of that hour, from 19.9 with a 0.1 allowance,
        // and only if it is still playing.
        if (currentHour >= earlyTransitionHour && mLoopingAmbientSource.isPlaying)
        {
          mLoopingAmbientSource.Stop();
          mLoopingAmbientSource.clip = null;
        }
        // Pinning both timers to now means that, once the window ends, the next Update's strict
        // comparison picks new clips at once from the pools for the new time of day.
        mChangeBackgroundMusicTime = currentRealTime;
        mChangeAmbientSoundTime = currentRealTime;
        return true;
      }

      return false;
    }

    // choose next background/ambient sound   =================================================================================================

    private void ChooseNextBackgroundMusic(float currentTime)
    {
      RandomizedAudio src = NightTimeBackgroundMusic;

      if (Services.DateTime.IsDayTime())
        src = Services.Town.GetPopularity0To5() < MinPopularityPercentageForFancyMusic ? DayTimeBackgroundMusic : DayTimeBackgroundFancyTown;

      AudioClip clip = src.GetRandomClip();

      var silenceTime = src.GetRandomSilenceTime();

      // allow time for the next transition and for the music to play, then insert silence time
      float changeMusicTime = 1 + (clip != null ? clip.length : 0f) + silenceTime;

      mChangeBackgroundMusicTime = currentTime + changeMusicTime;
      if (mCurrentBGMusicTransition != null)
      {
        // Stopping a running transition leaves the volume where it was mid-fade, and the new
        // transition fades out from that level.
        StopCoroutine(mCurrentBGMusicTransition);
        mCurrentBGMusicTransition = null;
      }

      mCurrentBGMusicTransition = StartCoroutine(TransitionBackgroundSound(clip, silenceTime));
    }

    private void ChooseAmbientSound(float currentTime)
    {
      RandomizedAudio src = NightTimeAmbience;

      if (Services.DateTime.IsDayTime())
        src = DayTimeAmbience;

      AudioClip clip = src.GetRandomClip();

      mAmbientMusicSource.clip = clip;
      // The one-second delay matches the 1 added to the duration below.
      mAmbientMusicSource.PlayDelayed(1f); // delay is a buffer to allow the clip to change and be ready

      var silenceTime = src.GetRandomSilenceTime();

      // allow time for the next transition and for the music to play, then insert silence time
      float duration = 1 + (clip != null ? clip.length : 0f) + silenceTime;

      mChangeAmbientSoundTime = currentTime + duration;
    }

    public void OnEvent(GlobalEventType eventType, BaseEventData eventData)
    {
      if (eventType == GlobalEventType.kDayNightChanged)
        StartAmbientLoop();
    }

    /// <summary>
    /// With no clip for the current time of day, the loop is stopped instead.
    /// </summary>
    public void StartAmbientLoop()
    {
      AudioClip clip = LoopingAmbientSoundNight;

      if (Services.DateTime.IsDayTime())
        clip = LoopingAmbientSoundDay;

      if (clip != null)
      {
        mLoopingAmbientSource.clip = clip;
        mLoopingAmbientSource.Play();
      }
      else
        mLoopingAmbientSource.Stop();
    }

    public AudioSource GetAudioSourceForObject(GameObject obj)
    {
      // An existing AudioSource is returned unchanged; only a newly added one gets the SFX mixer
      // group, full 3D blend, no play on awake and the tuning distances.
      var src = obj.GetComponent<AudioSource>() as AudioSource;
      if (src == null)
      {
        src = obj.AddComponent<AudioSource>();
        src.outputAudioMixerGroup = GlobalGameData.Tuning.SFXMixerGroup;
        src.spatialBlend = 1;
        src.playOnAwake = false;

        src.minDistance = GlobalGameData.Tuning.DefaultMin3DSoundDistance;
        src.maxDistance = GlobalGameData.Tuning.DefaultMax3DSoundDistance;
      }
      return src;
    }


    // ===================================================================================================================
    // TRANSITION / FADE LOGIC

    private IEnumerator FadeInBackgroundSound()
    {
      // The rate is full volume divided by the transition time, so a fade from 0 takes
      // BGMusicTransitionTime real seconds: 0.1 / 5 = 0.02 per second. Starting from half volume
      // takes half as long.
      float volumeChangePerSec = mInitialBackgroundVolume / BGMusicTransitionTime;

      while (mBackgroundMusicSource.volume < mInitialBackgroundVolume)
      {
        mBackgroundMusicSource.volume += volumeChangePerSec * Time.unscaledDeltaTime;
        yield return null;
      }

      // Snaps to the exact level, since the last step usually overshoots.
      mBackgroundMusicSource.volume = mInitialBackgroundVolume;
      mCurrentBGMusicTransition = null;
    }

    private IEnumerator TransitionBackgroundSound(AudioClip newClip, float timeAfterPlay)
    {
      float volumeChangePerSec = mInitialBackgroundVolume / BGMusicTransitionTime;

      // If nothing is playing, there is nothing to fade out and the new clip is set up at once.
      if(mBackgroundMusicSource.isPlaying)
      {
        // fade out
        while (mBackgroundMusicSource.volume > 0)
        {
          // Unscaled delta time keeps the fade moving even when the game's time scale is 0.
          mBackgroundMusicSource.volume -= volumeChangePerSec * Time.unscaledDeltaTime;
          yield return null;
        }

        mBackgroundMusicSource.Stop();
      }

      // The new clip starts at full volume with no fade-in, though Update's combat handling may
      // override the volume afterward.
      mBackgroundMusicSource.volume = mInitialBackgroundVolume;

      mBackgroundMusicSource.clip = newClip;
      mBackgroundMusicSource.PlayDelayed(BGDelayBeforeNextMusic);

      mCurrentBGMusicTransition = null;
    }
  }
}
