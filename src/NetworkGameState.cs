/*
 * Keeps the process-wide network setup: the local player's name, the chosen network mode and the
 * session manager built for that mode. Initialize runs before the first scene loads, and
 * SetNetworkMode must run before any session work because it creates the NetworkManager from a
 * prefab when none exists and replaces the session manager. AutoQuickJoin runs an automatic
 * host-or-join flow driven by editor preferences, then hands off to StartSessionFromAutoQuickJoin,
 * where the host marks the session started and loads the match scene. A virtual player number
 * above 1 shifts the local UDP port and tags the player's name.
 */
using Unity.Netcode;
using UnityEngine;
using Unity.Netcode.Transports.UTP;
using Unity.Services.Multiplayer;
using System.Threading.Tasks;
using System.Collections.Generic;
using Framework;

public static class NetworkGameState
{
    /// <summary>
    /// Values 0 and 1 both count as a non-virtual player; the number minus one becomes the player
    /// index and the port offset, so number 3 gives index 2 and port plus 2.
    /// </summary>
    private static int _virtualPlayerNumber = 0;
    private static string _localPlayerName;
    private static NetworkMode _networkMode;
    private static SessionManager _sessionManager;
    public static bool IsVirtualPlayer => _virtualPlayerNumber > 1;
    public static int VirtualPlayerNumber => _virtualPlayerNumber;
    public static string LocalPlayerName => _localPlayerName;
    public static NetworkMode NetworkMode => _networkMode;
    public static SessionManager SessionManager => _sessionManager;
    /// <summary>
    /// When auto quick join is off this counts the clients connected right now, so
    /// NetworkManager.Singleton must already exist; otherwise it returns the configured number of
    /// virtual players.
    /// </summary>
    public static int ExpectedPlayerCount => EditorPreferences.AutoQuickJoin switch
    {
        AutoQuickJoinMode.Off => NetworkManager.Singleton.ConnectedClientsIds.Count,
        _ => EditorPreferences.ExpectedNumberOfVirtualPlayersDuringQuickJoin
    };

    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
    static void Initialize()
    {
        // Resets the virtual number, restores the saved name (falling back to the device name),
        // confines the cursor and hooks Update into the runtime update callback.
        _virtualPlayerNumber = 0;
        _localPlayerName = PlayerPrefs.GetString("playerName", SystemInfo.deviceName);
        ScriptableEnum.EnsureInstancesAreLoaded();
        Cursor.lockState = CursorLockMode.Confined;
        Runtime.UpdateCallback += Update;
    }

    public static void SetNetworkMode(NetworkMode mode)
    {
        if (NetworkManager.Singleton == null)
        {
            // Instantiating the prefab is what makes NetworkManager.Singleton non-null for the
            // lines below; the client-started handler is attached only when a manager is created
            // here.
            GameObject.Instantiate(GameConfig.Instance.NetworkManagerPrefab);
            NetworkManager.Singleton.OnClientStarted += OnClientStarted;
            NetworkManager.Singleton.LogLevel = EditorPreferences.NetworkLogLevel;
        }

        UnityTransport unityTransport = NetworkManager.Singleton.GetComponent<UnityTransport>();
        // Online mode leaves the transport untouched, while other modes take the address and port
        // from the prefab's transport rather than the live one.
        if (mode != NetworkMode.Online)
        {
            // Increment UDP port number as needed
            UnityTransport.ConnectionAddressData data = GameConfig.Instance.NetworkManagerPrefab.GetComponent<UnityTransport>().ConnectionData;
            if (IsVirtualPlayer)
            {
                // With base port P, virtual player 2 listens on P+1 and player 3 on P+2; players 0
                // and 1 keep P.
                data.Port += (ushort)(_virtualPlayerNumber - 1);
            }
            unityTransport.SetConnectionData(data.Address, data.Port, data.ServerListenAddress);
        }

        _networkMode = mode;
        // Each call builds a new SessionManager, which replaces any earlier one.
        _sessionManager = new(mode);
    }

    private static void OnClientStarted()
    {
        // We do not use Netcode's scene manager, but we still do this to silence warnings about mismatched scenes 
        NetworkManager.Singleton.SceneManager.ActiveSceneSynchronizationEnabled = true;
        // Only the host sets client synchronization to Single, so synchronizing clients replace
        // their loaded scene instead of adding to it.
        if (NetworkManager.Singleton.IsHost)
        {
            NetworkManager.Singleton.SceneManager.SetClientSynchronizationMode(UnityEngine.SceneManagement.LoadSceneMode.Single);
        }
    }

