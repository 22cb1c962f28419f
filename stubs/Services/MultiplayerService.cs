// Stand-in for Unity Gaming Services Multiplayer SDK (Unity.Services.Multiplayer): MultiplayerService.Instance, a session
// service kept in this process (sessions in a static registry, so every caller in the process sees them).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Unity.Netcode;
using Unity.Services.Authentication;

namespace Unity.Services.Multiplayer
{
    public static class MultiplayerService
    {
        static InProcessMultiplayerService s_instance = new InProcessMultiplayerService();

        public static IMultiplayerService Instance => s_instance;

        internal static void ResetState()
        {
            SessionRegistry.Records.Clear();
            s_instance = new InProcessMultiplayerService();
        }
    }

    /// <summary>The service side of a session: the published state every member's view is copied from.</summary>
    internal sealed class SessionRecord
    {
        public string Id;
        public string Code;
        public string Name;
        public int MaxPlayers;
        public bool IsPrivate;
        public bool IsLocked;
        public string Password;
        public string Type;
        public string HostId;
        public bool UsesNetwork;
        // Netcode was started as host for this session in this process: members who join later connect to it.
        public bool NetcodeHostedHere;
        public DateTime Created;
        public DateTime LastUpdated;
        public Dictionary<string, SessionProperty> Properties = new Dictionary<string, SessionProperty>();
        public List<PlayerRecord> Players = new List<PlayerRecord>();
        public List<InProcessSession> Views = new List<InProcessSession>();

        public int AvailableSlots => MaxPlayers - Players.Count;

        public PlayerRecord FindPlayer(string playerId)
        {
            return Players.Find(p => p.Id == playerId);
        }
    }

    internal sealed class PlayerRecord
    {
        public string Id;
        public string AllocationId = "";
        // The Netcode client id of this member's connection to a host in this process (null: none).
        public ulong? NetcodeClientId;
        public Dictionary<string, PlayerProperty> Properties;
        public DateTime Joined;
        public DateTime LastUpdated;

        public PlayerRecord(string id, Dictionary<string, PlayerProperty> properties)
        {
            Id = id;
            Properties = properties == null ? new Dictionary<string, PlayerProperty>() : new Dictionary<string, PlayerProperty>(properties);
            Joined = DateTime.UtcNow;
            LastUpdated = Joined;
        }
    }

    internal static class SessionRegistry
    {
        const string CodeCharacters = "ABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789";
        static readonly Random s_random = new Random();

        public static readonly List<SessionRecord> Records = new List<SessionRecord>();

        public static SessionRecord FindById(string id)
        {
            return Records.Find(r => r.Id == id);
        }

        public static SessionRecord FindByCode(string code)
        {
            return code == null ? null : Records.Find(r => string.Equals(r.Code, code, StringComparison.OrdinalIgnoreCase));
        }

        public static string NewCode()
        {
            string code;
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
            while (FindByCode(code) != null);
            return code;
        }
    }

    internal static class EventRaiser
    {
        // Each handler runs on its own: one that throws is logged and the others still run.
        public static void Raise(Action handlers)
        {
            if (handlers == null)
            {
                return;
            }
            foreach (Action handler in handlers.GetInvocationList())
            {
                try
                {
                    handler();
                }
                catch (Exception e)
                {
                    UnityEngine.Debug.LogException(e);
                }
            }
        }

        public static void Raise<T>(Action<T> handlers, T argument)
        {
            if (handlers == null)
            {
                return;
            }
            foreach (Action<T> handler in handlers.GetInvocationList())
            {
                try
                {
                    handler(argument);
                }
                catch (Exception e)
                {
                    UnityEngine.Debug.LogException(e);
                }
            }
        }
    }

    /// <summary>A member's copy of a player. Private properties are only in the owner's copy.</summary>
    internal sealed class SessionPlayer : IPlayer
    {
        Dictionary<string, PlayerProperty> _properties;

