using System;
using System.Collections.Generic;
using Framework;
using Unity.Netcode;
using UnityEngine;

public static class NetworkExtensions
{
    /// <summary>
    /// Returns true if the networkManager is not listening (offline) or if the owner is the local player
    /// </summary>
    public static bool OwnerIsLocal(this NetworkBehaviour networkBehaviour)
    {
		// Offline counts as local, so the same ownership checks also work in single-player.
		return !NetworkManager.Singleton.IsListening || networkBehaviour.OwnerClientId == NetworkManager.Singleton.LocalClientId;
    }
    
    /// <summary>
    /// Returns true if the networkManager is not listening (offline) or if the owner is the local player
    /// </summary>
    public static bool OwnerIsLocal(this NetworkObject networkObject)
    {
		return !NetworkManager.Singleton.IsListening || networkObject.OwnerClientId == NetworkManager.Singleton.LocalClientId;
    }
    
    /// <summary>
    /// Returns true if the id matches the local one
    /// </summary>
    public static bool IsLocalClient(this NetworkClient client)
    {
        return client.ClientId == NetworkManager.Singleton.LocalClientId;
    }

    /// <summary>
    /// Gets the owner of the NetworkObject
    /// </summary>
    public static NetworkClient GetOwner(this NetworkObject networkObject)
    {
        // In Netcode, ConnectedClients can only be read on the server. The indexer throws
        // KeyNotFoundException if the owner is no longer connected.
        return NetworkManager.Singleton.ConnectedClients[networkObject.OwnerClientId];
    }

    public static float GetTickProgress(this NetworkTime time)
    {
        // Fraction of the way to the next tick, in [0, 1). Worked example: TickWithPartial 42.25
        // at Tick 42 gives 0.25.
        return (float) time.TickWithPartial - time.Tick;
    }

    /// <summary>
    /// Retrieves the referenced behaviour. Returns null if it wasn't found.
    /// </summary>
    public static T Get<T>(this NetworkBehaviourReference reference) where T : NetworkBehaviour
    {
        if (reference.TryGet(out T behaviour)) return behaviour;
        return default;
    }

    /// <summary>
    /// Returns true if the reference could not be found.
    /// </summary>
    public static bool IsNull(this NetworkBehaviourReference reference)
    {
        return !reference.TryGet(out _);
    }

    /// <summary>
    /// Returns true if the reference could be found.
    /// </summary>
    public static bool IsNotNull(this NetworkBehaviourReference reference)
    {
        return reference.TryGet(out _);
    }

    /// <summary>
    /// Returns true if the NetworkBehaviourReference contains a valid reference.
    /// </summary>
    public static bool HasValue(this NetworkVariable<NetworkBehaviourReference> variable)
    {
        return variable.Value.TryGet(out _);
    }

    /// <summary>
    /// Retrieves the referenced behaviour and returns null if the NetworkBehaviour has not been spawned yet.
    /// </summary>
    public static T GetValue<T>(this NetworkVariable<NetworkBehaviourReference> variable) where T : NetworkBehaviour
    {
        // Before the owning behaviour is spawned this returns null, even if a value has been set.
        if (!variable.GetBehaviour().IsSpawned) return null;
        if (variable.Value.TryGet(out T behaviour)) return behaviour;
        
        return null;
    }
    
    /// <summary>
    /// Retrieves the referenced behaviour and returns false if the NetworkBehaviour has not been spawned yet.
    /// </summary>
    public static bool TryGetValue<T>(this NetworkVariable<NetworkBehaviourReference> variable, out T behaviour) where T : NetworkBehaviour
    {
        if (!variable.GetBehaviour().IsSpawned)
        {
            behaviour = null;
            return false;
        }

        return variable.Value.TryGet(out behaviour);
    }

    /// <summary>
    /// Runs an action when the NetworkVariable value is changed.
    /// </summary>
    public static void AddChangeListener<T>(this NetworkVariable<T> variable, Action action)
    {
        // The wrapping lambda is not returned, so this listener cannot be removed later.
        variable.OnValueChanged += (value, newValue) => { action(); };
    }
    
    /// <summary>
    /// Returns true if the NetworkBehaviourReference contains a valid reference.
    /// </summary>
    public static bool HasValue(this AnticipatedNetworkVariable<NetworkBehaviourReference> variable)
    {
        return variable.Value.TryGet(out _);
    }

    /// <summary>
    /// Retrieves the referenced behaviour and returns null if the NetworkBehaviour has not been spawned yet.
    /// </summary>
    public static T GetValue<T>(this AnticipatedNetworkVariable<NetworkBehaviourReference> variable) where T : NetworkBehaviour
    {
        if (!variable.GetBehaviour().IsSpawned) return null;
        if (variable.Value.TryGet(out T behaviour)) return behaviour;
        
        return null;
    }
    
    /// <summary>
    /// Retrieves the referenced behaviour and returns false if the NetworkBehaviour has not been spawned yet.
    /// </summary>
    public static bool TryGetValue<T>(this AnticipatedNetworkVariable<NetworkBehaviourReference> variable, out T behaviour) where T : NetworkBehaviour
    {
        if (!variable.GetBehaviour().IsSpawned)
        {
            behaviour = null;
            return false;
        }

        return variable.Value.TryGet(out behaviour);
    }
    
    /// <summary>
    /// Runs an action when the NetworkVariable value is changed.
    /// </summary>
    public static void AddChangeListener<T>(this AnticipatedNetworkVariable<T> variable, Action action)
    {
        // Only authoritative updates trigger the action. Locally anticipated changes do not.
        variable.OnAuthoritativeValueChanged += (AnticipatedNetworkVariable<T> changedVariable, in T previousValue, in T newValue) => { action(); };
    }
    
