/*
 * Refers to an item over the network by GUID and index, together with a lives count. Serialization
 * reads and writes GUID, index and lives in that fixed order. Equality ignores lives, so two
 * references to the same item with different lives compare equal.
 */
using System;
using Unity.Collections;
using Unity.Netcode;
using UnityEngine;

public struct NetworkItemReference : INetworkSerializable, IEquatable<NetworkItemReference>
{
    public FixedString64Bytes ItemGUID;
    public int ItemIndex;
    public int ItemLives;

    public NetworkItemReference(string guid, int index, int lives)
    {
        ItemGUID = new FixedString64Bytes(guid);
        ItemIndex = index;
        ItemLives = lives;
    }

    public void NetworkSerialize<T>(BufferSerializer<T> serializer) where T : IReaderWriter
    {
        serializer.SerializeValue(ref ItemGUID);
        serializer.SerializeValue(ref ItemIndex);
        serializer.SerializeValue(ref ItemLives);
    }

    public bool Equals(NetworkItemReference other)
    {
        return ItemGUID.Equals(other.ItemGUID) && ItemIndex == other.ItemIndex;
    }
}