        public SessionPlayer(PlayerRecord record, bool ownCopy)
        {
            Id = record.Id;
            Load(record, ownCopy);
        }

        public string Id { get; }
        public string AllocationId { get; private set; }
        public IReadOnlyDictionary<string, PlayerProperty> Properties => _properties;
        public DateTime Joined { get; private set; }
        public DateTime LastUpdated { get; private set; }

        internal Dictionary<string, PlayerProperty> PropertyTable => _properties;

        internal void Load(PlayerRecord record, bool ownCopy)
        {
            AllocationId = record.AllocationId;
            Joined = record.Joined;
            LastUpdated = record.LastUpdated;
            _properties = record.Properties
                .Where(p => ownCopy || p.Value.Visibility != VisibilityPropertyOptions.Private)
                .ToDictionary(p => p.Key, p => p.Value);
        }

        public void SetAllocationId(string allocationId)
        {
            AllocationId = allocationId;
        }

        public void SetProperties(Dictionary<string, PlayerProperty> properties)
        {
            _properties = properties == null ? new Dictionary<string, PlayerProperty>() : new Dictionary<string, PlayerProperty>(properties);
        }

        public void SetProperty(string key, PlayerProperty property)
        {
            _properties[key] = property;
        }
    }

    /// <summary>What a query returns: a snapshot of a session at query time.</summary>
    internal sealed class SessionInfoSnapshot : ISessionInfo
    {
        public SessionInfoSnapshot(SessionRecord record)
        {
            Name = record.Name;
            Id = record.Id;
            HostId = record.HostId;
            AvailableSlots = record.AvailableSlots;
            MaxPlayers = record.MaxPlayers;
            IsLocked = record.IsLocked;
            HasPassword = !string.IsNullOrEmpty(record.Password);
            LastUpdated = record.LastUpdated;
            Created = record.Created;
        }

        public string Name { get; }
        public string Id { get; }
        public string Upid => null;
        public string HostId { get; }
        public int AvailableSlots { get; }
        public int MaxPlayers { get; }
        public bool IsLocked { get; }
        public bool HasPassword { get; }
        public DateTime LastUpdated { get; }
        public DateTime Created { get; }
    }

    /// <summary>
    /// One member's view of a session. It holds its own copy of the session: the host's edits (SetProperty, IsLocked,
    /// IsPrivate, Name, Password) and a player's own property edits stay local until saved, then every member's copy is
    /// refreshed and its events raised when the save is answered (the next frame, on the main thread).
    /// </summary>
    internal sealed class InProcessSession : IHostSession
    {
        readonly InProcessMultiplayerService _service;
        internal readonly SessionRecord Record;
        internal readonly string PlayerId;

        SessionState _state = SessionState.Connected;
        string _name;
        bool _isPrivate;
        bool _isLocked;
        string _password;
        bool _hasPassword;
        string _hostId;
        Dictionary<string, SessionProperty> _properties;
        List<SessionPlayer> _players;

        public InProcessSession(InProcessMultiplayerService service, SessionRecord record, string playerId)
        {
            _service = service;
            Record = record;
            PlayerId = playerId;
            LoadSession();
            LoadPlayers();
        }

        public event Action Changed;
        public event Action RemovedFromSession;
        public event Action Deleted;
        public event Action<string> SessionHostChanged;
        public event Action<SessionState> StateChanged;
        public event Action<string> PlayerJoined;
        public event Action<string> PlayerLeft;
        public event Action<string> PlayerLeaving;
        public event Action<string> PlayerHasLeft;
        public event Action SessionPropertiesChanged;
        public event Action PlayerPropertiesChanged;

