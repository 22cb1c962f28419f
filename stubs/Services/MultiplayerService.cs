// Stand-in for Unity Gaming Services Multiplayer SDK (Unity.Services.Multiplayer): MultiplayerService.Instance, a session
// service kept in this process (sessions in a static registry, so every caller in the process sees them).
using System;
using System.Collections.Generic;
using System.Linq;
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
        public string HostId;
        public bool UsesNetwork;
        // Netcode was started as host for this session in this process: members who join later connect to it.
        public bool NetcodeHostedHere;
        public DateTime Created;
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
        // The Netcode client id of this member's connection to a host in this process (null: none).
        public ulong? NetcodeClientId;
        public Dictionary<string, PlayerProperty> Properties;

        public PlayerRecord(string id, Dictionary<string, PlayerProperty> properties)
        {
            Id = id;
            Properties = properties == null ? new Dictionary<string, PlayerProperty>() : new Dictionary<string, PlayerProperty>(properties);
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

    /// <summary>A member's copy of a player.</summary>
    internal sealed class SessionPlayer : IPlayer
    {
        Dictionary<string, PlayerProperty> _properties;

        public SessionPlayer(PlayerRecord record)
        {
            Id = record.Id;
            Load(record);
        }

        public string Id { get; }
        public IReadOnlyDictionary<string, PlayerProperty> Properties => _properties;

        internal Dictionary<string, PlayerProperty> PropertyTable => _properties;

        internal void Load(PlayerRecord record)
        {
            _properties = new Dictionary<string, PlayerProperty>(record.Properties);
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
        }

        public string Name { get; }
        public string Id { get; }
    }

    /// <summary>
    /// One member's view of a session. It holds its own copy of the session: the host's edits (SetProperty, IsLocked,
    /// IsPrivate) and a player's own property edits stay local until saved, then every member's copy is
    /// refreshed and its events raised when the save is answered (the next frame, on the main thread).
    /// </summary>
    internal sealed class InProcessSession : IHostSession
    {
        readonly InProcessMultiplayerService _service;
        internal readonly SessionRecord Record;
        internal readonly string PlayerId;

        SessionState _state = SessionState.Connected;
        bool _isPrivate;
        bool _isLocked;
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
        public event Action<string> PlayerLeaving;

        public string Name => Record.Name;
        public string Code => Record.Code;
        public int MaxPlayers => Record.MaxPlayers;
        public int PlayerCount => _players.Count;
        public bool IsHost => _hostId == PlayerId;
        public SessionState State => _state;
        public IReadOnlyList<IReadOnlyPlayer> Players => _players;
        public IReadOnlyDictionary<string, SessionProperty> Properties => _properties;
        public IPlayer CurrentPlayer => _players.Find(p => p.Id == PlayerId);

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

        public IHostSession AsHost()
        {
            RequireHost();
            return this;
        }

        // ---- IHostSession ----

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
                Record.IsPrivate = _isPrivate;
                Record.IsLocked = _isLocked;
                Record.Properties = new Dictionary<string, SessionProperty>(_properties);
                foreach (InProcessSession view in Record.Views.ToList())
                {
                    view.OnSessionSaved();
                }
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
                    throw new SessionException("Player " + playerId + " is not in session " + Record.Id);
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
            _isPrivate = Record.IsPrivate;
            _isLocked = Record.IsLocked;
            _hostId = Record.HostId;
            _properties = new Dictionary<string, SessionProperty>(Record.Properties);
        }

        void LoadPlayers()
        {
            _players = Record.Players.Select(p => new SessionPlayer(p)).ToList();
        }

        internal void OnPlayerJoined(PlayerRecord player)
        {
            List<SessionPlayer> players = new List<SessionPlayer>(_players);
            players.Add(new SessionPlayer(player));
            _players = players;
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
            EventRaiser.Raise(Changed);
        }

        internal void OnRemoved()
        {
            _state = SessionState.Left;
            EventRaiser.Raise(RemovedFromSession);
            EventRaiser.Raise(Changed);
        }

        internal void OnDeleted()
        {
            _state = SessionState.Deleted;
            EventRaiser.Raise(Deleted);
        }

        internal void OnSessionSaved()
        {
            LoadSession();
            EventRaiser.Raise(Changed);
        }

        internal void OnPlayerSaved(PlayerRecord player)
        {
            GetPlayerCopy(player.Id)?.Load(player);
            EventRaiser.Raise(Changed);
        }

        void RequireHost()
        {
            if (!IsHost)
            {
                throw new SessionException("Only the host of session " + Record.Id + " can do this.");
            }
        }

        void RequireConnected()
        {
            if (_state != SessionState.Connected)
            {
                throw new SessionException("Session " + Record.Id + " is not connected (" + _state + ").");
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
        public async Task<IHostSession> CreateSessionAsync(SessionOptions sessionOptions)
        {
            await Task.Yield();
            return Create(sessionOptions);
        }

        public async Task<ISession> JoinSessionByIdAsync(string sessionId, JoinSessionOptions sessionOptions = null)
        {
            await Task.Yield();
            string playerId = RequirePlayer();
            SessionRecord record = SessionRegistry.FindById(sessionId);
            if (record == null)
            {
                throw new SessionException("Session not found: " + sessionId);
            }
            if (record.IsPrivate && record.FindPlayer(playerId) == null)
            {
                throw new SessionException("Session " + sessionId + " is private: join it by code.");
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
                throw new SessionException("No session with code: " + joinCode);
            }
            return Join(record, sessionOptions);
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

        // ---- the service's work ----

        static string RequirePlayer()
        {
            IAuthenticationService auth = AuthenticationService.Instance;
            if (!auth.IsSignedIn)
            {
                throw new SessionException("The player is not signed in.");
            }
            return auth.PlayerId;
        }

        InProcessSession Create(SessionOptions options)
        {
            string playerId = RequirePlayer();
            if (options == null)
            {
                throw new ArgumentNullException(nameof(options));
            }
            if (options.MaxPlayers < 1)
            {
                throw new SessionException("MaxPlayers must be at least 1.");
            }
            SessionRecord record = new SessionRecord
            {
                Id = Guid.NewGuid().ToString("N"),
                Code = SessionRegistry.NewCode(),
                MaxPlayers = options.MaxPlayers,
                IsPrivate = options.IsPrivate,
                IsLocked = options.IsLocked,
                HostId = playerId,
                UsesNetwork = options.UsesRelayNetwork,
                Created = DateTime.UtcNow,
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
                throw new SessionException("NetworkManager.StartHost() failed.");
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
                throw new SessionException("Session " + record.Id + " is locked.");
            }
            if (record.AvailableSlots <= 0)
            {
                throw new SessionException("Session " + record.Id + " is full.");
            }
            PlayerRecord player = new PlayerRecord(playerId, options?.PlayerProperties);
            List<InProcessSession> others = record.Views.ToList();
            record.Players.Add(player);

            InProcessSession view = Attach(record, playerId);
            if (!StartNetcode(record, false, player))
            {
                record.Players.Remove(player);
                Detach(view);
                throw new SessionException("NetworkManager.StartClient() failed.");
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
            return view;
        }

        static void Detach(InProcessSession view)
        {
            view.Record.Views.Remove(view);
        }

        internal void SavePlayer(InProcessSession from, string playerId)
        {
            SessionRecord record = from.Record;
            PlayerRecord player = record.FindPlayer(playerId);
            SessionPlayer copy = from.GetPlayerCopy(playerId);
            if (player == null || copy == null)
            {
                throw new SessionException("Player " + playerId + " is not in session " + record.Id);
            }
            player.Properties = new Dictionary<string, PlayerProperty>(copy.PropertyTable);
            foreach (InProcessSession view in record.Views.ToList())
            {
                view.OnPlayerSaved(player);
            }
        }

        /// <summary>Leave or removal: the others get PlayerLeaving, the removed member's views RemovedFromSession,
        /// then the others Changed.</summary>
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
            foreach (InProcessSession view in record.Views.ToList())
            {
                Detach(view);
                view.OnDeleted();
            }
        }

        static bool Matches(SessionRecord record, FilterOption filter)
        {
            switch (filter.Field)
            {
                case FilterField.AvailableSlots:
                    return Compare(record.AvailableSlots.CompareTo(int.Parse(filter.Value)), filter.Operation);
                case FilterField.IsLocked:
                    return Compare(record.IsLocked.CompareTo(bool.Parse(filter.Value)), filter.Operation);
                // Every field other than AvailableSlots and IsLocked is compared with IsPrivate in
                // this stub. Unity's service filters on each FilterField, such as Name or
                // MaxPlayers.
                default:
                    return Compare(record.IsPrivate.CompareTo(bool.Parse(filter.Value)), filter.Operation);
            }
        }

        static bool Compare(int comparison, FilterOperation operation)
        {
            // Every operation other than Equal counts as greater-or-equal here. Unity's service
            // applies each FilterOperation (NotEqual, Less, Greater and the rest) as named.
            return operation == FilterOperation.Equal ? comparison == 0 : comparison >= 0;
        }

        static int CompareBy(SessionRecord a, SessionRecord b, SortField field)
        {
            switch (field)
            {
                case SortField.PlayerCount: return a.Players.Count.CompareTo(b.Players.Count);
                // Every sort field other than PlayerCount sorts by AvailableSlots in this stub.
                // Unity's service sorts by the field given, such as Name.
                default: return a.AvailableSlots.CompareTo(b.AvailableSlots);
            }
        }
    }
}
