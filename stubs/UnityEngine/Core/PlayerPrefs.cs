// Stand-in for UnityEngine.PlayerPrefs: the player's key/value settings store, kept in memory and written to a file in the
// persistent data folder by Save and at quit (as Unity does), read back at the first use in the next run.
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        private static Dictionary<string, object> sLoaded;

        private static string FilePath
        {
            get { return Path.Combine(Application.persistentDataPath, "prefs.txt"); }
        }

        // One line a key: key, type letter (i, f, s) and value, tab-separated.
        private static Dictionary<string, object> sValues
        {
            get
            {
                if (sLoaded == null)
                {
                    sLoaded = new Dictionary<string, object>();
                    if (File.Exists(FilePath))
                    {
                        // Lines without three tab-separated fields are skipped, and a number that
                        // does not parse throws from the first PlayerPrefs call of the run.
                        foreach (string[] f in File.ReadAllLines(FilePath).Select(l => l.Split('\t', 3)).Where(f => f.Length == 3))
                        {
                            sLoaded[f[0]] = f[1] == "i" ? int.Parse(f[2], CultureInfo.InvariantCulture)
                                : f[1] == "f" ? float.Parse(f[2], CultureInfo.InvariantCulture) : (object)f[2].Replace("\\n", "\n");
                        }
                    }
                }
                return sLoaded;
            }
        }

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
            // Newlines in strings are written as a backslash and n so each key stays on one line,
            // and the load turns them back; the whole file is rewritten on each Save.
            File.WriteAllLines(FilePath, sValues.Select(kv => kv.Key + "\t" + (kv.Value is int ? "i" : kv.Value is float ? "f" : "s") + "\t"
                + (kv.Value is string text ? text.Replace("\n", "\\n") : ((System.IFormattable)kv.Value).ToString(null, CultureInfo.InvariantCulture))));
        }
    }
}
