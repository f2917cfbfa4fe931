// Part of the UnityEngine stand-in: the player loop a Unity player runs (object registry, Awake/OnEnable/Start/Update/OnDisable/OnDestroy,
// coroutines, Invoke, deferred Destroy, scene loading, quit). A host program drives it with Frame(deltaTime).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine.Headless
{
    public static class Player
    {
        private static readonly List<GameObject> sObjects = new List<GameObject>();
        private static readonly List<MonoBehaviour> sPendingStart = new List<MonoBehaviour>();
        private static readonly List<MonoBehaviour> sUpdatable = new List<MonoBehaviour>();
        private static readonly List<MonoBehaviour> sLateUpdatable = new List<MonoBehaviour>();
        private static readonly List<MonoBehaviour> sGuiBehaviours = new List<MonoBehaviour>();
        private static readonly List<Behaviour> sEngineUpdatable = new List<Behaviour>();
        private static readonly List<(Object obj, float due)> sDestroyQueue = new List<(Object, float)>();
        private static readonly List<Component> sDeferredAwake = new List<Component>();
        private static readonly Dictionary<string, Action> sSceneBuilders = new Dictionary<string, Action>();
        private static int sLoadingDepth;
        private static int sSequence;
        private static readonly Dictionary<Component, int> sAwakeSequence = new Dictionary<Component, int>();

        // Unity's Script Execution Order setting: lower numbers get Awake/OnEnable/Start/Update first.
        public static readonly Dictionary<Type, int> ScriptExecutionOrder = new Dictionary<Type, int>();

        // Raised at the start of each frame, before Start and Update (the physics step of a Unity frame).
        internal static event Action FixedStep;

        public static bool QuitRequested { get; internal set; }

        internal static void Register(GameObject go)
        {
            sObjects.Add(go);
        }

        internal static IEnumerable<GameObject> LiveObjects()
        {
            foreach (GameObject go in sObjects.ToArray())
            {
                if (!go.mDestroyed && !go.IsAsset)
                {
                    yield return go;
                }
            }
        }

        internal static IEnumerable<T> FindAll<T>(bool includeInactive)
        {
            foreach (Object o in FindAll(typeof(T), includeInactive))
            {
                if (o is T t)
                {
                    yield return t;
                }
            }
        }

        internal static IEnumerable<Object> FindAll(Type type, bool includeInactive)
        {
            foreach (GameObject go in LiveObjects())
            {
                if (!includeInactive && !go.activeInHierarchy)
                {
                    continue;
                }
                if (type.IsInstanceOfType(go))
                {
                    yield return go;
                }
                foreach (Component c in go.mComponents.ToArray())
                {
                    if (!c.mDestroyed && type.IsInstanceOfType(c))
                    {
                        yield return c;
                    }
                }
            }
        }

        // Every object alive, assets and inactive ones included (Resources.FindObjectsOfTypeAll).
        internal static IEnumerable<Object> AllObjects()
        {
            foreach (GameObject go in sObjects.ToArray())
            {
                if (go.mDestroyed)
                {
                    continue;
                }
                yield return go;
                foreach (Component c in go.mComponents.ToArray())
                {
                    if (!c.mDestroyed)
                    {
                        yield return c;
                    }
                }
            }
        }

        // A GameObject that is an asset (a prefab): it gets no messages and is in no scene until instantiated.
        public static GameObject CreatePrefab(string name)
        {
            return new GameObject(name, true);
        }

        // An object made in code as Unity's deserializer would have left it: serialized strings, arrays, lists
        // and serializable classes are never null (a scene's objects and Resources' assets get this when loaded).
        public static void AsLoaded(Object obj)
        {
            if (obj is GameObject go)
            {
                foreach (Component c in go.GetComponentsInChildren<Component>(true))
                {
                    Cloner.FillDefaults(c, 0);
                }
            }
            else if (obj != null)
            {
                Cloner.FillDefaults(obj, 0);
            }
        }

        internal static Component AddComponent(GameObject go, Type type)
        {
            if (type == typeof(Transform))
            {
                return go.transform;
            }
            if (type == typeof(RectTransform) || type.IsSubclassOf(typeof(RectTransform)))
            {
                return ReplaceTransform(go, type);
            }
            foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
            {
                foreach (Type needed in new[] { req.m_Type0, req.m_Type1, req.m_Type2 })
                {
                    if (needed != null && go.GetComponent(needed) == null && needed != type)
                    {
                        AddComponent(go, needed);
                    }
                }
            }
            Component c = (Component)Activator.CreateInstance(type, true);
            c.mGameObject = go;
            go.mComponents.Add(c);
            ComponentAdded(c);
            return c;
        }

        private static Component ReplaceTransform(GameObject go, Type type)
        {
            Transform old = go.mTransform;
            if (type.IsInstanceOfType(old))
            {
                return old;
            }
            RectTransform rt = (RectTransform)Activator.CreateInstance(type, true);
            rt.mGameObject = go;
            rt.mLocalPosition = old.mLocalPosition;
            rt.mLocalRotation = old.mLocalRotation;
            rt.mLocalScale = old.mLocalScale;
            rt.mChildren = old.mChildren;
            foreach (Transform child in rt.mChildren)
            {
                child.mParent = rt;
            }
            rt.mParent = old.mParent;
            if (old.mParent != null)
            {
                int i = old.mParent.mChildren.IndexOf(old);
                old.mParent.mChildren[i] = rt;
            }
            go.mTransform = rt;
            go.mComponents[0] = rt;
            old.mDestroyed = true;
            return rt;
        }

        // A new component wakes at once where its object is active, unless a scene is being built.
        internal static void ComponentAdded(Component c)
        {
            GameObject go = c.mGameObject;
            if (go.IsAsset || !go.activeInHierarchy)
            {
                return;
            }
            if (sLoadingDepth > 0)
            {
                sDeferredAwake.Add(c);
                return;
            }
            Wake(c);
        }

        private static int OrderOf(Component c)
        {
            for (Type t = c.GetType(); t != null; t = t.BaseType)
            {
                if (ScriptExecutionOrder.TryGetValue(t, out int order))
                {
                    return order;
                }
            }
            return 0;
        }

        private static void Wake(Component c)
        {
            if (c.mAwoken || c.mDestroyed)
            {
                return;
            }
            c.mAwoken = true;
            sAwakeSequence[c] = sSequence++;
            c.OnEngineAwake();
            if (c is MonoBehaviour mb)
            {
                Messages.Send(mb, "Awake");
                if (mb.mDestroyed)
                {
                    return;
                }
                sPendingStart.Add(mb);
                if (Messages.Has(mb, "Update"))
                {
                    // The newest script goes after every one of its execution order or lower, so the list stays sorted.
                    int order = OrderOf(mb);
                    int at = sUpdatable.FindIndex(other => OrderOf(other) > order);
                    sUpdatable.Insert(at < 0 ? sUpdatable.Count : at, mb);
                }
                if (Messages.Has(mb, "LateUpdate"))
                {
                    // LateUpdate scripts run in the order they woke, with ScriptExecutionOrder not
                    // applied, unlike Unity, where the execution order setting governs LateUpdate
                    // as it does Update.
                    sLateUpdatable.Add(mb);
                }
                if (Messages.Has(mb, "OnGUI"))
                {
                    sGuiBehaviours.Add(mb);
                }
            }
            if (c is Behaviour b)
            {
                if (b.HasEngineUpdate)
                {
                    sEngineUpdatable.Add(b);
                }
                if (b.mEnabled && b.mGameObject.activeInHierarchy)
                {
                    CallOnEnable(b);
                }
            }
        }

        private static void SortByOrder(List<MonoBehaviour> list)
        {
            if (ScriptExecutionOrder.Count == 0)
            {
                return;
            }
            List<MonoBehaviour> sorted = list.OrderBy(OrderOf).ThenBy(m => sAwakeSequence.TryGetValue(m, out int s) ? s : int.MaxValue).ToList();
            list.Clear();
            list.AddRange(sorted);
        }

        private static void CallOnEnable(Behaviour b)
        {
            if (b.mEnabledCalled)
            {
                return;
            }
            b.mEnabledCalled = true;
            if (b is MonoBehaviour)
            {
                Messages.Send(b, "OnEnable");
            }
        }

        private static void CallOnDisable(Behaviour b)
        {
            if (!b.mEnabledCalled)
            {
                return;
            }
            b.mEnabledCalled = false;
            if (b is MonoBehaviour)
            {
                Messages.Send(b, "OnDisable");
            }
        }

        internal static void RefreshEnabled(Behaviour b)
        {
            if (!b.mAwoken || b.mDestroyed || b.mGameObject == null || !b.mGameObject.activeInHierarchy)
            {
                return;
            }
            if (b.mEnabled)
            {
                CallOnEnable(b);
            }
            else
            {
                CallOnDisable(b);
            }
        }

        // Recomputes activeInHierarchy below an object whose active flag or parent changed, waking, enabling or disabling its components.
        internal static void RefreshActivation(GameObject go)
        {
            if (go == null)
            {
                return;
            }
            Transform parent = go.mTransform.mParent;
            bool parentActive = parent == null || parent.mGameObject.mActiveInHierarchy;
            Refresh(go, parentActive, go.IsAsset);
        }

        // The whole subtree's flags change first, then its components hear of it, parents before children, as in Unity.
        private static void Refresh(GameObject go, bool parentActive, bool asset)
        {
            List<GameObject> changed = new List<GameObject>();
            MarkActivation(go, parentActive, asset, changed);
            foreach (GameObject g in changed)
            {
                bool now = g.mActiveInHierarchy;
                foreach (Component c in g.mComponents.ToArray())
                {
                    if (c.mDestroyed)
                    {
                        continue;
                    }
                    if (now)
                    {
                        if (!c.mAwoken)
                        {
                            if (sLoadingDepth > 0)
                            {
                                sDeferredAwake.Add(c);
                            }
                            else
                            {
                                Wake(c);
                            }
                        }
                        else if (c is Behaviour b && b.mEnabled)
                        {
                            CallOnEnable(b);
                        }
                    }
                    else if (c is Behaviour b)
                    {
                        CallOnDisable(b);
                    }
                }
                if (!now)
                {
                    Scheduler.StopAllOn(g);
                }
            }
        }

        private static void MarkActivation(GameObject go, bool parentActive, bool asset, List<GameObject> changed)
        {
            bool now = !asset && go.mActiveSelf && parentActive;
            if (now != go.mActiveInHierarchy)
            {
                go.mActiveInHierarchy = now;
                changed.Add(go);
            }
            foreach (Transform child in go.mTransform.mChildren.ToArray())
            {
                MarkActivation(child.mGameObject, now, asset, changed);
            }
        }

        // Building a scene: objects made inside are woken together afterwards, in script execution order, as a loaded scene is.
        public static void BeginSceneLoad()
        {
            sLoadingDepth++;
        }

        public static void EndSceneLoad()
        {
            if (--sLoadingDepth > 0)
            {
                return;
            }
            List<Component> pending = sDeferredAwake.Distinct().ToList();
            foreach (Component c in pending)
            {
                AsLoaded(c);
            }
            sDeferredAwake.Clear();
            int seq = 0;
            Dictionary<Component, int> order = pending.ToDictionary(c => c, c => seq++);
            foreach (Component c in pending.OrderBy(OrderOf).ThenBy(c => order[c]))
            {
                if (!c.mDestroyed && c.mGameObject.activeInHierarchy)
                {
                    Wake(c);
                }
            }
        }

        public static void RegisterScene(string sceneName, Action builder)
        {
            sSceneBuilders[sceneName] = builder;
        }

        internal static bool HasScene(string sceneName)
        {
            return sSceneBuilders.ContainsKey(sceneName);
        }

        // Builds a registered scene: its objects join it and wake together when the builder is done.
        public static Scene LoadScene(string sceneName)
        {
            Scene scene = SceneManager.CreateScene(sceneName);
            SceneManager.SetActiveScene(scene);
            BeginSceneLoad();
            try
            {
                if (sSceneBuilders.TryGetValue(sceneName, out Action builder))
                {
                    builder();
                }
                else
                {
                    Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it has not been added to the build settings");
                }
            }
            finally
            {
                EndSceneLoad();
            }
            return scene;
        }

        internal static void UnloadScene(Scene scene)
        {
            foreach (GameObject go in LiveObjects().ToArray())
            {
                if (go.mTransform.mParent == null && go.mScene.handle == scene.handle)
                {
                    DestroyNow(go);
                }
            }
        }

        // The game's finalizers (a thumbnail's texture) call Destroy on the finalizer thread.
        internal static void ScheduleDestroy(Object obj, float delay)
        {
            lock (sDestroyQueue)
            {
                sDestroyQueue.Add((obj, Time.time + delay));
            }
        }

        // Runs one frame: physics step, Start, Update, Invoke timers, coroutines, engine components, LateUpdate, OnGUI, then the frame's
        // Destroy calls; the frame's presses, releases and typing end with it.
        public static void Frame(float deltaTime)
        {
            Time.BeginFrame(deltaTime);
            // The stub takes exactly one fixed step per Frame call, whatever deltaTime is. Unity
            // instead runs as many fixed steps as the elapsed time fills at its fixed timestep,
            // which can be zero or several in one frame.
            FixedStep?.Invoke();
            RunStarts();
            foreach (MonoBehaviour mb in sUpdatable.ToArray())
            {
                if (mb.mStarted && !mb.mDestroyed && mb.isActiveAndEnabled)
                {
                    Messages.Send(mb, "Update");
                }
            }
            Scheduler.RunInvokes();
            Scheduler.RunCoroutines();
            foreach (Behaviour b in sEngineUpdatable.ToArray())
            {
                if (!b.mDestroyed && b.isActiveAndEnabled)
                {
                    b.EngineUpdate();
                }
            }
            foreach (MonoBehaviour mb in sLateUpdatable.ToArray())
            {
                if (mb.mStarted && !mb.mDestroyed && mb.isActiveAndEnabled)
                {
                    Messages.Send(mb, "LateUpdate");
                }
            }
            RunGui();
            SceneManager.ProcessPending();
            RunStarts();
            ProcessDestroyQueue();
            Devices.EndFrame();
            sObjects.RemoveAll(go => go.mDestroyed);
            sUpdatable.RemoveAll(m => m.mDestroyed);
            sLateUpdatable.RemoveAll(m => m.mDestroyed);
            sGuiBehaviours.RemoveAll(m => m.mDestroyed);
            sEngineUpdatable.RemoveAll(b => b.mDestroyed);
        }

        // OnGUI hears each input event of the frame, then a repaint, as Unity's IMGUI pass gives them (one Event.current for all scripts).
        private static void RunGui()
        {
            List<Event> events = new List<Event>(Devices.sEvents);
            // OnGUI gets no Layout events in this stub, unlike Unity, which sends a Layout event
            // ahead of each input and repaint event it gives OnGUI.
            events.Add(new Event { type = EventType.Repaint, modifiers = Devices.Modifiers });
            foreach (Event e in events)
            {
                Event.current = e;
                foreach (MonoBehaviour mb in sGuiBehaviours.ToArray())
                {
                    if (mb.mStarted && !mb.mDestroyed && mb.isActiveAndEnabled)
                    {
                        Messages.Send(mb, "OnGUI");
                    }
                }
            }
            Event.current = null;
        }

        private static void RunStarts()
        {
            for (int guard = 0; guard < 100 && sPendingStart.Count > 0; guard++)
            {
                List<MonoBehaviour> batch = new List<MonoBehaviour>(sPendingStart);
                SortByOrder(batch);
                bool any = false;
                foreach (MonoBehaviour mb in batch)
                {
                    if (mb.mDestroyed)
                    {
                        sPendingStart.Remove(mb);
                        continue;
                    }
                    if (mb.mStarted || !mb.isActiveAndEnabled)
                    {
                        continue;
                    }
                    mb.mStarted = true;
                    sPendingStart.Remove(mb);
                    any = true;
                    Messages.Send(mb, "Start");
                }
                if (!any)
                {
                    break;
                }
            }
        }

        private static void ProcessDestroyQueue()
        {
            List<(Object obj, float due)> due;
            lock (sDestroyQueue)
            {
                due = sDestroyQueue.Where(d => d.due <= Time.time).ToList();
                sDestroyQueue.RemoveAll(d => d.due <= Time.time);
            }
            foreach ((Object obj, float _) in due)
            {
                if (!obj.mDestroyed)
                {
                    DestroyNow(obj);
                }
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj.mDestroyed)
            {
                return;
            }
            if (obj is GameObject go)
            {
                DestroyGameObject(go);
            }
            else if (obj is Transform t)
            {
                Debug.LogError("Destroying the transform component is not allowed.");
            }
            else if (obj is Component c)
            {
                DestroyComponent(c);
                c.mGameObject.mComponents.Remove(c);
            }
            else
            {
                obj.mDestroyed = true;
                if (obj is ScriptableObject so)
                {
                    Messages.Send(so, "OnDisable");
                    Messages.Send(so, "OnDestroy");
                }
            }
        }

        private static void DestroyGameObject(GameObject go)
        {
            foreach (Transform child in go.mTransform.mChildren.ToArray())
            {
                DestroyGameObject(child.mGameObject);
            }
            // As in Unity, each component hears OnDisable/OnDestroy while its siblings are still there; then they all go.
            Component[] components = go.mComponents.ToArray();
            foreach (Component c in components)
            {
                DestroyComponent(c, false);
            }
            foreach (Component c in components)
            {
                c.mDestroyed = true;
            }
            Scheduler.StopAllOn(go);
            go.mDestroyed = true;
            if (go.mTransform.mParent != null)
            {
                go.mTransform.mParent.mChildren.Remove(go.mTransform);
            }
        }

        private static void DestroyComponent(Component c, bool gone = true)
        {
            if (c.mDestroyed)
            {
                return;
            }
            if (c is Behaviour b && b.mAwoken)
            {
                CallOnDisable(b);
            }
            if (c is MonoBehaviour mb)
            {
                Scheduler.StopAll(mb);
                Scheduler.CancelInvoke(mb, null);
                if (mb.mAwoken)
                {
                    Messages.Send(mb, "OnDestroy");
                }
            }
            c.OnEngineDestroy();
            c.mDestroyed = gone;
            sAwakeSequence.Remove(c);
        }

        // Application quit: OnApplicationQuit to every script, then everything is torn down.
        public static void Quit()
        {
            foreach (GameObject go in LiveObjects().ToArray())
            {
                foreach (Component c in go.mComponents.ToArray())
                {
                    if (c is MonoBehaviour mb && mb.mAwoken && !mb.mDestroyed)
                    {
                        Messages.Send(mb, "OnApplicationQuit");
                    }
                }
            }
            PlayerPrefs.Save();
            Application.isPlaying = false;
            foreach (GameObject go in LiveObjects().ToArray())
            {
                if (go.mTransform.mParent == null)
                {
                    DestroyNow(go);
                }
            }
            ProcessDestroyQueue();
        }

        // Puts the player back to its first frame (for tests that boot several levels in one process); assets stay loaded.
        public static void Reset()
        {
            // The last run ends as play mode does (OnApplicationQuit, OnDisable, OnDestroy): scripts that keep static registries let go.
            Quit();
            foreach (GameObject go in sObjects.ToArray())
            {
                if (!go.IsAsset)
                {
                    go.mDestroyed = true;
                    foreach (Component c in go.mComponents)
                    {
                        c.mDestroyed = true;
                    }
                }
            }
            sObjects.RemoveAll(go => go.mDestroyed);
            sPendingStart.Clear();
            sUpdatable.Clear();
            sLateUpdatable.Clear();
            sGuiBehaviours.Clear();
            sEngineUpdatable.Clear();
            lock (sDestroyQueue)
            {
                sDestroyQueue.Clear();
            }
            sDeferredAwake.Clear();
            sAwakeSequence.Clear();
            sLoadingDepth = 0;
            Scheduler.Clear();
            Devices.Reset();
            Time.ResetClock();
            SceneManager.ResetScenes();
            Application.isPlaying = true;
            QuitRequested = false;
        }
    }
}
