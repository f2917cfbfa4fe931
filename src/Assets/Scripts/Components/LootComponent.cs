using System.Collections.Generic;
using Assets.Scripts.Components.Catalog;
using Assets.Scripts.Components.Interactions;
using Assets.Scripts.Components.Professions;
using Assets.Scripts.Components.Tuning;
using Assets.Scripts.Service;
using UnityEngine;

namespace Assets.Scripts.Components
{
	[DisallowMultipleComponent]
	public class LootComponent : MonoBehaviour
	{
		public LootDropsTable LootTable = new LootDropsTable();

		public ProfessionFloatPair[] ExperienceGains;

		public delegate void OnLootDroppedCallback(GameObject firstInstantiated);

		public OnLootDroppedCallback LootDroppedCallback;

		public float GetExperienceGain(ProfessionType profType)
		{
			if (ExperienceGains != null)
			{
				for (int i = 0; i < ExperienceGains.Length; i++)
				{
					if (ExperienceGains[i].Profession == profType)
					{
						return ExperienceGains[i].Value;
					}
				}
			}
			return 0f;
		}

		/// <summary>
		/// If no ground is found within 50 units, nothing is rolled. The callback still runs and
		/// receives null.
		/// </summary>
		public GameObject RollAndInstantiateLoot(Vector3 position, float distributionRadius)
		{
			GameObject firstInstantiatedObject = null;

			// Since we want loot to fall on the ground, we're going to lookup the ground height at the supplied location.
			if (TerrainService.GetClosestRoutablePosition(position, 50f, out Vector3 groundPosition))
			{
				position = groundPosition;
				Dictionary<CatalogInfo, int> droppedLoots = LootTable.RollLoot();
				firstInstantiatedObject = SpawnLoot(droppedLoots, position, distributionRadius);
			}

			if (LootDroppedCallback != null)
			{
				LootDroppedCallback(firstInstantiatedObject);
			}
			return firstInstantiatedObject;
		}

		/// <summary>
		/// The sphere offset is flattened to the ground plane. If no routable point lies within 10
		/// units of the offset spot, the unoffset position is used.
		/// </summary>
		public static GameObject SpawnSingleLoot(CatalogInfo catalog, Vector3 position, float radius)
		{
			Vector3 offset = Random.insideUnitSphere * radius;
			offset.y = 0;

			Vector3 location = position + offset;

			if (TerrainService.GetClosestRoutablePosition(location, 10f, out Vector3 loc))
			{
				location = loc;
			}
			else
			{
				location = position;
			}

			GameObject instantiatedObject = catalog.CreateNewObject(true);
			instantiatedObject.transform.position = location;

			// Pick a rotation constrained to increments of 45 degrees.
			int randomRotIncrement = Random.Range(0, 8) * 45;
			instantiatedObject.transform.rotation = Quaternion.Euler(0f, randomRotIncrement, 0f);
			return instantiatedObject;
		}

        /// <summary>
        /// Despite the name, this returns the last object spawned. It returns null if the
        /// dictionary is empty or every count is zero or less.
        /// </summary>
        public static GameObject SpawnLoot(Dictionary<CatalogInfo, int> droppedLoot, Vector3 position, float distributionRadius)
		{
			GameObject firstInstantiatedObject = null;

			// Note that We could use the dictionary so that we could spawn a stack of identical items
			// but in testing at design it was determined that it was more satisfying to spew out
			// the individual item.  If we switched this back to dictionary to allow for stacking,
			// we need to do subsequent object adjustment after the object instantiates so
			// the exact same location is not used over and over.
			foreach (KeyValuePair<CatalogInfo, int> pair in droppedLoot)
			{
				for (int i = 0; i < pair.Value; i++)
				{
					firstInstantiatedObject = SpawnSingleLoot(pair.Key, position, distributionRadius);
				}
			}

			return firstInstantiatedObject;
		}

		/// <summary>
		/// Only logs null catalogs. A set whose LootEntries list is null would throw here.
		/// </summary>
		private void OnValidate()
		{
            if (LootTable.LootSets is null)
                return;

            for (int i = 0; i < LootTable.LootSets.Count; i++)
			{
                LootDropsSet table = LootTable.LootSets[i];
                foreach (LootDropEntry entry in table.LootEntries)
				{
					if (entry.DroppedCatalog == null)
					{
						Debug.LogError("Null loot entry in loot table for " + name, gameObject);
					}
				}
			}
		}
	}

