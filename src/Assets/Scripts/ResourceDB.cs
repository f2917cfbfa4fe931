/*
 * Loads every name listed in the index text asset. Each asset is sorted into a case-insensitive
 * table of tuning assets or a table of prefabs, and is stamped with its resource name. Only after
 * the whole index has been loaded are the OnLoadedByResourceDB hooks called, so every entry is
 * already in the tables when any hook runs. Lookups normalize any asset path through
 * GetResourceDBName. They return null before Initialize has run or for names that aren't in the
 * tables.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.Components;
using Assets.Scripts.Components.Tuning;
using UnityEngine;

namespace Assets.Scripts
{
    /// <summary>
    /// The game's database of tuning assets and tuning prefabs, by resource name (their path under a Resources folder,
    /// without extension). The build ships the list of those names as the text asset "ResourceDB".
    /// </summary>
    public static class ResourceDB
    {
        private const string kIndexName = "ResourceDB";
        private const string kResourcesFolder = "Resources/";

        private static Dictionary<string, AssetTuningDefinition> sTuning;
        private static Dictionary<string, GameObject> sPrefabs;

        public static void Initialize(bool forceNoCachedReadWrite)
        {
            // Once loaded, later calls do nothing unless forced. Forcing builds new tables, so
            // previous entries are dropped.
            if (sTuning != null && !forceNoCachedReadWrite)
            {
                return;
            }

            // Ordinal case-insensitive keys, so "tuning/catalog/wood" finds "Tuning/Catalog/Wood".
            sTuning = new Dictionary<string, AssetTuningDefinition>(StringComparer.OrdinalIgnoreCase);
            sPrefabs = new Dictionary<string, GameObject>(StringComparer.OrdinalIgnoreCase);

            TextAsset index = Resources.Load<TextAsset>(kIndexName);
            // A missing index leaves both tables empty but non-null. Lookups then give null, and a
            // later unforced Initialize returns early.
            if (index == null)
            {
                Debug.LogError("ResourceDB: no resource index '" + kIndexName + "' in the build");
                return;
            }

            List<AssetTuningDefinition> loadedTuning = new List<AssetTuningDefinition>();
            List<TuningDefinitionComponent> loadedComponents = new List<TuningDefinitionComponent>();
            // Each line is trimmed, which removes a trailing carriage return from CRLF text, and
            // blank lines are skipped.
            foreach (string line in index.text.Split('\n'))
            {
                string name = GetResourceDBName(line.Trim());
                if (string.IsNullOrEmpty(name))
                {
                    continue;
                }

                // Loaded objects that are neither tuning assets nor GameObjects are ignored
                // without a message.
                UnityEngine.Object asset = Resources.Load(name);
                if (asset is AssetTuningDefinition tuning)
                {
                    tuning.SetAssetPath(name);
                    // The indexer is used, so an entry with a name already in the table replaces
                    // the earlier one.
                    sTuning[name] = tuning;
                    loadedTuning.Add(tuning);
                }
                else if (asset is GameObject prefab)
                {
                    sPrefabs[name] = prefab;
                    TuningDefinitionComponent def = prefab.GetComponent<TuningDefinitionComponent>();
                    // Only prefabs carrying a TuningDefinitionComponent get a name component and a
                    // load hook.
                    if (def != null)
                    {
                        ResourceDBNameComponent nameComp = prefab.GetComponent<ResourceDBNameComponent>();
                        if (nameComp == null)
                        {
                            // An existing name component is reused, so a prefab never ends up with
                            // two.
                            nameComp = prefab.AddComponent<ResourceDBNameComponent>();
                        }
                        nameComp.SetResourceName(name);
                        loadedComponents.Add(def);
                    }
                }
                else if (asset == null)
                {
                    Debug.LogWarning("ResourceDB: resource '" + name + "' is in the index but could not be loaded");
                }
            }

            // All tuning-asset hooks run before any prefab component hook.
            foreach (AssetTuningDefinition tuning in loadedTuning)
            {
                tuning.OnLoadedByResourceDB();
            }
            foreach (TuningDefinitionComponent def in loadedComponents)
            {
                def.OnLoadedByResourceDB();
            }
        }

        /// <summary>
        /// The resource name of an asset path: "Assets/Resources/Tuning/Catalog/Wood.asset" and "Tuning/Catalog/Wood" both give "Tuning/Catalog/Wood".
        /// </summary>
        public static string GetResourceDBName(string prefabPath)
        {
            if (string.IsNullOrEmpty(prefabPath))
            {
                // Null and empty paths are returned unchanged.
                return prefabPath;
            }

            string name = prefabPath.Replace('\\', '/');
            // The last "Resources/" is used, so "Assets/Resources/Tuning/Catalog/Wood.asset" keeps
            // "Tuning/Catalog/Wood.asset".
            int resources = name.LastIndexOf(kResourcesFolder, StringComparison.OrdinalIgnoreCase);
            if (resources >= 0)
            {
                name = name.Substring(resources + kResourcesFolder.Length);
            }

            int dot = name.LastIndexOf('.');
            // A dot counts as an extension only after the last slash. "Tuning/v1.2/Wood" is kept
            // whole, and a name with no dot compares -1 with the slash index and is also kept.
            if (dot > name.LastIndexOf('/'))
            {
                name = name.Substring(0, dot);
            }
            return name;
        }

        public static AssetTuningDefinition GetTuning(string path)
        {
            AssetTuningDefinition tuning = null;
            if (path != null && sTuning != null)
            {
                // TryGetValue leaves tuning as null on a miss.
                sTuning.TryGetValue(GetResourceDBName(path), out tuning);
            }
            return tuning;
        }

        public static UnityEngine.Object GetPrefab(string path)
        {
            GameObject prefab = null;
            if (path != null && sPrefabs != null)
            {
                sPrefabs.TryGetValue(GetResourceDBName(path), out prefab);
            }
            return prefab;
        }

        /// <summary>
        /// A new list on each call, holding every tuning asset that is a T, in the dictionary's
        /// value order.
        /// </summary>
        public static List<T> GetAllTuning<T>() where T : AssetTuningDefinition
        {
            List<T> all = new List<T>();
            if (sTuning != null)
            {
                foreach (AssetTuningDefinition tuning in sTuning.Values)
                {
                    if (tuning is T t)
                    {
                        all.Add(t);
                    }
                }
            }
            return all;
        }
    }
}
