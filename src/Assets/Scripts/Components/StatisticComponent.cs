/*
 * Holds a persisted table of stats keyed by type, seeded from inspector values, and tells each
 * stat which live instance owns it. Initialize seeds or overwrites base values from InitialStats
 * and recalculates them; OnRestore repairs restored entries, then reinitializes and recalculates
 * everything. OnInstanceStart and OnInstanceStop push the instance id, or 0, to every stat. With
 * AutoInit set, Start runs both initialization and instance start itself.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Assets.Scripts.Components.Stats;
using Assets.Scripts.Service.Persistence;
using UnityEngine;

namespace Assets.Scripts.Components
{
	[DisallowMultipleComponent]
	public class StatisticComponent : MonoBehaviour, IPersistable, CharacterInstanceComponent.ICharacterInstanceListener
	{
		private const int UNINITIALIZED_STAT_VALUE = -1;

		[PersistedField]
		private Dictionary<StatType, StatData> mStatData = new Dictionary<StatType, StatData>();

		public StatValuePair[] InitialStats;
		public bool AutoInit;

		private bool mInitialized;
		private int mInstancedId;

		private void Start()
		{
			if(AutoInit)
			{
				Initialize();
				OnInstanceStart(gameObject);
			}
		}

		public void Initialize(bool force = false)
		{
			if(mInitialized && !force)
				return;

			mInitialized = true;

			if(InitialStats != null)
			{
				for(int i = 0; i < InitialStats.Length; ++i)
				{
					StatData stat;
					StatType type = InitialStats[i].Type;

					if(!mStatData.TryGetValue(type, out stat))
					{
						// The stat is created with the tuned value, then gets the same base value
						// set again below.
						stat = new StatData(type, InitialStats[i].BaseValue);
						mStatData.Add(type, stat);
					}

					// Stats that already exist, including those restored from save data, also get
					// their base value overwritten by the tuned value.
					stat.SetBaseValue(InitialStats[i].BaseValue);
					stat.Recalculate();
				}
			}
		}

		private void OnRestore() 
		{
			foreach ( KeyValuePair<StatType, StatData> kvp in mStatData )
			{
				// Entries restored with an undefined type take their type from the dictionary key.
				if ( kvp.Value.Stat == StatType.UNDEFINED )
					kvp.Value.ForceSetStatType( kvp.Key );
			}

			// force re-runs seeding even though an earlier Initialize already set mInitialized.
			Initialize(true);
			// Recalculates every stat, including those not listed in InitialStats.
			ApplyModifiers();
		}

		public bool AddStat(StatType statType, int initialValue)
		{
			if(!mStatData.ContainsKey(statType))
			{
				StatData statData = new StatData(statType, initialValue);
				mStatData.Add(statType, statData);
				// Uses the current instance id, which is 0 before OnInstanceStart or after
				// OnInstanceStop.
				statData.SetInstanceId(mInstancedId);
				// Before Initialize has run, the stat is left for ApplyModifiers to recalculate.
				if (mInitialized)
				{
					statData.Recalculate();
				}
				return true;
			}

			Debug.LogWarning("Attempting to add stat " + statType + " to " + gameObject + " when the stat already exists");
			return false;
		}

		public void RemoveStat(StatType statType)
		{
			mStatData.Remove(statType);
		}

		public bool HasStat(StatType statType)
		{
			return mStatData.ContainsKey(statType);
		}

		public StatData GetStatData(StatType statType)
		{
			StatData data;
			if(mStatData.TryGetValue(statType, out data))
				return data;

			return null;
		}

		public float GetStatValue(StatType statType)
		{
			StatData data;
			if(mStatData.TryGetValue(statType, out data))
				return data.Value;

			// A missing stat reads as 0, the same as a stat whose value is 0; HasStat tells them
			// apart.
			return 0f;
		}

		public float GetBaseStatValue(StatType statType)
		{
			StatData data;
			if(mStatData.TryGetValue(statType, out data))
				return data.BaseValue;

			return 0;
		}

		public StatModifier CreateModifierNoApply(StatType statType, string modName)
		{
			StatData stat;
			if(!mStatData.TryGetValue(statType, out stat))
				return null;

			return stat.CreateNewModifier(modName);
		}

		public void ApplyModifiers()
		{
			foreach(StatData stat in mStatData.Values)
				stat.Recalculate();
		}

		public IEnumerable<StatType> GetAllRegisteredStatTypes()
		{
			return mStatData.Keys;
		}

		public void OnInstanceStart(GameObject instanceObj)
		{
			mInstancedId = instanceObj.GetInstanceID();
			foreach(StatData statData in mStatData.Values)
				statData.SetInstanceId(mInstancedId);
		}

		public void OnInstanceStop()
		{
			mInstancedId = 0;
			foreach(StatData statData in mStatData.Values)
				statData.SetInstanceId(mInstancedId);
		}

		public static float GetStatValue(GameObject Actor, StatType stat)
		{
			var charInst = Actor.GetComponent<CharacterInstanceComponent>();
			
			// Reads through the actor's CharacterInstanceComponent Stats rather than this
			// component, and gives 0 when there is no character instance or it has no Description.
			if(charInst != null && charInst.Description !=null)
				return charInst.Stats.GetStatValue(stat);

			return 0;
		}

		[Serializable]
		public class StatValuePair
		{
			public StatType Type;
			/// <summary>
			/// Defaults to -1 (UNINITIALIZED_STAT_VALUE) when left unset; Initialize passes it to
			/// the stat as is.
			/// </summary>
			public int BaseValue = UNINITIALIZED_STAT_VALUE;
		}
	}
}
