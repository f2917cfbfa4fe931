// Stand-in for UnityEngine.GameObject: the component list, activation, tags, layers and lookups.
using System;
using System.Collections.Generic;
using UnityEngine.Headless;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> mComponents = new List<Component>();
        internal Transform mTransform;
        internal bool mActiveSelf = true;
        internal bool mActiveInHierarchy;
        internal bool mIsPrefab;
        internal Scene mScene;

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name) : this(name, false)
        {
        }

        public GameObject(string name, params Type[] components) : this(name, false)
        {
            foreach (Type t in components)
            {
                AddComponent(t);
            }
        }

        internal GameObject(string name, bool asPrefab)
        {
            this.name = name;
            mIsPrefab = asPrefab;
            mTransform = new Transform();
            mTransform.mGameObject = this;
            mComponents.Add(mTransform);
            mScene = asPrefab ? default(Scene) : SceneManager.GetActiveScene();
            Player.Register(this);
            mActiveInHierarchy = !IsAsset;
        }

        public Transform transform
        {
            get { return mTransform; }
        }

        public GameObject gameObject
        {
            get { return this; }
        }

        /// <summary>
        /// Any int is kept, unlike Unity, which logs an error for a layer outside 0 to 31.
        /// </summary>
        public int layer { get; set; }

        public string tag { get; set; } = "Untagged";

        public Scene scene
        {
            get { return transform.root.gameObject.mScene; }
        }

        public bool activeSelf
        {
            get { return mActiveSelf; }
        }

        public bool activeInHierarchy
        {
            get { return mActiveInHierarchy && !mDestroyed; }
        }

        public bool isStatic { get; set; }

        internal bool IsAsset
        {
            get
            {
                Transform t = mTransform;
                while (t.mParent != null)
                {
                    t = t.mParent;
                }
                return t.mGameObject.mIsPrefab;
            }
        }

        public void SetActive(bool value)
        {
            if (mActiveSelf == value)
            {
                return;
            }
            mActiveSelf = value;
            Player.RefreshActivation(this);
        }

        public bool CompareTag(string tag)
        {
            return this.tag == tag;
        }

        internal void MoveToScene(Scene s)
        {
            mScene = s;
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type componentType)
        {
            return Player.AddComponent(this, componentType);
        }

        public T GetComponent<T>()
        {
            foreach (Component c in mComponents)
            {
                if (c is T t && !c.mDestroyed)
                {
                    return t;
                }
            }
            return default(T);
        }

        public Component GetComponent(Type type)
        {
            foreach (Component c in mComponents)
            {
                if (type.IsInstanceOfType(c) && !c.mDestroyed)
                {
                    return c;
                }
            }
            return null;
        }

        public bool TryGetComponent<T>(out T component)
        {
            component = GetComponent<T>();
            return component != null;
        }

        public T[] GetComponents<T>()
        {
            List<T> result = new List<T>();
            GetComponents(result);
            return result.ToArray();
        }

        public void GetComponents<T>(List<T> results)
        {
            results.Clear();
            foreach (Component c in mComponents)
            {
                if (c is T t && !c.mDestroyed)
                {
                    results.Add(t);
                }
            }
        }

        public T GetComponentInChildren<T>()
        {
            return GetComponentInChildren<T>(false);
        }

        public T GetComponentInChildren<T>(bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy)
            {
                return default(T);
            }
            T own = GetComponent<T>();
            if (own != null)
            {
                return own;
            }
            foreach (Transform child in mTransform.mChildren)
            {
                T found = child.gameObject.GetComponentInChildren<T>(includeInactive);
                if (found != null)
                {
                    return found;
                }
            }
            return default(T);
        }

        public T[] GetComponentsInChildren<T>()
        {
            return GetComponentsInChildren<T>(false);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            List<T> result = new List<T>();
            GetComponentsInChildren(includeInactive, result);
            return result.ToArray();
        }

        public void GetComponentsInChildren<T>(List<T> results)
        {
            results.Clear();
            GetComponentsInChildren(false, results);
        }

        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results)
        {
            // This overload appends to results without clearing it, unlike Unity, which clears the
            // list first; only the overload without the flag clears it here.
            if (!includeInactive && !activeInHierarchy)
            {
                return;
            }
            foreach (Component c in mComponents)
            {
                if (c is T t && !c.mDestroyed)
                {
                    results.Add(t);
                }
            }
            foreach (Transform child in mTransform.mChildren.ToArray())
            {
                child.gameObject.GetComponentsInChildren(includeInactive, results);
            }
        }

        public T GetComponentInParent<T>()
        {
            return GetComponentInParent<T>(false);
        }

        public T GetComponentInParent<T>(bool includeInactive)
        {
            for (Transform t = mTransform; t != null; t = t.mParent)
            {
                if (!includeInactive && !t.gameObject.activeInHierarchy)
                {
                    continue;
                }
                T found = t.gameObject.GetComponent<T>();
                if (found != null)
                {
                    return found;
                }
            }
            return default(T);
        }

        public T[] GetComponentsInParent<T>(bool includeInactive = false)
        {
            List<T> result = new List<T>();
            for (Transform t = mTransform; t != null; t = t.mParent)
            {
                if (includeInactive || t.gameObject.activeInHierarchy)
                {
                    result.AddRange(t.gameObject.GetComponents<T>());
                }
            }
            return result.ToArray();
        }

        public void SendMessage(string methodName)
        {
            SendMessage(methodName, null, SendMessageOptions.RequireReceiver);
        }

        public void SendMessage(string methodName, SendMessageOptions options)
        {
            SendMessage(methodName, null, options);
        }

        public void SendMessage(string methodName, object value)
        {
            SendMessage(methodName, value, SendMessageOptions.RequireReceiver);
        }

        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            bool received = false;
            foreach (Component c in mComponents.ToArray())
            {
                if (c is MonoBehaviour mb && !c.mDestroyed)
                {
                    received |= Messages.Send(mb, methodName, value);
                }
            }
            if (!received && options == SendMessageOptions.RequireReceiver)
            {
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
            }
        }

        public void SendMessageUpwards(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            bool received = false;
            for (Transform t = mTransform; t != null; t = t.mParent)
            {
                foreach (Component c in t.gameObject.mComponents.ToArray())
                {
                    if (c is MonoBehaviour mb && !c.mDestroyed)
                    {
                        received |= Messages.Send(mb, methodName, value);
                    }
                }
            }
            if (!received && options == SendMessageOptions.RequireReceiver)
            {
                Debug.LogError("SendMessageUpwards " + methodName + " has no receiver!");
            }
        }

        public void BroadcastMessage(string methodName, object parameter = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            // The options argument is ignored and nothing is logged when no component receives the
            // message, unlike Unity, which logs an error under RequireReceiver.
            foreach (MonoBehaviour mb in GetComponentsInChildren<MonoBehaviour>())
            {
                Messages.Send(mb, methodName, parameter);
            }
        }

        public static GameObject Find(string name)
        {
            foreach (GameObject go in Player.LiveObjects())
            {
                // The name is matched whole, unlike Unity, where a name containing slashes is
                // followed as a path through the hierarchy.
                if (go.activeInHierarchy && go.name == name)
                {
                    return go;
                }
            }
            return null;
        }

        public static GameObject FindWithTag(string tag)
        {
            foreach (GameObject go in Player.LiveObjects())
            {
                // An undefined tag gives null here, unlike Unity, which throws a UnityException
                // for a tag that is not defined.
                if (go.activeInHierarchy && go.tag == tag)
                {
                    return go;
                }
            }
            return null;
        }

        public static GameObject[] FindGameObjectsWithTag(string tag)
        {
            List<GameObject> result = new List<GameObject>();
            foreach (GameObject go in Player.LiveObjects())
            {
                if (go.activeInHierarchy && go.tag == tag)
                {
                    result.Add(go);
                }
            }
            return result.ToArray();
        }
    }
}
