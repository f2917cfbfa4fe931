/*
 * Keeps capped, persisted lists of history entries per history type on a GameObject.
 * TrackedHistories and MaxEntriesTracked are parallel arrays: the type at index i is capped at
 * MaxEntriesTracked[i], and AddEntry ignores types not listed. Entries are appended, so the oldest
 * sits at index 0 and is dropped first; OnRestore applies the same caps to lists loaded from saved
 * data.
 */
using System.Collections.Generic;
using Assets.Scripts.Service.Persistence;
using UnityEngine;

namespace Assets.Scripts.Components
{
	[DisallowMultipleComponent]
	public class HistoryTrackerComponent : MonoBehaviour, IPersistable
	{
		public HistoryTracker.HistoryType[] TrackedHistories;

		/// <summary>
		/// Must be at least as long as TrackedHistories; entry i caps the type at
		/// TrackedHistories[i].
		/// </summary>
		public int[] MaxEntriesTracked;

		[PersistedField]
		private Dictionary<HistoryTracker.HistoryType, List<HistoryTracker.HistoryEntry>> mHistoriesMap;

		private void OnRestore()
		{
			if (mHistoriesMap == null)
			{
				return;
			}
			foreach (KeyValuePair<HistoryTracker.HistoryType, List<HistoryTracker.HistoryEntry>> item in mHistoriesMap)
			{
				HistoryTracker.HistoryType key = item.Key;
				List<HistoryTracker.HistoryEntry> value = item.Value;
				int historyMaxEntries = GetHistoryMaxEntries(key);
				// Excess count; e.g. a cap of 5 with 8 restored entries gives 3, removing the
				// three oldest. A cap of -1 (type not tracked) skips trimming.
				int num = value.Count - historyMaxEntries;
				if (historyMaxEntries >= 0 && num > 0)
				{
					value.RemoveRange(0, num);
				}
			}
		}

		public void AddEntry(HistoryTracker.HistoryType historyType, HistoryTracker.HistoryEntry entry)
		{
			if (!TracksType(historyType))
			{
				return;
			}
			if (mHistoriesMap == null)
			{
				mHistoriesMap = new Dictionary<HistoryTracker.HistoryType, List<HistoryTracker.HistoryEntry>>();
			}
			List<HistoryTracker.HistoryEntry> orCreateEntryList;
			if (!mHistoriesMap.TryGetValue(historyType, out orCreateEntryList))
			{
				orCreateEntryList = new List<HistoryTracker.HistoryEntry>();
				mHistoriesMap[historyType] = orCreateEntryList;
			}
			orCreateEntryList.Add(entry);
			// Only one entry, the oldest, is dropped per call: with a cap of 3, adding a fourth
			// removes index 0 and leaves 3. A cap of 0 leaves the list empty.
			if (orCreateEntryList.Count > GetHistoryMaxEntries(historyType))
			{
				orCreateEntryList.RemoveAt(0);
			}
		}

		public void ClearHistory(HistoryTracker.HistoryType historyType)
		{
			if (mHistoriesMap != null && mHistoriesMap.TryGetValue(historyType, out var value))
			{
				value.Clear();
			}
		}

		public bool TracksType(HistoryTracker.HistoryType historyType)
		{
			HistoryTracker.HistoryType[] trackedHistories = TrackedHistories;
			foreach (HistoryTracker.HistoryType historyType2 in trackedHistories)
			{
				if (historyType == historyType2)
				{
					return true;
				}
			}
			return false;
		}

		public int GetHistoryMaxEntries(HistoryTracker.HistoryType historyType)
		{
			for (int i = 0; i < TrackedHistories.Length; i++)
			{
				if (historyType == TrackedHistories[i])
				{
					return MaxEntriesTracked[i];
				}
			}
			return -1;
		}

		public List<HistoryTracker.HistoryEntry> GetHistory(HistoryTracker.HistoryType historyType)
		{
			// Returns the stored list itself, so changes made by the caller alter the tracked
			// history.
			if (mHistoriesMap == null || !mHistoriesMap.TryGetValue(historyType, out var value))
			{
				return null;
			}
			return value;
		}

		public HistoryTracker.HistoryEntry GetLatestEntry(HistoryTracker.HistoryType historyType)
		{
			if (mHistoriesMap == null)
			{
				return null;
			}
			HistoryTracker.HistoryEntry historyEntry = null;
			List<HistoryTracker.HistoryEntry> list;
			if (mHistoriesMap.TryGetValue(historyType, out var value))
			{
				list = value;
				foreach (HistoryTracker.HistoryEntry item in list)
				{
					// Picks by TimeStamp rather than list order; on equal stamps the one earliest
					// in the list is kept. Stays null when the type has no list or the list is
					// empty.
					if (historyEntry == null || historyEntry.TimeStamp < item.TimeStamp)
					{
						historyEntry = item;
					}
				}
			}
			return historyEntry;
		}

		public static HistoryTracker.HistoryEntry GetLatestHistoryEntry(GameObject actor, HistoryTracker.HistoryType historyType)
		{
			HistoryTrackerComponent component = actor.GetComponent<HistoryTrackerComponent>();
			if (component == null)
			{
				return null;
			}
			return component.GetLatestEntry(historyType);
		}
	}
}
