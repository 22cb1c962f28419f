// Stand-in for Unity Netcode for GameObjects (Unity.Netcode): [Rpc] attribute, SendTo, RpcParams and RpcTarget.
// An [Rpc] method is a plain C# call that runs in this process; targets are only carried in RpcParams.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Unity.Netcode
{
    public enum SendTo
    {
        Owner,
        NotOwner,
        Server,
        NotServer,
        Me,
        NotMe,
        Everyone,
        ClientsAndHost,
        Authority,
        NotAuthority,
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
            Target = target;
        }

        public SendTo Target { get; }
    }

    /// <summary>Who an RPC goes to: a fixed kind (Everyone, Owner...) or a set of client ids.</summary>
    public class BaseRpcTarget
    {
        internal BaseRpcTarget(SendTo kind, IEnumerable<ulong> clientIds = null, bool exclude = false)
        {
            Kind = kind;
            ClientIds = clientIds?.ToArray() ?? Array.Empty<ulong>();
            Exclude = exclude;
        }

        public SendTo Kind { get; }
        public IReadOnlyList<ulong> ClientIds { get; }
        public bool Exclude { get; }
    }

    public class RpcTarget
    {
        private readonly NetworkManager _networkManager;

        internal RpcTarget(NetworkManager networkManager)
        {
            _networkManager = networkManager;
        }

        public BaseRpcTarget Everyone { get; } = new BaseRpcTarget(SendTo.Everyone);
        public BaseRpcTarget Owner { get; } = new BaseRpcTarget(SendTo.Owner);
        public BaseRpcTarget NotOwner { get; } = new BaseRpcTarget(SendTo.NotOwner);
        public BaseRpcTarget Server { get; } = new BaseRpcTarget(SendTo.Server);
        public BaseRpcTarget NotServer { get; } = new BaseRpcTarget(SendTo.NotServer);
        public BaseRpcTarget Me { get; } = new BaseRpcTarget(SendTo.Me);
        public BaseRpcTarget NotMe { get; } = new BaseRpcTarget(SendTo.NotMe);
        public BaseRpcTarget ClientsAndHost { get; } = new BaseRpcTarget(SendTo.ClientsAndHost);
        public BaseRpcTarget Authority { get; } = new BaseRpcTarget(SendTo.Authority);
        public BaseRpcTarget NotAuthority { get; } = new BaseRpcTarget(SendTo.NotAuthority);

        public BaseRpcTarget Single(ulong clientId, RpcTargetUse use)
        {
            return new BaseRpcTarget(SendTo.SpecifiedInParams, new[] { clientId });
        }

        public BaseRpcTarget Group(IEnumerable<ulong> clientIds, RpcTargetUse use)
        {
            return new BaseRpcTarget(SendTo.SpecifiedInParams, clientIds);
        }

        public BaseRpcTarget Not(IEnumerable<ulong> excludedClientIds, RpcTargetUse use)
        {
            return new BaseRpcTarget(SendTo.SpecifiedInParams, excludedClientIds, true);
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
