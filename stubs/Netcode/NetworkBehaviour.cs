// Stand-in for Unity Netcode for GameObjects (Unity.Netcode): NetworkBehaviour and NetworkBehaviourReference.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace Unity.Netcode
{
    public abstract class NetworkBehaviour : MonoBehaviour
    {
        private static readonly Dictionary<Type, FieldInfo[]> s_VariableFields = new Dictionary<Type, FieldInfo[]>();

        private NetworkObject _networkObject;

        /// <summary>The derived class's field initializers have run before this base constructor, so its
        /// NetworkVariables/NetworkLists get their behaviour here (GetBehaviour works before spawn too).</summary>
        protected NetworkBehaviour()
        {
            // This stub gives variables their behaviour at construction; Netcode does so when the
            // object spawns.
            InitializeVariables();
        }

        public NetworkManager NetworkManager => NetworkManager.Singleton;

        /// <summary>The NetworkObject on this GameObject or its nearest parent that has one.</summary>
        public NetworkObject NetworkObject
        {
            get
            {
                if (_networkObject == null)
                {
                    Transform current = transform;
                    while (current != null)
                    {
                        NetworkObject found = current.GetComponent<NetworkObject>();
                        if (found != null)
                        {
                            _networkObject = found;
                            break;
                        }
                        current = current.parent;
                    }
                }
                return _networkObject;
            }
        }

        public bool HasNetworkObject => NetworkObject != null;

        public bool IsSpawned => HasNetworkObject && NetworkObject.IsSpawned;

        public bool IsServer => NetworkManager != null && NetworkManager.IsServer;

        public bool IsHost => NetworkManager != null && NetworkManager.IsHost;

        public bool IsOwner => HasNetworkObject && NetworkObject.IsOwner;

        public bool IsLocalPlayer => HasNetworkObject && NetworkObject.IsLocalPlayer;

        public ulong OwnerClientId => HasNetworkObject ? NetworkObject.OwnerClientId : NetworkManager.ServerClientId;

        /// <summary>This behaviour's index among its NetworkObject's behaviours.</summary>
        public ushort NetworkBehaviourId => HasNetworkObject ? NetworkObject.GetBehaviourIndex(this) : (ushort)0;

        public RpcTarget RpcTarget => NetworkManager != null ? NetworkManager.RpcTarget : null;

        public virtual void OnNetworkSpawn()
        {
        }

        public virtual void OnNetworkDespawn()
        {
        }

        public virtual void OnGainedOwnership()
        {
        }

        /// <summary>
        /// Empty here; Netcode's base OnDestroy also disposes the behaviour's network variables.
        /// </summary>
        public virtual void OnDestroy()
        {
        }

        /// <summary>Finds the NetworkVariableBase fields (including NetworkList) by reflection and gives them this behaviour.</summary>
        internal void InitializeVariables()
        {
            foreach (FieldInfo field in GetVariableFields(GetType()))
            {
                if (field.GetValue(this) is NetworkVariableBase variable)
                {
                    if (variable.Name == null)
                    {
                        variable.Name = field.Name;
                    }
                    variable.Initialize(this);
                }
            }
        }

        private static FieldInfo[] GetVariableFields(Type type)
        {
            lock (s_VariableFields)
            {
                if (!s_VariableFields.TryGetValue(type, out FieldInfo[] fields))
                {
                    List<FieldInfo> found = new List<FieldInfo>();
                    for (Type current = type; current != null && current != typeof(NetworkBehaviour); current = current.BaseType)
                    {
                        foreach (FieldInfo field in current.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        {
                            if (typeof(NetworkVariableBase).IsAssignableFrom(field.FieldType))
                            {
                                found.Add(field);
                            }
                        }
                    }
                    fields = found.ToArray();
                    s_VariableFields[type] = fields;
                }
                return fields;
            }
        }
    }

    /// <summary>Refers to a spawned NetworkBehaviour by its NetworkObjectId and behaviour index.</summary>
    public struct NetworkBehaviourReference : INetworkSerializable, IEquatable<NetworkBehaviourReference>
    {
        private const ulong NullObjectId = ulong.MaxValue;
        private const ushort NullBehaviourId = ushort.MaxValue;

        private ulong _networkObjectId;
        private ushort _networkBehaviourId;

        /// <summary>Null gives a reference that resolves to nothing; an unspawned behaviour throws, as in Netcode.</summary>
        public NetworkBehaviourReference(NetworkBehaviour networkBehaviour)
        {
            if (networkBehaviour == null)
            {
                _networkObjectId = NullObjectId;
                _networkBehaviourId = NullBehaviourId;
                return;
            }
            NetworkObject networkObject = networkBehaviour.NetworkObject;
            if (networkObject == null || !networkObject.IsSpawned)
            {
                throw new ArgumentException("A NetworkBehaviourReference needs a behaviour on a spawned object.");
            }
            _networkObjectId = networkObject.NetworkObjectId;
            _networkBehaviourId = networkBehaviour.NetworkBehaviourId;
        }

        public bool TryGet(out NetworkBehaviour networkBehaviour, NetworkManager networkManager = null)
        {
            networkBehaviour = Resolve(networkManager);
            return networkBehaviour != null;
        }

        public bool TryGet<T>(out T networkBehaviour, NetworkManager networkManager = null) where T : NetworkBehaviour
        {
            networkBehaviour = Resolve(networkManager) as T;
            return networkBehaviour != null;
        }

        private NetworkBehaviour Resolve(NetworkManager networkManager)
        {
            networkManager = networkManager != null ? networkManager : NetworkManager.Singleton;
            if (networkManager == null || _networkObjectId == NullObjectId)
            {
                return null;
            }
            if (!networkManager.SpawnedObjects.TryGetValue(_networkObjectId, out NetworkObject networkObject) || networkObject == null)
            {
                return null;
            }
            NetworkBehaviour behaviour = networkObject.GetBehaviourAtIndex(_networkBehaviourId);
            return behaviour != null ? behaviour : null;
        }

        public void NetworkSerialize<T>(BufferSerializer<T> serializer) where T : IReaderWriter
        {
            if (serializer.IsReader)
            {
                this = Read(serializer.GetFastBufferReader());
            }
            else
            {
                Write(serializer.GetFastBufferWriter());
            }
        }

        internal void Write(FastBufferWriter writer)
        {
            writer.WriteValueSafe(in _networkObjectId);
            writer.WriteValueSafe(in _networkBehaviourId);
        }

        internal static NetworkBehaviourReference Read(FastBufferReader reader)
        {
            reader.ReadValueSafe(out ulong objectId);
            reader.ReadValueSafe(out ushort behaviourId);
            return new NetworkBehaviourReference { _networkObjectId = objectId, _networkBehaviourId = behaviourId };
        }

        public bool Equals(NetworkBehaviourReference other)
        {
            return _networkObjectId == other._networkObjectId && _networkBehaviourId == other._networkBehaviourId;
        }

        public override bool Equals(object obj)
        {
            return obj is NetworkBehaviourReference other && Equals(other);
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(_networkObjectId, _networkBehaviourId);
        }

        public static implicit operator NetworkBehaviourReference(NetworkBehaviour networkBehaviour)
        {
            return new NetworkBehaviourReference(networkBehaviour);
        }
    }
}