        public string Id => Record.Id;
        public string Code => Record.Code;
        public string Type => Record.Type;
        public int MaxPlayers => Record.MaxPlayers;
        public bool HasPassword => _hasPassword;
        public int AvailableSlots => MaxPlayers - _players.Count;
        public int PlayerCount => _players.Count;
        public bool IsHost => _hostId == PlayerId;
        public SessionState State => _state;
        public IReadOnlyList<IReadOnlyPlayer> Players => _players;
        public IReadOnlyDictionary<string, SessionProperty> Properties => _properties;
        public IPlayer CurrentPlayer => _players.Find(p => p.Id == PlayerId);

        public string Name
        {
            get { return _name; }
            set { RequireHost(); _name = value; }
        }

        public bool IsPrivate
        {
            get { return _isPrivate; }
            set { RequireHost(); _isPrivate = value; }
        }

        public bool IsLocked
        {
            get { return _isLocked; }
            set { RequireHost(); _isLocked = value; }
        }

        public string Password
        {
            get { return IsHost ? _password : null; }
            set { RequireHost(); _password = value; }
        }

        /// <summary>Setting it hands the host role to that member at once.</summary>
        public string Host
        {
            get { return _hostId; }
            set { RequireHost(); _service.TransferHost(Record, value); }
        }

        IReadOnlyList<IPlayer> IHostSession.Players
        {
            get { return _players; }
            set { throw new NotSupportedException("The player list is kept by the service: players join, leave or are removed."); }
        }

        // ---- ISession ----

        public Task SaveCurrentPlayerDataAsync()
        {
            return Run(() =>
            {
                RequireConnected();
                _service.SavePlayer(this, PlayerId);
            });
        }

        public Task LeaveAsync()
        {
            return Run(() =>
            {
                if (_state != SessionState.Connected)
                {
                    return;
                }
                _service.RemovePlayer(Record, PlayerId);
            });
        }

        public Task RefreshAsync()
        {
            return Run(() =>
            {
                RequireConnected();
                LoadSession();
                LoadPlayers();
            });
        }

        public Task ReconnectAsync()
        {
            return Run(() =>
            {
                if (SessionRegistry.FindById(Record.Id) == null || Record.FindPlayer(PlayerId) == null)
                {
                    throw new SessionException("Cannot reconnect: not a member of session " + Record.Id, SessionError.SessionNotFound);
                }
                if (!Record.Views.Contains(this))
                {
                    Record.Views.Add(this);
                }
                LoadSession();
                LoadPlayers();
                SetState(SessionState.Connected);
            });
        }

        public IHostSession AsHost()
        {
            RequireHost();
            return this;
        }

        // ---- IHostSession ----

        public void SetProperties(Dictionary<string, SessionProperty> properties)
        {
            RequireHost();
            _properties = properties == null ? new Dictionary<string, SessionProperty>() : new Dictionary<string, SessionProperty>(properties);
        }

        public void SetProperty(string key, SessionProperty property)
        {
            RequireHost();
            _properties[key] = property;
        }

        public Task SavePropertiesAsync()
        {
            return Run(() =>
            {
                RequireConnected();
                RequireHost();
                Record.Name = _name;
                Record.IsPrivate = _isPrivate;
                Record.IsLocked = _isLocked;
                Record.Password = _password;
                Record.Properties = new Dictionary<string, SessionProperty>(_properties);
                Record.LastUpdated = DateTime.UtcNow;
                foreach (InProcessSession view in Record.Views.ToList())
                {
                    view.OnSessionSaved();
                }
            });
        }

        public Task SavePlayerDataAsync(string playerId)
        {
            return Run(() =>
            {
                RequireConnected();
                RequireHost();
                _service.SavePlayer(this, playerId);
            });
        }

        public Task DeleteAsync()
        {
            return Run(() =>
            {
                RequireConnected();
                RequireHost();
                _service.Delete(Record);
            });
        }

        public Task RemovePlayerAsync(string playerId)
        {
            return Run(() =>
            {
                RequireConnected();
                RequireHost();
                if (Record.FindPlayer(playerId) == null)
                {
                    throw new SessionException("Player " + playerId + " is not in session " + Record.Id, SessionError.SessionNotFound);
                }
                _service.RemovePlayer(Record, playerId);
            });
        }

