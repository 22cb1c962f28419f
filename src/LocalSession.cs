/*
 * Implements the Multiplayer services' session interfaces with data held in this process and
 * carried over Netcode. LocalReadOnlyPlayer stores one member's id, timestamps, properties and IP
 * address and port. LocalSession keeps the player array, properties and host id; AddPlayer,
 * RemovePlayer, SetState and UpdateProperties change that data, and the On... methods raise the
 * matching events. LocalSessionInfo is a fixed snapshot of a LocalSession used for listing. Each
 * class writes and reads its fields in NetworkSerialize. Leaving and saving go through the
 * LocalNetworkService component on the NetworkManager singleton.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Framework;
using Unity.Netcode;
using Unity.Netcode.Transports.UTP;
using Unity.Services.Authentication;
using Unity.Services.Multiplayer;
using UnityEngine;

#region Classes

/// <summary>
/// Within this class only NetworkSerialize assigns the fields, when reading from a buffer;
/// everything else exposes them read-only.
/// </summary>
[Serializable]
public class LocalReadOnlyPlayer : IReadOnlyPlayer, INetworkSerializable
{
    #region Variables

    protected string _id;
    protected string _allocationId;
    protected Dictionary<string, PlayerProperty> _properties;
    protected DateTime _joinTime;
    protected DateTime _lastUpdatedTime;
    /// <summary>
    /// Port and address text are combined by GetEndPoint, and both travel in NetworkSerialize.
    /// </summary>
    protected ushort _port;
    protected string _address;

    #endregion

    #region Properties

    public string Id { get { return _id; } }
    public string AllocationId { get { return _allocationId; } }
    public IReadOnlyDictionary<string, PlayerProperty> Properties { get { return _properties; } }
    public DateTime Joined { get { return _joinTime; } }
    public DateTime LastUpdated { get { return _lastUpdatedTime; } }

    #endregion

    #region Functions

    public System.Net.IPEndPoint GetEndPoint()
    {
        // IPAddress.Parse throws FormatException if _address is not an IPv4 or IPv6 literal, and
        // ArgumentNullException if it was never set.
        return new System.Net.IPEndPoint(System.Net.IPAddress.Parse(_address), _port);
    }

    #endregion

    #region Network

    /// <summary>
    /// Reading and writing run the same call sequence, so reordering or inserting a field changes
    /// the wire layout, and a peer using another order misreads every later field.
    /// </summary>
    public void NetworkSerialize<T>(BufferSerializer<T> serializer) where T : IReaderWriter
    {
        serializer.SerializeValue(ref _id);
        serializer.SerializeValue(ref _allocationId);
        serializer.SerializeValue(ref _joinTime);
        serializer.SerializeValue(ref _lastUpdatedTime);
        serializer.SerializeValue(ref _port);
        serializer.SerializeValue(ref _address);
        serializer.SerializeValue(ref _properties);
    }
    #endregion

}

/// <summary>
/// Per-client view of a session: the shared fields plus _currentPlayerID, which lets IsHost and
/// CurrentPlayer answer for the local player.
/// </summary>
[Serializable]
public class LocalSession : ISession, INetworkSerializable
{
    #region Variables

    protected string _name;
    protected string _sessionID;
    protected int _maxPlayers;
    protected bool _isLocked;
    protected string _type;
    protected string _joinCode;
    protected bool _isPrivate;
    /// <summary>
    /// AddPlayer and RemovePlayer assign a new value rather than editing in place; Players,
    /// PlayerCount and AvailableSlots read it directly, so it must not be null once the session is
    /// in use.
    /// </summary>
    protected LocalPlayer[] _players;
    protected Dictionary<string, SessionProperty> _properties;
    protected SessionState _state;
    protected string _hostPlayerID;
    protected string _currentPlayerID;
    protected bool _hasPassword;
    protected ushort _transportPort;

    #endregion

    #region Events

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

    #endregion

    #region Properties

    public string Name { get { return _name;  } }
    public string Id { get { return _sessionID; } }
    public bool HasPassword { get { return _hasPassword; } }
    /// <summary>
    /// Derived on each read, e.g. 4 max with 3 entries gives 1; it is not clamped, so more entries
    /// than _maxPlayers yields a negative value.
    /// </summary>
    public int AvailableSlots { get { return _maxPlayers - _players.Length; } }
    public int MaxPlayers { get { return _maxPlayers; } }
    public bool IsLocked { get { return _isLocked; } }
    public string Code { get { return _joinCode; } }
    public bool IsHost { get { return _currentPlayerID == _hostPlayerID; } }
    public bool IsPrivate { get { return _isPrivate; } }
    public string Type { get { return _type; } }
    public int PlayerCount { get { return _players.Length; } }
    public IReadOnlyList<IReadOnlyPlayer> Players { get { return _players; } }
    public IReadOnlyDictionary<string, SessionProperty> Properties { get { return _properties; } }
    public string Host { get { return _hostPlayerID; } }
    public SessionState State { get { return _state; } }
    /// <summary>
    /// Linear search through _players; gives null when the local id has no entry.
    /// </summary>
    public IPlayer CurrentPlayer { get { return GetPlayer(_currentPlayerID); } }
    public ushort TransportPort { get { return _transportPort; } }

    #endregion

    #region Constructor

    public LocalSession()
    {
    }

    /// <summary>
    /// The protected fields of hostSession are readable here because LocalHostSession derives from
    /// LocalSession. _properties and _players are reference types, so this view starts out sharing
    /// the host's dictionary and array until one side reassigns them.
    /// </summary>
    public LocalSession(LocalHostSession hostSession, string joiningPlayerID)
    {
        this._name = hostSession._name;
        this._isPrivate = hostSession._isPrivate;
        this._isLocked = hostSession._isLocked;
        this._type = hostSession._type;
        this._properties = hostSession._properties;
        this._maxPlayers = hostSession._maxPlayers;
        this._hasPassword = hostSession._hasPassword;
        this._joinCode = hostSession._joinCode;
        this._hostPlayerID = hostSession._hostPlayerID;
        this._players = hostSession._players;
        this._state = hostSession._state;
        this._sessionID = hostSession._sessionID;
        this._transportPort = hostSession._transportPort;
        this._currentPlayerID = joiningPlayerID;
    }

    #endregion

    #region Functions

    /// <summary>
    /// Does not look for an existing entry with the same id before adding.
    /// </summary>
    public void AddPlayer(LocalPlayer joiningPlayer)
    {
        _players = _players.WithAddedElement(joiningPlayer);
    }

    /// <summary>
    /// Builds a fresh array of every entry whose Id differs, so all entries with that id go, and an
    /// unknown id yields a copy with the same contents. Because a new array is assigned, a _players
    /// shared with the host session through the constructor stops being shared here.
    /// </summary>
    public void RemovePlayer(string playerID)
    {
        List<LocalPlayer> newPlayers = new List<LocalPlayer>();
        for (int i = 0; i < _players.Length; i++)
        {
            if (_players[i].Id != playerID)
            {
                newPlayers.Add(_players[i]);
            }
        }

        _players = newPlayers.ToArray();
    }

    /// <summary>
    /// Raises PlayerJoined before Changed but leaves _players alone, so call AddPlayer first if
    /// handlers should see the entry in Players.
    /// </summary>
    public void OnPlayerJoined(string playerID)
    {
        PlayerJoined?.Invoke(playerID);
        Changed?.Invoke();
    }

    /// <summary>
    /// Fires PlayerLeaving, PlayerLeft and PlayerHasLeft in that order with the same id, then
    /// Changed; _players is left as is, and RemovePlayer is a separate step.
    /// </summary>
    public void OnPlayerLeft(string playerID)
    {
        PlayerLeaving?.Invoke(playerID);
        PlayerLeft?.Invoke(playerID);
        PlayerHasLeft?.Invoke(playerID);
        Changed?.Invoke();
    }

    public void OnCurrentPlayerRemoved()
    {
        RemovedFromSession?.Invoke();
        Changed?.Invoke();
    }

    /// <summary>
    /// Stores the state before raising StateChanged, so handlers that read State already see the
    /// new value.
    /// </summary>
    public void SetState(SessionState state)
    {
        _state = state;
        StateChanged?.Invoke(state);
        Changed?.Invoke();
    }

    public void OnPlayerPropertiesChanged()
    {
        PlayerPropertiesChanged?.Invoke();
        Changed?.Invoke();
    }

    /// <summary>
    /// Raises only Deleted, without the Changed event the other notification methods add.
    /// </summary>
    public void OnCancelled()
    {
        Deleted?.Invoke();
    }

    public void OnSessionPropertiesChanged()
    {
        SessionPropertiesChanged?.Invoke();
        Changed?.Invoke();
    }

    #endregion

    #region Async

    /// <summary>
    /// Runs synchronously and returns a completed task; it needs a LocalNetworkService on the
    /// NetworkManager singleton's GameObject, otherwise GetComponent finds nothing and the next
    /// call fails.
    /// </summary>
    public System.Threading.Tasks.Task SaveCurrentPlayerDataAsync()
    {
        LocalNetworkService networkService = NetworkManager.Singleton.GetComponent<LocalNetworkService>();
        networkService.SavePlayerProperties(_currentPlayerID);
        return System.Threading.Tasks.Task.CompletedTask;
    }

    /// <summary>
    /// Asks the service to leave, then raises RemovedFromSession and Changed locally, all before
    /// the completed task is returned.
    /// </summary>
    public System.Threading.Tasks.Task LeaveAsync()
    {
        LocalNetworkService networkService = NetworkManager.Singleton.GetComponent<LocalNetworkService>();
        networkService.LeaveCurrentSession();
        OnCurrentPlayerRemoved();
        return System.Threading.Tasks.Task.CompletedTask;
    }

    public System.Threading.Tasks.Task RefreshAsync()
    {
        throw new NotImplementedException();
    }

    public System.Threading.Tasks.Task ReconnectAsync()
    {
        throw new NotImplementedException();
    }

    /// <summary>
    /// Returns null unless this instance is actually a LocalHostSession.
    /// </summary>
    public IHostSession AsHost()
    {
        return this as LocalHostSession;
    }

    #endregion

    #region Extra functions

    public void OnSessionHostChanged(string playerID)
    {
        SessionHostChanged?.Invoke(playerID);
        throw new NotImplementedException();
    }

    /// <summary>
    /// Keeps the caller's dictionary reference, so later edits to it show through Properties; no
    /// event is raised here, and OnSessionPropertiesChanged is separate.
    /// </summary>
    public void UpdateProperties(Dictionary<string, SessionProperty> hostProperties)
    {
        _properties = hostProperties;
    }

    /// <summary>
    /// First matching index, or -1 when no entry has that id.
    /// </summary>
    public int GetPlayerIndex(string playerID)
    {
        for (int i = 0; i < _players.Length; i++)
        {
            if (_players[i].Id == playerID)
            {
                return i;
            }
        }
        return -1;
    }

    /// <summary>
    /// First match or null; CurrentPlayer and GetHostEndPoint rely on this search.
    /// </summary>
    public LocalPlayer GetPlayer(string playerID)
    {
        for (int i = 0; i < _players.Length; i++)
        {
            if (_players[i].Id == playerID)
            {
                return _players[i];
            }
        }
        return null;
    }

    /// <summary>
    /// If the host id has no entry in _players, GetPlayer returns null and the GetEndPoint call
    /// throws NullReferenceException.
    /// </summary>
    public System.Net.IPEndPoint GetHostEndPoint()
    {
        var hostPlayer = GetPlayer(_hostPlayerID);
        return hostPlayer.GetEndPoint();
    }

    #endregion

    #region Network

    /// <summary>
    /// Virtual so a derived class such as LocalHostSession can override it. The reader must follow
    /// the exact field sequence the writer used, and _currentPlayerID travels too, so a receiver
    /// takes the sender's current player id unless it overwrites it afterwards.
    /// </summary>
    public virtual void NetworkSerialize<T>(BufferSerializer<T> serializer) where T : IReaderWriter
    {
        serializer.SerializeValue(ref _sessionID);
        serializer.SerializeValue(ref _hostPlayerID);
        serializer.SerializeValue(ref _name);
        serializer.SerializeValue(ref _maxPlayers);
        serializer.SerializeValue(ref _isLocked);
        serializer.SerializeValue(ref _hasPassword);
        serializer.SerializeValue(ref _type);
        serializer.SerializeValue(ref _transportPort);
        serializer.SerializeValue(ref _joinCode);
        serializer.SerializeValue(ref _isPrivate);
        serializer.SerializeValue(ref _players);
        serializer.SerializeValue(ref _hostPlayerID);
        serializer.SerializeValue(ref _state);
        serializer.SerializeValue(ref _currentPlayerID);
        serializer.SerializeValue(ref _properties);
    }
    #endregion
}

/// <summary>
/// Snapshot taken from a LocalSession at construction; later changes to that session do not flow
/// into it.
/// </summary>
[Serializable]
public class LocalSessionInfo : ISessionInfo, INetworkSerializable
{
    #region Variables

    protected string _name;
    protected string _sessionID;
    protected string _hostPlayerID;
    protected int _availableSlots;
    protected int _maxPlayers;
    protected bool _isLocked;
    protected bool _hasPassword;
    protected DateTime _lastUpdatedTime;
    protected DateTime _createdTime;
    protected ushort _transportPort;

    #endregion

    #region Properties

    public string Name { get { return _name; } }
    public string Id { get { return _sessionID; } }
    /// <summary>
    /// Always null here.
    /// </summary>
    public string Upid { get { return null; } }
    public string HostId { get { return _hostPlayerID; } }
    public int AvailableSlots { get { return _availableSlots; } }
    public int MaxPlayers { get { return _maxPlayers; } }
    public bool IsLocked { get { return _isLocked; } }
    public bool HasPassword { get { return _hasPassword; } }
    public DateTime LastUpdated { get { return _lastUpdatedTime; } }
    public DateTime Created { get { return _createdTime; } }

    #endregion

    #region Constructor

    public LocalSessionInfo()
    {

    }

    /// <summary>
    /// Copies values, including AvailableSlots as computed at this moment; both timestamps get
    /// DateTime.Now local time, so Created marks when this snapshot was built.
    /// </summary>
    public LocalSessionInfo(LocalSession session)
    {
        _name = session.Name;
        _sessionID = session.Id;
        _hostPlayerID = session.Host;
        _availableSlots = session.AvailableSlots;
        _maxPlayers = session.MaxPlayers;
        _isLocked = session.IsLocked;
        _hasPassword = session.HasPassword;
        _transportPort = session.TransportPort;
        _lastUpdatedTime = DateTime.Now;
        _createdTime = DateTime.Now;
    }

    #endregion

    #region Network

    /// <summary>
    /// Field order defines the wire layout and must match between sender and receiver.
    /// </summary>
    public void NetworkSerialize<T>(BufferSerializer<T> serializer) where T : IReaderWriter
    {
        serializer.SerializeValue(ref _name);
        serializer.SerializeValue(ref _sessionID);
        serializer.SerializeValue(ref _hostPlayerID);
        serializer.SerializeValue(ref _availableSlots);
        serializer.SerializeValue(ref _maxPlayers);
        serializer.SerializeValue(ref _isLocked);
        serializer.SerializeValue(ref _hasPassword);
        serializer.SerializeValue(ref _lastUpdatedTime);
        serializer.SerializeValue(ref _createdTime);
    }
    #endregion

}
#endregion
