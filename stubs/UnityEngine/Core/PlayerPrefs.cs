// Stand-in for UnityEngine.PlayerPrefs: the player's key/value settings store, kept in memory for the run.
using System.Collections.Generic;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        private static readonly Dictionary<string, object> sValues = new Dictionary<string, object>();

        public static void SetInt(string key, int value)
        {
            sValues[key] = value;
        }

        public static int GetInt(string key, int defaultValue = 0)
        {
            return sValues.TryGetValue(key, out object v) && v is int i ? i : defaultValue;
        }

        public static void SetFloat(string key, float value)
        {
            sValues[key] = value;
        }

        public static float GetFloat(string key, float defaultValue = 0f)
        {
            return sValues.TryGetValue(key, out object v) && v is float f ? f : defaultValue;
        }

        public static void SetString(string key, string value)
        {
            sValues[key] = value;
        }

        public static string GetString(string key, string defaultValue = "")
        {
            return sValues.TryGetValue(key, out object v) && v is string s ? s : defaultValue;
        }

        public static bool HasKey(string key)
        {
            return sValues.ContainsKey(key);
        }

        public static void DeleteKey(string key)
        {
            sValues.Remove(key);
        }

        public static void DeleteAll()
        {
            sValues.Clear();
        }

        public static void Save()
        {
        }
    }
}
