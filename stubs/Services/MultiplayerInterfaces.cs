// Stand-in for Unity Gaming Services Multiplayer SDK (Unity.Services.Multiplayer): the session and service interfaces
// (members as the project's LocalSession, LocalHostSession, LocalSessionInfo, LocalPlayer and LocalNetworkService implement them).
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Unity.Services.Multiplayer
{
    public interface IReadOnlyPlayer
    {
        string Id { get; }
        string AllocationId { get; }
        IReadOnlyDictionary<string, PlayerProperty> Properties { get; }
        DateTime Joined { get; }
        DateTime LastUpdated { get; }
    }

    public interface IPlayer : IReadOnlyPlayer
    {
        void SetAllocationId(string allocationId);
        void SetProperties(Dictionary<string, PlayerProperty> properties);
        void SetProperty(string key, PlayerProperty property);
    }

    public interface ISessionInfo
    {
        string Name { get; }
        string Id { get; }
        string Upid { get; }
        string HostId { get; }
        int AvailableSlots { get; }
        int MaxPlayers { get; }
        bool IsLocked { get; }
        bool HasPassword { get; }
        DateTime LastUpdated { get; }
        DateTime Created { get; }
    }

    public interface ISession
    {
        event Action Changed;
        event Action RemovedFromSession;
        event Action Deleted;
        event Action<string> SessionHostChanged;
        event Action<SessionState> StateChanged;
        event Action<string> PlayerJoined;
        event Action<string> PlayerLeft;
        event Action<string> PlayerLeaving;
        event Action<string> PlayerHasLeft;
        event Action SessionPropertiesChanged;
        event Action PlayerPropertiesChanged;

        string Name { get; }
        string Id { get; }
        bool HasPassword { get; }
        int AvailableSlots { get; }
        int MaxPlayers { get; }
        bool IsLocked { get; }
        string Code { get; }
        bool IsHost { get; }
        bool IsPrivate { get; }
        string Type { get; }
        int PlayerCount { get; }
        IReadOnlyList<IReadOnlyPlayer> Players { get; }
        IReadOnlyDictionary<string, SessionProperty> Properties { get; }
        string Host { get; }
        SessionState State { get; }
        IPlayer CurrentPlayer { get; }

        Task SaveCurrentPlayerDataAsync();
        Task LeaveAsync();
        Task RefreshAsync();
        Task ReconnectAsync();
        IHostSession AsHost();
    }

    public interface IHostSession : ISession
    {
        new IReadOnlyList<IPlayer> Players { get; set; }
        new string Name { get; set; }
        new bool IsPrivate { get; set; }
        new bool IsLocked { get; set; }
        new string Host { get; set; }
        string Password { get; set; }

        void SetProperties(Dictionary<string, SessionProperty> properties);
        void SetProperty(string key, SessionProperty property);
        Task SavePropertiesAsync();
        Task SavePlayerDataAsync(string playerId);
        Task DeleteAsync();
        Task RemovePlayerAsync(string playerId);
    }

    public interface IMultiplayerService
    {
        IReadOnlyDictionary<string, ISession> Sessions { get; }
        event Action<ISession> SessionAdded;
        event Action<ISession> SessionRemoved;

        Task<IHostSession> CreateSessionAsync(SessionOptions sessionOptions);
        Task<ISession> CreateOrJoinSessionAsync(string sessionId, SessionOptions sessionOptions);
        Task<ISession> JoinSessionByIdAsync(string sessionId, JoinSessionOptions sessionOptions = null);
        Task<ISession> JoinSessionByCodeAsync(string joinCode, JoinSessionOptions sessionOptions = null);
        Task<ISession> ReconnectToSessionAsync(string sessionId, ReconnectSessionOptions options = null);
        Task<ISession> MatchmakeSessionAsync(MatchmakerOptions matchOptions, SessionOptions sessionOptions, CancellationToken cancellationToken = default);
        Task<ISession> MatchmakeSessionAsync(QuickJoinOptions quickJoinOptions, SessionOptions sessionOptions);
        Task<QuerySessionsResults> QuerySessionsAsync(QuerySessionsOptions queryOptions);
        Task<List<string>> GetJoinedSessionIdsAsync();
    }
}
