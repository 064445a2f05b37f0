// Stands in for the Unity engine (UnityEngine.SceneManagement.SceneManager, SceneUtility): scenes by name and
// build index. Nothing is read from disk: loading a scene gives an empty scene of that name (the start
// program fills it from sceneLoaded if it wants). Loads finish over the following frames, run by EngineLoop.
// The start program gives the build list with SetBuildScenes (index 0 first); the first scene is "Boot", or
// the build list's first name.
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        const string DefaultInitialScene = "Boot";

        sealed class Operation
        {
            public AsyncOperation op;
            public bool load;
            public string name;
            public LoadSceneMode mode;
            public SceneData target;
            public int frames;
        }

        static int s_NextHandle;
        static readonly Dictionary<int, SceneData> s_All = new Dictionary<int, SceneData>();
        static readonly List<SceneData> s_Loaded = new List<SceneData>();
        static readonly List<string> s_BuildNames = new List<string>();
        static readonly List<string> s_BuildPaths = new List<string>();
        static readonly List<Operation> s_Operations = new List<Operation>();
        static SceneData s_Active;
        static SceneData s_DontDestroyOnLoad;
        static SceneData s_PrefabAssets;
        static bool s_InitialIsDefault;

        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;
        public static event UnityAction<Scene> sceneUnloaded;
        public static event UnityAction<Scene, Scene> activeSceneChanged;

        /// <summary>Start program only: the scenes of the build, build index 0 first. Each entry is a scene name
        /// or a path ("Assets/Levels/Town.unity"). An initial scene still called "Boot" takes the first name.</summary>
        public static void SetBuildScenes(params string[] names)
        {
            s_BuildNames.Clear();
            s_BuildPaths.Clear();
            foreach (string entry in names ?? new string[0])
            {
                string name;
                string path;
                SplitEntry(entry, out name, out path);
                s_BuildNames.Add(name);
                s_BuildPaths.Add(path);
            }
            if (s_Active != null && s_InitialIsDefault && s_BuildNames.Count > 0)
            {
                s_Active.name = s_BuildNames[0];
                s_Active.path = s_BuildPaths[0];
                s_InitialIsDefault = false;
            }
            foreach (SceneData d in s_Loaded)
            {
                d.buildIndex = BuildIndexOf(d.name);
            }
        }

        static void SplitEntry(string entry, out string name, out string path)
        {
            entry = entry ?? "";
            if (entry.IndexOf('/') >= 0 || entry.EndsWith(".unity", StringComparison.Ordinal))
            {
                path = entry.EndsWith(".unity", StringComparison.Ordinal) ? entry : entry + ".unity";
                int slash = path.LastIndexOf('/');
                name = path.Substring(slash + 1, path.Length - slash - 1 - ".unity".Length);
            }
            else
            {
                name = entry;
                path = "Assets/Scenes/" + entry + ".unity";
            }
        }

        static int BuildIndexOf(string nameOrPath)
        {
            for (int i = 0; i < s_BuildNames.Count; i++)
            {
                if (s_BuildNames[i] == nameOrPath || s_BuildPaths[i] == nameOrPath)
                {
                    return i;
                }
            }
            return -1;
        }

        // ---- Internal bookkeeping ----

        static SceneData NewScene(string nameOrPath)
        {
            int index = BuildIndexOf(nameOrPath);
            string name;
            string path;
            if (index >= 0)
            {
                name = s_BuildNames[index];
                path = s_BuildPaths[index];
            }
            else
            {
                SplitEntry(nameOrPath, out name, out path);
            }
            SceneData d = new SceneData(++s_NextHandle, name, path, index);
            s_All[d.handle] = d;
            return d;
        }

        internal static SceneData DataOf(int handle)
        {
            SceneData d;
            return s_All.TryGetValue(handle, out d) ? d : null;
        }

        /// <summary>The active scene, made on first use (the build list's first scene, else "Boot").</summary>
        internal static SceneData ActiveSceneData()
        {
            if (s_Active == null)
            {
                EngineLoop.RunRuntimeInitializers();
                s_InitialIsDefault = s_BuildNames.Count == 0;
                s_Active = NewScene(s_BuildNames.Count > 0 ? s_BuildNames[0] : DefaultInitialScene);
                s_Loaded.Add(s_Active);
                Time.LevelLoaded();
            }
            return s_Active;
        }

        internal static SceneData DontDestroyOnLoadScene()
        {
            if (s_DontDestroyOnLoad == null)
            {
                s_DontDestroyOnLoad = new SceneData(++s_NextHandle, "DontDestroyOnLoad", "", -1);
                s_All[s_DontDestroyOnLoad.handle] = s_DontDestroyOnLoad;
            }
            return s_DontDestroyOnLoad;
        }

        /// <summary>Where prefab assets live: no loaded scene, so they get no messages and searches don't see them.
        /// Not in the handle table, so their GameObject.scene is not valid, as for a prefab asset in Unity.</summary>
        internal static SceneData PrefabAssetScene()
        {
            if (s_PrefabAssets == null)
            {
                s_PrefabAssets = new SceneData(++s_NextHandle, "", "", -1);
                s_PrefabAssets.isLoaded = false;
                s_PrefabAssets.isPrefabAssets = true;
            }
            return s_PrefabAssets;
        }

        /// <summary>Every loaded scene, the DontDestroyOnLoad one last.</summary>
        internal static List<SceneData> LoadedWithDontDestroy()
        {
            ActiveSceneData();
            List<SceneData> list = new List<SceneData>(s_Loaded);
            if (s_DontDestroyOnLoad != null)
            {
                list.Add(s_DontDestroyOnLoad);
            }
            return list;
        }

        internal static void AddRoot(GameObject go, SceneData scene)
        {
            go.m_Transform.SetSceneInSubtree(scene);
            scene.roots.Add(go);
        }

        internal static void RemoveRoot(GameObject go)
        {
            if (go.m_Scene != null)
            {
                go.m_Scene.roots.Remove(go);
            }
        }

        internal static int RootIndex(GameObject go)
        {
            return go.m_Scene != null ? go.m_Scene.roots.IndexOf(go) : 0;
        }

        internal static void MoveRootToScene(GameObject go, SceneData scene)
        {
            if (go.m_Scene == scene)
            {
                return;
            }
            RemoveRoot(go);
            AddRoot(go, scene);
        }

        // ---- Queries ----

        public static int sceneCount
        {
            get { ActiveSceneData(); return s_Loaded.Count; }
        }

        public static int sceneCountInBuildSettings
        {
            get { return s_BuildNames.Count; }
        }

        public static Scene GetActiveScene()
        {
            return new Scene(ActiveSceneData().handle);
        }

        public static bool SetActiveScene(Scene scene)
        {
            SceneData d = scene.Data;
            if (d == null || !d.isLoaded || d == s_DontDestroyOnLoad)
            {
                Debug.LogError("SceneManager.SetActiveScene failed; the scene is not loaded and therefore cannot be set active.");
                return false;
            }
            SceneData old = ActiveSceneData();
            if (old != d)
            {
                s_Active = d;
                RaiseActiveSceneChanged(old, d);
            }
            return true;
        }

        public static Scene GetSceneAt(int index)
        {
            ActiveSceneData();
            if (index < 0 || index >= s_Loaded.Count)
            {
                throw new ArgumentException("Index out of range");
            }
            return new Scene(s_Loaded[index].handle);
        }

        public static Scene GetSceneByName(string name)
        {
            ActiveSceneData();
            foreach (SceneData d in s_Loaded)
            {
                if (d.name == name || d.path == name)
                {
                    return new Scene(d.handle);
                }
            }
            return default(Scene);
        }

        public static Scene GetSceneByPath(string scenePath)
        {
            ActiveSceneData();
            foreach (SceneData d in s_Loaded)
            {
                if (d.path == scenePath)
                {
                    return new Scene(d.handle);
                }
            }
            return default(Scene);
        }

        public static void MoveGameObjectToScene(GameObject go, Scene scene)
        {
            SceneData d = scene.Data;
            if (go == null || d == null || !d.isLoaded)
            {
                Debug.LogError("MoveGameObjectToScene: the GameObject or the scene is not valid.");
                return;
            }
            if (go.transform.parent != null)
            {
                Debug.LogError("MoveGameObjectToScene: gameObject is not a root in a scene.");
                return;
            }
            MoveRootToScene(go, d);
        }

        // ---- Loading and unloading ----

        public static void LoadScene(string sceneName)
        {
            Operation o = QueueLoad(sceneName, LoadSceneMode.Single);
            // LoadScene finishes at the start of the next frame, as in Unity.
            o.frames = 1;
        }

        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            return QueueLoad(sceneName, mode).op;
        }

        /// <summary>
        /// Any name loads here, giving an empty scene even when the name is not in the build list.
        /// Unity instead logs an error for such a name, loads nothing, and LoadSceneAsync returns
        /// null.
        /// </summary>
        static Operation QueueLoad(string sceneName, LoadSceneMode mode)
        {
            Operation o = new Operation();
            o.op = new AsyncOperation(true);
            o.load = true;
            o.name = sceneName;
            o.mode = mode;
            s_Operations.Add(o);
            return o;
        }

        public static AsyncOperation UnloadSceneAsync(string sceneName)
        {
            SceneData d = null;
            foreach (SceneData s in s_Loaded)
            {
                if (s.name == sceneName || s.path == sceneName)
                {
                    d = s;
                    break;
                }
            }
            if (d == null)
            {
                Debug.LogError("Scene to unload is invalid: " + sceneName);
                return null;
            }
            if (s_Loaded.Count <= 1)
            {
                Debug.LogWarning("Unloading the last loaded scene " + d.name + " is not supported.");
                return null;
            }
            Operation o = new Operation();
            o.op = new AsyncOperation(true);
            o.target = d;
            s_Operations.Add(o);
            return o.op;
        }

        /// <summary>Start of each frame: moves queued loads and unloads on, in order; a load held at 0.9
        /// (allowSceneActivation false) holds back the ones behind it, as in Unity.</summary>
        internal static void ProcessOperations()
        {
            while (s_Operations.Count > 0)
            {
                Operation o = s_Operations[0];
                if (o.load)
                {
                    o.frames++;
                    if (o.frames < 2)
                    {
                        o.op.m_Progress = 0.9f;
                        return;
                    }
                    o.op.m_Progress = 0.9f;
                    if (!o.op.allowSceneActivation)
                    {
                        return;
                    }
                    s_Operations.RemoveAt(0);
                    FinishLoad(o);
                }
                else
                {
                    s_Operations.RemoveAt(0);
                    if (o.target.isLoaded && s_Loaded.Count > 1)
                    {
                        Unload(o.target);
                    }
                    o.op.Complete();
                }
            }
        }

        static void FinishLoad(Operation o)
        {
            SceneData d = NewScene(o.name);
            SceneData oldActive = ActiveSceneData();
            s_Loaded.Add(d);
            if (o.mode == LoadSceneMode.Single)
            {
                s_Active = d;
                foreach (SceneData other in s_Loaded.ToArray())
                {
                    if (other != d)
                    {
                        Unload(other);
                    }
                }
                Time.LevelLoaded();
                RaiseActiveSceneChanged(oldActive, d);
            }
            o.op.Complete();
            Raise(sceneLoaded, new Scene(d.handle), o.mode);
        }

        static void Unload(SceneData d)
        {
            foreach (GameObject root in d.roots.ToArray())
            {
                Destruction.DestroyNow(root);
            }
            d.roots.Clear();
            d.isLoaded = false;
            s_Loaded.Remove(d);
            if (s_Active == d)
            {
                s_Active = s_Loaded.Count > 0 ? s_Loaded[0] : null;
                if (s_Active != null)
                {
                    RaiseActiveSceneChanged(d, s_Active);
                }
            }
            Raise(sceneUnloaded, new Scene(d.handle));
        }

        static void RaiseActiveSceneChanged(SceneData from, SceneData to)
        {
            Raise(activeSceneChanged, new Scene(from.handle), new Scene(to.handle));
        }

        /// <summary>Calls each subscriber in turn; one that throws is logged and the others still run.</summary>
        static void Raise(Delegate handlers, params object[] args)
        {
            if (handlers == null)
            {
                return;
            }
            foreach (Delegate d in handlers.GetInvocationList())
            {
                try
                {
                    d.DynamicInvoke(args);
                }
                catch (System.Reflection.TargetInvocationException e)
                {
                    Debug.LogException(e.InnerException ?? e);
                }
            }
        }

        /// <summary>EngineLoop.Reset: every scene's objects destroyed, no scene loaded, no build list.</summary>
        internal static void Reset()
        {
            List<SceneData> all = LoadedWithDontDestroy();
            if (s_PrefabAssets != null)
            {
                all.Add(s_PrefabAssets);
            }
            foreach (SceneData d in all)
            {
                foreach (GameObject root in d.roots.ToArray())
                {
                    Destruction.DestroyNow(root);
                }
            }
            s_All.Clear();
            s_Loaded.Clear();
            s_Operations.Clear();
            s_BuildNames.Clear();
            s_BuildPaths.Clear();
            s_Active = null;
            s_DontDestroyOnLoad = null;
            s_PrefabAssets = null;
            s_InitialIsDefault = false;
        }

        internal static string BuildPath(int buildIndex)
        {
            return buildIndex >= 0 && buildIndex < s_BuildPaths.Count ? s_BuildPaths[buildIndex] : "";
        }
    }

    public static class SceneUtility
    {
        public static string GetScenePathByBuildIndex(int buildIndex)
        {
            return SceneManager.BuildPath(buildIndex);
        }
    }
}
