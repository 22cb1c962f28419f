// Stand-in for Unity Netcode for GameObjects (Unity.Netcode): NetworkManager for one process (host = server + client 0),
// NetworkClient, NetworkConfig, NetworkTransport, connection events, LogLevel, NetworkTime.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Unity.Netcode
{
    public enum LogLevel
    {
        Developer,
        Normal
    }

    public enum ConnectionEvent
    {
        ClientConnected,
        ClientDisconnected
    }

    public struct ConnectionEventData
    {
        public ConnectionEvent EventType;
        public ulong ClientId;
    }

    public class NetworkClient
    {
        public ulong ClientId;
        public NetworkObject PlayerObject;
    }

    public class NetworkConfig
    {
        public NetworkTransport NetworkTransport;
    }

    public abstract class NetworkTransport : MonoBehaviour
    {
    }

    public struct NetworkTime
    {
        public NetworkTime(uint tickRate, double timeSec)
        {
            TickRate = tickRate;
            Time = timeSec;
        }

        public uint TickRate { get; }
        public double Time { get; }
        public double TickWithPartial => Time * TickRate;
        public int Tick => (int)Math.Floor(TickWithPartial);

        public NetworkTime TimeTicksAgo(int ticks)
        {
            return new NetworkTime(TickRate, Time - ticks / (double)TickRate);
        }
    }

    /// <summary>
    /// One process only: StartHost makes this process server, client and host with client id 0; StartClient starts a
    /// client that never connects (there is no server in this process). No replication.
    /// </summary>
    public class NetworkManager : MonoBehaviour
    {
        public const ulong ServerClientId = 0;

        public static NetworkManager Singleton { get; private set; }

        public LogLevel LogLevel = LogLevel.Normal;

        private readonly NetworkConfig _networkConfig = new NetworkConfig();
        private readonly NetworkClient _localClient = new NetworkClient();
        private readonly Dictionary<ulong, NetworkClient> _connectedClients = new Dictionary<ulong, NetworkClient>();
        private readonly List<NetworkClient> _connectedClientsList = new List<NetworkClient>();
        private readonly List<ulong> _connectedClientsIds = new List<ulong>();
        private readonly Dictionary<ulong, NetworkObject> _spawnedObjects = new Dictionary<ulong, NetworkObject>();
        private ulong _nextNetworkObjectId = 1;
        private RpcTarget _rpcTarget;
        private bool _subscribedToSceneLoaded;

        public event Action OnServerStarted;
        public event Action OnClientStarted;
        public event Action<ulong> OnClientDisconnectCallback;
        public event Action<NetworkManager, ConnectionEventData> OnConnectionEvent;

        public bool IsServer { get; private set; }
        public bool IsClient { get; private set; }
        public bool IsHost { get; private set; }
        public bool IsListening { get; private set; }
        public bool ShutdownInProgress { get; private set; }

        /// <summary>Null until StartHost/StartClient, and again after Shutdown.</summary>
        public NetworkSceneManager SceneManager { get; private set; }

        public ulong LocalClientId => _localClient.ClientId;
        public NetworkClient LocalClient => _localClient;
        public IReadOnlyDictionary<ulong, NetworkClient> ConnectedClients => _connectedClients;
        public IReadOnlyList<NetworkClient> ConnectedClientsList => _connectedClientsList;
        public IReadOnlyList<ulong> ConnectedClientsIds => _connectedClientsIds;
        public ulong CurrentSessionOwner => ServerClientId;
        /// <summary>
        /// The tick rate is fixed at 30 and the time is this process's unscaled time, unlike
        /// Netcode, which takes the tick rate from NetworkConfig.TickRate and keeps the time in
        /// step with the server.
        /// </summary>
        public NetworkTime ServerTime => new NetworkTime(30, UnityEngine.Time.unscaledTime);
        public RpcTarget RpcTarget => _rpcTarget ??= new RpcTarget();

        internal IReadOnlyDictionary<ulong, NetworkObject> SpawnedObjects => _spawnedObjects;

        /// <summary>NetworkTransport = the transport component (UnityTransport) on the same GameObject.</summary>
        public NetworkConfig NetworkConfig
        {
            get
            {
                if (_networkConfig.NetworkTransport == null)
                {
                    _networkConfig.NetworkTransport = GetComponent<NetworkTransport>();
                }
                return _networkConfig;
            }
        }

        private void Awake()
        {
            SetSingleton();
        }

        private void OnEnable()
        {
            SetSingleton();
        }

        private void SetSingleton()
        {
            if (Singleton == null)
            {
                Singleton = this;
            }
            if (!_subscribedToSceneLoaded)
            {
                UnityEngine.SceneManagement.SceneManager.sceneLoaded += OnSceneLoaded;
                _subscribedToSceneLoaded = true;
            }
            if (transform.parent == null)
            {
                DontDestroyOnLoad(gameObject);
            }
        }

        private void OnDestroy()
        {
            if (IsListening)
            {
                Shutdown();
            }
            if (_subscribedToSceneLoaded)
            {
                UnityEngine.SceneManagement.SceneManager.sceneLoaded -= OnSceneLoaded;
                _subscribedToSceneLoaded = false;
            }
            if (ReferenceEquals(Singleton, this))
            {
                Singleton = null;
            }
        }

        /// <summary>Server, client and host at once, client id 0: spawns the in-scene NetworkObjects of the loaded
        /// scenes, then raises OnServerStarted, OnClientStarted and OnConnectionEvent(ClientConnected, 0).</summary>
        public bool StartHost()
        {
            if (IsListening)
            {
                Debug.LogWarning("[Netcode] StartHost ignored: this manager is already running");
                return false;
            }
            IsServer = true;
            IsClient = true;
            IsHost = true;
            IsListening = true;
            SceneManager = new NetworkSceneManager(this);
            _localClient.ClientId = ServerClientId;
            _localClient.PlayerObject = null;
            _connectedClients[_localClient.ClientId] = _localClient;
            _connectedClientsList.Add(_localClient);
            _connectedClientsIds.Add(_localClient.ClientId);

            List<NetworkObject> inScene = new List<NetworkObject>();
            for (int i = 0; i < UnityEngine.SceneManagement.SceneManager.sceneCount; i++)
            {
                CollectInSceneObjects(UnityEngine.SceneManagement.SceneManager.GetSceneAt(i), inScene);
            }
            SpawnInSceneObjects(inScene);

            OnServerStarted?.Invoke();
            OnClientStarted?.Invoke();
            OnConnectionEvent?.Invoke(this, new ConnectionEventData { EventType = ConnectionEvent.ClientConnected, ClientId = _localClient.ClientId });
            return true;
        }

        /// <summary>
        /// One process has no server to reach: the client starts (IsClient, IsListening, SceneManager, OnClientStarted)
        /// and returns true, but never connects: no ConnectedClients, no connection or disconnect events.
        /// </summary>
        public bool StartClient()
        {
            if (IsListening)
            {
                Debug.LogWarning("[Netcode] StartClient ignored: this manager is already running");
                return false;
            }
            IsClient = true;
            IsListening = true;
            SceneManager = new NetworkSceneManager(this);
            _localClient.ClientId = ServerClientId;
            _localClient.PlayerObject = null;
            if (LogLevel <= LogLevel.Normal)
            {
                Debug.Log("[Netcode] StartClient: this stand-in runs one process only, so the client stays unconnected (no replication).");
            }
            OnClientStarted?.Invoke();
            return true;
        }

        /// <summary>Stand-in only, called by the online service's stand-in: another member's client reaches this host
        /// (as over Relay): the next client id is connected and OnConnectionEvent(ClientConnected) raised.</summary>
        internal ulong ConnectRemoteClient()
        {
            NetworkClient client = new NetworkClient { ClientId = _connectedClientsIds.Max() + 1 };
            _connectedClients[client.ClientId] = client;
            _connectedClientsList.Add(client);
            _connectedClientsIds.Add(client.ClientId);
            OnConnectionEvent?.Invoke(this, new ConnectionEventData { EventType = ConnectionEvent.ClientConnected, ClientId = client.ClientId });
            return client.ClientId;
        }

        /// <summary>Server only: drops a remote client; OnClientDisconnectCallback and OnConnectionEvent(ClientDisconnected)
        /// are raised here, as Netcode raises them on the server.</summary>
        public void DisconnectClient(ulong clientId)
        {
            // A call on a process that is not the server just returns here, unlike Netcode, which
            // throws NotServerException.
            if (!IsServer || clientId == _localClient.ClientId || !_connectedClients.TryGetValue(clientId, out NetworkClient client))
            {
                return;
            }
            _connectedClients.Remove(clientId);
            _connectedClientsList.Remove(client);
            _connectedClientsIds.Remove(clientId);
            OnClientDisconnectCallback?.Invoke(clientId);
            OnConnectionEvent?.Invoke(this, new ConnectionEventData { EventType = ConnectionEvent.ClientDisconnected, ClientId = clientId });
        }

        /// <summary>Despawns every spawned object (OnNetworkDespawn; those spawned at run time are destroyed, as in
        /// Netcode), clears clients and the scene manager; IsListening is false after. Raises no events.</summary>
        public void Shutdown(bool discardMessageQueue = false)
        {
            if (!IsListening || ShutdownInProgress)
            {
                return;
            }
            // Here the shutdown completes within this call, unlike Netcode, which finishes it in a
            // later update and keeps ShutdownInProgress true until then.
            ShutdownInProgress = true;
            try
            {
                foreach (NetworkObject networkObject in _spawnedObjects.Values.ToList())
                {
                    bool destroy = networkObject.IsSceneObject == false;
                    DespawnObject(networkObject, false);
                    if (destroy && networkObject != null)
                    {
                        Destroy(networkObject.gameObject);
                    }
                }
                _spawnedObjects.Clear();
                _connectedClients.Clear();
                _connectedClientsList.Clear();
                _connectedClientsIds.Clear();
                _localClient.PlayerObject = null;
                SceneManager = null;
                IsServer = false;
                IsClient = false;
                IsHost = false;
                IsListening = false;
            }
            finally
            {
                ShutdownInProgress = false;
            }
        }

        private void OnSceneLoaded(UnityEngine.SceneManagement.Scene scene, UnityEngine.SceneManagement.LoadSceneMode mode)
        {
            if (!IsListening || !IsServer)
            {
                return;
            }
            List<NetworkObject> inScene = new List<NetworkObject>();
            CollectInSceneObjects(scene, inScene);
            SpawnInSceneObjects(inScene);
        }

        private static void CollectInSceneObjects(UnityEngine.SceneManagement.Scene scene, List<NetworkObject> result)
        {
            foreach (GameObject root in scene.GetRootGameObjects())
            {
                foreach (NetworkObject networkObject in root.GetComponentsInChildren<NetworkObject>(true))
                {
                    if (!networkObject.IsSpawned && networkObject.IsSceneObject != false && !result.Contains(networkObject))
                    {
                        result.Add(networkObject);
                    }
                }
            }
        }

        /// <summary>All are registered first, then OnNetworkSpawn runs, so each sees the others spawned.</summary>
        private void SpawnInSceneObjects(List<NetworkObject> networkObjects)
        {
            foreach (NetworkObject networkObject in networkObjects)
            {
                MarkSpawned(networkObject, ServerClientId, true, true, false);
            }
            foreach (NetworkObject networkObject in networkObjects)
            {
                InvokeSpawn(networkObject);
            }
        }

        internal void SpawnObject(NetworkObject networkObject, ulong ownerClientId, bool isSceneObject, bool destroyWithScene, bool isPlayerObject)
        {
            if (networkObject.IsSpawned)
            {
                // This stub throws InvalidOperationException here, where Netcode throws
                // SpawnStateException.
                throw new InvalidOperationException("Object is already spawned");
            }
            MarkSpawned(networkObject, ownerClientId, isSceneObject, destroyWithScene, isPlayerObject);
            InvokeSpawn(networkObject);
        }

        private void MarkSpawned(NetworkObject networkObject, ulong ownerClientId, bool isSceneObject, bool destroyWithScene, bool isPlayerObject)
        {
            networkObject.NetworkObjectId = _nextNetworkObjectId++;
            networkObject.SpawnedBy = this;
            networkObject.OwnerClientId = ownerClientId;
            networkObject.IsSceneObject = isSceneObject;
            networkObject.DestroyWithScene = destroyWithScene;
            networkObject.IsPlayerObject = isPlayerObject;
            networkObject.IsSpawned = true;
            networkObject.ResetBehaviours();
            _spawnedObjects[networkObject.NetworkObjectId] = networkObject;
            if (isPlayerObject && _connectedClients.TryGetValue(ownerClientId, out NetworkClient client))
            {
                client.PlayerObject = networkObject;
            }
        }

        private static void InvokeSpawn(NetworkObject networkObject)
        {
            foreach (NetworkBehaviour behaviour in networkObject.GetBehaviours().ToList())
            {
                NetworkObject.Invoke(behaviour, behaviour.InitializeVariables);
                NetworkObject.Invoke(behaviour, behaviour.OnNetworkSpawn);
            }
        }

        internal void DespawnObject(NetworkObject networkObject, bool destroy)
        {
            if (!networkObject.IsSpawned)
            {
                return;
            }
            _spawnedObjects.Remove(networkObject.NetworkObjectId);
            networkObject.IsSpawned = false;
            networkObject.SpawnedBy = null;
            if (networkObject.IsPlayerObject)
            {
                foreach (NetworkClient client in _connectedClientsList)
                {
                    if (ReferenceEquals(client.PlayerObject, networkObject))
                    {
                        client.PlayerObject = null;
                    }
                }
                networkObject.IsPlayerObject = false;
            }
            foreach (NetworkBehaviour behaviour in networkObject.GetBehaviours().ToList())
            {
                NetworkObject.Invoke(behaviour, behaviour.OnNetworkDespawn);
            }
            if (destroy && networkObject != null)
            {
                Destroy(networkObject.gameObject);
            }
        }

        /// <summary>Before a Single scene load: spawned run-time root objects that don't DestroyWithScene are kept
        /// (DontDestroyOnLoad); the others that DestroyWithScene are despawned and destroyed, as in Netcode.</summary>
        internal void PrepareSingleSceneLoad()
        {
            foreach (NetworkObject networkObject in _spawnedObjects.Values.ToList())
            {
                if (networkObject == null)
                {
                    continue;
                }
                if (!networkObject.DestroyWithScene)
                {
                    if (networkObject.transform.parent == null && networkObject.IsSceneObject == false)
                    {
                        DontDestroyOnLoad(networkObject.gameObject);
                    }
                }
                else
                {
                    DespawnObject(networkObject, true);
                }
            }
        }
    }
}
