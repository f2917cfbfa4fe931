// Part of the UnityEngine stand-in: Object.Instantiate as Unity does it, a deep copy of a hierarchy through its serialized fields,
// with references into the copied hierarchy pointed at the copies.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine.Headless
{
    internal static class Cloner
    {
        private const BindingFlags kFields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        private static readonly Dictionary<Type, FieldInfo[]> sFieldCache = new Dictionary<Type, FieldInfo[]>();
        private static readonly Assembly sEngine = typeof(Object).Assembly;

        internal static Object Clone(Object original, Transform parent, bool worldSpace, Vector3? position, Quaternion? rotation)
        {
            if (original == null)
            {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }
            GameObject sourceGo = original as GameObject ?? (original as Component)?.gameObject;
            if (sourceGo == null)
            {
                Object copy = (Object)CreateInstance(original.GetType());
                CopyFields(original, copy, new Dictionary<object, object>(ReferenceEqualityComparer.Instance), 0);
                copy.name = original.name + "(Clone)";
                if (copy is ScriptableObject so)
                {
                    Messages.Send(so, "Awake");
                    Messages.Send(so, "OnEnable");
                }
                return copy;
            }

            Dictionary<object, object> map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            GameObject clone = CloneTree(sourceGo, map);
            clone.name = sourceGo.name + "(Clone)";
            foreach (KeyValuePair<object, object> pair in new List<KeyValuePair<object, object>>(map))
            {
                if (pair.Key is Component src && !(src is Transform))
                {
                    CopyFields(src, pair.Value, map, 0);
                    if (src is Behaviour b)
                    {
                        ((Behaviour)pair.Value).mEnabled = b.mEnabled;
                    }
                }
            }

            Transform t = clone.mTransform;
            if (parent != null)
            {
                t.mParent = parent;
                parent.mChildren.Add(t);
                if (!worldSpace && position == null)
                {
                    t.mLocalPosition = sourceGo.mTransform.mLocalPosition;
                    t.mLocalRotation = sourceGo.mTransform.mLocalRotation;
                }
                else if (position == null)
                {
                    t.position = sourceGo.mTransform.position;
                    t.rotation = sourceGo.mTransform.rotation;
                }
            }
            if (position != null)
            {
                t.position = position.Value;
                t.rotation = rotation.Value;
            }
            Player.RefreshActivation(clone);
            return (Object)map[original];
        }

        private static GameObject CloneTree(GameObject source, Dictionary<object, object> map)
        {
            GameObject go = new GameObject(source.name, true);
            go.mIsPrefab = false;
            go.mScene = SceneManagement.SceneManager.GetActiveScene();
            go.layer = source.layer;
            go.tag = source.tag;
            go.isStatic = source.isStatic;
            go.mActiveSelf = source.mActiveSelf;
            go.mActiveInHierarchy = false;
            map[source] = go;
            Transform srcT = source.mTransform;
            if (srcT is RectTransform)
            {
                Player.AddComponent(go, srcT.GetType());
                CopyFields(srcT, go.mTransform, map, 0);
            }
            go.mTransform.mLocalPosition = srcT.mLocalPosition;
            go.mTransform.mLocalRotation = srcT.mLocalRotation;
            go.mTransform.mLocalScale = srcT.mLocalScale;
            map[srcT] = go.mTransform;
            foreach (Component c in source.mComponents)
            {
                if (c is Transform || c.mDestroyed)
                {
                    continue;
                }
                Component copy = (Component)CreateInstance(c.GetType());
                copy.mGameObject = go;
                go.mComponents.Add(copy);
                map[c] = copy;
            }
            foreach (Transform child in source.mTransform.mChildren)
            {
                GameObject childCopy = CloneTree(child.mGameObject, map);
                childCopy.mTransform.mParent = go.mTransform;
                go.mTransform.mChildren.Add(childCopy.mTransform);
            }
            return go;
        }

        private static object CreateInstance(Type type)
        {
            if (type.IsValueType)
            {
                return Activator.CreateInstance(type);
            }
            ConstructorInfo ctor = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            return ctor != null ? ctor.Invoke(null) : RuntimeHelpers.GetUninitializedObject(type);
        }

        // The fields Unity serializes: public or [SerializeField], not static/readonly/[NonSerialized], of a serializable type.
        // Engine stand-in types keep their state in private fields, so all of theirs count.
        private static FieldInfo[] SerializedFields(Type type)
        {
            if (sFieldCache.TryGetValue(type, out FieldInfo[] cached))
            {
                return cached;
            }
            List<FieldInfo> fields = new List<FieldInfo>();
            for (Type t = type; t != null && t != typeof(Object) && t != typeof(object); t = t.BaseType)
            {
                if (t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour) || t == typeof(ScriptableObject) || t == typeof(Transform))
                {
                    continue;
                }
                bool engineType = t.Assembly == sEngine || IsStubAssembly(t.Assembly);
                foreach (FieldInfo f in t.GetFields(kFields))
                {
                    if (f.IsInitOnly || f.IsLiteral || f.IsNotSerialized)
                    {
                        continue;
                    }
                    if (!engineType && !f.IsPublic && f.GetCustomAttribute<SerializeField>() == null && f.GetCustomAttribute<SerializeReference>() == null)
                    {
                        continue;
                    }
                    if (!engineType && !IsSerializableType(f.FieldType, 0))
                    {
                        continue;
                    }
                    fields.Add(f);
                }
            }
            cached = fields.ToArray();
            sFieldCache[type] = cached;
            return cached;
        }

        private static readonly Dictionary<Assembly, bool> sStubAssemblies = new Dictionary<Assembly, bool>();

        // The other stand-in assemblies (UI, TextMeshPro, ...) carry the metadata UnityStandIn=true.
        private static bool IsStubAssembly(Assembly a)
        {
            if (!sStubAssemblies.TryGetValue(a, out bool stub))
            {
                stub = false;
                foreach (AssemblyMetadataAttribute m in a.GetCustomAttributes<AssemblyMetadataAttribute>())
                {
                    stub |= m.Key == "UnityStandIn";
                }
                sStubAssemblies[a] = stub;
            }
            return stub;
        }

        private static bool IsSerializableType(Type t, int depth)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t))
            {
                return true;
            }
            if (t.IsArray)
            {
                return depth == 0 && t.GetArrayRank() == 1 && IsSerializableType(t.GetElementType(), 1);
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                return depth == 0 && IsSerializableType(t.GetGenericArguments()[0], 1);
            }
            if (t.IsAbstract || t.IsInterface || typeof(Delegate).IsAssignableFrom(t))
            {
                return false;
            }
            if (t.Assembly == typeof(object).Assembly)
            {
                return false;
            }
            return t.IsSerializable || t.Assembly == sEngine || IsStubAssembly(t.Assembly);
        }

        // What Unity's deserializer leaves in a loaded object: no null string, array, list or serializable class in its serialized fields.
        internal static void FillDefaults(object target, int depth)
        {
            Type type = target.GetType();
            if (depth > 7 || type.Assembly == sEngine || IsStubAssembly(type.Assembly))
            {
                return;
            }
            foreach (FieldInfo f in SerializedFields(type))
            {
                object value = f.GetValue(target);
                if (value == null)
                {
                    if (!typeof(Object).IsAssignableFrom(f.FieldType))
                    {
                        f.SetValue(target, CopyValue(null, f.FieldType, new Dictionary<object, object>(ReferenceEqualityComparer.Instance), depth));
                    }
                }
                else if (value is Array array && !array.GetType().GetElementType().IsPrimitive)
                {
                    foreach (object item in array)
                    {
                        if (item != null && !(item is Object) && item.GetType().IsClass && item.GetType().IsSerializable)
                        {
                            FillDefaults(item, depth + 1);
                        }
                    }
                }
                else if (!(value is Object) && !(value is string) && value.GetType().IsClass && value.GetType().IsSerializable && value.GetType().Assembly != typeof(object).Assembly)
                {
                    FillDefaults(value, depth + 1);
                }
            }
        }

        private static void CopyFields(object source, object target, Dictionary<object, object> map, int depth)
        {
            foreach (FieldInfo f in SerializedFields(source.GetType()))
            {
                f.SetValue(target, CopyValue(f.GetValue(source), f.FieldType, map, depth));
            }
        }

        private static object CopyValue(object value, Type declared, Dictionary<object, object> map, int depth)
        {
            if (value is Object uo)
            {
                if (uo.mDestroyed)
                {
                    return null;
                }
                return map.TryGetValue(uo, out object mapped) ? mapped : uo;
            }
            if (declared == typeof(string))
            {
                return value ?? "";
            }
            if (declared.IsPrimitive || declared.IsEnum)
            {
                return value;
            }
            if (value == null)
            {
                if (depth < 7 && !typeof(Object).IsAssignableFrom(declared))
                {
                    if (declared.IsArray)
                    {
                        return Array.CreateInstance(declared.GetElementType(), 0);
                    }
                    if (declared.IsGenericType && declared.GetGenericTypeDefinition() == typeof(List<>))
                    {
                        return Activator.CreateInstance(declared);
                    }
                    if (!declared.IsAbstract && !declared.IsInterface && declared.IsClass && declared.Assembly != typeof(object).Assembly
                        && !typeof(Delegate).IsAssignableFrom(declared) && declared.IsSerializable)
                    {
                        object fresh = CreateInstance(declared);
                        CopyFields(fresh, fresh, map, depth + 1);
                        return fresh;
                    }
                }
                return null;
            }
            Type type = value.GetType();
            if (type.IsArray)
            {
                Array src = (Array)value;
                Array dst = Array.CreateInstance(type.GetElementType(), src.Length);
                for (int i = 0; i < src.Length; i++)
                {
                    dst.SetValue(CopyValue(src.GetValue(i), type.GetElementType(), map, depth + 1), i);
                }
                return dst;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                IList src = (IList)value;
                IList dst = (IList)Activator.CreateInstance(type);
                Type element = type.GetGenericArguments()[0];
                foreach (object item in src)
                {
                    dst.Add(CopyValue(item, element, map, depth + 1));
                }
                return dst;
            }
            if (type.Assembly == typeof(object).Assembly || type.IsPrimitive || depth > 7 || value is Delegate)
            {
                return value;
            }
            // Two serialized fields that point at one instance of a plain serializable class get a
            // single shared copy here, because each copy is recorded in the map and found again.
            // Unity serializes such classes inline, so its clone gives each field a copy of its
            // own; only [SerializeReference] fields keep sharing there.
            if (map.TryGetValue(value, out object already))
            {
                return already;
            }
            object copy = CreateInstance(type);
            if (!type.IsValueType)
            {
                map[value] = copy;
            }
            CopyFields(value, copy, map, depth + 1);
            return copy;
        }
    }
}
