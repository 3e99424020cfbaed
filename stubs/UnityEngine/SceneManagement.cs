// Stand-in for Unity's engine (UnityEngine.SceneManagement); not the real thing.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single = 0,
        Additive = 1,
    }

    /// <summary>A handle to a scene; default(Scene) is not valid.</summary>
    public struct Scene : IEquatable<Scene>
    {
        private readonly SceneData m_Data;

        internal Scene(SceneData data)
        {
            m_Data = data;
        }

        internal SceneData data => m_Data;

        public string name => m_Data?.name;

        public bool isLoaded => m_Data != null && m_Data.isLoaded;

        public int handle => m_Data?.handle ?? 0;

        public GameObject[] GetRootGameObjects()
        {
            if (!isLoaded) throw new ArgumentException("The scene is not loaded.");
            return m_Data.roots.Where(x => !x.m_Destroyed).ToArray();
        }

        public static bool operator ==(Scene a, Scene b)
        {
            return a.m_Data == b.m_Data;
        }

        public static bool operator !=(Scene a, Scene b)
        {
            return a.m_Data != b.m_Data;
        }

        public bool Equals(Scene other)
        {
            return this == other;
        }

        public override bool Equals(object obj)
        {
            return obj is Scene s && this == s;
        }

        public override int GetHashCode()
        {
            return handle;
        }
    }

    /// <summary>
    /// Scenes the host registers (index, name and a build action that creates the scene's root objects)
    /// and loads. Objects created by the build action belong to the scene being loaded; their Awake and
    /// OnEnable run when the whole scene is built.
    /// </summary>
    public static class SceneManager
    {
        private sealed class SceneInfo
        {
            internal int buildIndex;
            internal string name;
            internal Action build;
        }

        private static readonly List<SceneInfo> s_Registered = new List<SceneInfo>();

        /// <summary>Host: registers a scene of the build settings. Scene 0 is the main one.</summary>
        public static void RegisterScene(int buildIndex, string name, Action build)
        {
            s_Registered.RemoveAll(x => x.buildIndex == buildIndex || x.name == name);
            s_Registered.Add(new SceneInfo { buildIndex = buildIndex, name = name, build = build });
        }

        /// <summary>Host: opens a registered scene as the only (and active) scene at once, as the editor does for a debug start.</summary>
        public static Scene OpenScene(string name)
        {
            var info = Find(name);
            if (info == null) throw new ArgumentException($"Scene '{name}' is not registered.");
            Engine.InstallContext(false);
            return new Scene(Engine.LoadScene(info.name, info.build, LoadSceneMode.Single));
        }

        internal static void Clear()
        {
            s_Registered.Clear();
        }

        private static SceneInfo Find(string name)
        {
            return s_Registered.FirstOrDefault(x => x.name == name)
                ?? s_Registered.FirstOrDefault(x => string.Equals(x.name, name, StringComparison.OrdinalIgnoreCase));
        }

        public static int sceneCount => Engine.scenes.Count;

        public static Scene GetActiveScene()
        {
            return new Scene(Engine.activeScene);
        }

        public static Scene GetSceneAt(int index)
        {
            if (index < 0 || index >= Engine.scenes.Count) throw new ArgumentException("Invalid scene index");
            return new Scene(Engine.scenes[index]);
        }

        public static Scene GetSceneByName(string name)
        {
            return new Scene(Engine.scenes.FirstOrDefault(x => x.name == name));
        }

        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            return LoadAsync(Find(sceneName), $"'{sceneName}'", mode);
        }

        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex, LoadSceneMode mode)
        {
            return LoadAsync(s_Registered.FirstOrDefault(x => x.buildIndex == sceneBuildIndex), $"with build index {sceneBuildIndex}", mode);
        }

        // The scene is built at the start of the next frame; the operation completes then.
        private static AsyncOperation LoadAsync(SceneInfo info, string description, LoadSceneMode mode)
        {
            if (info == null)
            {
                Debug.LogError($"Scene {description} couldn't be loaded because it has not been added to the build settings.");
                return null;
            }
            return AsyncOperation.CompleteNextFrame(new AsyncOperation(), () => Engine.LoadScene(info.name, info.build, mode));
        }

        /// <summary>Unloads the scene at once, destroying its objects. The last loaded scene can't be unloaded.</summary>
        public static bool UnloadScene(string sceneName)
        {
            return Engine.UnloadScene(GetSceneByName(sceneName).data, false);
        }
    }
}
