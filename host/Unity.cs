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
            return go.With(components);
        }

        public static GameObject Child(this GameObject parent, string name, params Type[] components)
        {
            GameObject go = new GameObject(name);
            go.transform.SetParent(parent.transform, false);
            return go.With(components);
        }

        // Adds the components the object doesn't hold yet (one added earlier may have brought another as a requirement).
        public static GameObject With(this GameObject go, params Type[] components)
        {
            foreach (Type t in components)
            {
                if (go.GetComponent(t) == null)
                {
                    go.AddComponent(t);
                }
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
