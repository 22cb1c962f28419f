/*
 * Manages the game's session lifecycle through either the online multiplayer and Relay services or
 * a LocalNetworkService component, chosen once by the NetworkMode given at construction.
 * Initialize must succeed first, because every query, host, join and close call runs
 * EnsureInitialized inside its try block, and a failure there becomes a logged false result. Each
 * successful host or join ends in OnSessionConnected, which stores the session, attaches a
 * SessionHandler to its events and raises the change events. That handler later routes removal or
 * deletion back to OnSessionDisconnected, which clears the state and shuts the NetworkManager
 * down. Public methods report failure by returning false, except that a local
 * SessionNotFoundException is rethrown from the join overloads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MoreMountains.Tools;
using Unity.Netcode;
using Unity.Netcode.Transports.UTP;
using Unity.Services.Authentication;
using Unity.Services.Core;
using Unity.Services.Multiplayer;
using Unity.Services.Relay;
using Unity.Services.Relay.Models;
using UnityEngine;
using UnityEngine.UI;
using IPlayer = Unity.Services.Multiplayer.IPlayer;
using PlayerProperty = Unity.Services.Multiplayer.PlayerProperty;
using QuerySessionsOptions = Unity.Services.Multiplayer.QuerySessionsOptions;
using SessionOptions = Unity.Services.Multiplayer.SessionOptions;

public class SessionManager
{
	IMultiplayerService _multiplayerService;
	IAuthenticationService _authenticationService;
	/// <summary>
	/// Null whenever no session is current; IsInSession and LocalPlayer read it, and the catch
	/// blocks of host, join, leave, close and quick join reset it to null.
	/// </summary>
	ISession _currentSession;
	/// <summary>
	/// Holds the event subscriptions for _currentSession; it is replaced on each connect and
	/// cleared on disconnect.
	/// </summary>
	SessionHandler _currentSessionHandler;
	/// <summary>
	/// Holds the result of the last successful query and stays null until one succeeds, which is
	/// why QuickJoinSession checks the query result before indexing it.
	/// </summary>
	ISessionInfo[] _availableSessions;
	NetworkMode _networkMode;
	bool _isInitialized;
	
	public event Action OnCurrentSessionChanged;
	public event Action OnAvailableSessionsChanged;
	public event Action<LeftSessionReason> OnLeftSession;
	
	public event Action OnJoinedSession;

	/// <summary>
	/// Reads the session directly without a null check, so it is only valid while IsInSession is
	/// true.
	/// </summary>
	public bool IsHost => _currentSession.IsHost;
	public NetworkMode NetworkMode => _networkMode;

	public ISession CurrentSession => _currentSession;
	public IPlayer LocalPlayer => _currentSession?.CurrentPlayer;

	public bool IsInitialized => _isInitialized;
	
	public ISessionInfo[] AvailableSessions => _availableSessions;
	public bool IsInSession => _currentSession != null;

	public SessionManager(NetworkMode networkMode)
	{
		_networkMode = networkMode;
	}

	/// <summary>
	/// In online mode this initializes Unity Services and signs in anonymously only if no player is
	/// signed in yet. In offline mode it takes the multiplayer service from a LocalNetworkService
	/// on the NetworkManager object. If any step throws, _isInitialized stays false and the method
	/// returns false.
	/// </summary>
	public async Task<bool> Initialize()
	{
		try
		{
			Log($"Initializing: {_networkMode}");

			if (_networkMode == NetworkMode.Online)
			{
				await UnityServices.InitializeAsync();

				_multiplayerService = MultiplayerService.Instance;
				_authenticationService = AuthenticationService.Instance;

				if (!_authenticationService.IsSignedIn)
				{
					Log($"Signing in");

					await _authenticationService.SignInAnonymouslyAsync();
				}
			}
			else
			{
				_multiplayerService = NetworkManager.Singleton.GetComponent<LocalNetworkService>();
				// Awaits a one-millisecond delay, so the offline branch also yields once before it
				// completes.
				await Task.Delay(1);
			}

			Log($"Initialize Completed");
			_isInitialized = true;

			return true;
		}
		catch (Exception e)
		{
			Debug.LogException(e);
			return false;
		}
	}
	
	/// <summary>
	/// Throws rather than returns, so each caller's try block turns a call made before Initialize
	/// into a logged false result.
	/// </summary>
	void EnsureInitialized()
	{
		if (!_isInitialized)
		{
			throw new Exception("Multiplayer services are not initialized!");
		}
	}

	/// <summary>
	/// A null argument means default query options. On success the page replaces AvailableSessions
	/// and OnAvailableSessionsChanged fires; on failure the previous array is kept and false is
	/// returned.
	/// </summary>
	public async Task<bool> QueryAvailableSessions(QuerySessionsOptions optionsToSet = null)
	{
		try
		{
			EnsureInitialized();

			Log("Querying Available Sessions");

			var options = optionsToSet ?? new QuerySessionsOptions();

			var querySessionsResults = await _multiplayerService.QuerySessionsAsync(options);

			// A full page, where the result count reaches the requested Count, may mean more
			// sessions exist; only this first page is kept, and the case is only logged.
			if (querySessionsResults.Sessions.Count >= options.Count)
			{
				Debug.LogError("Possibly more sessions available! Consider a second request for the next page.");
			}

			_availableSessions = querySessionsResults.Sessions.ToArray();
			OnAvailableSessionsChanged?.Invoke();

			return true;
		}
		catch (Exception e)
		{
			Debug.LogException(e);
			return false;
		}
	}

	/// <summary>
	/// Online hosting first creates a Relay allocation for maxPlayers, then stores its join code in
	/// the caller's sessionProperties dictionary (changing it in place) before it creates the
	/// session. Local hosting creates the session, points the transport at the host endpoint and
	/// starts the host.
	/// </summary>
	public async Task<bool> HostSession(
		string name,
		int maxPlayers,
		bool isPrivate, 
		string password,
		Dictionary<SessionPropertyType, object> sessionProperties,
		Dictionary<PlayerPropertyType, object> playerProperties,
		Dictionary<string, object> otherSessionProperties = null)
	{
		try
		{
			EnsureInitialized();

			Log("Hosting Session: " + name);

			var transport = NetworkManager.Singleton.NetworkConfig.NetworkTransport as UnityTransport;

			if (_networkMode == NetworkMode.Online)
			{
				string joinCode = null;

				var allocation = await RelayService.Instance.CreateAllocationAsync(maxPlayers);

				transport.SetRelayServerData(allocation.ToRelayServerData("udp"));

				joinCode = await RelayService.Instance.GetJoinCodeAsync(allocation.AllocationId);
				sessionProperties[SessionPropertyType.JoinCode] = joinCode;
				// Extra properties are converted with ToString and added after the typed ones. Add
				// throws on a duplicate key, for example an extra key named "JoinCode", and that
				// fails the whole call.
				var serializedSessionProperties = sessionProperties.Serialize();
				if (otherSessionProperties != null)
				{
					foreach (var otherSessionProperty in otherSessionProperties)
					{
						serializedSessionProperties.Add(otherSessionProperty.Key, new SessionProperty(otherSessionProperty.Value.ToString()));
					}
				}

				SessionOptions options = new SessionOptions
				{
					MaxPlayers = maxPlayers,
					Name = name,
					IsLocked = false,
					IsPrivate = isPrivate,
					Password = password,
					SessionProperties = serializedSessionProperties,
					PlayerProperties = playerProperties.Serialize()
				}.WithRelayNetwork();

				var session = await _multiplayerService.CreateSessionAsync(options);

				OnSessionConnected(session);
			}
			else
			{
				var serializedSessionProperties = sessionProperties.Serialize();
				
				if (otherSessionProperties != null)
				{
					foreach (var otherSessionProperty in otherSessionProperties)
					{
						serializedSessionProperties.Add(otherSessionProperty.Key, new SessionProperty(otherSessionProperty.Value.ToString()));
					}
				}
				
				SessionOptions options = new SessionOptions
				{
					MaxPlayers = maxPlayers,
					Name = name,
					IsLocked = false,
					IsPrivate = isPrivate,
					Password = password,
					SessionProperties = serializedSessionProperties,
					PlayerProperties = playerProperties.Serialize()
				};

				var session = await _multiplayerService.CreateSessionAsync(options);

				// Takes the host endpoint address from the LocalSession but keeps the port already
				// set on the transport.
				transport.SetConnectionData(((session as LocalSession).GetHostEndPoint().Address).ToString(), transport.ConnectionData.Port);
				// The session becomes current only if the host actually starts; otherwise it is closed.
				if (NetworkManager.Singleton.StartHost())
				{
					OnSessionConnected(session);
				}
				else
				{
					await session.DeleteAsync();
					return false;
				}
			}

			return true;
		}
		catch (Exception e)
		{
			_currentSession = null;
			Debug.LogException(e);
			return false;
		}
	}

	public async Task<bool> JoinSession(ISessionInfo sessionInfo, Dictionary<PlayerPropertyType, object> playerProperties)
	{
		Log("Joining Session: " + sessionInfo.Name);

		return await JoinSession(sessionInfo, null, playerProperties);
	}

	public async Task<bool> JoinSession(string joinCode, Dictionary<PlayerPropertyType, object> playerProperties)
	{
		Log("Joining Session by code: " + joinCode);

		return await JoinSession(null, joinCode, playerProperties);
	}

	/// <summary>
	/// Each public overload passes exactly one of sessionInfo or joinCode; a non-null sessionInfo
	/// selects join by id, and otherwise the code is used.
	/// </summary>
	async Task<bool> JoinSession(ISessionInfo sessionInfo, string joinCode, Dictionary<PlayerPropertyType, object> playerProperties)
	{
		// Declared outside the try block, so the Relay catch below can still connect a session
		// that was joined before the Relay call failed.
		ISession session = null;
		
		try
		{
			EnsureInitialized();

			var options = new JoinSessionOptions
			{
				PlayerProperties = playerProperties.Serialize()
			};
			
			if (sessionInfo != null)
			{
				session = await _multiplayerService.JoinSessionByIdAsync(sessionInfo.Id, options);
			}
			else
			{
				session = await _multiplayerService.JoinSessionByCodeAsync(joinCode, options);
			}

			if (_networkMode == NetworkMode.Online)
			{
				// Online joiners use the Relay join code that the host stored in the session
				// properties to join the host's Relay allocation before they connect.
				var allocation = await RelayService.Instance.JoinAllocationAsync(session.GetProperty<string>(SessionPropertyType.JoinCode));
				var unityTransp = (NetworkManager.Singleton.NetworkConfig.NetworkTransport as UnityTransport);
				unityTransp.SetRelayServerData(allocation.ToRelayServerData("udp"));

				OnSessionConnected(session);
			}
			else
			{
				// Local joiners take both the address and the port from the LocalSession, while
				// local hosting keeps the transport's own port.
				NetworkManager.Singleton.GetComponent<UnityTransport>().SetConnectionData(((session as LocalSession).GetHostEndPoint().Address).ToString(),
					(session as LocalSession).TransportPort);
				
				if (NetworkManager.Singleton.StartClient())
				{
					OnSessionConnected(session);
				}
				else
				{
					// When the client fails to start, the joined session is left again and no
					// session becomes current.
					await session.LeaveAsync();
					return false;
				}
			}

			return true;
		}
		catch (RelayServiceException e)
		{
			
			// A Relay error with code 15009 is logged and treated as a successful join, connecting
			// the session that was already joined.
			if (e.ApiError.Code == 15009)
			{
				Debug.Log("Ignoring error: " + e);
				OnSessionConnected(session);
				return true;
			}
			
			Debug.LogException(e);
			_currentSession = null;
			return false;
		}
		catch (LocalNetworkService.SessionNotFoundException)
		{
			_currentSession = null;
			throw;
		}
		catch (Exception e)
		{
			Debug.LogException(e);
			_currentSession = null;
			return false;
		}
	}
	
	/// <summary>
	/// Runs single-player play as a private, one-slot, password-less host session, with the match
	/// marked started and the lone player ready and set up. ClientId starts at -1 and is replaced
	/// with the network client id once AlwaysDoThisForSideEffectsOnSessionChanged runs while the
	/// host is up.
	/// </summary>
	public async Task<bool> StartOfflineSession()
	{
		var playerProperties = new Dictionary<PlayerPropertyType, object>
		{
			{PlayerPropertyType.Name, NetworkGameState.LocalPlayerName },
			{PlayerPropertyType.ClientId, -1 },
			{PlayerPropertyType.Ready, true},
			{PlayerPropertyType.WaitingInScene, true},
			{PlayerPropertyType.UnitsSetupDone, true},
			{PlayerPropertyType.PlayerIndex, 0 },
			{PlayerPropertyType.AliveAtEndOfMatch, false},
		};

		var sessionProperties = new Dictionary<SessionPropertyType, object>
		{
			{SessionPropertyType.IsStarted, true },
		};
		
		var extraSessionProperties = MatchSettings.CreateSessionPropertiesForUnlockData(false);

		return await HostSession("Offline", 1, true, null, sessionProperties, playerProperties,
			extraSessionProperties);
	}


	/// <summary>
	/// The handler and field are set before any event fires, so subscribers already see
	/// CurrentSession. OnJoinedSession fires before OnCurrentSessionChanged.
	/// </summary>
	void OnSessionConnected(ISession session)
	{
		Log("Session Connected: " + session.Name + "\nIsHost: " + session.IsHost);

		_currentSessionHandler = new SessionHandler(session, this);
		_currentSession = session;

		OnJoinedSession?.Invoke();
		OnCurrentSessionChanged?.Invoke();
		AlwaysDoThisForSideEffectsOnSessionChanged();
	}

	/// <summary>
	/// Reached only from SessionHandler. It unsubscribes and drops the handler and session before
	/// raising events, and shuts the NetworkManager down last, after listeners have seen the
	/// session cleared.
	/// </summary>
	void OnSessionDisconnected(LeftSessionReason reason)
	{
		Log("Session Disconnected: " + reason);
		_currentSessionHandler.Disconnect();
		_currentSessionHandler = null;
		_currentSession = null;
		
		OnLeftSession?.Invoke(reason);
		OnCurrentSessionChanged?.Invoke();
		AlwaysDoThisForSideEffectsOnSessionChanged();
		
		NetworkManager.Singleton.Shutdown();
	}

	/// <summary>
	/// Returns true once LeaveAsync completes. The state is cleared later, by OnSessionDisconnected
	/// when the handler's RemovedFromSession callback runs, not here.
	/// </summary>
	public async Task<bool> LeaveSession()
	{
		try
		{
			if (_currentSession == null)
			{
				throw new Exception("Not in a session.");
			}
			
			EnsureInitialized();

			Log("Leaving Session");

			// Must be set before LeaveAsync so the RemovedFromSession callback reports
			// PlayerChoseToLeave rather than PlayerWasKicked.
			_currentSessionHandler.SetLeavingIntentionally();
			
			await _currentSession.LeaveAsync();
			return true;

		}
		catch (Exception e)
		{
			_currentSession = null;
			
			Debug.LogException(e);
			return false;
		}
	}

	/// <summary>
	/// Deletes the current session through its host view. Any exception, including a call with no
	/// current session, yields false and clears _currentSession; on success, clearing is left to
	/// the Deleted callback.
	/// </summary>
	public async Task<bool> CloseSession()
	{
		try
		{
			EnsureInitialized();

			Log("Closing Session");

			await _currentSession.AsHost().DeleteAsync();

			return true;
		}
		catch (Exception e)
		{
			_currentSession = null;
			
			Debug.LogException(e);
			return false;
		}
	}

	/// <summary>
	/// Tries each listed session once, then optionally hosts with the given settings, then repeats
	/// query-and-join passes numberOfRetries times, and may finally host as a last resort.
	/// </summary>
	public async Task<bool> QuickJoinSession(
		string name,
		int maxPlayers,
		bool canBeHost,
		bool isPrivate,
		string password,
		Dictionary<SessionPropertyType, object> sessionProperties,
		Dictionary<PlayerPropertyType, object> playerProperties,
		Dictionary<string, object> otherSessionProperties = null,
		QuerySessionsOptions optionsToSet = null,
		int numberOfRetries = 10,
		bool tryHostAfterRetries = false)
	{
		try
		{
			EnsureInitialized();

			Log("Quick Joining");

			LobbyMenuUI.SetLoadingIndicatorText(string.Format(LocalisationManager.LocaliseKey("LobbyUI_Status_QueryingLobbies", null), numberOfRetries));

			// A failed query leaves no sessions to try, so the join pass is skipped.
			bool queried = await QueryAvailableSessions(optionsToSet);

			for (int i = 0; queried && i < _availableSessions.Length; i++)
			{
				LobbyMenuUI.SetLoadingIndicatorText(string.Format(LocalisationManager.LocaliseKey("LobbyUI_Status_JoiningLobbyAttempt", null),
					_availableSessions.Length, _availableSessions[i].Name, numberOfRetries));

				if (await JoinSession(_availableSessions[i], playerProperties))
				{
					LobbyMenuUI.SetLoadingIndicatorText(string.Empty);
					return true;
				}
			}

			// Hosting is tried before the retry loop, so with canBeHost a failed first pass hosts
			// at once instead of waiting.
			if (canBeHost)
			{
				LobbyMenuUI.SetLoadingIndicatorText(LocalisationManager.LocaliseKey("LobbyUI_Status_JoinFailedHosting", null));

				if (await HostSession(name, maxPlayers, isPrivate, password, sessionProperties, playerProperties, otherSessionProperties))
				{
					LobbyMenuUI.SetLoadingIndicatorText(string.Empty);
					return true;
				}
			}

			for (int retry = 0; retry < numberOfRetries; retry++)
			{
				// Each retry waits three seconds first; with the default of 10 retries that is
				// about 30 seconds before the last fallback.
				await Task.Delay(3000);

				// Counts down from numberOfRetries - 1 to 0; for 10 retries the status shows 10 at
				// the start, then 9, 8 and so on down to 0.
				int retriesLeft = numberOfRetries - (retry + 1);

				LobbyMenuUI.SetLoadingIndicatorText(string.Format(LocalisationManager.LocaliseKey("LobbyUI_Status_QueryingLobbies", null), retriesLeft));

				queried = await QueryAvailableSessions(optionsToSet);

				for (int i = 0; queried && i < _availableSessions.Length; i++)
				{
					LobbyMenuUI.SetLoadingIndicatorText(string.Format(LocalisationManager.LocaliseKey("LobbyUI_Status_JoiningLobbyAttempt", null),
						_availableSessions.Length, _availableSessions[i].Name, retriesLeft));

					if (await JoinSession(_availableSessions[i], playerProperties))
					{
						LobbyMenuUI.SetLoadingIndicatorText(string.Empty);
						return true;
					}
				}
			}

			if (tryHostAfterRetries)
			{
				LobbyMenuUI.SetLoadingIndicatorText(LocalisationManager.LocaliseKey("LobbyUI_Status_JoinFailedHosting", null));

				// The fallback does not use name, maxPlayers, isPrivate or password; it hosts a
				// public, four-slot, password-less session named after the local player.
				if (await HostSession(NetworkGameState.LocalPlayerName, 4, false, null, sessionProperties, playerProperties, otherSessionProperties))
				{
					LobbyMenuUI.SetLoadingIndicatorText(string.Empty);
					return true;
				}
			}

			LobbyMenuUI.SetLoadingIndicatorText(string.Empty);
			return false;
		}
		catch (Exception e)
		{
			LobbyMenuUI.SetLoadingIndicatorText(string.Empty);
			_currentSession = null;

			Debug.LogException(e);
			return false;
		}
	}

	/// <summary>
	/// Subscribes to one session's Changed, Deleted and RemovedFromSession events and forwards them
	/// to the manager. After Disconnect sets _session to null, each handler returns early, so
	/// events arriving later are ignored.
	/// </summary>
	class SessionHandler
	{
		ISession _session;
		SessionManager _manager;

		public SessionHandler(ISession session, SessionManager manager)
		{
			_manager = manager;
			_session = session;

			_session.Changed += Changed;
			_session.Deleted += Deleted;
			_session.RemovedFromSession += RemovedFromSession;
		}

		bool _leavingIntentionally;
		/// <summary>
		/// Overwritten on each removal or deletion before it is passed to the manager.
		/// </summary>
		LeftSessionReason _leaveReason = LeftSessionReason.PlayerWasKicked;

		public void SetLeavingIntentionally()
		{
			_leavingIntentionally = true;
		}

		public void Disconnect()
		{
			_session.Changed -= Changed;
			_session.Deleted -= Deleted;
			_session.RemovedFromSession -= RemovedFromSession;
			_session = null;
		}

		/// <summary>
		/// Uses up the intent flag: a removal after LeaveSession reports PlayerChoseToLeave, and
		/// any other removal reports PlayerWasKicked.
		/// </summary>
		void RemovedFromSession()
		{
			if (_session == null) return;
			
			_leaveReason =
				_leavingIntentionally ? LeftSessionReason.PlayerChoseToLeave : LeftSessionReason.PlayerWasKicked;

			_leavingIntentionally = false;
			
			_manager.OnSessionDisconnected(_leaveReason);
		}

		void Deleted()
		{
			if (_session == null) return;
			
			_leaveReason = LeftSessionReason.SessionWasClosed;
			_manager.OnSessionDisconnected(_leaveReason);
		}

		/// <summary>
		/// Only changes seen while the session is Connected are forwarded, through the manager's
		/// change event and its ClientId sync.
		/// </summary>
		void Changed()
		{
			if (_session == null) return;

			if (_session.State == SessionState.Connected)
			{
				_manager.OnCurrentSessionChanged?.Invoke();
				_manager.AlwaysDoThisForSideEffectsOnSessionChanged();
			}
		}
	}

	/// <summary>
	/// Keeps the local player's ClientId property equal to the NetworkManager's local client id and
	/// publishes only when the two differ. For example, the offline -1 becomes the host's id. It
	/// does nothing without a NetworkManager or a current player, or while the network is not
	/// running, and it reads the session through NetworkGameState.SessionManager rather than this
	/// instance.
	/// </summary>
	public void AlwaysDoThisForSideEffectsOnSessionChanged()
	{
		if (NetworkManager.Singleton != null)
		{
			if (NetworkGameState.SessionManager?.CurrentSession?.CurrentPlayer != null)
			{
				if (NetworkManager.Singleton.IsClient || NetworkManager.Singleton.IsServer || NetworkManager.Singleton.IsHost)
				{
					if (NetworkGameState.SessionManager.CurrentSession.CurrentPlayer.GetProperty<int>(PlayerPropertyType.ClientId) != (int) NetworkManager.Singleton.LocalClient.ClientId)
					{
						NetworkGameState.SessionManager.CurrentSession.CurrentPlayer.SetAndPublishProperty(
							PlayerPropertyType.ClientId,
							(int) NetworkManager.Singleton.LocalClient.ClientId,
							NetworkGameState.SessionManager);
					}
				}
			}
		}
	}

	/// <summary>
	/// HideInCallstack keeps this helper out of console stack traces; messages print only at the
	/// Developer log level.
	/// </summary>
	[HideInCallstack]
	void Log(string message)
	{
		if (NetworkManager.Singleton != null && NetworkManager.Singleton.LogLevel == LogLevel.Developer)
		{
			Debug.Log($"[Session] {message}");
		}
	}
}
