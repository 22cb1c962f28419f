/*
 * Registers Netcode serializers and equality checkers for each type listed, and runs automatically
 * when the game starts. Every type gets a pair of calls. The first picks how the type is written:
 * a raw memory copy for unmanaged values, the type's own INetworkSerializable code, or
 * fixed-string handling. The second picks how change detection compares two values, either through
 * IEquatable or through value equality.
 */
using UnityEngine;

namespace __GEN
{
    internal class NetworkVariableSerializationHelper
    {
        /// <summary>
        /// Unity invokes this static method itself at startup, so no other code needs to call it.
        /// </summary>
        [RuntimeInitializeOnLoadMethod]
        internal static void InitializeSerialization()
        {
            // Treats float and bool as plain unmanaged values, so their bytes are copied directly.
            Unity.Netcode.NetworkVariableSerializationTypedInitializers.InitializeSerializer_UnmanagedByMemcpy<float>();
            Unity.Netcode.NetworkVariableSerializationTypedInitializers.InitializeEqualityChecker_UnmanagedIEquatable<float>();
            Unity.Netcode.NetworkVariableSerializationTypedInitializers.InitializeSerializer_UnmanagedByMemcpy<bool>();
            Unity.Netcode.NetworkVariableSerializationTypedInitializers.InitializeEqualityChecker_UnmanagedIEquatable<bool>();
            // Serializes NetworkBehaviourReference through its own INetworkSerializable
            // implementation and compares it with IEquatable.
            Unity.Netcode.NetworkVariableSerializationTypedInitializers.InitializeSerializer_UnmanagedINetworkSerializable<Unity.Netcode.NetworkBehaviourReference>();
            Unity.Netcode.NetworkVariableSerializationTypedInitializers.InitializeEqualityChecker_UnmanagedIEquatable<Unity.Netcode.NetworkBehaviourReference>();
            // Gives FixedString64Bytes the dedicated fixed-string serializer rather than a memory
            // copy.
            Unity.Netcode.NetworkVariableSerializationTypedInitializers.InitializeSerializer_FixedString<Unity.Collections.FixedString64Bytes>();
            Unity.Netcode.NetworkVariableSerializationTypedInitializers.InitializeEqualityChecker_UnmanagedIEquatable<Unity.Collections.FixedString64Bytes>();
            // Copies RoundStates by memory but compares it with value equality rather than
            // IEquatable.
            Unity.Netcode.NetworkVariableSerializationTypedInitializers.InitializeSerializer_UnmanagedByMemcpy<RoundManager.RoundStates>();
            Unity.Netcode.NetworkVariableSerializationTypedInitializers.InitializeEqualityChecker_UnmanagedValueEquals<RoundManager.RoundStates>();
            Unity.Netcode.NetworkVariableSerializationTypedInitializers.InitializeSerializer_UnmanagedINetworkSerializable<NetworkItemReference>();
            Unity.Netcode.NetworkVariableSerializationTypedInitializers.InitializeEqualityChecker_UnmanagedIEquatable<NetworkItemReference>();
            // Has both list wrappers serialize themselves, with change detection using value
            // equality.
            Unity.Netcode.NetworkVariableSerializationTypedInitializers.InitializeSerializer_UnmanagedINetworkSerializable<NetworkSerialization.NetworkedIntList>();
            Unity.Netcode.NetworkVariableSerializationTypedInitializers.InitializeEqualityChecker_UnmanagedValueEquals<NetworkSerialization.NetworkedIntList>();
            Unity.Netcode.NetworkVariableSerializationTypedInitializers.InitializeSerializer_UnmanagedINetworkSerializable<NetworkSerialization.NetworkedFloatListList>();
            Unity.Netcode.NetworkVariableSerializationTypedInitializers.InitializeEqualityChecker_UnmanagedValueEquals<NetworkSerialization.NetworkedFloatListList>();
        }
    }
}
