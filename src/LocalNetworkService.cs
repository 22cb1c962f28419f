/*
 * Runs a local-network session service over UDP: a host binds a discovery port, clients broadcast
 * discovery and join requests to that port range, and session, player and property changes travel
 * as small serialized messages between the players' recorded endpoints. StartAsHost or
 * StartAsClient resets the shared state and calls StartUDP, which binds _udpClient and starts the
 * Listen loop. Each received datagram with a matching application id goes to OnMessageReceived,
 * and any message that method returns is sent straight back to the sender. Join responses are
 * queued and polled by WaitForResponse, which matches them by nonce. Discovery replies are
 * gathered into the discovered-session collections during a fixed wait. Each packet starts with
 * the application id and a byte type identifier from Message's sorted type registry, so peers must
 * share both to understand each other.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading.Tasks;
using Framework;
using Newtonsoft.Json;
using Unity.Collections;
using Unity.Netcode;
using Unity.Netcode.Transports.UTP;
using Unity.Services.Multiplayer;
using UnityEngine;

/// <summary>
/// Holds either host or client state at a time, chosen by _isHost; the discovery collections exist
/// only in client mode and are null while hosting.
/// </summary>
public class LocalNetworkService : MonoBehaviour, IMultiplayerService
{
    /// <summary>
    /// A host binds one port in [start, start + range) and clients broadcast to each of them; with
    /// 47770 and 10 that is ports 47770 through 47779.
    /// </summary>
    [SerializeField] private ushort _discoveryPortRangeStart = 47770;
    [SerializeField] private int _discoveryPortRange = 10;
    /// <summary>
    /// Written as the first eight bytes of every outgoing packet; DeserializeMessage drops any
    /// packet whose value differs, so only peers with the same value talk to each other.
    /// </summary>
    [SerializeField][HideField] private long _uniqueApplicationId;
    // Where discovery broadcasts go, and the address whose route tells the local address.
    [SerializeField] private string _broadcastAddress = "255.255.255.255";
    [SerializeField] private string _localAddressProbe = "8.8.8.8";

    /// <summary>
    /// Read from the same GameObject in Awake; its ConnectionData.Port is stored in each new host
    /// session.
    /// </summary>
    private UnityTransport _transport;
    /// <summary>
    /// Sessions this service currently belongs to, keyed by session id; each add or remove here is
    /// paired with a SessionAdded or SessionRemoved call.
    /// </summary>
    private Dictionary<string, LocalSession> _sessions = new Dictionary<string, LocalSession>();
    /// <summary>
    /// _isRunning is true between StartUDP and StopUDP; _isHost selects which branches of
    /// OnMessageReceived act on a message.
    /// </summary>
    private bool _isRunning;
    private bool _isHost;
    private UdpClient _udpClient;
    private LocalSession _currentSession;
    private IPEndPoint _localEndPoint;
    /// <summary>
    /// Client-only discovery results, recreated by StartAsClient and set to null by StartAsHost;
    /// filled from DiscoveryHostResponseMessage replies during a query's wait.
    /// </summary>
    private List<LocalSessionInfo> _discoveredSessions;
    private Dictionary<string, LocalSessionInfo> _discoveredSessionsByID;
    private Dictionary<string, LocalSessionInfo> _discoveredSessionsByJoinCode;
    /// <summary>
    /// Maps a discovered session id to the UDP endpoint its discovery reply came from, which is
    /// where join requests are sent.
    /// </summary>
    private Dictionary<string, IPEndPoint> _hostEndPoints;

    /// <summary>
    /// Filled by the listen loop with join responses and drained by WaitForResponse; drained
    /// messages that do not match yet move to _messagesWaitingForResponse, so a later wait can
    /// still find them.
    /// </summary>
    private ConcurrentQueue<Message> _receivedMessageQueue = new ConcurrentQueue<Message>();
    private List<Message> _messagesWaitingForResponse = new List<Message>();
	private Task _listenTask;

    /// <summary>
    /// Milliseconds used both as the discovery listening window and as the join-response timeout.
    /// </summary>
    private const int DISCOVERY_LISTEN_TIME = 1000;

    /// <summary>
    /// Builds a new dictionary on each read, so callers get a snapshot cast to ISession rather than
    /// a live view.
    /// </summary>
    public IReadOnlyDictionary<string, ISession> Sessions => _sessions.ToDictionary(pair => pair.Key, pair => (ISession)pair.Value);
	public event Action<ISession> SessionAdded;
    public event Action<ISession> SessionRemoved;

    /// <summary>
    /// Thrown by JoinSessionByCodeAsync when no host answered the code within the listening window.
    /// </summary>
    public class SessionNotFoundException : Exception
    {
        public SessionNotFoundException(string joinCode) : base("Couldn't find session on local network with join code: " + joinCode) { }
    }

    /// <summary>
    /// Sent by the host to the existing players before the new player is added, so the joining
    /// player does not receive it.
    /// </summary>
    public class PlayerJoinedMessage : Message 
    { 
        public LocalPlayer Player;
        public string SessionID;

        /// <summary>
        /// Writing and reading use this one method, so the field order is the wire layout: the base
        /// Nonce, then SessionID, then Player.
        /// </summary>
        public override void NetworkSerialize<T>(BufferSerializer<T> serializer)
        {
            base.NetworkSerialize(serializer);
            serializer.SerializeValue(ref SessionID);
            serializer.SerializeNetworkSerializable(ref Player);
        }
    }
    
    /// <summary>
    /// Sent by the host from CancelCurrentSession; receivers accept it from any endpoint that
    /// belongs to a session player.
    /// </summary>
    public class HostCancelledMessage : Message 
    { 
        public string SessionID;
        public override void NetworkSerialize<T>(BufferSerializer<T> serializer)
        {
            base.NetworkSerialize(serializer);
            serializer.SerializeValue(ref SessionID);
        }
    }
    
    /// <summary>
    /// Used both for a player leaving on its own and for the host removing a player; receivers tell
    /// the two apart by whether PlayerID is their own.
    /// </summary>
    public class LeaveMessage : Message 
    { 
        public string PlayerID;
        public string SessionID;
        public override void NetworkSerialize<T>(BufferSerializer<T> serializer)
        {
            base.NetworkSerialize(serializer);
            serializer.SerializeValue(ref SessionID);
            serializer.SerializeValue(ref PlayerID);
        }
    }
    
    /// <summary>
    /// Carries a full copy of the session properties; receivers apply them through
    /// UpdateProperties.
    /// </summary>
    public class UpdateSessionPropertiesMessage : Message 
    { 
        public Dictionary<string, SessionProperty> SessionProperties;
        public string SessionID;

        public override void NetworkSerialize<T>(BufferSerializer<T> serializer)
        {
            base.NetworkSerialize(serializer);
            serializer.SerializeValue(ref SessionID);
            serializer.SerializeValue(ref SessionProperties);
        }
    }
    
    /// <summary>
    /// The layout is Nonce, PlayerID, SessionID, PlayerProperties, unlike LeaveMessage, which puts
    /// SessionID first; each type only has to agree with itself.
    /// </summary>
    public class UpdatePlayerPropertiesMessage : Message 
    { 
        public string PlayerID;
        public string SessionID;
        public Dictionary<string, PlayerProperty> PlayerProperties;
        
        public override void NetworkSerialize<T>(BufferSerializer<T> serializer)
        {
            base.NetworkSerialize(serializer);
            serializer.SerializeValue(ref PlayerID);
            serializer.SerializeValue(ref SessionID);
            serializer.SerializeValue(ref PlayerProperties);
        }
    }
    
    /// <summary>
    /// Sent directly to a host endpoint; its nonce is echoed in the JoinRequestResponseMessage so
    /// WaitForResponse can pair the two.
    /// </summary>
    public class JoinRequestMessage : Message 
    { 
        public LocalPlayer Player;

        public override void NetworkSerialize<T>(BufferSerializer<T> serializer)
        {
            base.NetworkSerialize(serializer);
            serializer.SerializeNetworkSerializable(ref Player);
        }
    }
    
    public class JoinRequestResponseMessage : Message 
    { 
        public bool Approved;
        public LocalSession Session;

        /// <summary>
        /// Approved is written before Session and read back first, so the reader knows whether a
        /// Session follows; a refusal carries no session bytes and leaves Session null.
        /// </summary>
        public override void NetworkSerialize<T>(BufferSerializer<T> serializer)
        {
            base.NetworkSerialize(serializer);
            serializer.SerializeValue(ref Approved);
            if (Approved)
                serializer.SerializeNetworkSerializable(ref Session);
        }
    }

    /// <summary>
    /// An empty JoinCode asks every host to answer; a non-empty one gets answers only from hosts
    /// whose session Code matches.
    /// </summary>
    public class ClientDiscoveryBroadcastMessage : Message 
    { 
        public string JoinCode;

        public override void NetworkSerialize<T>(BufferSerializer<T> serializer)
        {
            base.NetworkSerialize(serializer);
            serializer.SerializeValue(ref JoinCode);
        }
    }

    private void Awake()
    {
		// A UnityTransport must sit on the same GameObject, because StartAsHost reads its port.
		_transport = GetComponent<UnityTransport>();
    }

    /// <summary>
    /// Completes synchronously: hosting only binds the UDP socket and builds the session, so the
    /// result is returned as an already finished task.
    /// </summary>
    public Task<IHostSession> CreateSessionAsync(SessionOptions sessionOptions)
    {
        StartAsHost(sessionOptions);
        return Task.FromResult(_currentSession as IHostSession);
    }

    public async Task<QuerySessionsResults> QuerySessionsAsync(QuerySessionsOptions queryOptions)
    {
		// A host, or a service that is not running, first restarts as a client, which binds an
		// ephemeral port and recreates the discovery collections.
		if (!_isRunning || _isHost)
		{
			StartAsClient();
		}

		// Only the answers to this query count, not the sessions that an earlier query found.
		_discoveredSessions.Clear();
		_discoveredSessionsByID.Clear();
		_hostEndPoints.Clear();

        // Send message asking for all sessions on the local network (an empty join code matches every host)
        long nonce = GenerateNewNonce();
        BroadcastMessage(new ClientDiscoveryBroadcastMessage()
        {
            Nonce = nonce,
            JoinCode = "",
        });

        // Wait a while for responses to load
        await Task.Delay(DISCOVERY_LISTEN_TIME);

        // Gather results
        List<ISessionInfo> infos = new List<ISessionInfo>();
        // Replies keep arriving on the listen loop during the delay; only those recorded by now
        // are reported, in arrival order.
        for (int i = 0; i < _discoveredSessions.Count; i++)
        {
            infos.Add(_discoveredSessions[i]);
        }
        // QuerySessionsResults is built through TypeUtils.CreateInstance from the session list and
        // the query options; the remaining arguments are null.
        QuerySessionsResults results = TypeUtils.CreateInstance<QuerySessionsResults>(infos, null, queryOptions, null, null);
        return results;
    }

    public async Task<ISession> JoinSessionByIdAsync(string sessionId, JoinSessionOptions sessionOptions = null)
    {
        // Uses the endpoint recorded by the last query or code lookup, so an id that lookup did
        // not record makes the indexer throw KeyNotFoundException.
        return await JoinSession(_hostEndPoints[sessionId], null, sessionOptions);
	}

    public async Task<ISession> JoinSessionByCodeAsync(string joinCode, JoinSessionOptions sessionOptions = null)
    {
		if (!_isRunning || _isHost)
		{
			StartAsClient();
		}

		// Only the answers to this code count, not the sessions that an earlier query found.
		_discoveredSessions.Clear();
		_discoveredSessionsByID.Clear();
		_hostEndPoints.Clear();

		// Send message asking for all sessions with the given join code
		long nonce = GenerateNewNonce();
        BroadcastMessage(new ClientDiscoveryBroadcastMessage()
        {
            Nonce = nonce,
            JoinCode = joinCode,
        });

        // Wait a while for responses to load
        await Task.Delay(DISCOVERY_LISTEN_TIME);
        // When several hosts answer the same code, the first reply recorded is joined.
        if (_discoveredSessions.Count > 0)
        {
            return await JoinSession(_hostEndPoints[_discoveredSessions[0].Id], joinCode, sessionOptions);
        }
        else
        {
            throw new SessionNotFoundException(joinCode);
        }
	}

    private async Task<ISession> JoinSession(IPEndPoint endPoint, string joinCode, JoinSessionOptions sessionOptions = null)
    {
        // The player records this machine's LAN address and the discovery socket's port; the host
        // later sends updates to that endpoint and checks senders against it.
        LocalPlayer newPlayer = new LocalPlayer(sessionOptions?.PlayerProperties ?? new Dictionary<string, PlayerProperty>(), GetLocalEndPoint());
        JoinRequestMessage message = new JoinRequestMessage()
        {
            Player = newPlayer,
            Nonce = GenerateNewNonce(),
        };
        SendMessage(message, endPoint);
        // Throws if no matching response arrives within DISCOVERY_LISTEN_TIME, so a lost datagram
        // makes the join fail rather than hang.
        JoinRequestResponseMessage response = await WaitForResponse<JoinRequestResponseMessage>(message, DISCOVERY_LISTEN_TIME);
        if (response.Approved)
        {
            // The session adopted here is the one the host built for this player's id.
            _currentSession = response.Session;
            _sessions.Add(_currentSession.Id, _currentSession);
            SessionAdded?.Invoke(_currentSession);
            return _currentSession;
        }
        else
        {
            throw new Exception("Join request not approved by host.");
        }
    }

    public void SavePlayerProperties(string playerID)
    {
        // Sends a copy of the dictionary so that later local edits do not change the message; the
        // player's properties must already be set locally before this call.
        SendMessageToOtherPlayers(new UpdatePlayerPropertiesMessage()
        {
            Nonce = GenerateNewNonce(),
            PlayerID = playerID,
            PlayerProperties = new Dictionary<string, PlayerProperty>(_currentSession.GetPlayer(playerID).Properties),
            SessionID = _currentSession.Id,
        });

        _currentSession.OnPlayerPropertiesChanged();
    }

    public void SaveCurrentSessionProperties()
    {
        SendMessageToOtherPlayers(new UpdateSessionPropertiesMessage()
        {
            Nonce = GenerateNewNonce(),
            SessionProperties = new Dictionary<string, SessionProperty>(_currentSession.Properties),
            SessionID = _currentSession.Id,
        });

        _currentSession.OnSessionPropertiesChanged();
    }

    public void LeaveCurrentSession()
    {
		// Needs a current session; the other players drop this player on receipt, and the local
		// session is then removed and marked Left.
		SendMessageToOtherPlayers(new LeaveMessage()
		{
			Nonce = GenerateNewNonce(),
			PlayerID = _currentSession.CurrentPlayer.Id,
			SessionID = _currentSession.Id,
		});

		_sessions.Remove(_currentSession.Id);
		SessionRemoved?.Invoke(_currentSession);

		_currentSession.SetState(SessionState.Left);
		_currentSession = null;    
    }

    /// <summary>
    /// Host only: tells every other player, the removed one included, then drops the player here.
    /// </summary>
    public void RemovePlayerFromCurrentSession(string playerID)
    {
        SendMessageToOtherPlayers(new LeaveMessage()
        {
            Nonce = GenerateNewNonce(),
            PlayerID = playerID,
            SessionID = _currentSession.Id,
        });

        // Removal comes after the send because SendMessageToOtherPlayers walks the current player
        // list; removing first would leave the removed player without the message.
        _currentSession.RemovePlayer(playerID);
        _currentSession.OnPlayerLeft(playerID);
    }
    
    public void CancelCurrentSession()
    {
		// Every other player gets the cancellation before the host drops the session, since the
		// send walks _currentSession's players.
		SendMessageToOtherPlayers(new HostCancelledMessage()
		{
			Nonce = GenerateNewNonce(),
			SessionID = _currentSession.Id,
		});

		_sessions.Remove(_currentSession.Id);
		SessionRemoved?.Invoke(_currentSession);

		_currentSession.SetState(SessionState.Deleted);
		_currentSession = null;
	}

    private void StartAsHost(SessionOptions sessionOptions)
    {
        // Closing the old socket ends its listen loop before a new socket is bound.
        if (_isRunning)
            StopUDP();

        if (_currentSession != null)
        {
            _sessions.Remove(_currentSession.Id);
            SessionRemoved?.Invoke(_currentSession);
        }

		// StopUDP resets _isHost, so the flag is set only afterwards, just before StartUDP reads
		// it to choose a port.
		_isHost = true;
        _currentSession = null;
        // The discovery collections are client-only and stay null while hosting.
        _discoveredSessions = null;
        _discoveredSessionsByID = null;
        _discoveredSessionsByJoinCode = null;
        _hostEndPoints = null;

        StartUDP();
        // Must follow StartUDP because GetLocalEndPoint reads the port of the newly bound
        // _udpClient.
        _localEndPoint = GetLocalEndPoint();

        _currentSession = new LocalHostSession(sessionOptions, _transport.ConnectionData.Port, _localEndPoint);
        _sessions.Add(_currentSession.Id, _currentSession);
        SessionAdded?.Invoke(_currentSession);
	}

    private void StartAsClient()
    {
        if (_isRunning)
            StopUDP();

        if (_currentSession != null)
        {
            _sessions.Remove(_currentSession.Id);
            SessionRemoved?.Invoke(_currentSession);
        }

		_isHost = false;
        _currentSession = null;
        // Fresh collections drop the results of any earlier query.
        _discoveredSessions = new List<LocalSessionInfo>();
        _discoveredSessionsByID = new Dictionary<string, LocalSessionInfo>();
        _discoveredSessionsByJoinCode = new Dictionary<string, LocalSessionInfo>();
        _hostEndPoints = new Dictionary<string, IPEndPoint>();

        StartUDP();
        _localEndPoint = GetLocalEndPoint();
    }
    
    private void StartUDP()
    {
        // Clients keep zero, so the system picks any free port; only hosts take a port from the
        // discovery range, the range that clients broadcast to.
        ushort discoveryPort = 0;

        // When hosting: Attempt to find an unoccupied port in the discovery port range
        try
        {
			if (_isHost)
			{
                // A single-port range is bound directly, without looking up the active listeners.
                if (_discoveryPortRange == 1)
                {
                    discoveryPort = _discoveryPortRangeStart;
                }
                else
                {
                    // Attempt to fint an unoccupied port
                    IPEndPoint[] activeUdpListeners = IPGlobalProperties.GetIPGlobalProperties().GetActiveUdpListeners();
                    // Picks the first port in the range with no active UDP listener; for example,
                    // start 47770 with 47770 and 47771 busy gives 47772. If every port is busy,
                    // the loop ends on the last one and the bind below is tried there.
                    for (int i = 0; i < _discoveryPortRange; ++i)
                    {
                        discoveryPort = (ushort)(_discoveryPortRangeStart + i);
                        if (Array.Find(activeUdpListeners, (IPEndPoint ep) => ep.Port == discoveryPort) is null)
                        {
                            break;
                        }
                    }
                }
			}

            // Start
            _udpClient = new UdpClient(discoveryPort);
            // Broadcast must be enabled for the sends to the broadcast address in
            // BroadcastMessage.
            _udpClient.EnableBroadcast = true;
            _udpClient.MulticastLoopback = false;
        }
        // NotImplementedException is thrown when the device does not support listing active UDP endpoints
        catch (NotImplementedException)
        {
            // Attempt with each possible port
            for (int i = 0; i < _discoveryPortRange; ++i)
            {
                discoveryPort = (ushort)(_discoveryPortRangeStart + i);
                try
                {
                    _udpClient = new UdpClient(discoveryPort);
                    _udpClient.EnableBroadcast = true;
                    _udpClient.MulticastLoopback = false;
                    break;
                }
                // The last port's failure is not swallowed: with no free port there is no client to listen on.
                catch (Exception) when (i < _discoveryPortRange - 1)
                {
                    
                }
            }
        }

        // The listen loop keeps running until StopUDP closes the socket.
        _listenTask = Listen();
        _isRunning = true;
		Log("UPD Started: " + (_isHost ? "Host" : "Client"));
    }
    
    /// <summary>
    /// Does nothing when not running; otherwise it clears both flags and closes the socket, which
    /// makes the pending receive in Listen throw and end the loop. Errors from Close are ignored so
    /// the shutdown runs to the end.
    /// </summary>
    public void StopUDP()
    {
        if (_isRunning)
		{
            Log("UPD Stopped");
            _isHost = false;
			_isRunning = false;

            if (_udpClient != null)
            {
                try { _udpClient.Close(); } catch (Exception) { }
                _udpClient = null;
            }
            // The task is only dropped here, not awaited; the loop ends on its own once the closed
            // socket fails its receive.
            if (_listenTask != null)
                _listenTask = null;
        }
    }

    /// <summary>
    /// Sends to every player other than the local one, using each player's recorded endpoint;
    /// players are compared by reference with CurrentPlayer.
    /// </summary>
    private void SendMessageToOtherPlayers(Message message)
    {
		for (int i = 0; i < _currentSession.PlayerCount; i++)
		{
			if (_currentSession.Players[i] != _currentSession.CurrentPlayer)
			{
				SendMessage(message, (_currentSession.Players[i] as LocalPlayer).GetEndPoint());
			}
		}
	}

	/// <summary>
	/// The send task is not awaited, so only errors raised while starting the send reach the catch,
	/// which logs them instead of rethrowing.
	/// </summary>
	private void SendMessage(Message message, IPEndPoint endPoint)
    {
        try
        {
            Log("Sending: " + message.GetType().Name + "\n" + endPoint);

            byte[] messageBytes = SerializeMessage(message);
#pragma warning disable 4014
            _udpClient.SendAsync(messageBytes, messageBytes.Length, endPoint);
#pragma warning restore 4014
        }
        catch (Exception e)
        {
            Debug.LogError(e);
        }
    }

    /// <summary>
    /// Sends the same bytes to the broadcast address on every port of the discovery range, since
    /// the host may have bound any of them.
    /// </summary>
    private void BroadcastMessage(Message message)
    {
        try
        {
			Log("Broadcasting: " + message.GetType().Name + "\n" + (_discoveryPortRangeStart) + " - " + (_discoveryPortRangeStart + _discoveryPortRange));

			byte[] messageBytes = SerializeMessage(message);
			for (int i = 0; i < _discoveryPortRange; ++i)
			{
                int port = (ushort)(_discoveryPortRangeStart + i);
				IPEndPoint anyEndpoint = new IPEndPoint(IPAddress.Parse(_broadcastAddress), port);
#pragma warning disable 4014
				_udpClient.SendAsync(messageBytes, messageBytes.Length, anyEndpoint);
#pragma warning restore 4014
			}
        }
        catch (Exception e)
        {
            Debug.LogError(e);
        }
    }

    /// <summary>
    /// Starts after 10 ms and then polls every 100 ms; with the default 1000 ms timeout it checks
    /// ten times, at 0 through 900 ms elapsed, and then throws. Only a message of exactly type T
    /// with the request's nonce matches; the others stay buffered for other waits.
    /// </summary>
    private async Task<T> WaitForResponse<T>(Message message, int timeout = 1000) where T : Message
    {
        long nonce = message.Nonce;
        Type responseType = typeof(T);

        await Task.Delay(10);

        int timeElapsed = 0;
        while (timeElapsed < timeout)
        {
            // Add all recieved messages to the queue to be reviewed
            while (_receivedMessageQueue.TryDequeue(out Message m))
            {
                _messagesWaitingForResponse.Add(m);
            }

            // Check to see if the desired message has arrived
            for (int i = 0; i < _messagesWaitingForResponse.Count; i++)
            {
                Message m = _messagesWaitingForResponse[i];
                if (m.GetType() == responseType && m.Nonce == nonce)
                {
                    _messagesWaitingForResponse.RemoveAt(i);
                    i--;
                    return (T)m;
                }
            }

            await Task.Delay(100);
            timeElapsed += 100;
        }

        throw new Exception("Request timed out. No response. Expected: " + typeof(T).Name);
    }

    /// <summary>
    /// Runs on the listen loop for each accepted message and applies it to local state; Listen
    /// sends any non-null return back to the sender. Messages for another session, or from an
    /// endpoint that is not a session player, are ignored.
    /// </summary>
    private Message OnMessageReceived(Message message, IPEndPoint sender)
    {
        Log("Recieved: " + message.GetType().Name + "\n" + sender);

        if (message is ClientDiscoveryBroadcastMessage discoveryBroadcast)
        {
            // A host answers a blank code or its own session code, echoing the broadcast's nonce.
            if (_isHost && (string.IsNullOrEmpty(discoveryBroadcast.JoinCode) || discoveryBroadcast.JoinCode == _currentSession.Code))
            {
                DiscoveryHostResponseMessage response = new DiscoveryHostResponseMessage()
                {
                    SessionInfo = new LocalSessionInfo(_currentSession),
                    Nonce = discoveryBroadcast.Nonce,
                };

                return response;
            }
        }
        else if (message is DiscoveryHostResponseMessage discoveryResponse)
        {
            if (!_isHost)
            {
                LocalSessionInfo newInfo = discoveryResponse.SessionInfo;
                // Only the first reply per session id is kept; later ones for the same id are
                // dropped.
                if (!_discoveredSessionsByID.ContainsKey(newInfo.Id))
                {
                    _discoveredSessions.Add(newInfo);
                    _discoveredSessionsByID.Add(newInfo.Id, newInfo);
                    _hostEndPoints.Add(newInfo.Id, sender);
                }
            }
        }
        else if (message is JoinRequestMessage joinRequest)
        {
            if (_isHost)
            {
                // A full session gets an unapproved response that carries no session.
                if (_currentSession.AvailableSlots > 0)
                {
                    // The existing players are told before AddPlayer, so the joining player is not
                    // among the recipients; it gets the player list from the session in the
                    // response.
                    SendMessageToOtherPlayers(new PlayerJoinedMessage() 
                    {
                        Nonce = GenerateNewNonce(),
                        Player = joinRequest.Player,
                        SessionID = _currentSession.Id,
                    });

                    _currentSession.AddPlayer(joinRequest.Player);
                    _currentSession.OnPlayerJoined(joinRequest.Player.Id);

                    // The response carries a session built from the host session for the new
                    // player's id and echoes the request's nonce.
                    JoinRequestResponseMessage response = new JoinRequestResponseMessage()
                    {
                        Approved = true,
                        Session = new LocalSession(_currentSession as LocalHostSession, joinRequest.Player.Id),
                        Nonce = joinRequest.Nonce,
                    };

                    return response;
                }
                else
                {
                    JoinRequestResponseMessage response = new JoinRequestResponseMessage()
                    {
                        Approved = false,
                        Session = null,
                        Nonce = joinRequest.Nonce,
                    };

                    return response;
                }
                
            }
        }
        else if (message is JoinRequestResponseMessage joinResponse)
        {
            if (!_isHost)
            {
                // Join responses are not applied here but queued for the WaitForResponse call in
                // JoinSession.
                _receivedMessageQueue.Enqueue(joinResponse);
            }
        }
        else if (message is UpdatePlayerPropertiesMessage updatePlayerProperties)
        {
            // Accepted only from the endpoint recorded for the player the message names; a message
            // naming one player but sent from another player's endpoint is ignored.
            if (_currentSession != null && _currentSession.Id == updatePlayerProperties.SessionID && IsFromSessionPlayer(sender, updatePlayerProperties.PlayerID))
            {
                for (int i = 0; i < _currentSession.PlayerCount; i++)
                {
                    if (_currentSession.Players[i].Id == updatePlayerProperties.PlayerID)
                    {
                        (_currentSession.Players[i] as LocalPlayer).SetProperties(updatePlayerProperties.PlayerProperties);
                        break;
                    }
                }

                _currentSession.OnPlayerPropertiesChanged();
            }
		}
        else if (message is LeaveMessage leaveMessage)
        {
            // Accepted when sent by the leaving player itself or from the endpoint of the player
            // whose id is in Host.
            if (_currentSession != null && _currentSession.Id == leaveMessage.SessionID && (IsFromSessionPlayer(sender, leaveMessage.PlayerID) || IsFromSessionPlayer(sender, _currentSession.Host)))
            {
                // The host removed this player: leave as a kicked player.
                if (leaveMessage.PlayerID == _currentSession.CurrentPlayer.Id)
                {
                    _sessions.Remove(_currentSession.Id);
                    SessionRemoved?.Invoke(_currentSession);

                    _currentSession.OnCurrentPlayerRemoved();
                    _currentSession = null;
                    return null;
                }
                _currentSession.RemovePlayer(leaveMessage.PlayerID);
                _currentSession.OnPlayerLeft(leaveMessage.PlayerID);
            }
        }
        else if (message is HostCancelledMessage cancelMessage)
        {
            // IsFromSessionPlayer without an id accepts the endpoint of any session player.
            if (_currentSession != null && _currentSession.Id == cancelMessage.SessionID && IsFromSessionPlayer(sender))
            {
                _sessions.Remove(_currentSession.Id);
                SessionRemoved?.Invoke(_currentSession);
                    
                _currentSession.OnCancelled();
                _currentSession = null;
            }
        }
        else if (message is UpdateSessionPropertiesMessage updateSessionProperties)
        {
            if (_currentSession != null && _currentSession.Id == updateSessionProperties.SessionID && IsFromSessionPlayer(sender))
            {
                _currentSession.UpdateProperties(updateSessionProperties.SessionProperties);
                _currentSession.OnSessionPropertiesChanged();
            }
        }
        else if (message is PlayerJoinedMessage playerJoined)
        {
            if (_currentSession != null && _currentSession.Id == playerJoined.SessionID && IsFromSessionPlayer(sender))
            {
                _currentSession.AddPlayer(playerJoined.Player);
                _currentSession.OnPlayerJoined(playerJoined.Player.Id);
            }
        }

        return null;
    }

    /// <summary>
    /// Compares the sender's address and port with each player's recorded endpoint; when playerId
    /// is set, only that player's endpoint counts. Needs a current session.
    /// </summary>
    private bool IsFromSessionPlayer(IPEndPoint sender, string playerId = null)
    {
        for (int i = 0; i < _currentSession.PlayerCount; i++)
        {
            LocalPlayer player = _currentSession.Players[i] as LocalPlayer;
            if (player != null && (playerId == null || player.Id == playerId) && sender.Equals(player.GetEndPoint()))
                return true;
        }
        return false;
    }

    /// <summary>
    /// Receives one datagram at a time; a message that fails is logged and the loop goes on, and
    /// only the closed-socket exceptions end it.
    /// </summary>
    private async Task Listen()
    {
		while (true)
		{
			try
			{
				// Wait for a response
				UdpReceiveResult data = await _udpClient.ReceiveAsync();

				// Recieved a message, deserialize it
				Message message = DeserializeMessage(data.Buffer);
				// Null means the packet carried another application id and is ignored.
				if (message != null)
				{
					// On message recieved, get a response if we have one
					Message response = OnMessageReceived(message, data.RemoteEndPoint);

					// Respond if we have a response
					if (response != null)
					{
						Log("Sending: " + response.GetType().Name + "\n" + data.RemoteEndPoint);

						byte[] messageBytes = SerializeMessage(response);
						// Awaited, so the next receive starts only after the reply is handed to
						// the socket.
						await _udpClient.SendAsync(messageBytes, messageBytes.Length, data.RemoteEndPoint);
					}
				}
			}
			catch (ObjectDisposedException)
			{
				break;
			}
			// .NET ends a pending receive on a closed socket with this, where Unity's runtime throws the one above.
			catch (SocketException e) when (e.SocketErrorCode == SocketError.OperationAborted)
			{
				break;
			}
			catch (Exception e)
			{
                Debug.LogException(e);
            }
        }
    }

    private byte[] SerializeMessage(Message message)
    {
        // Starts at 1024 bytes and may grow up to 2 << 15, that is 65536 bytes; the layout is the
        // application id, one identifier byte, then the message's own fields.
        using(FastBufferWriter writer = new FastBufferWriter(1024, Allocator.Temp, 2 << 15))
        {
            writer.WriteValueSafe(_uniqueApplicationId);
            writer.WriteByteSafe(Message.GetIdentifier(message.GetType()));
            // WriteNetworkSerializable calls the message's NetworkSerialize, so the override of
            // the runtime type decides the bytes.
            writer.WriteNetworkSerializable(ref message);
            return writer.ToArray();
        }
    }
    
    private Message DeserializeMessage(byte[] bytes)
    {
        ArraySegment<byte> buffer = new ArraySegment<byte>(bytes, 0, bytes.Length);
        using (var reader = new FastBufferReader(buffer, Allocator.Persistent))
        {
            reader.ReadValueSafe(out long appID);
            if (appID != _uniqueApplicationId)
                return null;
            
            reader.ReadByteSafe(out byte identifier);
            // The identifier selects the type to create, which needs a public parameterless
            // constructor; an unknown identifier throws, and Listen logs it.
            var message = (Message)Activator.CreateInstance(Message.GetMessageType(identifier));
            reader.ReadNetworkSerializableInPlace(ref message);
            return message;
        }
    }
    
    [HideInCallstack]
    private void Log(string message)
    {
        // Logs only when a NetworkManager exists and its log level is Developer.
        if (NetworkManager.Singleton != null && NetworkManager.Singleton.LogLevel == LogLevel.Developer)
            Debug.Log("[Local Network Service] " + message);
    }

    private void OnApplicationQuit()
    {
        StopUDP();
    }

    private void OnDestroy()
    {
        StopUDP();
    }
    
    private void OnValidate()
    {
        if (_uniqueApplicationId == 0)
            _uniqueApplicationId = GenerateNewNonce();
    }

    /// <summary>
    /// Two Random.Range ints fill the low and high halves, then the current tick count is ORed in;
    /// + binds tighter than |, so the sum is formed first, and a negative x sign-extends into the
    /// high half.
    /// </summary>
    private long GenerateNewNonce()
    {
        long x = UnityEngine.Random.Range(int.MinValue, int.MaxValue);
        long y = UnityEngine.Random.Range(int.MinValue, int.MaxValue);
        return x + (y << 32) | DateTime.Now.Ticks;
    }

	/// <summary>
	/// Connecting a UDP socket sends no data but makes the OS choose a route, so the socket's local
	/// address is the one that reaches _localAddressProbe; the port comes from _udpClient, which
	/// must already be bound.
	/// </summary>
	private IPEndPoint GetLocalEndPoint()
	{
		using (Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, 0))
		{
			socket.Connect(_localAddressProbe, 65530);
            return new IPEndPoint((socket.LocalEndPoint as IPEndPoint).Address, (_udpClient.Client.LocalEndPoint as IPEndPoint).Port);
        }
	}

	#region Not Implemented

	/// <summary>
	/// Each member of this region throws NotImplementedException.
	/// </summary>
	public Task<ISession> CreateOrJoinSessionAsync(string sessionId, SessionOptions sessionOptions)
    {
        throw new NotImplementedException();
	}

	public Task<ISession> ReconnectToSessionAsync(string sessionId, ReconnectSessionOptions options = null)
	{
		throw new NotImplementedException();
	}

	public Task<ISession> MatchmakeSessionAsync(MatchmakerOptions matchOptions, SessionOptions sessionOptions, System.Threading.CancellationToken cancellationToken = new System.Threading.CancellationToken())
	{
		throw new NotImplementedException();
	}

	public Task<ISession> MatchmakeSessionAsync(QuickJoinOptions quickJoinOptions, SessionOptions sessionOptions)
	{
		throw new NotImplementedException();
	}

	public Task<List<string>> GetJoinedSessionIdsAsync()
	{
		throw new NotImplementedException();
	}

	#endregion
}

/// <summary>
/// Base of every UDP message here; each subtype gets a byte identifier from a sorted type list, so
/// peers with the same types assign the same numbers.
/// </summary>
[Serializable]
public class Message : INetworkSerializable
{
    /// <summary>
    /// Pairs requests with responses: a reply copies the Nonce of the request it answers.
    /// </summary>
    public long Nonce;
    private static Dictionary<Type, byte> _identifiersByType;
    private static Dictionary<byte, Type> _typesByIdentifier;

    /// <summary>
    /// Sorting by FullName makes the numbering independent of the order the types are found in. The
    /// byte cast allows 256 types; a 257th would wrap to 0 and Add would throw.
    /// </summary>
    private static void InitializeIdentifiers()
    {
        _identifiersByType = new Dictionary<Type, byte>();
        _typesByIdentifier = new Dictionary<byte, Type>();
        List<Type> messageTypes = new List<Type>(typeof(Message).GetAllSubtypesInUnityAssemblies(false));
        messageTypes.Sort((a, b) => a.FullName.CompareTo(b.FullName));
        for (int i = 0; i < messageTypes.Count; i++)
        {
            _identifiersByType.Add(messageTypes[i], (byte)i);
            _typesByIdentifier.Add((byte)i, messageTypes[i]);
        }
    }

    /// <summary>
    /// Both lookups build the registry on first use; an unregistered type or identifier makes the
    /// indexer throw.
    /// </summary>
    public static byte GetIdentifier(Type type)
    {
        if (_identifiersByType == null)
        {
            InitializeIdentifiers();
        }
        return _identifiersByType[type];
    }

    public static Type GetMessageType(byte identifier)
    {
        if (_typesByIdentifier == null)
        {
            InitializeIdentifiers();
        }
        return _typesByIdentifier[identifier];
    }

    /// <summary>
    /// Every subtype shown calls this first, so Nonce comes right after the identifier byte.
    /// </summary>
    public virtual void NetworkSerialize<T>(BufferSerializer<T> serializer) where T : IReaderWriter
    {
        serializer.SerializeValue(ref Nonce);
    }
}

/// <summary>
/// The host's answer to a discovery broadcast, carrying the nonce it answers and a summary of the
/// host session.
/// </summary>
public class DiscoveryHostResponseMessage : Message
{
	public LocalSessionInfo SessionInfo;

    public override void NetworkSerialize<T>(BufferSerializer<T> serializer)
    {
		base.NetworkSerialize(serializer);
		serializer.SerializeNetworkSerializable(ref SessionInfo);
	}
}

[Serializable]
public class LocalPlayer : LocalReadOnlyPlayer, IPlayer
{
    /// <summary>
    /// Gives the player a 16-character random id and takes the address and port from endPoint; the
    /// properties dictionary is kept as passed, not copied.
    /// </summary>
    public LocalPlayer(Dictionary<string, PlayerProperty> properties, IPEndPoint endPoint)
    {
		using (new TemporaryRandomSeed())
		{
			_id = RandomUtils.GetRandomCharacters(16, true, true, true);
		}
		_allocationId = "";
		_properties = properties;
		_joinTime = DateTime.Now;
		_lastUpdatedTime = DateTime.Now;
		_address = endPoint.Address.ToString();
		_port = (ushort)endPoint.Port;
	}

    /// <summary>
    /// Needed where a player is created empty, such as SerializeNetworkSerializable, which requires
    /// a type with a parameterless constructor.
    /// </summary>
    public LocalPlayer() { }

    public void SetAllocationId(string allocationId)
    {
        _allocationId = allocationId;
    }

    /// <summary>
    /// Replaces the dictionary reference, so later changes to the passed dictionary show up in this
    /// player.
    /// </summary>
    public void SetProperties(Dictionary<string, PlayerProperty> properties)
    {
        _properties = properties;
    }

    /// <summary>
    /// Adds or overwrites one key in the current dictionary.
    /// </summary>
    public void SetProperty(string key, PlayerProperty property)
    {
        _properties[key] = property;
    }
}
