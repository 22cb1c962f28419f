// Stand-in for Unity Netcode for GameObjects (Unity.Netcode): [Rpc] attribute, SendTo, RpcParams and RpcTarget.
// An [Rpc] method is a plain C# call that runs in this process; RpcParams carries a target that nothing reads.
using System;
using System.Collections.Generic;

namespace Unity.Netcode
{
    public enum SendTo
    {
        Owner,
        Server,
        Everyone,
        SpecifiedInParams
    }

    public enum RpcTargetUse
    {
        Temp
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class RpcAttribute : Attribute
    {
        public RpcAttribute(SendTo target)
        {
        }
    }

    /// <summary>Who an RPC goes to; one process needs no more than the object.</summary>
    public class BaseRpcTarget
    {
    }

    public class RpcTarget
    {
        public BaseRpcTarget Everyone { get; } = new BaseRpcTarget();
        public BaseRpcTarget Owner { get; } = new BaseRpcTarget();
        public BaseRpcTarget NotOwner { get; } = new BaseRpcTarget();
        public BaseRpcTarget Server { get; } = new BaseRpcTarget();
        public BaseRpcTarget NotServer { get; } = new BaseRpcTarget();
        public BaseRpcTarget Me { get; } = new BaseRpcTarget();
        public BaseRpcTarget NotMe { get; } = new BaseRpcTarget();
        public BaseRpcTarget ClientsAndHost { get; } = new BaseRpcTarget();
        public BaseRpcTarget Authority { get; } = new BaseRpcTarget();
        public BaseRpcTarget NotAuthority { get; } = new BaseRpcTarget();

        public BaseRpcTarget Single(ulong clientId, RpcTargetUse use)
        {
            return new BaseRpcTarget();
        }

        public BaseRpcTarget Group(IEnumerable<ulong> clientIds, RpcTargetUse use)
        {
            return new BaseRpcTarget();
        }

        public BaseRpcTarget Not(IEnumerable<ulong> excludedClientIds, RpcTargetUse use)
        {
            return new BaseRpcTarget();
        }
    }

    public struct RpcSendParams
    {
        public BaseRpcTarget Target;
    }

    /// <summary>SenderClientId is 0 (the default), which is this process's LocalClientId: the sender is always here.</summary>
    public struct RpcReceiveParams
    {
        public ulong SenderClientId;
    }

    public struct RpcParams
    {
        public RpcSendParams Send;
        public RpcReceiveParams Receive;

        public static implicit operator RpcParams(BaseRpcTarget target)
        {
            return new RpcParams { Send = new RpcSendParams { Target = target } };
        }
    }
}
