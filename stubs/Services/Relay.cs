// Stand-in for Unity Gaming Services Relay (Unity.Services.Relay, .Models) and the transport's RelayServerData
// (Unity.Networking.Transport.Relay): allocations and join codes kept in this process.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Unity.Networking.Transport.Relay;
using Unity.Services.Relay.Models;

namespace Unity.Networking.Transport.Relay
{
    /// <summary>What UnityTransport.SetRelayServerData receives: which allocation, over which protocol.</summary>
    public readonly struct RelayServerData
    {
        public RelayServerData(Guid allocationId, string connectionType)
        {
            AllocationId = allocationId;
            ConnectionType = connectionType;
        }

        public Guid AllocationId { get; }
        public string ConnectionType { get; }
    }
}

namespace Unity.Services.Relay.Models
{
    public class Allocation
    {
        internal Allocation(Guid allocationId)
        {
            AllocationId = allocationId;
        }

        public Guid AllocationId { get; }

        public RelayServerData ToRelayServerData(string connectionType)
        {
            return new RelayServerData(AllocationId, RelayService.CheckConnectionType(connectionType));
        }
    }

    public class JoinAllocation
    {
        internal JoinAllocation(Guid allocationId)
        {
            AllocationId = allocationId;
        }

        public Guid AllocationId { get; }

        public RelayServerData ToRelayServerData(string connectionType)
        {
            return new RelayServerData(AllocationId, RelayService.CheckConnectionType(connectionType));
        }
    }
}

namespace Unity.Services.Relay
{
    public class RelayServiceError
    {
        internal RelayServiceError(int code, string detail)
        {
            Code = code;
            Detail = detail;
        }

        public int Code { get; }
        public string Detail { get; }
    }

    public class RelayServiceException : Exception
    {
        internal RelayServiceException(int code, string detail) : base(detail + " (" + code + ")")
        {
            ApiError = new RelayServiceError(code, detail);
        }

        public RelayServiceError ApiError { get; }
    }

    public sealed class RelayService
    {
        // Error codes chosen by this stand-in; the game ignores 15009 on join.
        internal const int AllocationNotFound = 15004;
        internal const int JoinCodeNotFound = 15009;

        const string CodeCharacters = "ABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789";
        static readonly Random s_random = new Random();

        static RelayService s_instance = new RelayService();

        readonly Dictionary<Guid, int> _maxConnections = new Dictionary<Guid, int>();
        readonly Dictionary<Guid, string> _joinCodes = new Dictionary<Guid, string>();
        readonly Dictionary<string, Guid> _allocationsByCode = new Dictionary<string, Guid>();

        public static RelayService Instance => s_instance;

        internal static void ResetState()
        {
            s_instance = new RelayService();
        }

        internal static string CheckConnectionType(string connectionType)
        {
            switch (connectionType)
            {
                case "udp":
                case "dtls":
                case "ws":
                case "wss":
                    return connectionType;
            }
            throw new ArgumentException("Unknown relay connection type: " + connectionType, nameof(connectionType));
        }

        public Task<Allocation> CreateAllocationAsync(int maxConnections)
        {
            if (maxConnections < 1)
            {
                return Task.FromException<Allocation>(new ArgumentOutOfRangeException(nameof(maxConnections)));
            }
            Guid id = Guid.NewGuid();
            _maxConnections[id] = maxConnections;
            return Task.FromResult(new Allocation(id));
        }

        /// <summary>The allocation's 6-character join code (the same one on every call).</summary>
        public Task<string> GetJoinCodeAsync(Guid allocationId)
        {
            if (!_maxConnections.ContainsKey(allocationId))
            {
                return Task.FromException<string>(new RelayServiceException(AllocationNotFound, "Allocation not found: " + allocationId));
            }
            if (!_joinCodes.TryGetValue(allocationId, out string code))
            {
                do
                {
                    char[] chars = new char[6];
                    lock (s_random)
                    {
                        for (int i = 0; i < chars.Length; i++)
                        {
                            chars[i] = CodeCharacters[s_random.Next(CodeCharacters.Length)];
                        }
                    }
                    code = new string(chars);
                }
                while (_allocationsByCode.ContainsKey(code));
                _joinCodes[allocationId] = code;
                _allocationsByCode[code] = allocationId;
            }
            return Task.FromResult(code);
        }

        /// <summary>Join codes are case-insensitive; an unknown code fails with ApiError.Code 15009.</summary>
        public Task<JoinAllocation> JoinAllocationAsync(string joinCode)
        {
            string key = joinCode == null ? null : joinCode.ToUpperInvariant();
            if (key == null || !_allocationsByCode.ContainsKey(key))
            {
                return Task.FromException<JoinAllocation>(new RelayServiceException(JoinCodeNotFound, "Join code not found: " + joinCode));
            }
            return Task.FromResult(new JoinAllocation(Guid.NewGuid()));
        }
    }
}
