// Stand-in for Unity Gaming Services Multiplayer SDK (Unity.Services.Multiplayer): the session and service interfaces
// (the members that the game calls through them; the project's LocalSession, LocalHostSession, LocalSessionInfo, LocalPlayer and LocalNetworkService implement them).
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Unity.Services.Multiplayer
{
    public interface IReadOnlyPlayer
    {
        string Id { get; }
        IReadOnlyDictionary<string, PlayerProperty> Properties { get; }
    }

    public interface IPlayer : IReadOnlyPlayer
    {
        void SetProperty(string key, PlayerProperty property);
    }

    public interface ISessionInfo
    {
        string Name { get; }
        string Id { get; }
    }

    /// <summary>
    /// This ISession has only some of Unity's members (it lacks Id, for one); code built against it
    /// sees only these.
    /// </summary>
    public interface ISession
    {
        event Action Changed;
        event Action RemovedFromSession;
        event Action Deleted;
        event Action<string> PlayerLeaving;

        string Name { get; }
        int MaxPlayers { get; }
        string Code { get; }
        bool IsHost { get; }
        bool IsPrivate { get; }
        int PlayerCount { get; }
        IReadOnlyList<IReadOnlyPlayer> Players { get; }
        IReadOnlyDictionary<string, SessionProperty> Properties { get; }
        SessionState State { get; }
        IPlayer CurrentPlayer { get; }

        Task SaveCurrentPlayerDataAsync();
        Task LeaveAsync();
        IHostSession AsHost();
    }

    public interface IHostSession : ISession
    {
        new bool IsPrivate { get; set; }
        new bool IsLocked { get; set; }

        void SetProperty(string key, SessionProperty property);
        Task SavePropertiesAsync();
        Task DeleteAsync();
        Task RemovePlayerAsync(string playerId);
    }

    public interface IMultiplayerService
    {
        Task<IHostSession> CreateSessionAsync(SessionOptions sessionOptions);
        Task<ISession> JoinSessionByIdAsync(string sessionId, JoinSessionOptions sessionOptions = null);
        Task<ISession> JoinSessionByCodeAsync(string joinCode, JoinSessionOptions sessionOptions = null);
        Task<QuerySessionsResults> QuerySessionsAsync(QuerySessionsOptions queryOptions);
    }
}