	[System.Serializable]
	public class LootDropsTable
	{
        public List<LootDropsSet> LootSets = new List<LootDropsSet>();

		public bool HasLootTuning()
		{
			return LootSets != null && LootSets.Count > 0;
		}

        /// <summary>
        /// Each set adds at most one entry. Counts for the same catalog from different sets are
        /// summed.
        /// </summary>
        public Dictionary<CatalogInfo, int> RollLoot()
        {
            var droppedLoots = new Dictionary<CatalogInfo, int>();

            if (LootSets is not null)
            {
                for (int i = 0; i < LootSets.Count; ++i)
                {
                    LootSets[i].AddLoot(droppedLoots);
                }
            }

            return droppedLoots;
        }
    }

    [System.Serializable]
	public class LootDropsSet
	{
        [Tooltip("DroppedCatalog; MinCount; MaxCount; Weight;")]
        public List<LootDropEntry> LootEntries = new List<LootDropEntry>();

        /// <summary>
        /// Weight of rolling nothing in this set.
        /// </summary>
        public float WeightNone;

        // Total weight of all entries included in this set.
        float mTotalWeight = -1.0f;

        // Controls whether this loot table will only be evaluated/drop loot starting at a certain campaign level.  Leave at default value to guarantee this loot set is always evaluated.
        [System.ComponentModel.DefaultValue(-1)]
        public int RequiredCampaignLevel = -1;

        // Derived weight indicates the chance that any item will be dropped. 
        public void AddLoot(Dictionary<CatalogInfo, int> output)
        {
            // Skip this table if it doesn't apply to the CampaignLevel.
            if (GlobalGameData.Instance.CurrentSaveMetaData.Mode == GameMode.Campaign && RequiredCampaignLevel > 0 &&
                Services.Persistence.LevelIndex < RequiredCampaignLevel)
            {
                return;
			}

            // Calculate total weight if it hasn't already been done, to ensure that it is only done once.
            if (mTotalWeight < 0.0f)
            {
                // The total is cached, so weight edits made after the first roll are not picked
                // up.
                CalculateTotalWeight();
            }

            // If the total weight is positive, that means we have something to drop.
            if (mTotalWeight > 0.0f)
            {
                // Select a random value between 0 and the total weight so that the likelihood of some weight being
                // chosen is directly correlated to its weight against the total weights.
                float randomValue = UnityEngine.Random.Range(0.0f, mTotalWeight);
                float current = WeightNone;

                // If the random value is less than the "NoLoot" weight, don't drop anything and exit early.
                if (randomValue < current)
                {
                    return;
                }

                // Iterate over the individual loot entries.
                foreach (LootDropEntry entry in LootEntries)
                {
                    // current starts out as value for NoLoot.
                    current += entry.Weight;

                    // If we've found the proper entry, add it and return.
                    if (randomValue <= current)
                    {
                        // The int Range upper bound is exclusive, hence +1. Min 1 and Max 3 give 1
                        // to 3 items.
                        int count = UnityEngine.Random.Range(entry.MinCount, entry.MaxCount + 1);
                        int existing = 0;
                        // TryGetValue sets existing to 0 when the catalog has not dropped yet.
                        output.TryGetValue(entry.DroppedCatalog, out existing);
                        output[entry.DroppedCatalog] = existing + count;
                        return;
                    }
                }
            }
        }

        // Calculate total weight.
        // Calculating this once in here ensures that the same sum is not recalculated on every roll.
        private void CalculateTotalWeight()
        {
            mTotalWeight = WeightNone;

            if (LootEntries != null)
            {
                foreach (LootDropEntry entry in LootEntries)
                {
                    if (entry.Weight > 0.0f)
                    {
                        mTotalWeight += entry.Weight;
                    }
                }
            }
        }
    }

    [System.Serializable]
	public class LootDropEntry
	{
		public CatalogInfo DroppedCatalog;

		public int MinCount = 1;

		public int MaxCount = 1;

		public float Weight = 1;
	}
}
