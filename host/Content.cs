// The game's assets a Unity build would ship (tuning ScriptableObjects and prefabs), made in code and handed to Resources.
using System.Collections.Generic;
using Assets.Scripts.Service;
using UnityEngine;

namespace Catizens.Host
{
    public static class Content
    {
        private static readonly List<string> sPaths = new List<string>();

        public static GlobalGameData GlobalGameDataPrefab { get; private set; }

        public static void Register()
        {
            sPaths.Clear();
            GameObject ggd = Unity.Prefab("GlobalGameData", typeof(GlobalGameData), typeof(TuningService), typeof(OptionsManager));
            GlobalGameDataPrefab = ggd.GetComponent<GlobalGameData>();
            Resources.Add("ResourceDB", new TextAsset(string.Join("\n", sPaths)));
        }

        private static T Add<T>(string path, T asset) where T : Object
        {
            sPaths.Add(path);
            Resources.Add(path, asset);
            return asset;
        }
    }
}
