// Part of the Unity Localization stand-in: the string and asset tables a Unity project ships, filled by the host instead.
using System.Collections.Generic;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;
using UnityEngine.Localization.Tables;

namespace UnityEngine.Headless
{
    public static class LocalizationTables
    {
        private static readonly Dictionary<(string locale, string table, string key), string> sStrings = new Dictionary<(string, string, string), string>();
        private static readonly Dictionary<(string locale, string table, string key), Object> sAssets = new Dictionary<(string, string, string), Object>();

        // The table used by references that name none (Unity's default string/asset table setting).
        public static string DefaultTable { get; set; } = "";

        // A text for every locale; a locale's own text (below) wins over it.
        public static void AddString(string table, string key, string text)
        {
            AddString("", table, key, text);
        }

        public static void AddString(string localeCode, string table, string key, string text)
        {
            sStrings[(localeCode ?? "", table ?? "", key ?? "")] = text;
        }

        public static void AddAsset(string table, string key, Object asset)
        {
            AddAsset("", table, key, asset);
        }

        public static void AddAsset(string localeCode, string table, string key, Object asset)
        {
            sAssets[(localeCode ?? "", table ?? "", key ?? "")] = asset;
        }

        public static void Clear()
        {
            sStrings.Clear();
            sAssets.Clear();
            DefaultTable = "";
        }

        internal static bool TryGetString(TableReference table, TableEntryReference entry, out string text)
        {
            return TryGet(sStrings, table, entry, out text);
        }

        internal static Object GetAsset(TableReference table, TableEntryReference entry)
        {
            Object asset;
            return TryGet(sAssets, table, entry, out asset) ? asset : null;
        }

        private static bool TryGet<T>(Dictionary<(string, string, string), T> entries, TableReference table, TableEntryReference entry, out T value)
        {
            value = default(T);
            string key = entry.Key;
            if (key.Length == 0 || entries.Count == 0)
            {
                return false;
            }
            string tableName = table.TableCollectionName.Length > 0 ? table.TableCollectionName : DefaultTable ?? "";
            Locale locale = LocalizationSettings.SelectedLocale;
            if (locale != null && entries.TryGetValue((locale.Identifier.Code, tableName, key), out value))
            {
                return true;
            }
            return entries.TryGetValue(("", tableName, key), out value);
        }
    }
}