        // ---- copies and events, called by the service ----

        internal SessionPlayer GetPlayerCopy(string playerId)
        {
            return _players.Find(p => p.Id == playerId);
        }

        internal void LoadSession()
        {
            _name = Record.Name;
            _isPrivate = Record.IsPrivate;
            _isLocked = Record.IsLocked;
            _password = Record.Password;
            _hasPassword = !string.IsNullOrEmpty(Record.Password);
            _hostId = Record.HostId;
            bool host = IsHost;
            _properties = Record.Properties
                .Where(p => host || p.Value.Visibility != VisibilityPropertyOptions.Private)
                .ToDictionary(p => p.Key, p => p.Value);
        }

        void LoadPlayers()
        {
            _players = Record.Players.Select(p => new SessionPlayer(p, p.Id == PlayerId)).ToList();
        }

        internal void OnPlayerJoined(PlayerRecord player)
        {
            List<SessionPlayer> players = new List<SessionPlayer>(_players);
            players.Add(new SessionPlayer(player, player.Id == PlayerId));
            _players = players;
            EventRaiser.Raise(PlayerJoined, player.Id);
            EventRaiser.Raise(Changed);
        }

        internal void OnPlayerLeaving(string playerId)
        {
            EventRaiser.Raise(PlayerLeaving, playerId);
        }

        internal void OnPlayerLeft(string playerId, bool hostChanged)
        {
            _players = _players.Where(p => p.Id != playerId).ToList();
            if (hostChanged)
            {
                LoadSession();
            }
            EventRaiser.Raise(PlayerLeft, playerId);
            EventRaiser.Raise(PlayerHasLeft, playerId);
            if (hostChanged)
            {
                EventRaiser.Raise(SessionHostChanged, _hostId);
            }
            EventRaiser.Raise(Changed);
        }

        internal void OnRemoved()
        {
            SetState(SessionState.Left);
            EventRaiser.Raise(RemovedFromSession);
            EventRaiser.Raise(Changed);
        }

        internal void OnDeleted()
        {
            SetState(SessionState.Deleted);
            EventRaiser.Raise(Deleted);
        }

        internal void OnSessionSaved()
        {
            LoadSession();
            EventRaiser.Raise(SessionPropertiesChanged);
            EventRaiser.Raise(Changed);
        }

        internal void OnHostChanged()
        {
            LoadSession();
            EventRaiser.Raise(SessionHostChanged, _hostId);
            EventRaiser.Raise(Changed);
        }

        internal void OnPlayerSaved(PlayerRecord player)
        {
            SessionPlayer copy = GetPlayerCopy(player.Id);
            if (copy != null)
            {
                copy.Load(player, player.Id == PlayerId);
            }
            EventRaiser.Raise(PlayerPropertiesChanged);
            EventRaiser.Raise(Changed);
        }

        void SetState(SessionState state)
        {
            _state = state;
            EventRaiser.Raise(StateChanged, state);
        }

        void RequireHost()
        {
            if (!IsHost)
            {
                throw new SessionException("Only the host of session " + Record.Id + " can do this.", SessionError.Forbidden);
            }
        }

        void RequireConnected()
        {
            if (_state != SessionState.Connected)
            {
                throw new SessionException("Session " + Record.Id + " is not connected (" + _state + ").", SessionError.SessionNotFound);
            }
        }

        // Runs the work after the caller has the task (a service call answers later, on the main thread's next frame);
        // a failure faults the task, as an awaited service call would report it.
        static async Task Run(Action work)
        {
            await Task.Yield();
            work();
        }
    }

    internal sealed class InProcessMultiplayerService : IMultiplayerService
    {
        readonly Dictionary<string, ISession> _sessions = new Dictionary<string, ISession>();

        public IReadOnlyDictionary<string, ISession> Sessions => new Dictionary<string, ISession>(_sessions);

