using System;
using Assets.Scripts.Service.DateTime;
using UnityEngine;
namespace Assets.Scripts.Service.Persistence
{
	/// <summary>
	/// @brief restorable alarm handle that you can store, restore between app sessions.
	/// </summary>
	[Serializable]
	public class PersistedAlarmHandle
	{
		/// <summary>
		/// Alarm name mostly for debugging, optional.
		/// </summary>
		private string	mAlarmName;

		/// <summary>
		/// Alarm handle or 0 if no alarm set.
		/// mAlarmHandle is not persisted because alarm handles aren't preserved between sessions.
		/// </summary>
		[NonSerialized] private int	mAlarmHandle;

		/// <summary>
		/// This is the version that does get stored between sessions.
		/// </summary>
		private long	mAlarmTriggerTime = -1;

		public PersistedAlarmHandle(int alarmHandle)
		{
			SetAlarm(alarmHandle);
		}

		public bool Restore(GameObject owner, AlarmCallback callback)
		{
			if (mAlarmTriggerTime != -1)
			{
				mAlarmHandle = Services.AlarmService.AddAlarmForExactTriggerTime(owner, mAlarmName, mAlarmTriggerTime, callback);
			}
			return mAlarmHandle != 0;
		}

		public void CancelAlarm()
		{
			if (mAlarmHandle != 0)
			{
				Services.AlarmService.CancelAlarm(mAlarmHandle);
				mAlarmHandle = 0;
				mAlarmTriggerTime = -1;
			}

		}

		public void SetAlarm(int newHandle)
		{
			this.CancelAlarm();
			this.mAlarmHandle = newHandle;
			this.mAlarmTriggerTime = Services.AlarmService.GetAlarmTriggerTime(mAlarmHandle, out this.mAlarmName);
		}

		/// <summary>
		/// Extend the alarm by the additional time given.
		/// </summary>
		public void ExtendAlarm(float hoursAndMinutes)
		{
			if (mAlarmHandle != 0)
			{
				mAlarmTriggerTime = Services.AlarmService.ExtendAlarm(mAlarmHandle, hoursAndMinutes);
			}
		}
	}
}