    public static T ReadScriptableEnum<T>(this FastBufferReader reader) where T : ScriptableEnum
    {
        // Pairs with WriteScriptableEnum. The GUID string is the whole wire form.
        reader.ReadValueSafe(out string guid);
        return (T) ScriptableEnum.GetValueFromGUID(guid);
    }
    
    public static void WriteScriptableEnum(this FastBufferWriter writer, ScriptableEnum scriptableEnum)
    {
        writer.WriteValueSafe(scriptableEnum.GUID);
    }
    
    public static void ReadValueSafe(this FastBufferReader reader, out Player player)
    {
        // Only the owner client ID is sent. The receiver looks up its own Player with Player.Get.
        reader.ReadValueSafe(out ulong playerID);
        player = Player.Get(playerID);
    }
    
    public static void WriteValueSafe(this FastBufferWriter writer, in Player player)
    {
        ulong playerID = player.OwnerClientId;
        writer.WriteValueSafe(in playerID);
    }

    public static void SerializeValue<T, TKey, TValue>(this BufferSerializer<T> serializer,
		ref Dictionary<TKey, TValue> dictionary) where T : IReaderWriter
		where TKey : INetworkSerializable, new() where TValue : INetworkSerializable, new()
	{
		// Wire form is all keys as one array, then all values as a second array, paired by index.
		if (serializer.IsReader)
		{
			FastBufferReader reader = serializer.GetFastBufferReader();
			reader.ReadValueSafe(out TKey[] keys);
			reader.ReadValueSafe(out TValue[] values);

			dictionary = new Dictionary<TKey, TValue>(keys.Length);
			for (int i = 0; i < keys.Length; i++)
			{
				// Add throws on a duplicate key. A values array shorter than the keys array throws
				// IndexOutOfRangeException.
				dictionary.Add(keys[i], values[i]);
			}
		}
		else
		{
			FastBufferWriter writer = serializer.GetFastBufferWriter();
			writer.WriteValueSafe(dictionary.GetKeys());
			writer.WriteValueSafe(dictionary.GetValues());
		}
	}
    
    public static T ReadNetworkBehaviour<T>(this FastBufferReader reader) where T : NetworkBehaviour
    {
        // Returns null when the reference cannot be resolved on this machine.
        reader.ReadValueSafe(out NetworkBehaviourReference reference);
        if (reference.TryGet(out T networkBehaviour))
        {
            return networkBehaviour;
        }

        return null;
    }
    
    public static void WriteNetworkBehaviour(this FastBufferWriter writer, NetworkBehaviour networkBehaviour)
    {
        NetworkBehaviourReference reference = new NetworkBehaviourReference(networkBehaviour);
        writer.WriteValueSafe(in reference);
    }
    
    public static T[] ReadNetworkBehaviourArray<T>(this FastBufferReader reader) where T : NetworkBehaviour
    {
        reader.ReadValueSafe(out int size);
        CheckReadSize(reader, size);
        // Entries that cannot be resolved stay null, so the length and indices match what the
        // sender wrote.
        T[] networkBehaviourArray = new T[size];
        for (int i = 0; i < size; i++)
        {
            reader.ReadValueSafe(out NetworkBehaviourReference reference);
            if (reference.TryGet(out T networkBehaviour))
            {
                networkBehaviourArray[i] = networkBehaviour;
            }
        }

        return networkBehaviourArray;
    }
    
    public static void WriteNetworkBehaviourArray(this FastBufferWriter writer, NetworkBehaviour[] array)
    {
        int size = array.Length;
        // The count is written first, as both readers expect.
        writer.WriteValueSafe(in size);

        for (int i = 0; i < array.Length; i++)
        {
            NetworkBehaviourReference reference = new NetworkBehaviourReference(array[i]);
            writer.WriteValueSafe(in reference);
        }
    }
    
    public static List<T> ReadNetworkBehaviourList<T>(this FastBufferReader reader) where T : NetworkBehaviour
    {
        reader.ReadValueSafe(out int size);
        CheckReadSize(reader, size);
        // Unlike the array reader, this drops entries that cannot be resolved. The list can be
        // shorter than the written count, and indices can shift.
        List<T> networkBehaviourList = new List<T>();
        for (int i = 0; i < size; i++)
        {
            reader.ReadValueSafe(out NetworkBehaviourReference reference);
            if (reference.TryGet(out T networkBehaviour))
            {
                networkBehaviourList.Add(networkBehaviour);
            }
        }

        return networkBehaviourList;
    }
    
    /// <summary>
    /// Every element takes at least one byte. A count above the bytes left cannot be valid, for
    /// example 50 with 10 remaining, so a corrupt count cannot drive a large allocation.
    /// </summary>
    private static void CheckReadSize(FastBufferReader reader, int size)
    {
        if (size < 0 || size > reader.Length - reader.Position)
        {
            throw new OverflowException("Element count read from the buffer exceeds the remaining data.");
        }
    }
    
    public static void WriteNetworkBehaviourList<T>(this FastBufferWriter writer, List<T> list) where T : NetworkBehaviour
    {
        int size = list.Count;
        writer.WriteValueSafe(in size);

        for (int i = 0; i < list.Count; i++)
        {
            NetworkBehaviourReference reference = new NetworkBehaviourReference(list[i]);
            writer.WriteValueSafe(in reference);
        }
    }
}
