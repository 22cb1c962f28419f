// Stand-in for Unity Netcode for GameObjects (Unity.Netcode): NetworkSceneManager, loading through UnityEngine's SceneManager.
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Unity.Netcode
{
    public enum SceneEventProgressStatus
    {
        Started,
        ServerOnlyAction
    }

    /// <summary>
    /// Created by StartHost/StartClient. LoadScene (server only) loads through SceneManager.LoadScene; NetworkManager
    /// spawns the in-scene NetworkObjects when SceneManager.sceneLoaded is raised. OnSynchronizeComplete is raised, as in
    /// Netcode, when a remote client has synchronized: a one-process host has none, so it is never raised here.
    /// </summary>
    public class NetworkSceneManager
    {
        public delegate void OnSynchronizeCompleteDelegateHandler(ulong clientId);

        private readonly NetworkManager _networkManager;

        internal NetworkSceneManager(NetworkManager networkManager)
        {
            _networkManager = networkManager;
            ClientSynchronizationMode = LoadSceneMode.Single;
        }

        public event OnSynchronizeCompleteDelegateHandler OnSynchronizeComplete;

        public bool ActiveSceneSynchronizationEnabled { get; set; }

        public LoadSceneMode ClientSynchronizationMode { get; private set; }

        public void SetClientSynchronizationMode(LoadSceneMode mode)
        {
            ClientSynchronizationMode = mode;
        }

        public SceneEventProgressStatus LoadScene(string sceneName, LoadSceneMode loadSceneMode)
        {
            if (!_networkManager.IsServer)
            {
                Debug.LogWarning("[Netcode] Only the server can start a scene event");
                return SceneEventProgressStatus.ServerOnlyAction;
            }
            if (loadSceneMode == LoadSceneMode.Single)
            {
                _networkManager.PrepareSingleSceneLoad();
            }
            UnityEngine.SceneManagement.SceneManager.LoadScene(sceneName, loadSceneMode);
            return SceneEventProgressStatus.Started;
        }
    }
}
