// Stand-in for the Unity engine (UnityEngine.SceneManagement): scenes, built by the start's scene builders when loaded.
using System;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        /// <summary>
        /// Only Single exists here; Unity also has Additive.
        /// </summary>
        Single
    }

    public struct Scene : IEquatable<Scene>
    {
        internal readonly SceneData m_Data;

        internal Scene(SceneData data)
        {
            m_Data = data;
        }

        public string name
        {
            get { return m_Data?.name; }
        }

        public int handle
        {
            get { return m_Data?.handle ?? 0; }
        }

        public GameObject[] GetRootGameObjects()
        {
            return m_Data is null ? new GameObject[0] : EngineCore.Roots(m_Data);
        }

        public bool Equals(Scene other)
        {
            return m_Data == other.m_Data;
        }

        public override bool Equals(object obj)
        {
            return obj is Scene other && Equals(other);
        }

        public override int GetHashCode()
        {
            return handle;
        }
    }

    public static class SceneManager
    {
        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;

        public static int sceneCount
        {
            get { return EngineCore.Scenes.Count; }
        }

        public static Scene GetActiveScene()
        {
            return new Scene(EngineCore.ActiveScene);
        }

        public static Scene GetSceneAt(int index)
        {
            if (index < 0 || index >= EngineCore.Scenes.Count)
            {
                throw new ArgumentException("Invalid scene index " + index);
            }
            return new Scene(EngineCore.Scenes[index]);
        }

        public static void LoadScene(string sceneName)
        {
            LoadScene(sceneName, LoadSceneMode.Single);
        }

        public static void LoadScene(string sceneName, LoadSceneMode mode)
        {
            EngineCore.RequestSceneLoad(sceneName, mode);
        }

        internal static void RaiseSceneLoaded(Scene scene, LoadSceneMode mode)
        {
            sceneLoaded?.Invoke(scene, mode);
        }
    }
}
