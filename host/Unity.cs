// What the Unity editor does for a scene or a prefab: set serialized fields (public or [SerializeField]) on objects made in code.
using System;
using System.Reflection;
using UnityEngine;
using UnityEngine.Headless;

namespace Catizens.Host
{
    public static class Unity
    {
        private const BindingFlags kFields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        public static T Set<T>(this T target, string field, object value)
        {
            for (Type t = target.GetType(); t != null; t = t.BaseType)
            {
                FieldInfo f = t.GetField(field, kFields | BindingFlags.DeclaredOnly);
                if (f != null)
                {
                    f.SetValue(target, value);
                    return target;
                }
            }
            throw new MissingFieldException(target.GetType().Name, field);
        }

        public static GameObject Prefab(string name, params Type[] components)
        {
            GameObject go = Player.CreatePrefab(name);
            foreach (Type t in components)
            {
                go.AddComponent(t);
            }
            return go;
        }

        public static GameObject Child(this GameObject parent, string name, params Type[] components)
        {
            GameObject go = new GameObject(name);
            go.transform.SetParent(parent.transform, false);
            foreach (Type t in components)
            {
                go.AddComponent(t);
            }
            return go;
        }

        public static T Asset<T>(string name) where T : ScriptableObject
        {
            T asset = ScriptableObject.CreateInstance<T>();
            asset.name = name;
            return asset;
        }
    }
}
