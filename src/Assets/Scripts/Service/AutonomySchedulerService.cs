using Assets.Scripts.Components;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Scripts.Service
{
  /// <summary>
  /// Each frame, after the start delay, it pings at most one queued AutonomyComponent. It then runs
  /// periodic updates within a real-time budget.
  /// </summary>
  [DisallowMultipleComponent]
  public class AutonomySchedulerService : MonoBehaviour, IService
  {
    public int MinutesBeforeStartingRestore = 2;
    public int GameMinutesBeforeStarting = 5; // only gets set the first time - so new character movement issues dont bother player
    public int ObjectSpawnWaitBeforeQueuingAutonomy = 5;
    public int GameMinutesBetweenMotiveUpdates = 15; // minutes in-game between motive updates

    public bool RunAutonomy = true;
    public bool RunPeriodicUpdates = true;

    private List<AutonomyComponent> mQueue = new List<AutonomyComponent>();

    private List<IPeriodicallyUpdate> mPeriodicallyUpdatedObjects = new List<IPeriodicallyUpdate>();
    private long mTicksBeforeStarting = 0;
    private long mTicksBetweenMotiveUpdates = 0; // ticks between motive updates
    private long mLastDesireUpdateTime = 0; // tick when we last updated desires

    private int mLastDesireUpdateIndex = 0;

    private bool mStarted = false; // flag to verify an init has happened. cannot rely on unity start, because we init on Awake()/Start() and we might not be initialized

    public bool Running { get; private set; }

    private const float kMaxTimePerUpdate = .2f; // seems like our foliage and animation can hurt us while we process this

    public void ServiceInit()
    {
    }

    public void ServiceStart()
    {
      // 60000 ticks per game minute; 15 minutes gives 900000 ticks.
      mTicksBetweenMotiveUpdates = GameMinutesBetweenMotiveUpdates * 60000L;
    }

    public void OnLevelLoaded()
    {
      mStarted = true;

      if (Services.Persistence.IsRestore)
      {
        // On restore the delay counts from the current elapsed ticks. A new game counts from tick
        // 0.
        mTicksBeforeStarting = Services.DateTime.GameTicksElapsed + MinutesBeforeStartingRestore * 60000L;
      }
      else
      {
        mTicksBeforeStarting = GameMinutesBeforeStarting * 60000L;
      }
    }

    /// <summary>
    /// Register for a periodic update
    /// </summary>
    public void RegisterPeriodicUpdate(IPeriodicallyUpdate obj)
    {
      mPeriodicallyUpdatedObjects.Add(obj);
    }

    /// <summary>
    /// Unregister for a periodic update
    /// </summary>
    public void UnRegisterPeriodicUpdate(IPeriodicallyUpdate obj)
    {
      mPeriodicallyUpdatedObjects.Remove(obj);
    }

    /// <summary>
    /// A component already queued is not added twice. The queue runs first in, first out.
    /// </summary>
    public void Schedule(AutonomyComponent autonomy)
    {
      if (!mQueue.Contains(autonomy))
      {
        mQueue.Add(autonomy);
      }
    }

    private void Update()
    {
      if (!mStarted) return;

      // Its just cleaner and more straight forward to have it in just code without coroutines which can easily get stuck in
      // a state as we shut a level. Plus it gives a hook for potential future expansion.
      // Ping one actor if there are any in the queue
      if (Services.DateTime.GameTicksElapsed < mTicksBeforeStarting) return;
      {
        if (Services.IsShuttingDown) return;

        System.Diagnostics.Stopwatch stopWatch = new System.Diagnostics.Stopwatch();
        stopWatch.Start();

        float startUpdateRealTime = Time.realtimeSinceStartup;

        Running = true;
        if (RunAutonomy)
        {
          // Null or destroyed entries are dropped until one live actor is pinged.
          while (mQueue.Count > 0)
          {
            AutonomyComponent actor = mQueue[0];
            mQueue.RemoveAt(0);
            if (actor != null)
            {
              try
              {
                actor.Ping();
              }
              catch (Exception e)
              {
                if (!Services.IsShuttingDown)
                {
                  Debug.LogError("Exception occured while running autonomy scheduler: " + e);
                }
              }
              // Limits the scheduler to one ping per frame, even if the ping throws.
              break;
            }
          }
        }

        if (RunPeriodicUpdates)
        {
          long gameTicksElapsed = Services.DateTime.GameTicksElapsed;

          if (gameTicksElapsed - mLastDesireUpdateTime > mTicksBetweenMotiveUpdates)
          {
            // Wraps the index when the last pass finished or the list shrank.
            if (mLastDesireUpdateIndex >= mPeriodicallyUpdatedObjects.Count)
              mLastDesireUpdateIndex = 0;

            // The 0.2 s budget starts before the autonomy ping, so a slow ping leaves less time.
            // Unprocessed objects continue next frame from the saved index.
            while (mLastDesireUpdateIndex < mPeriodicallyUpdatedObjects.Count && 
              (Time.realtimeSinceStartup - startUpdateRealTime) < kMaxTimePerUpdate)
            {
              try
              {
                mPeriodicallyUpdatedObjects[mLastDesireUpdateIndex].PeriodicUpdate();
              }
              catch (Exception e)
              {
                Debug.LogError("Error while calling periodic update on " + e); 
              }

              ++mLastDesireUpdateIndex;
            }

            // if we've processed all the updates, reset timer
            if (mLastDesireUpdateIndex >= mPeriodicallyUpdatedObjects.Count)
            {
              mLastDesireUpdateTime = gameTicksElapsed;
            }
          }
        }

        stopWatch.Stop();
        long ms = stopWatch.ElapsedMilliseconds;

        if( ms > 150 ) 
          Debug.Log("Autonomy scheduler update elapsed ms: " + ms);
      }
    }

    public interface IPeriodicallyUpdate
    {
      void PeriodicUpdate();
    }
  }
}