    /// <summary>
    /// Being async void, this cannot be awaited, and callers cannot catch its exceptions.
    /// </summary>
    private static async void AutoQuickJoin(bool isOnline, bool isPrivate, bool canHost)
    {
        // PlayerIndex is the virtual number minus one, so virtual player 1 gets index 0 and a
        // non-virtual player (number 0) gets -1.
        Dictionary <PlayerPropertyType, object> playerProperties = new()
        {
            { PlayerPropertyType.Name, _localPlayerName },
            { PlayerPropertyType.ClientId, -1 },
            { PlayerPropertyType.Ready, true },
            { PlayerPropertyType.WaitingInScene, false },
            { PlayerPropertyType.UnitsSetupDone, false },
            { PlayerPropertyType.PlayerIndex, _virtualPlayerNumber - 1 },
            { PlayerPropertyType.AliveAtEndOfMatch, false },
        };
        Debug.Log($"[NETWORKGAMESTATE] - Player index = {_virtualPlayerNumber - 1}");
        Dictionary <SessionPropertyType, object> sessionProperties = new()
        {
            { SessionPropertyType.IsStarted, false },
        };
        Dictionary<string, object> unlockDataSessionProperties = MatchSettings.CreateSessionPropertiesForUnlockData(true);
        // The session name comes from the saved preference, so it never carries the virtual player
        // suffix.
        string sessionName = "Auto Quick Join Game: " + PlayerPrefs.GetString("playerName", SystemInfo.deviceName);
        bool sessionJoined = false;
        // SetNetworkMode must come first because it replaces _sessionManager, which is then
        // initialized here.
        SetNetworkMode(isOnline ? NetworkMode.Online : NetworkMode.Offline);
        await _sessionManager.Initialize();
        if (isPrivate)
        {
            if (canHost)
            {
                // If you're hosting then erase the join code and set it after joining
                PlayerPrefs.SetString("AUTO_QUICK_JOIN_CODE", "");
                sessionJoined = await _sessionManager.HostSession(sessionName, GameConfig.Instance.MaxPlayers, true, null, sessionProperties, playerProperties, unlockDataSessionProperties);
                PlayerPrefs.SetString("AUTO_QUICK_JOIN_CODE", _sessionManager.CurrentSession.Code);
            }
            else
            {
                // Offset the join attempt by the virtual player number
                if (IsVirtualPlayer && EditorPreferences.VirtualPlayerJoinDelay > 0)
                {
                    // The delay preference is in seconds; 1.5 becomes 1500 ms.
                    await Task.Delay(Mathf.RoundToInt(EditorPreferences.VirtualPlayerJoinDelay * 1000));
                }

                // Until the code is set then retry joining if the session doesn't exist yet
                for (int retryAttempt = 0; retryAttempt < 10; retryAttempt++)
                {
                    // Each of the 10 attempts waits one second first, so a joiner gives up after
                    // about ten seconds plus any join delay; an empty code skips the join call.
                    await Task.Delay(1000);
                    string joinCode = PlayerPrefs.GetString("AUTO_QUICK_JOIN_CODE");
                    try
                    {
                        if (!string.IsNullOrEmpty(joinCode) && await _sessionManager.JoinSession(joinCode, playerProperties))
                        {
                            sessionJoined = true;
                            break;
                        }
                    }
                    catch (LocalNetworkService.SessionNotFoundException)
                    {
                        // A missing local session is only logged and the loop tries again; any
                        // other exception is logged and rethrown, which ends the loop.
                        Debug.Log("Unable to find local network session at with code: " + joinCode + "\nAttempt: " + (retryAttempt + 1));
                    }
                    catch (System.Exception ex)
                    {
                        Debug.LogException(ex);
                        throw;
                    }
                }
            }
        }
        else
        {
            // Public sessions use quick join, which may host a new session only when canHost is
            // true.
            sessionJoined = await _sessionManager.QuickJoinSession(sessionName, GameConfig.Instance.MaxPlayers, canHost, false, null, sessionProperties, playerProperties, unlockDataSessionProperties);
        }
        if (sessionJoined)
        {
            // Both hosts and joiners call this, but it does nothing on a non-host.
            StartSessionFromAutoQuickJoin(EditorPreferences.ExpectedNumberOfVirtualPlayersDuringQuickJoin);
        }
        else
        {
            Debug.LogError("Failed to auto quick-join");
        }
    }

    public static void SetLocalPlayerName(string newName)
    {
        // A virtual name is not saved to preferences; a base name of "Host" for player 2 becomes
        // "Host VirtualPlayer 2".
        if (IsVirtualPlayer)
        {
            _localPlayerName = $"{newName} VirtualPlayer {VirtualPlayerNumber}";
        }
        else
        {
            // A null or empty name falls back to the device name before being saved.
            _localPlayerName = string.IsNullOrEmpty(newName) ? SystemInfo.deviceName : newName;
            PlayerPrefs.SetString("playerName", _localPlayerName);
        }
    }

    private static void Update()
    {
    }

    public static void StartSessionFromAutoQuickJoin(int expectedPlayerCount)
    {
        // Publishes IsStarted, then loads the match scene for the expected player count only if it
        // is not already active, so calling it inside that scene just publishes the flag.
        if (_sessionManager.IsHost)
        {
            IHostSession session = _sessionManager.CurrentSession.AsHost();
            session.SetAndPublishProperty(SessionPropertyType.IsStarted, true);
            if (UnityEngine.SceneManagement.SceneManager.GetActiveScene().name != GameConfig.Instance.MainSceneToPlay(expectedPlayerCount).SceneName)
            {
                // This will wait for all the clients to finish connecting before ensuring that the scene has finished loading for all the clients
                NetworkManager.Singleton.SceneManager.LoadScene(GameConfig.Instance.MainSceneToPlay(expectedPlayerCount).SceneName, UnityEngine.SceneManagement.LoadSceneMode.Single);
            }
        }
    }

    /// <summary>
    /// Returns true, leaving the cursor unlocked, exactly when no local player exists.
    /// </summary>
    private static bool ShouldUseCursor()
    {
        // Return true to not lock the cursor and false to lock the cursor.
        if (Player.LocalPlayer == null)
        {
            return true;
        }
        else
        {
            return false;
        }
    }
}
