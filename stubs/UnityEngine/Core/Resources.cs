// Stand-in for UnityEngine.Resources: the assets a build ships under Resources/ folders, found by path.
// A headless player has no asset files, so its host adds the assets it makes with Add before the game loads them.
using System;
using System.Collections.Generic;
using UnityEngine.Headless;

namespace UnityEngine
{
    public static class Resources
    {
        private static readonly Dictionary<string, Object> sAssets = new Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);
        private static readonly List<string> sPaths = new List<string>();

        // Host side: an asset shipped at a resource path (no extension, '/' separated, as Resources.Load takes it).
        public static void Add(string path, Object asset)
        {
            if (!sAssets.ContainsKey(path))
            {
                sPaths.Add(path);
            }
            Player.AsLoaded(asset);
            sAssets[path] = asset;
        }

        public static void Clear()
        {
            sAssets.Clear();
            sPaths.Clear();
        }

        public static Object Load(string path)
        {
            return Load(path, typeof(Object));
        }

        public static Object Load(string path, Type systemTypeInstance)
        {
            if (path != null && sAssets.TryGetValue(path, out Object asset) && asset != null && systemTypeInstance.IsInstanceOfType(asset))
            {
                return asset;
            }
            return null;
        }

        public static T Load<T>(string path) where T : Object
        {
            return Load(path, typeof(T)) as T;
        }

        // Every asset in the folder at path and below it ("" for all).
        public static T[] LoadAll<T>(string path) where T : Object
        {
            List<T> found = new List<T>();
            string prefix = string.IsNullOrEmpty(path) ? "" : path.TrimEnd('/') + "/";
            foreach (string p in sPaths)
            {
                if (p.StartsWith(prefix, StringComparison.OrdinalIgnoreCase) && sAssets[p] is T t && t != null)
                {
                    found.Add(t);
                }
            }
            return found.ToArray();
        }

        public static Object[] LoadAll(string path)
        {
            return LoadAll<Object>(path);
        }

        public static T[] FindObjectsOfTypeAll<T>() where T : Object
        {
            List<T> found = new List<T>();
            HashSet<Object> seen = new HashSet<Object>();
            foreach (Object o in Player.AllObjects())
            {
                if (o is T t && seen.Add(o))
                {
                    found.Add(t);
                }
            }
            foreach (string p in sPaths)
            {
                if (sAssets[p] is T t && t != null && seen.Add(t))
                {
                    found.Add(t);
                }
            }
            return found.ToArray();
        }

        public static AsyncOperation UnloadUnusedAssets()
        {
            return new AsyncOperation { mDoneFrame = Time.frameCount + 1 };
        }

        public static void UnloadAsset(Object assetToUnload)
        {
        }
    }
}
