/*
 * Records gameplay analytics events with DeltaDNA and increments Steam user stats. ServiceStart
 * asks Steam for the current user's stats and registers OnUserStatsReceived, which sets
 * mHasReceivedStats only on an OK result; until then IncrementStat does nothing. SendEvent returns
 * at once when analytics are off in the options. Otherwise it takes the mission name from
 * ShortLevelName or the persisted level name, builds one GameEvent for the given Event with the
 * difficulty string and elapsed times, and passes it to DDNA.
 */
using DeltaDNA;
using Steamworks;
using System;
using UnityEngine;

namespace Assets.Scripts.Service
{
  // This event is used for aggregation which is driven by user input, set of game options, amount of conetent downloaded,
  // tool accuracy, etc. Keep this to a small number of widely used events.
  [DisallowMultipleComponent]
  public class AnalyticsService : MonoBehaviour, IService
  {
    public enum Event
    {
      /// <summary>
      /// kUnknown has no case in SendEvent, so it reaches the default branch, logs a warning and
      /// records nothing.
      /// </summary>
      kUnknown = 0,
      kLevelStart = 1,
      kLevelObjectivesCompleted,
      kLevelGameOver,
      kLevelAbandoned,
      kLevelObjectiveStart,
      kLevelObjectiveComplete,
    }

    /// <summary>
    /// IncrementStat passes the member name through ToString() as the Steam stat name, so renaming
    /// a member changes which Steam stat is touched.
    /// </summary>
    public enum SteamStat
    {
      UNKNOWN = 1,
      NUM_TREES_CHOPPED = 2,
      NUM_BOARS_KILLED = 3,
      NUM_CATNIP_EATEN = 4,
      NUM_FISH_CAUGHT,
      NUM_CATS_INVITED,
      NUM_CATS_DESERTED,
    }

    /// <summary>
    /// When non-empty, this overrides Services.Persistence.LevelName as the missionName of every
    /// event.
    /// </summary>
    public string ShortLevelName;

    /// <summary>
    /// Stays false if the stats request fails or the callback reports a non-OK result, which keeps
    /// IncrementStat a no-op for the whole session.
    /// </summary>
    private bool mHasReceivedStats = false;
    protected Callback<UserStatsReceived_t> m_UserStatsReceivedCallback;

    public void ServiceInit()
    {
      Debug.Log("Analytics enabled = " + GlobalGameData.Options.AnalyticsEnabled);
    }

    private void OnUserStatsReceived( UserStatsReceived_t param )
    {
      if (param.m_eResult == EResult.k_EResultOK)
      {
        Debug.Log("Steam stats received for user id: " + param.m_steamIDUser);
        mHasReceivedStats = true;
      }
    }

    public void ServiceStart()
    {
      if (SteamManager.Initialized)
      {
        // If the request returns false, no callback is created, so stats are never marked as
        // received.
        bool success = SteamUserStats.RequestCurrentStats();
        if (success)
        {
          m_UserStatsReceivedCallback = Callback<UserStatsReceived_t>.Create(OnUserStatsReceived);
        }
      }
    }

    public void IncrementStat(AnalyticsService.SteamStat stat)
    {
      if (mHasReceivedStats)
      {
        int value = 0;
        // This is a read-then-write of the current value: a stat at 4 is written back as 5.
        SteamUserStats.GetStat(stat.ToString(), out value);
        SteamUserStats.SetStat(stat.ToString(), value + 1);
      }
    }

    public void SendEvent(Event eventType, string optionalName = null)
    {
      // Returning here also skips reading the save metadata and the level name.
      if (!GlobalGameData.Options.AnalyticsEnabled) return;

      GameEvent ddnaEvent = null;

      // For example, an empty ShortLevelName and a persisted name "Forest" give missionName
      // "Forest".
      string missionName = !string.IsNullOrEmpty(ShortLevelName) ? ShortLevelName : Services.Persistence.LevelName;


      var difficultyLevel = GlobalGameData.Instance.CurrentSaveMetaData.GetDifficultyString();

      switch ( eventType )
      {
        case AnalyticsService.Event.kLevelStart :
          ddnaEvent = new GameEvent("missionStarted")
                        .AddParam("missionName", missionName)
                        .AddParam("difficultyLevel", difficultyLevel);
          break;
        case AnalyticsService.Event.kLevelObjectivesCompleted:
          ddnaEvent = new GameEvent("missionCompleted")
                        .AddParam("missionName", missionName)
                        .AddParam("difficultyLevel", difficultyLevel)
                        .AddParam("elapsedRealTime", Services.DateTime.RealTimeSecondsElapsed)
                        .AddParam("elapsedGameTime", Services.DateTime.GameMinutesElapsed);
          break;
        case AnalyticsService.Event.kLevelGameOver:
          // terminationReason is whatever the caller passed, and may be null.
          ddnaEvent = new GameEvent("missionFailed")
                        .AddParam("missionName", missionName)
                        .AddParam("difficultyLevel", difficultyLevel)
                        .AddParam("terminationReason", optionalName)
                        .AddParam("elapsedRealTime", Services.DateTime.RealTimeSecondsElapsed)
                        .AddParam("elapsedGameTime", Services.DateTime.GameMinutesElapsed);
          break;
        case AnalyticsService.Event.kLevelAbandoned:
          // The abandon reason is always the fixed text "RestartedLevel"; optionalName is ignored
          // here.
          ddnaEvent = new GameEvent("missionAbandoned")
                        .AddParam("missionName", missionName)
                        .AddParam("difficultyLevel", difficultyLevel)
                        .AddParam("terminationReason", "RestartedLevel")
                        .AddParam("elapsedRealTime", Services.DateTime.RealTimeSecondsElapsed)
                        .AddParam("elapsedGameTime", Services.DateTime.GameMinutesElapsed);
          break;
        case AnalyticsService.Event.kLevelObjectiveStart:
          // Objective events reuse the mission event names and differ only by the suffixed name:
          // level "Forest" with objective "Fish" gives "Forest_Fish", and a null optionalName
          // gives "Forest_".
          ddnaEvent = new GameEvent("missionStarted")
                        .AddParam("missionName", missionName + "_" + optionalName)
                        .AddParam("difficultyLevel", difficultyLevel);
          break;
        case AnalyticsService.Event.kLevelObjectiveComplete:
          ddnaEvent = new GameEvent("missionCompleted")
                        .AddParam("missionName", missionName + "_" + optionalName)
                        .AddParam("difficultyLevel", difficultyLevel)
                        .AddParam("elapsedRealTime", Services.DateTime.RealTimeSecondsElapsed)
                        .AddParam("elapsedGameTime", Services.DateTime.GameMinutesElapsed);
          break;
        default:
          Debug.LogWarning("Unsupported analytics event" + eventType.ToString());
          break;
      }

      // ddnaEvent is null only when the default branch was taken.
      if (ddnaEvent != null)
        DDNA.Instance.RecordEvent(ddnaEvent);
    }
  }
}