        public event Action<ISession> SessionAdded;
        public event Action<ISession> SessionRemoved;

        public async Task<IHostSession> CreateSessionAsync(SessionOptions sessionOptions)
        {
            await Task.Yield();
            return Create(null, sessionOptions);
        }

        public async Task<ISession> CreateOrJoinSessionAsync(string sessionId, SessionOptions sessionOptions)
        {
            await Task.Yield();
            SessionRecord record = SessionRegistry.FindById(sessionId);
            if (record == null)
            {
                return Create(sessionId, sessionOptions);
            }
            return Join(record, new JoinSessionOptions { PlayerProperties = sessionOptions?.PlayerProperties });
        }

        public async Task<ISession> JoinSessionByIdAsync(string sessionId, JoinSessionOptions sessionOptions = null)
        {
            await Task.Yield();
            string playerId = RequirePlayer();
            SessionRecord record = SessionRegistry.FindById(sessionId);
            if (record == null)
            {
                throw new SessionException("Session not found: " + sessionId, SessionError.SessionNotFound);
            }
            if (record.IsPrivate && record.FindPlayer(playerId) == null)
            {
                throw new SessionException("Session " + sessionId + " is private: join it by code.", SessionError.Forbidden);
            }
            return Join(record, sessionOptions);
        }

        public async Task<ISession> JoinSessionByCodeAsync(string joinCode, JoinSessionOptions sessionOptions = null)
        {
            await Task.Yield();
            RequirePlayer();
            SessionRecord record = SessionRegistry.FindByCode(joinCode);
            if (record == null)
            {
                throw new SessionException("No session with code: " + joinCode, SessionError.SessionNotFound);
            }
            return Join(record, sessionOptions);
        }

        public async Task<ISession> ReconnectToSessionAsync(string sessionId, ReconnectSessionOptions options = null)
        {
            await Task.Yield();
            string playerId = RequirePlayer();
            SessionRecord record = SessionRegistry.FindById(sessionId);
            if (record == null || record.FindPlayer(playerId) == null)
            {
                throw new SessionException("Not a member of session: " + sessionId, SessionError.SessionNotFound);
            }
            InProcessSession view = Attach(record, playerId);
            StartNetcode(record, record.HostId == playerId);
            return view;
        }

        public async Task<ISession> MatchmakeSessionAsync(MatchmakerOptions matchOptions, SessionOptions sessionOptions, CancellationToken cancellationToken = default)
        {
            throw new SessionException("There is no matchmaker in the in-process service.", SessionError.NotSupported);
        }

        /// <summary>Joins the oldest public, unlocked session with a free slot; else creates one from sessionOptions.</summary>
        public async Task<ISession> MatchmakeSessionAsync(QuickJoinOptions quickJoinOptions, SessionOptions sessionOptions)
        {
            await Task.Yield();
            RequirePlayer();
            SessionRecord record = SessionRegistry.Records
                .Where(r => !r.IsPrivate && !r.IsLocked && r.AvailableSlots > 0)
                .OrderBy(r => r.Created)
                .FirstOrDefault();
            if (record != null)
            {
                return Join(record, new JoinSessionOptions { PlayerProperties = sessionOptions?.PlayerProperties });
            }
            if (sessionOptions == null)
            {
                throw new SessionException("No session to quick-join.", SessionError.SessionNotFound);
            }
            return Create(null, sessionOptions);
        }

