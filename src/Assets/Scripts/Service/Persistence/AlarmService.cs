/*
 * Schedules callbacks at future points of game time, measured in ticks of the date service, where
 * 3,600,000 ticks make an hour. Alarms sit in a list kept sorted by trigger time and then handle,
 * so BinarySearch finds insertion points and Update can stop at the first alarm not yet due. Each
 * Update refreshes the current time. Once the earliest recorded trigger time has passed, it
 * removes the due alarms from the front and runs the callbacks of those whose owner still exists,
 * logging any exceptions. Handles come from a counter starting at 1 and are used to query, extend
 * or cancel an alarm.
 */
using Assets.Scripts.Service.Persistence;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Scripts.Service
{
    using DateTime;

    [DisallowMultipleComponent]
    public class AlarmService : MonoBehaviour, IService
    {
        /// <summary>
        /// Handles start at 1, so this value never names a stored alarm and signals a rejected
        /// request.
        /// </summary>
        public const int kInvalidAlarmHandle = 0;

        private int mNextAlarmHandle = 1;
        private List<AlarmData> mQueue = new List<AlarmData>();
        private FormattedDate mLastUpdateTime;
        /// <summary>
        /// Update scans the queue only once the current time has reached this value.
        /// </summary>
        private long mEarliestTriggerTime;

        private class AlarmData : IComparable
        {
            public AlarmCallback mCallback;
            public string mName;
            public long mTriggerTime;
            public GameObject mOwner;
            private int mId;

            public int Id
            {
                get { return mId; }
            }

            public AlarmData(int id, GameObject owner, string name, long triggerTime, AlarmCallback callback)
            {
                mId = id;
                mOwner = owner;
                mName = name;
                mTriggerTime = triggerTime;
                mCallback = callback;
            }

            /// <summary>
            /// Ordering by time and then id gives each alarm a distinct position, and alarms due at
            /// the same tick fire in the order they were added.
            /// </summary>
            public int CompareTo(object obj)
            {
                var y = obj as AlarmData;
                int result = this.mTriggerTime.CompareTo(y.mTriggerTime);
                if (result != 0)
                {
                    return result;
                }
                return this.mId.CompareTo(y.mId);
            }
        }

        public long LastUpdateTimeTicks
        {
            get { return mLastUpdateTime.Ticks; }
        }

        public void ServiceInit()
        {
            mLastUpdateTime = Services.DateTime.GetFormattedDate();
        }

        public void ServiceStart()
        {

        }

        public long GetTicksUntilTriggerTime(float hourOfDay)
        {
            // For example, hourOfDay 6.5 is 23,400,000 ticks; with 25,000,000 ticks of the day
            // gone the difference is -1,600,000, so a day of 86,400,000 is added to give
            // 84,800,000. An hour equal to the current time of day also moves to the next day.
            int ticksSince5Am = mLastUpdateTime.TicksOfDay;
            long triggerTicks = Mathf.CeilToInt(hourOfDay * 3600000f) - (long)ticksSince5Am;
            if(triggerTicks <= 0)
            {
                triggerTicks += 86400000L;
            }
            return triggerTicks;
        }

        public int SetAlarmForTime(GameObject owner, string debugname, float hourOfDay, AlarmCallback handler)
        {
            long triggerTime = mLastUpdateTime.Ticks + GetTicksUntilTriggerTime(hourOfDay);
            return AddAlarmForExactTriggerTime(owner, debugname, triggerTime, handler);
        }

        public int AddAlarm(GameObject owner, string debugName, float hoursAndMinutes, AlarmCallback handler)
        {
            // For example, 1.5 becomes 5,400,000 ticks after the last update time.
            long triggerTime = mLastUpdateTime.Ticks + (long)(3600000f * hoursAndMinutes);
            return AddAlarmForExactTriggerTime(owner, debugName, triggerTime, handler);
        }

        public int AddAlarmForExactTriggerTime(GameObject owner, string debugName, long callbackTime, AlarmCallback handler)
        {
            // Times before the last update are refused; a time equal to it is accepted and fires
            // on the next Update.
            if(callbackTime < mLastUpdateTime.Ticks)
            {
                Debug.LogWarning("Trying to add alarm " + debugName + " for exact callback time that has already passed");
                return kInvalidAlarmHandle;
            }

            AlarmData data = new AlarmData(mNextAlarmHandle, owner, debugName, callbackTime, handler);
            int index = mQueue.BinarySearch(data);
            if (index < 0)
            {
                mQueue.Insert(~index, data);
                // The handle counter advances only when an alarm is stored.
                mNextAlarmHandle++;
                if(callbackTime < mEarliestTriggerTime)
                {
                    mEarliestTriggerTime = callbackTime;
                }
                return data.Id;
            }
            return kInvalidAlarmHandle; // not sure if possible
        }

        public long GetAlarmTriggerTime(int alarmHandle)
        {
            int index = mQueue.FindIndex(x => x.Id == alarmHandle);
            if (index < 0)
            {
                // Returns -1 for an unknown handle, which includes alarms that have already fired
                // or been cancelled.
                return -1;
            }
            return mQueue[index].mTriggerTime;
        }

		public long GetAlarmTriggerTime(int alarmHandle, out string debugName)
        {
            int index = mQueue.FindIndex(x => x.Id == alarmHandle);
            if (index < 0)
            {
                debugName = null;
                return -1;
            }
            debugName = mQueue[index].mName;
            return mQueue[index].mTriggerTime;
        }

		public long ExtendAlarm(int alarmHandle, float hoursAndMinutes)
		{
            int index = mQueue.FindIndex(x => x.Id == alarmHandle);
            if (index < 0)
            {
                return -1;
            }
            AlarmData alarm = mQueue[index];
            long newTriggerTime = alarm.mTriggerTime + (long)(3600000f * hoursAndMinutes);
            // Removing and reinserting keeps the list sorted after the time changes; the handle
            // stays the same.
            mQueue.RemoveAt(index);
            alarm.mTriggerTime = newTriggerTime;
            int newindex = mQueue.BinarySearch(alarm);
            if(newindex < 0)
            {
                mQueue.Insert(~newindex, alarm);
            }
            return newTriggerTime;
        }

        public string GetFormattedRemainingTime(long expireTime)
        {
	        // Subtracting the last update time turns an absolute trigger time into the ticks still
	        // remaining.
	        return DateTime.FormattedDate.GetTimeStringNoAlloc(expireTime - LastUpdateTimeTicks);
        }

        public bool CancelAlarm(int alarmHandle)
        {
            int index = mQueue.FindIndex(x => x.Id == alarmHandle);
            if (index < 0)
            {
                return false;
            }
            mQueue.RemoveAt(index);
            return true;
        }

        void Update()
        {
            mLastUpdateTime = Services.DateTime.GetFormattedDate();
	        int firing = 0;
	        if (mLastUpdateTime.Ticks >= mEarliestTriggerTime)
            {
		        // Handler alarms in a separate list because we can't remove items while iterating through the queue
		        List<AlarmData> toHandle = new List<AlarmData>();
		        for (int i = 0; i < mQueue.Count; i++) {
			        AlarmData data = mQueue[i];
			        // The list is sorted, so the first alarm still in the future ends the scan.
			        if (data.mTriggerTime > mLastUpdateTime.Ticks)
                    {
				        break;
                    }
			        firing++;
			        // Unity compares destroyed GameObjects equal to null, so their alarms are
			        // removed without a callback.
			        if (data.mOwner != null)
                    {
				        toHandle.Add(data);
                    }
		        }

		        if (firing > 0)
                {
			        // Due alarms leave the queue before any callback runs, so callbacks can add,
			        // extend or cancel alarms without disturbing this pass; an alarm a callback
			        // adds for the current time fires on the next Update.
			        mQueue.RemoveRange(0, firing);
                }

		        foreach (AlarmData data in toHandle)
                {
			        try
                    {
				        data.mCallback();
			        }
                    catch (System.Exception e)
                    {
				        Debug.LogError("Error while calling callback for alarm timer " + data.mName + ". Error: " + e);
			        }
			
                }
		        toHandle.Clear();
	        }
        }
    }
}
