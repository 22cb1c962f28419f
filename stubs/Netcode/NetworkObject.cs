// Stand-in for Unity Netcode for GameObjects (Unity.Netcode): NetworkObject (spawn, despawn, ownership), one process.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Unity.Netcode
{
    public sealed class NetworkObject : MonoBehaviour
    {
        private List<NetworkBehaviour> _childBehaviours;

        internal NetworkManager SpawnedBy;

        public ulong NetworkObjectId { get; internal set; }

        public ulong OwnerClientId { get; internal set; }

        public bool IsSpawned { get; internal set; }

        /// <summary>Null until spawned; true for objects spawned as part of a loaded scene, false for Spawn/SpawnAsPlayerObject.</summary>
        public bool? IsSceneObject { get; internal set; }

        public bool IsPlayerObject { get; internal set; }

        public bool DestroyWithScene { get; set; }

        public NetworkManager NetworkManager => NetworkManager.Singleton;

        public bool IsOwner => NetworkManager != null && OwnerClientId == NetworkManager.LocalClientId;

        public bool IsLocalPlayer => IsPlayerObject && IsOwner;

        /// <summary>Server only: spawns this object, owned by the server.</summary>
        public void Spawn(bool destroyWithScene = false)
        {
            RequireServer().SpawnObject(this, NetworkManager.ServerClientId, false, destroyWithScene, false);
        }

        /// <summary>Server only: spawns this object as that client's player object (ConnectedClients[clientId].PlayerObject).</summary>
        public void SpawnAsPlayerObject(ulong clientId, bool destroyWithScene = false)
        {
            RequireServer().SpawnObject(this, clientId, false, destroyWithScene, true);
        }

        /// <summary>Server only: OnNetworkDespawn on its behaviours, then (destroy) Destroy the GameObject.</summary>
        public void Despawn(bool destroy = true)
        {
            NetworkManager manager = RequireServer();
            if (!IsSpawned)
            {
                throw new InvalidOperationException("Object is not spawned");
            }
            manager.DespawnObject(this, destroy);
        }

        /// <summary>Server only: gives the object to clientId; its behaviours get OnGainedOwnership when that is the
        /// local client. No change, no events.</summary>
        public void ChangeOwnership(ulong newOwnerClientId)
        {
            RequireServer();
            if (!IsSpawned)
            {
                throw new InvalidOperationException("Object is not spawned");
            }
            ulong previous = OwnerClientId;
            if (previous == newOwnerClientId)
            {
                return;
            }
            ulong localClientId = NetworkManager.LocalClientId;
            OwnerClientId = newOwnerClientId;
            foreach (NetworkBehaviour behaviour in GetBehaviours())
            {
                Invoke(behaviour, () =>
                {
                    if (newOwnerClientId == localClientId)
                    {
                        behaviour.OnGainedOwnership();
                    }
                });
            }
        }

        private NetworkManager RequireServer()
        {
            NetworkManager manager = NetworkManager;
            if (manager == null || !manager.IsListening)
            {
                throw new InvalidOperationException("Start a host or server first: the NetworkManager is not running");
            }
            if (!manager.IsServer)
            {
                throw new InvalidOperationException("Spawning, despawning and changing ownership are for the server alone");
            }
            return manager;
        }

        /// <summary>The NetworkBehaviours on this object and its children whose nearest NetworkObject is this one.</summary>
        internal List<NetworkBehaviour> GetBehaviours()
        {
            if (_childBehaviours == null)
            {
                _childBehaviours = new List<NetworkBehaviour>();
                foreach (NetworkBehaviour behaviour in GetComponentsInChildren<NetworkBehaviour>(true))
                {
                    if (behaviour.NetworkObject == this)
                    {
                        _childBehaviours.Add(behaviour);
                    }
                }
            }
            return _childBehaviours;
        }

        internal void ResetBehaviours()
        {
            _childBehaviours = null;
        }

        internal ushort GetBehaviourIndex(NetworkBehaviour behaviour)
        {
            int index = GetBehaviours().IndexOf(behaviour);
            return index < 0 ? ushort.MaxValue : (ushort)index;
        }

        internal NetworkBehaviour GetBehaviourAtIndex(ushort index)
        {
            List<NetworkBehaviour> behaviours = GetBehaviours();
            return index < behaviours.Count ? behaviours[index] : null;
        }

        /// <summary>Runs a behaviour callback; an exception is logged and the others still run, as in Netcode.</summary>
        internal static void Invoke(NetworkBehaviour behaviour, Action action)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        /// <summary>A spawned object that is destroyed (scene change, Destroy) is despawned first.</summary>
        private void OnDestroy()
        {
            if (IsSpawned && !ReferenceEquals(SpawnedBy, null))
            {
                SpawnedBy.DespawnObject(this, false);
            }
        }
    }
}
