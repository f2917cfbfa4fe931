/*
 * Keeps the game clock. Each frame, Update adds unscaled frame time to a real-time counter and
 * scaled frame time times RealTimeToGameTimeMultiplier to a game-time counter, both in
 * milliseconds. It then rebuilds the FormattedDate from the starting tick plus elapsed game ticks.
 * Comparing the date before and after each update raises day-changed and day/night-changed events.
 * Speed is applied through Time.timeScale, and a counter of gameplay pause requests keeps the game
 * paused while remembering which speed to restore.
 */
using Assets.Scripts.Service;
using Assets.Scripts.Service.DateTime;
using Assets.Scripts.Service.Persistence;
using UnityEngine;

namespace Assets.Scripts.Service
{
    [DisallowMultipleComponent]
    public class DateTimeService : MonoBehaviour, IService, IPersistable
    {

        /// <summary>
        /// At 1000, a 16 ms real frame at time scale 1 advances game time by 16,000 ms, that is 16
        /// game seconds.
        /// </summary>
        public float RealTimeToGameTimeMultiplier = 1000;

	    [PersistedField]
        private long mRealTimeTicksElapsed;

        [PersistedField]
        private long mGameTicksElapsed;

	    private int mLastRealTimeDeltaMs;
	    private int mLastGameTimeDeltaMs;

	    public int DayStartHour = 5;
	    public int NightStartHour = 22;
	
	    private FormattedDate mCurrentFormattedDate;

        [PersistedField]
        private int mStartingGameTicks;

	    public enum GameSpeed
	    {
			Paused,
			Custom,
			Normal,
			Faster,
			Fastest
	    }
	
	    /// <summary>
	    /// Indexed by the enum's ordinal (Paused 0 through Fastest 4), so it needs one entry per
	    /// GameSpeed value.
	    /// </summary>
	    public float[] GameSpeedToTimeScale;
        public GameSpeed CurrentGameSpeed { get; private set; } = GameSpeed.Normal;
        public GameSpeed PreviousSpeed { get; private set; } = GameSpeed.Normal;

        private int mGameplayPauseRequests = 0;
        /// <summary>
        /// Speed to restore once every pause request is released. RequestGameSpeed also overwrites
        /// it while a pause is held.
        /// </summary>
        private GameSpeed mSpeedAfterGameplayPause = GameSpeed.Normal;
	
	
	    public void ServiceInit()
        {
            // Real time restarts at zero on each init, while game ticks keep any restored value.
            mRealTimeTicksElapsed = 0;
	        if (mStartingGameTicks == 0)
	        {
		        mStartingGameTicks =  (int)(Services.LevelTuning.StartingGameHour * 3600000f);
	        }
	
	        mCurrentFormattedDate = new FormattedDate(mStartingGameTicks + mGameTicksElapsed);
            // The game starts paused. If pause requests are already held, this only records Paused
            // as the speed to restore.
            RequestGameSpeed(GameSpeed.Paused);
	    }

        public void IncGameplayPauseRequest()
        {
            // Only the first request captures the speed to return to, so nested requests do not
            // overwrite it with Paused.
            if(mGameplayPauseRequests <= 0)
            {
                mSpeedAfterGameplayPause = CurrentGameSpeed;
            }
            if(mGameplayPauseRequests <= 0 && CurrentGameSpeed != GameSpeed.Paused)
            {
                RequestGameSpeed(GameSpeed.Paused);
            }
            mGameplayPauseRequests++;
        }

        public void DecGameplayPauseRequest()
        {
            mGameplayPauseRequests--;
            // Uses <= 0, so extra decrements past zero still restore the saved speed, and the
            // counter can go negative.
            if(mGameplayPauseRequests <= 0)
            {
                RequestGameSpeed(mSpeedAfterGameplayPause);
            }
        }

        public void RequestGameSpeed(GameSpeed requestedSpeed)
        {
            if(mGameplayPauseRequests > 0)
            {
                mSpeedAfterGameplayPause = requestedSpeed;
                return;
            }
            PreviousSpeed = CurrentGameSpeed;
            CurrentGameSpeed = requestedSpeed;
            Time.timeScale = GameSpeedToTimeScale[(int)requestedSpeed];
            Services.EventsManager.TriggerDelayedEvent(Events.GlobalEventType.kGameSpeedChanged);
        }
	
	    public void ServiceStart()
        {
	
	    }
	
	    void Update ()
	    {
		    float gameDeltaTime = Time.deltaTime;
	        // Unscaled time keeps real time running while paused. The int cast drops fractions of
	        // a millisecond every frame.
	        mLastRealTimeDeltaMs = (int)(Time.unscaledDeltaTime * 1000);
	        mRealTimeTicksElapsed += mLastRealTimeDeltaMs;

	        // Time.deltaTime is already scaled by timeScale, so with Paused game time does not
	        // advance.
	        mLastGameTimeDeltaMs = (int)(gameDeltaTime * 1000 * RealTimeToGameTimeMultiplier);
            mGameTicksElapsed += mLastGameTimeDeltaMs;

		    // update calendar + event
		    int dayOld = mCurrentFormattedDate.Days;
            bool dayTimeOld = IsDayTime();

            mCurrentFormattedDate = new FormattedDate (mStartingGameTicks + mGameTicksElapsed);
		    // Only a difference in the Days value counts, so a large jump across several days
		    // still raises a single event.
		    if (mCurrentFormattedDate.Days != dayOld)
            {
                Services.EventsManager.TriggerEvent(Events.GlobalEventType.kDayChanged, null);
            }

            if(dayTimeOld != IsDayTime())
            {
                Services.EventsManager.TriggerEvent(Events.GlobalEventType.kDayNightChanged, null);
                Services.FogOfWar.OnDayNightChange();
            }
	
	    }
	
	    public FormattedDate GetFormattedDate()
        {
	        return mCurrentFormattedDate;
	    }
	
	    public float GetHourOfDay()
        {
            return mCurrentFormattedDate.GetHourOfDay();
	    }
	
	    public bool IsDayTime()
        {
		    int hours = mCurrentFormattedDate.Hours;
		    // Covers hours from DayStartHour up to but not including NightStartHour, so with 5 and
		    // 22 the hours 5 through 21 are day.
		    return (hours >= DayStartHour && hours < NightStartHour);
	    }
	
	    public void SetCustomSpeed(float speed)
        {
		    // Writes into the shared table, so later requests for Custom reuse this scale.
		    GameSpeedToTimeScale[(int)GameSpeed.Custom] = speed;
            RequestGameSpeed(GameSpeed.Custom);
	    }
	
	    public int Days
        {
		    get { return mCurrentFormattedDate.Days; }
	    }

        public string DateString
        {
            get { return mCurrentFormattedDate.ToString(); }
        }

        public long StartingGameTicks
        {
            get { return mStartingGameTicks; }
        }

        public long GameTicksElapsed
        {
            get { return mGameTicksElapsed; }
        }

        public long RealTimeTicksElapsed
        {
            get { return mRealTimeTicksElapsed; }
        }

        public long DateTimeTicks
        {
            get { return (mStartingGameTicks + mGameTicksElapsed);  }
        }

        public long GameMinutesElapsed
        {
            // Ticks are milliseconds: 60,000 per minute.
            get { return mGameTicksElapsed / 60000; }
        }

        public long RealTimeSecondsElapsed
        {
            get { return (long)(mRealTimeTicksElapsed) / 1000; }
        }
    }
}
