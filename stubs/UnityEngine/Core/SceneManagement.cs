// Stand-in for UnityEngine.SceneManagement: scenes are built by the host's registered scene builders.
using System;
using System.Collections.Generic;
using UnityEngine.Headless;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single,
        Additive
    }

    public struct Scene
    {
        internal int mHandle;
        internal string mName;

        public int handle
        {
            get { return mHandle; }
        }

        public string name
        {
            get { return mName; }
        }

        public string path
        {
            // In this stub the path is always built under Assets/Scenes from the name, while Unity
            // gives the scene file's real project path.
            get { return mName == null ? null : "Assets/Scenes/" + mName + ".unity"; }
        }

        public bool IsValid()
        {
            return mHandle != 0;
        }

        public bool isLoaded
        {
            get { return SceneManager.IsLoaded(this); }
        }

        public int buildIndex
        {
            // This stub always gives -1, which Unity gives only for a scene that is not in the
            // build settings.
            get { return -1; }
        }

        public static bool operator ==(Scene a, Scene b)
        {
            return a.mHandle == b.mHandle;
        }

        public static bool operator !=(Scene a, Scene b)
        {
            return a.mHandle != b.mHandle;
        }

        public override bool Equals(object other)
        {
            return other is Scene s && s.mHandle == mHandle;
        }

        public override int GetHashCode()
        {
            return mHandle;
        }
    }

    public static class SceneManager
    {
        private static int sNextHandle = 1;
        private static readonly List<Scene> sLoaded = new List<Scene>();
        private static readonly List<(string name, LoadSceneMode mode, AsyncOperation op)> sPending = new List<(string, LoadSceneMode, AsyncOperation)>();
        private static Scene sActive;
        private static Scene sDontDestroy;

        public static event Action<Scene, LoadSceneMode> sceneLoaded;

        public static event Action<Scene> sceneUnloaded;

        public static int sceneCount
        {
            get { return sLoaded.Count; }
        }

        internal static Scene DontDestroyOnLoadScene
        {
            get
            {
                if (!sDontDestroy.IsValid())
                {
                    sDontDestroy = new Scene { mHandle = sNextHandle++, mName = "DontDestroyOnLoad" };
                }
                return sDontDestroy;
            }
        }

        internal static bool IsLoaded(Scene s)
        {
            return sLoaded.Contains(s) || (s.IsValid() && s == sDontDestroy);
        }

        public static Scene GetActiveScene()
        {
            if (!sActive.IsValid())
            {
                sActive = CreateScene("Untitled");
            }
            return sActive;
        }

        public static bool SetActiveScene(Scene scene)
        {
            // This stub does no check, so any scene becomes active, even an invalid or unloaded
            // one, and true comes back; Unity returns false for a scene that is not loaded.
            sActive = scene;
            return true;
        }

        public static Scene CreateScene(string sceneName)
        {
            Scene s = new Scene { mHandle = sNextHandle++, mName = sceneName };
            sLoaded.Add(s);
            return s;
        }

        public static Scene GetSceneByName(string name)
        {
            foreach (Scene s in sLoaded)
            {
                if (s.name == name || s.path == name)
                {
                    return s;
                }
            }
            return default(Scene);
        }

        public static void LoadScene(string sceneName)
        {
            LoadScene(sceneName, LoadSceneMode.Single);
        }

        public static void LoadScene(string sceneName, LoadSceneMode mode)
        {
            sPending.Add((sceneName, mode, new AsyncOperation { mDoneFrame = Time.frameCount + 1 }));
        }

        public static AsyncOperation LoadSceneAsync(string sceneName)
        {
            return LoadSceneAsync(sceneName, LoadSceneMode.Single);
        }

        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            AsyncOperation op = new AsyncOperation { mDoneFrame = Time.frameCount + 1 };
            sPending.Add((sceneName, mode, op));
            return op;
        }

        public static AsyncOperation UnloadSceneAsync(string sceneNameOrPath)
        {
            return UnloadSceneAsync(GetSceneByName(sceneNameOrPath));
        }

        public static AsyncOperation UnloadSceneAsync(Scene scene)
        {
            // Here the scene is removed and sceneUnloaded fires at once, unlike Unity's
            // asynchronous unload.
            if (scene.IsValid() && sLoaded.Remove(scene))
            {
                Player.UnloadScene(scene);
                sceneUnloaded?.Invoke(scene);
            }
            return new AsyncOperation { mDoneFrame = Time.frameCount + 1 };
        }

        // End of frame: scene loads asked for during the frame happen, as Unity's asynchronous loads finish.
        internal static void ProcessPending()
        {
            while (sPending.Count > 0)
            {
                (string name, LoadSceneMode mode, AsyncOperation op) = sPending[0];
                sPending.RemoveAt(0);
                if (mode == LoadSceneMode.Single)
                {
                    foreach (Scene old in sLoaded.ToArray())
                    {
                        sLoaded.Remove(old);
                        Player.UnloadScene(old);
                        sceneUnloaded?.Invoke(old);
                    }
                }
                // allowSceneActivation is never read here, so the scene always activates, while in
                // Unity false holds the load back.
                Scene loaded = Player.LoadScene(name);
                op.Complete();
                sceneLoaded?.Invoke(loaded, mode);
            }
        }

        internal static void ResetScenes()
        {
            sLoaded.Clear();
            sPending.Clear();
            sActive = default(Scene);
            sDontDestroy = default(Scene);
        }
    }
}
