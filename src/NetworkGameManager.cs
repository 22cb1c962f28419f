/*
 * Bootstraps the scene's players. Start waits for saved game data and sets up an offline session
 * through NetworkGameState when no NetworkManager exists. It then flags Initialized and hooks
 * scene-synchronization completion to remove unspawned network objects. After that, Update on the
 * host spawns a Player for every connected client without one, while offline or outside a session
 * a single local Player is created instead.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Framework;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.SceneManagement;
using Object = UnityEngine.Object;

public class NetworkGameManager : NetworkSingletonBehaviour<NetworkGameManager>
{
    [SerializeField] private GameObject _playerPrefab;
    [SerializeField] private Transform _spawnPoint;

    public bool Initialized
    {
        get;
        private set;
    }

    private NetworkManager _network;

    /// <summary>
    /// Coroutine: each yield waits one frame, polling flags and task completion instead of
    /// awaiting.
    /// </summary>
    private IEnumerator Start()
    {
        while (!GameSaveDataController.IsInitialised)
        {
            yield return null;
        }
        
        // The code below reads NetworkManager.Singleton unconditionally, so the offline session
        // start must leave one in place.
        if (NetworkManager.Singleton == null)
        {
            NetworkGameState.SetNetworkMode(NetworkMode.Offline);
            var setupTask = NetworkGameState.SessionManager.Initialize();
            while (!setupTask.IsCompleted)
            {
                yield return null;
            }
            var startTask = NetworkGameState.SessionManager.StartOfflineSession();
            while (!startTask.IsCompleted)
            {
                yield return null;
            }
        }
        
        Initialized = true;
        
        _network = NetworkManager.Singleton;
        // SceneManager is only created when Netcode starts, so before that the handler is attached
        // once the client starts; the client id passed in is ignored.
        if (_network.SceneManager != null)
        {
            _network.SceneManager.OnSynchronizeComplete += (clientID) =>
            {
                OnLocalPlayerSynchronized();
            };
        }
        else
        {
            _network.OnClientStarted += () =>
            {
                _network.SceneManager.OnSynchronizeComplete += (clientID) =>
                {
                    OnLocalPlayerSynchronized();
                };
            };
        }

        // Spawns a non-networked local player only when quick join is off and no session is
        // active.
        if (EditorPreferences.AutoQuickJoin == AutoQuickJoinMode.Off && !NetworkGameState.SessionManager.IsInSession)
        {
            SpawnPlayer(null);
        }
    }

    /// <summary>
    /// A null client means offline: the Player is made local without a network spawn; otherwise it
    /// is spawned as that client's player object.
    /// </summary>
    void SpawnPlayer(NetworkClient client)
    {
        var newPlayer = Instantiate(_playerPrefab, _spawnPoint.transform.position, Quaternion.identity).GetComponent<Player>();
        if (client != null)
        {
            newPlayer.GetComponent<NetworkObject>().SpawnAsPlayerObject(client.ClientId);
        }
        else
        {
            newPlayer.SetAsLocalPlayer();
        }
    }


    public void OnPlayerSpawned(Player player, bool isLocal)
    {
    }
    
    public void OnLocalPlayerSynchronized()
    {
        // Includes inactive objects; IsSceneObject is a nullable flag, and only objects where it
        // is null are destroyed.
        NetworkObject[] networkObjectsInSceneByDefault = FindObjectsByType<NetworkObject>(FindObjectsInactive.Include,FindObjectsSortMode.None);
        for (int i = 0; i < networkObjectsInSceneByDefault.Length; i++)
        {
            if (networkObjectsInSceneByDefault[i] != null)
            {
                if (networkObjectsInSceneByDefault[i].IsSceneObject == null)
                {
                    Destroy(networkObjectsInSceneByDefault[i].gameObject);
                }
            }
        }
    }

    public void OnPlayerDespawned(Player player, bool isLocal)
    {
        int playerCount = Player.PlayerCount;
    }

    public void ShowNotification(string message, float duration, bool sendToEveryone)
    {
        if (sendToEveryone)
        {
            //send to everyone
            ShowNotificationRPC(message,duration);
        }
    }
    
    [Rpc(SendTo.Everyone)]
    void ShowNotificationRPC(string message, float duration)
    {
    }

    /// <summary>
    /// Host only: SpawnAsPlayerObject sets the client's PlayerObject, so each client gets a player
    /// once rather than every frame.
    /// </summary>
    void Update()
    {
        if (!Initialized) return;

        if (_network.IsListening && _network.IsHost)
        {
            for (int i = 0; i < _network.ConnectedClientsList.Count; i++)
            {
                if (_network.ConnectedClientsList[i].PlayerObject == null)
                {
                    SpawnPlayer(_network.ConnectedClientsList[i]);
                }
            }
        }
    }
}
