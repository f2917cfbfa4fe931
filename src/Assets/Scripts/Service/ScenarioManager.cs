/*
 * Runs a pass over registered scenario schedulers at each day-start and night-start hour of the
 * game clock. Each alarm re-arms itself, moves the chosen index one scheduler forward, wrapping to
 * 0, and starts a coroutine. The coroutine calls OnDay or OnNight on each scheduler in list order,
 * 0.5 real seconds apart. Only the scheduler at the chosen index may spawn, and unless it blocks
 * others the right to spawn passes to the next one. The pass position, day/night flag, chosen
 * index and id counter are persisted. PersistenceService's FinishLoad calls
 * ResumeSchedulerCallIfNecessary, which continues a pass cut off by a save.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using Assets.Scripts.Service;
using Assets.Scripts.Service.Persistence;

using UnityEngine;
using Assets.Scripts.Service.DateTime;
using Assets.Scripts.Components.Scenarios;
using Assets.Scripts.Components.Tuning;

namespace  Assets.Scripts.Service
{
  public class ScenarioManager : MonoBehaviour, IService, IPersistable
  {
    public interface IScenarioScheduler
    {
      int Id { get; }
      string name { get; }
      GameObject gameObject { get; }
      ScenarioResult OnNight(bool allowSpawning);
      ScenarioResult OnDay(bool allowSpawning);
      int NumSpawned { get; }

      bool IsParticipant(long id);

      void TryTriggerScenarioMessage(GameObject triggerer);

      ScenarioDefinition GetCurrentScenario();

      bool DebugForceStartScenario(string scenarioName);

      List<string> GetAllScenarioNames();
    }

    /// <summary>
    /// Only SpawnedAndBlockOthers keeps the right to spawn with the current scheduler. Any other
    /// result passes it to the next scheduler in the pass.
    /// </summary>
    public enum ScenarioResult
    {
      None = 0,
      SpawnedButDoNotBlockOthers = 1,
      SpawnedAndBlockOthers = 2,
      ContinuingButNotSpawned = 3,
    }

    int mNightAlarmHandle;
    int mDayAlarmHandle;

    [PersistedField]
    bool mIsDayTesting;

    List<IScenarioScheduler> mSchedulers = new List<IScenarioScheduler>();
    /// <summary>
    /// Starts at -1 so the first alarm makes it 0.
    /// </summary>
    [PersistedField]
    int mChosenSchedulerIndex = -1;
    /// <summary>
    /// Starts at -1 so the first generated scheduler id is 0.
    /// </summary>
    [PersistedField]
    int mSchedulerIdCounter = -1;
    /// <summary>
    /// Index of the next scheduler to call in the running pass, or -1 when no pass is running.
    /// </summary>
    [PersistedField]
    int mCurrentTestingIndex = -1;

    Coroutine mSchedulerCoroutine;

    //
    // IService
    //
    public void ServiceInit()
    {
    }

    public void ServiceStart()
    {
      mNightAlarmHandle = Services.AlarmService.SetAlarmForTime(gameObject, "ScenarioManager Night start", Services.DateTime.NightStartHour, OnNightAlarm);
      mDayAlarmHandle = Services.AlarmService.SetAlarmForTime(gameObject, "ScenarioManager day start", Services.DateTime.DayStartHour, OnDayAlarm);

    }

    /// <summary>
    /// Sorts by Id so the persisted indices point at the same schedulers whatever order they
    /// registered in. It restarts a pass only if one was in progress and no coroutine is running.
    /// </summary>
    internal void ResumeSchedulerCallIfNecessary()
    {
        mSchedulers.Sort((IScenarioScheduler x, IScenarioScheduler y) => x.Id.CompareTo(y.Id));
        if (mCurrentTestingIndex >= 0 && mSchedulerCoroutine == null)
            mSchedulerCoroutine = StartCoroutine(CallSchedulers());

    }

    void OnDestroy()
    {
        if (mSchedulerCoroutine != null)
        {
            StopCoroutine(mSchedulerCoroutine);
            mSchedulerCoroutine = null;
        }
    }

    //
    // data
    //
    private void OnNightAlarm()
    {
      Services.UI.SetDebugText(UIService.DebuggerMessageType.LEVEL_EVENT_SCHEDULER, "On Night for Schedulers", false);
      // Sets the alarm for the next night before handling this one.
      mNightAlarmHandle = Services.AlarmService.SetAlarmForTime(gameObject, "ScenarioManager Night start", Services.DateTime.NightStartHour, OnNightAlarm);
      OnAlarm(false);
    }

    private void OnDayAlarm()
    {
      Services.UI.SetDebugText(UIService.DebuggerMessageType.LEVEL_EVENT_SCHEDULER, "On Day for Schedulers", false);
      mDayAlarmHandle = Services.AlarmService.SetAlarmForTime(gameObject, "ScenarioManager day start", Services.DateTime.DayStartHour, OnDayAlarm);
      OnAlarm(true);
    }

    /// <summary>
    /// Example with 3 schedulers: a chosen index of 2 becomes 3, which wraps to 0. Any running pass
    /// is stopped and a new one starts from the first scheduler. With no schedulers the index is 0
    /// and the pass calls nothing.
    /// </summary>
    private void OnAlarm(bool isDay)
    {
      ++mChosenSchedulerIndex;
      if (mChosenSchedulerIndex >= mSchedulers.Count)
      {
        mChosenSchedulerIndex = 0;
      }
      if (mSchedulerCoroutine != null)
      {
        StopCoroutine(mSchedulerCoroutine);
        mSchedulerCoroutine = null;
      }
      mIsDayTesting = isDay;
      mCurrentTestingIndex = 0;
      mSchedulerCoroutine = StartCoroutine(CallSchedulers());
    }

    private IEnumerator CallSchedulers()
    {
      // problem in midstart where people attached on load are returned as in town 
      // when for I think 1 frame people are still attached to a persistant object.
      // then isInTown returns false. and things are spawned. so wait half a second.
      Services.Town.RecalculateBoundsImmediately();
      // Real-time wait, so game speed and pause do not change it.
      yield return new WaitForSecondsRealtime(0.5f);

      while (mCurrentTestingIndex < mSchedulers.Count)
      {
        IScenarioScheduler scheduler = mSchedulers[mCurrentTestingIndex];
        bool allowSpawning = (mCurrentTestingIndex == mChosenSchedulerIndex);
        Services.UI.SetDebugText(UIService.DebuggerMessageType.LEVEL_EVENT_SCHEDULER, "(" + mCurrentTestingIndex + "): Calling " + (mIsDayTesting ? "Day" : "Night") + " on " + scheduler.name + " with allow spawn = " + allowSpawning, true);
        ScenarioResult result = mIsDayTesting ? scheduler.OnDay(allowSpawning) : scheduler.OnNight(allowSpawning);
        // Passes the right to spawn forward. If chosen is 1 and scheduler 1 returns None, chosen
        // becomes 2, so scheduler 2 may spawn. If scheduler 1 blocks, chosen stays 1 and the next
        // alarm moves it to 2.
        if (allowSpawning && result != ScenarioResult.SpawnedAndBlockOthers)
        {
          ++mChosenSchedulerIndex;
        }
        Services.UI.SetDebugText(UIService.DebuggerMessageType.LEVEL_EVENT_SCHEDULER, "Spawn Result: " + result, true);
        // Advanced before the wait, so a save taken now resumes at the next scheduler not yet
        // called.
        ++mCurrentTestingIndex;

        // give the scenario some time to spawn before calling the next one.
        yield return new WaitForSecondsRealtime(0.5f);
      }
      mCurrentTestingIndex = -1;
    }

    //
    // external methods
    //
    public int AddScheduler(IScenarioScheduler scheduler, int id)
    {
      int returnId = id;
      if (!mSchedulers.Contains(scheduler))
      {
        if (id < 0)
        {
          ++mSchedulerIdCounter;
          returnId = mSchedulerIdCounter;
        }
        mSchedulers.Add(scheduler);
      }
      return returnId;
    }

    /// <summary>
    /// Later schedulers move down one index, so the chosen and testing indices can then point at a
    /// different scheduler.
    /// </summary>
    public void RemoveScheduler(IScenarioScheduler scheduler)
    {
      mSchedulers.Remove(scheduler);
    }

    /// <summary>
    /// Returns null when the object has no ScenarioMemberComponent.
    /// </summary>
    public IScenarioScheduler GetScheduler(GameObject member)
    {
      ScenarioMemberComponent scenarioMember = member.GetComponent<ScenarioMemberComponent>();
      if (scenarioMember != null)
      {
        return scenarioMember.ScenarioScheduler;
      }
      return null;
    }

    /// <summary>
    /// Stops at the first scheduler that accepts the name.
    /// </summary>
    public bool DebugStartScenario(string scenarioName)
    {
      Services.UI.SetDebugText(UIService.DebuggerMessageType.LEVEL_EVENT_SCHEDULER, "Debug start scenario " + scenarioName, false);
      foreach (IScenarioScheduler scheduler in mSchedulers)
      {
        if (scheduler.DebugForceStartScenario(scenarioName))
          return true;
      }
      return false;
    }

    public List<string> DebugGetAllScenarioNames()
    {
      List<string> allNames = new List<string>();
      foreach (IScenarioScheduler scheduler in mSchedulers)
      {
        allNames.AddRange(scheduler.GetAllScenarioNames());
      }
      return allNames;
    }
  }
}
