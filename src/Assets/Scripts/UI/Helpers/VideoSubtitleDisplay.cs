/*
 * Plays the intro video with frame-timed subtitles, then hands over to the title screen. The
 * static sPlayedIntroVid persists across scene loads and is set in Start, or in Awake when the
 * options turn the cutscene off. Once it is set, an instance with a title screen stops the player
 * and hides itself. Otherwise it hides the title screen until the video ends. Each ready frame may
 * advance the subtitle index, and any key event or reaching the video's end calls OnVideoEnd.
 */
using Assets.Scripts.Service;
using Assets.Scripts.UI.Widgets;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Video;

namespace Assets.Scripts.UI.Helpers
{
  public class VideoSubtitleDisplay : MonoBehaviour
  {
    [Serializable]
    public class SubtitleEntry
    {
      public long DisplayFrame;
      public LocalizedString Subtitle;
    }

    public VideoPlayer Player;
    public TextMeshProUGUI Label;
    public TextMeshProUGUI FrameCounter;
    public TitleScreen TitleScreenCanvas;
    public SubtitleEntry[] Entries;

    public static bool sPlayedIntroVid;

    /// <summary>
    /// -1 means nothing shown yet, so the first threshold is Entries[0].DisplayFrame.
    /// </summary>
    private int mCurrentDisplayedIndex = -1;

    private void Awake()
    {
      if (!GlobalGameData.Options.ShowIntroCutscene)
      {
        sPlayedIntroVid = true;
      }

      if (TitleScreenCanvas != null)
      {
        if (sPlayedIntroVid)
        {
          Player.Stop();
          gameObject.SetActive(false);
        }
        else
        {
          TitleScreenCanvas.gameObject.SetActive(false);
        }
      }
    }

    private void Start()
    {
      Player.sendFrameReadyEvents = true;
      Player.frameReady += Player_frameReady;
      Player.loopPointReached += OnVideoFinishedPlaying;
      // Set here, so later loads of this scene skip the video even if this playback is cut short.
      sPlayedIntroVid = true;
    }

    private void OnGUI()
    {
      UnityEngine.Event e = UnityEngine.Event.current;
      // isKey is true for both key down and key up, so any key ends the video.
      if (e.isKey)
      {
        OnVideoEnd();
      }
    }

    private void OnVideoFinishedPlaying(VideoPlayer source)
    {
      OnVideoEnd();
    }

    private void Player_frameReady(VideoPlayer source, long frameIdx)
    {
      FrameCounter.text = frameIdx.ToString();

      // when there are no more subtitles to display, then display for the last frame counter
      long disableFrame = mCurrentDisplayedIndex + 1 < Entries.Length ?
                          Entries[mCurrentDisplayedIndex + 1].DisplayFrame : 
                          (long)source.frameCount;

      // Entries must be sorted by ascending DisplayFrame. With frames 0 and 120, frame 0 shows
      // entry 0, frames 1 to 119 compare against 120, and frame 120 shows entry 1. After the last
      // entry, the threshold becomes frameCount, and the last subtitle stays shown. Only one entry
      // advances per frame.
      if (frameIdx >= disableFrame)
      {
        ++mCurrentDisplayedIndex;
        if (mCurrentDisplayedIndex < Entries.Length)
        {
          LocalizedString str = Entries[mCurrentDisplayedIndex].Subtitle;
          // An empty LocalizedString clears the label.
          Label.text = !str.IsEmpty ? Localization.LocalizeString(str) : string.Empty;
        }
      }
    }

    public void OnVideoEnd()
    {
      if (TitleScreenCanvas != null)
      {
        TitleScreenCanvas.gameObject.SetActive(true);
        gameObject.SetActive(false);
      }
      // Without a title screen, this only stops the player, and the object stays active.
      Player.Stop();
    }
  }
}