        /// <summary>Public sessions that pass every filter, sorted by the sort options (then oldest first), at most Count.</summary>
        public async Task<QuerySessionsResults> QuerySessionsAsync(QuerySessionsOptions queryOptions)
        {
            await Task.Yield();
            RequirePlayer();
            QuerySessionsOptions options = queryOptions ?? new QuerySessionsOptions();
            List<SessionRecord> found = SessionRegistry.Records.Where(r => !r.IsPrivate).ToList();
            if (options.FilterOptions != null)
            {
                foreach (FilterOption filter in options.FilterOptions)
                {
                    found = found.Where(r => Matches(r, filter)).ToList();
                }
            }
            List<SortOption> sorts = options.SortOptions ?? new List<SortOption>();
            found.Sort((a, b) =>
            {
                foreach (SortOption sort in sorts)
                {
                    int c = CompareBy(a, b, sort.Field);
                    if (c != 0)
                    {
                        return sort.Order == SortOrder.Descending ? -c : c;
                    }
                }
                return a.Created.CompareTo(b.Created);
            });
            if (options.Count > 0 && found.Count > options.Count)
            {
                found = found.GetRange(0, options.Count);
            }
            List<ISessionInfo> infos = found.Select(r => (ISessionInfo)new SessionInfoSnapshot(r)).ToList();
            return new QuerySessionsResults(infos, null, options, null, null);
        }

        public async Task<List<string>> GetJoinedSessionIdsAsync()
        {
            await Task.Yield();
            string playerId = RequirePlayer();
            return SessionRegistry.Records.Where(r => r.FindPlayer(playerId) != null).Select(r => r.Id).ToList();
        }

        // ---- the service's work ----

        static string RequirePlayer()
        {
            IAuthenticationService auth = AuthenticationService.Instance;
            if (!auth.IsSignedIn)
            {
                throw new SessionException("The player is not signed in.", SessionError.NotAuthorized);
            }
            return auth.PlayerId;
        }

        InProcessSession Create(string sessionId, SessionOptions options)
        {
            string playerId = RequirePlayer();
            if (options == null)
            {
                throw new ArgumentNullException(nameof(options));
            }
            if (options.MaxPlayers < 1)
            {
                throw new SessionException("MaxPlayers must be at least 1.", SessionError.Unknown);
            }
            DateTime now = DateTime.UtcNow;
            SessionRecord record = new SessionRecord
            {
                Id = sessionId ?? Guid.NewGuid().ToString("N"),
                Code = SessionRegistry.NewCode(),
                MaxPlayers = options.MaxPlayers,
                IsPrivate = options.IsPrivate,
                IsLocked = options.IsLocked,
                Password = options.Password,
                Type = options.Type,
                HostId = playerId,
                UsesNetwork = options.UsesRelayNetwork,
                Created = now,
                LastUpdated = now,
            };
            record.Name = string.IsNullOrEmpty(options.Name) ? record.Id : options.Name;
            if (options.SessionProperties != null)
            {
                record.Properties = new Dictionary<string, SessionProperty>(options.SessionProperties);
            }
            record.Players.Add(new PlayerRecord(playerId, options.PlayerProperties));
            SessionRegistry.Records.Add(record);

            InProcessSession view = Attach(record, playerId);
            if (!StartNetcode(record, true))
            {
                SessionRegistry.Records.Remove(record);
                Detach(view);
                throw new SessionException("NetworkManager.StartHost() failed.", SessionError.NetworkSetupFailed);
            }
            return view;
        }

        InProcessSession Join(SessionRecord record, JoinSessionOptions options)
        {
            string playerId = RequirePlayer();
            if (record.FindPlayer(playerId) != null)
            {
                // Already a member (e.g. joined before from this process): a new view of the same membership.
                return Attach(record, playerId);
            }
            if (record.IsLocked)
            {
                throw new SessionException("Session " + record.Id + " is locked.", SessionError.SessionLocked);
            }
            if (record.AvailableSlots <= 0)
            {
                throw new SessionException("Session " + record.Id + " is full.", SessionError.SessionFull);
            }
            PlayerRecord player = new PlayerRecord(playerId, options?.PlayerProperties);
            List<InProcessSession> others = record.Views.ToList();
            record.Players.Add(player);
            record.LastUpdated = DateTime.UtcNow;

            InProcessSession view = Attach(record, playerId);
            if (!StartNetcode(record, false, player))
            {
                record.Players.Remove(player);
                Detach(view);
                throw new SessionException("NetworkManager.StartClient() failed.", SessionError.NetworkSetupFailed);
            }
            foreach (InProcessSession other in others)
            {
                other.OnPlayerJoined(player);
            }
            return view;
        }

