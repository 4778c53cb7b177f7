// Stand-in for UnityEngine.SceneManagement (Unity engine): scenes are not written here, so loading a
// scene by name makes an empty scene of that name, filled by the code the host registered for it, if
// any; a single load destroys everything that is not under DontDestroyOnLoad. Async loads and unloads
// happen at the end of the next frame.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single = 0,
        Additive = 1
    }

    public struct Scene : IEquatable<Scene>
    {
        internal int m_Handle;

        internal SceneManager.SceneData Data => SceneManager.Get(m_Handle);

        public string name => Data?.Name;

        /// <summary>
        /// The path is built from the name alone as Assets/Scenes/&lt;name&gt;.unity, while Unity
        /// returns the path of the scene asset that was actually loaded.
        /// </summary>
        public string path => Data == null ? null : "Assets/Scenes/" + Data.Name + ".unity";

        public bool isLoaded => Data != null && Data.Loaded;

        public int rootCount => GetRootGameObjects().Length;

        public bool IsValid() => Data != null;

        public GameObject[] GetRootGameObjects() => Data == null ? new GameObject[0] : Data.Roots.Where(r => r != null).ToArray();

        public bool Equals(Scene other) => m_Handle == other.m_Handle;

        public override bool Equals(object obj) => obj is Scene other && Equals(other);

        public override int GetHashCode() => m_Handle;

        public static bool operator ==(Scene a, Scene b) => a.m_Handle == b.m_Handle;

        public static bool operator !=(Scene a, Scene b) => a.m_Handle != b.m_Handle;
    }

    public static class SceneManager
    {
        internal class SceneData
        {
            public int Handle;
            public string Name;
            public bool Loaded;
            public readonly List<GameObject> Roots = new List<GameObject>();
        }

        static readonly Dictionary<int, SceneData> s_Scenes = new Dictionary<int, SceneData>();
        static readonly Dictionary<string, Action> s_Builders = new Dictionary<string, Action>();
        static int s_NextHandle = 1;
        static Scene s_Active;
        static Scene s_DontDestroy;

        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;

        public static event UnityAction<Scene> sceneUnloaded;

        public static event UnityAction<Scene, Scene> activeSceneChanged;

        static SceneManager()
        {
            ResetScenes();
        }

        internal static SceneData Get(int handle) => s_Scenes.TryGetValue(handle, out SceneData data) ? data : null;

        internal static Scene DontDestroyOnLoadScene => s_DontDestroy;

        internal static IEnumerable<GameObject> AllRoots() => s_Scenes.Values.Where(s => s.Loaded).SelectMany(s => s.Roots).ToList();

        internal static void AddRoot(GameObject go)
        {
            SceneData data = Get(go.m_Scene.m_Handle) ?? Get(s_Active.m_Handle);
            if (data != null && !data.Roots.Contains(go))
            {
                go.m_Scene = new Scene { m_Handle = data.Handle };
                data.Roots.Add(go);
            }
        }

        internal static void RemoveRoot(GameObject go)
        {
            Get(go.m_Scene.m_Handle)?.Roots.Remove(go);
        }

        static Scene Create(string name)
        {
            var data = new SceneData { Handle = s_NextHandle++, Name = name, Loaded = true };
            s_Scenes[data.Handle] = data;
            return new Scene { m_Handle = data.Handle };
        }

        internal static void ResetScenes()
        {
            s_Scenes.Clear();
            s_DontDestroy = Create("DontDestroyOnLoad");
            s_Active = Create("Main");
        }

        // Host part: the code that builds a named scene (scenes themselves are not written here).
        public static void RegisterScene(string sceneName, Action build)
        {
            s_Builders[sceneName] = build;
        }

        public static int sceneCount => s_Scenes.Values.Count(s => s.Loaded && s.Handle != s_DontDestroy.m_Handle);

        public static Scene GetActiveScene() => s_Active;

        public static bool SetActiveScene(Scene scene)
        {
            if (!scene.isLoaded)
            {
                return false;
            }
            Scene previous = s_Active;
            s_Active = scene;
            activeSceneChanged?.Invoke(previous, scene);
            return true;
        }

        public static Scene GetSceneAt(int index) => new Scene { m_Handle = s_Scenes.Values.Where(s => s.Loaded && s.Handle != s_DontDestroy.m_Handle).ElementAt(index).Handle };

        public static Scene GetSceneByName(string name)
        {
            SceneData data = s_Scenes.Values.FirstOrDefault(s => s.Loaded && s.Name == name);
            return new Scene { m_Handle = data?.Handle ?? 0 };
        }

        public static Scene GetSceneByPath(string scenePath)
        {
            SceneData data = s_Scenes.Values.FirstOrDefault(s => s.Loaded && new Scene { m_Handle = s.Handle }.path == scenePath);
            return new Scene { m_Handle = data?.Handle ?? 0 };
        }

        public static void MoveGameObjectToScene(GameObject go, Scene scene) => go.MoveToScene(scene);

        public static void LoadScene(string sceneName) => LoadScene(sceneName, LoadSceneMode.Single);

        // A scene is loaded over the next frame; a path names the scene by its file name.
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode = LoadSceneMode.Single) => AsyncOperation.Schedule(() => LoadScene(sceneName, mode));

        /// <summary>
        /// Unity refuses to unload the last loaded scene, but this stub unloads it anyway. After
        /// that no scene is loaded, and the active scene still names the unloaded one.
        /// </summary>
        public static AsyncOperation UnloadSceneAsync(Scene scene) => AsyncOperation.Schedule(() => UnloadNow(scene));

        /// <summary>
        /// In Unity, LoadScene completes in the next frame, and it fails with an error for a scene
        /// that is not in the build. Here the load finishes before the call returns, and any name
        /// loads.
        /// </summary>
        public static void LoadScene(string sceneName, LoadSceneMode mode)
        {
            if (sceneName != null && (sceneName.Contains("/") || sceneName.EndsWith(".unity")))
            {
                sceneName = System.IO.Path.GetFileNameWithoutExtension(sceneName);
            }
            if (mode == LoadSceneMode.Single)
            {
                foreach (SceneData old in s_Scenes.Values.Where(s => s.Loaded && s.Handle != s_DontDestroy.m_Handle).ToList())
                {
                    Unload(old);
                }
            }
            Scene scene = Create(sceneName);
            Scene previous = s_Active;
            if (mode == LoadSceneMode.Single)
            {
                s_Active = scene;
            }
            // The scene's objects are created in it, as they are when Unity loads it.
            Scene creating = s_Active;
            s_Active = scene;
            if (s_Builders.TryGetValue(sceneName, out Action build))
            {
                build();
            }
            s_Active = creating;
            if (mode == LoadSceneMode.Single)
            {
                Time.LevelLoaded();
                activeSceneChanged?.Invoke(previous, scene);
            }
            sceneLoaded?.Invoke(scene, mode);
        }

        static void Unload(SceneData data)
        {
            foreach (GameObject root in data.Roots.ToList())
            {
                root.DestroyNow();
            }
            data.Loaded = false;
            sceneUnloaded?.Invoke(new Scene { m_Handle = data.Handle });
        }

        internal static void UnloadNow(Scene scene)
        {
            SceneData data = scene.Data;
            if (data != null && data.Loaded)
            {
                Unload(data);
            }
        }
    }
}
