/*
 * Picks keys at random in proportion to their weights. A running total is kept in step with adds
 * and removals, so a single pass over the entries finds the chosen key.
 */
namespace Assets.Scripts.HelperClasses
{
    using System;
    using System.Collections.Generic;
    using UnityEngine;

    public class WeightedRandomSelector
    {
        private Dictionary<object, float> mWeightMap = new Dictionary<object, float>();
        private float mTotalWeight = 0.0f;

        public void AddWeightedOption(object key, float weight)
        {
            // Add throws on a duplicate key before the total changes, so the total stays
            // consistent.
            mWeightMap.Add(key, weight);
            mTotalWeight += weight;
        }

        public void RemoveOption(object key)
        {
            float weight = 0.0f;
            if (mWeightMap.TryGetValue(key, out weight))
            {
                mWeightMap.Remove(key);

                mTotalWeight -= weight;
            }
        }

        public object ChooseWeightedRandom()
        {
            if (mWeightMap.Count > 0)
            {
                // Walks the cumulative weights until they reach the roll: with A=1 and B=3 the
                // total is 4, and a roll of 2.5 passes A at 1 and stops at B at 4.
                float randomValue = UnityEngine.Random.Range(0f, mTotalWeight);
                float accumWeight = 0.0f;

                foreach (var kvp in mWeightMap)
                {
                    accumWeight += kvp.Value;
                    if (accumWeight >= randomValue)
                    {
                        return kvp.Key;
                    }
                }
            }

            // Returns null when no options exist.
            return null;
        }

        public void Clear()
        {
            mWeightMap.Clear();
            mTotalWeight = 0.0f;
        }
    }
}