        // Where the real SDK starts Netcode for a session with a network (WithRelayNetwork): host on create,
        // client on join. Nothing to do without a NetworkManager; when it already runs in this process as this
        // session's host, the joiner's client connects to it instead. A player of another profile plays another
        // person's game, whose own Netcode is not this process's.
        static bool StartNetcode(SessionRecord record, bool asHost, PlayerRecord joiner = null)
        {
            if (!record.UsesNetwork)
            {
                return true;
            }
            NetworkManager networkManager = NetworkManager.Singleton;
            if (networkManager == null)
            {
                return true;
            }
            if (networkManager.IsListening)
            {
                if (joiner != null && record.NetcodeHostedHere && networkManager.IsHost)
                {
                    joiner.NetcodeClientId = networkManager.ConnectRemoteClient();
                }
                return true;
            }
            if (AuthenticationService.Instance.Profile != "default")
            {
                return true;
            }
            record.NetcodeHostedHere = asHost;
            return asHost ? networkManager.StartHost() : networkManager.StartClient();
        }

        InProcessSession Attach(SessionRecord record, string playerId)
        {
            InProcessSession view = new InProcessSession(this, record, playerId);
            record.Views.Add(view);
            _sessions[record.Id] = view;
            EventRaiser.Raise(SessionAdded, (ISession)view);
            return view;
        }

        void Detach(InProcessSession view)
        {
            view.Record.Views.Remove(view);
            if (_sessions.TryGetValue(view.Record.Id, out ISession current) && current == view)
            {
                _sessions.Remove(view.Record.Id);
                EventRaiser.Raise(SessionRemoved, (ISession)view);
            }
        }

        internal void SavePlayer(InProcessSession from, string playerId)
        {
            SessionRecord record = from.Record;
            PlayerRecord player = record.FindPlayer(playerId);
            SessionPlayer copy = from.GetPlayerCopy(playerId);
            if (player == null || copy == null)
            {
                throw new SessionException("Player " + playerId + " is not in session " + record.Id, SessionError.SessionNotFound);
            }
            Dictionary<string, PlayerProperty> properties = new Dictionary<string, PlayerProperty>(copy.PropertyTable);
            if (playerId != from.PlayerId)
            {
                // The host's copy lacks the player's private properties: keep them.
                foreach (KeyValuePair<string, PlayerProperty> pair in player.Properties)
                {
                    if (pair.Value.Visibility == VisibilityPropertyOptions.Private && !properties.ContainsKey(pair.Key))
                    {
                        properties[pair.Key] = pair.Value;
                    }
                }
            }
            player.Properties = properties;
            player.AllocationId = copy.AllocationId;
            player.LastUpdated = DateTime.UtcNow;
            foreach (InProcessSession view in record.Views.ToList())
            {
                view.OnPlayerSaved(player);
            }
        }

        /// <summary>Leave or removal: the others get PlayerLeaving, the removed member's views RemovedFromSession,
        /// then the others PlayerLeft/PlayerHasLeft (and SessionHostChanged if the host went) and Changed.</summary>
        internal void RemovePlayer(SessionRecord record, string playerId)
        {
            PlayerRecord player = record.FindPlayer(playerId);
            if (player == null)
            {
                return;
            }
            List<InProcessSession> removed = record.Views.Where(v => v.PlayerId == playerId).ToList();
            List<InProcessSession> others = record.Views.Where(v => v.PlayerId != playerId).ToList();

            foreach (InProcessSession view in others)
            {
                view.OnPlayerLeaving(playerId);
            }

            record.Players.Remove(player);
            record.LastUpdated = DateTime.UtcNow;
            bool hostChanged = record.HostId == playerId && record.Players.Count > 0;
            if (hostChanged)
            {
                record.HostId = record.Players[0].Id;
            }
            if (record.Players.Count == 0)
            {
                SessionRegistry.Records.Remove(record);
            }

            foreach (InProcessSession view in removed)
            {
                Detach(view);
                view.OnRemoved();
            }
            foreach (InProcessSession view in others)
            {
                view.OnPlayerLeft(playerId, hostChanged);
            }
            // The removed member's game shuts its client down: the host here sees it disconnect.
            if (player.NetcodeClientId.HasValue && NetworkManager.Singleton != null)
            {
                NetworkManager.Singleton.DisconnectClient(player.NetcodeClientId.Value);
            }
        }

        internal void Delete(SessionRecord record)
        {
            SessionRegistry.Records.Remove(record);
            List<InProcessSession> views = record.Views.ToList();
            foreach (InProcessSession view in views)
            {
                Detach(view);
                view.OnDeleted();
            }
        }

        internal void TransferHost(SessionRecord record, string playerId)
        {
            if (record.FindPlayer(playerId) == null)
            {
                throw new SessionException("Player " + playerId + " is not in session " + record.Id, SessionError.SessionNotFound);
            }
            record.HostId = playerId;
            record.LastUpdated = DateTime.UtcNow;
            foreach (InProcessSession view in record.Views.ToList())
            {
                view.OnHostChanged();
            }
        }

        static bool Matches(SessionRecord record, FilterOption filter)
        {
            switch (filter.Field)
            {
                case FilterField.AvailableSlots:
                    if (!int.TryParse(filter.Value, out int slots))
                    {
                        throw new SessionException("AvailableSlots filter needs a number: " + filter.Value, SessionError.Unknown);
                    }
                    return Compare(record.AvailableSlots.CompareTo(slots), filter.Operation);
                case FilterField.IsLocked:
                    return CompareFlag(record.IsLocked, filter);
                case FilterField.IsPrivate:
                    return CompareFlag(record.IsPrivate, filter);
                case FilterField.Name:
                    return CompareText(record.Name, filter);
                default:
                    PropertyIndex index = PropertyIndex.String1 + (filter.Field - FilterField.StringIndex1);
                    SessionProperty property = record.Properties.Values.FirstOrDefault(p => p.Index == index);
                    return property != null && CompareText(property.Value, filter);
            }
        }

        static bool CompareFlag(bool value, FilterOption filter)
        {
            if (!bool.TryParse(filter.Value, out bool wanted))
            {
                throw new SessionException("Filter on " + filter.Field + " needs True or False: " + filter.Value, SessionError.Unknown);
            }
            return Compare(value.CompareTo(wanted), filter.Operation);
        }

        static bool CompareText(string value, FilterOption filter)
        {
            value = value ?? "";
            if (filter.Operation == FilterOperation.Contains)
            {
                return value.Contains(filter.Value ?? "", StringComparison.Ordinal);
            }
            return Compare(string.CompareOrdinal(value, filter.Value ?? ""), filter.Operation);
        }

        static bool Compare(int comparison, FilterOperation operation)
        {
            switch (operation)
            {
                case FilterOperation.Equal: return comparison == 0;
                case FilterOperation.NotEqual: return comparison != 0;
                case FilterOperation.Less: return comparison < 0;
                case FilterOperation.LessOrEqual: return comparison <= 0;
                case FilterOperation.Greater: return comparison > 0;
                case FilterOperation.GreaterOrEqual: return comparison >= 0;
                default: return comparison == 0;
            }
        }

        static int CompareBy(SessionRecord a, SessionRecord b, SortField field)
        {
            switch (field)
            {
                case SortField.PlayerCount: return a.Players.Count.CompareTo(b.Players.Count);
                case SortField.AvailableSlots: return a.AvailableSlots.CompareTo(b.AvailableSlots);
                default: return string.CompareOrdinal(a.Name, b.Name);
            }
        }
    }
}
