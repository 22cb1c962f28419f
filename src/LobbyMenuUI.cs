/*
 * Drives the multiplayer lobby menu: it shows one button set for idle, another for host and
 * another for joined client, and starts host, join, quick-join, leave and close requests on the
 * session manager. Each request stores its task and display name in _currentTask/_currentTaskName
 * and then calls SetupUIForSessionManagerState. That coroutine makes sure the session manager is
 * initialized and online, re-subscribes to session and Netcode events, waits for the stored task,
 * reports its result and rebuilds the button visibility from the NetworkManager's host and client
 * flags. Session, connection and disconnect callbacks funnel into OnSessionChanged. It refreshes
 * player slots, the local player index, the privacy toggle and the unlock-setting toggles from the
 * session's properties.
 */
using System.Collections;
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using Unity.Services.Multiplayer;
using Unity.Netcode;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using TMPro;
using MoreMountains.Feedbacks;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Framework;
using UtilityModule;

public class LobbyMenuUI : SingletonBehaviour<LobbyMenuUI>
{
    /// <summary>
    /// Played before the host starts the match and, on clients, when the session reports IsStarted;
    /// StartGameRoutine waits for it to finish before loading the scene.
    /// </summary>
    [Header("Feedbacks")]
    [SerializeField] private MMF_Player _leaveMultiplayerPressedFeedback;
    [SerializeField] private MMF_Player _startMultiplayerPressedFeedback;

    [Header("Base UI References")]
    [SerializeField] private GameObject _baseMenuButtons;
    [SerializeField] private Button _startButton;
    [SerializeField] private Button _showHostOptionsButton;
    [SerializeField] private Button _leaveLobbyButton;
    [SerializeField] private Button _joinWithIdButton;
    [SerializeField] private Button _showJoinOptionsButton;
    [SerializeField] private Button _copyIdButton;
    [SerializeField] private Button _inviteButton;
    [SerializeField] private Button _quitLobbyButton;

    [Header("Host Options UI References")]
    [SerializeField] private GameObject _hostMenuButtons;
    [SerializeField] private MenuSlider _hostPlayerCountSlider;
    [SerializeField] private Button _hostButton;
    [SerializeField] private Button _backFromHostOptionsButton;
    [SerializeField] private GameObject _joinMenuButtons;
    [SerializeField] private MenuSlider _joinPlayerCountSlider;
    [SerializeField] private Button _joinRandomButton;
    [SerializeField] private Button _backFromJoinOptionsButton;

    [Header("Status UI References")]
    [SerializeField] CanvasGroup _statusTextGroup;
    [SerializeField] private TextMeshProUGUI _statusText;

    [Header("PlayerList UI")]
    [SerializeField] private CanvasGroup _playerListGroup;
    [SerializeField] private List<LobbyUIPlayerListItem> _lobbyPlayerListButtons;

    [Header("Settings UI References")]
    [SerializeField] private CanvasGroup _settingsGroup;
    [SerializeField] private Transform _toggleParent;
    [SerializeField] private Toggle _privacyToggle;
    [SerializeField] private LobbyUISettingsToggle _togglePrefab;
    /// <summary>
    /// Filled in Awake with one spawned toggle per lobby-editable unlock, and reordered in place by
    /// OnSessionChanged.
    /// </summary>
    private List<LobbyUISettingsToggle> _settingToggles = new List<LobbyUISettingsToggle>();
    [SerializeField] private GameObject _loadingIndicator;
    [SerializeField] private TextMeshProUGUI _loadingText;

    /// <summary>
    /// Session sizes picked on the host and join sliders; the sliders start at these values and
    /// overwrite them, rounded, on each change.
    /// </summary>
    private int _hostMaxPlayers = 4;
    private int _joinMaxPlayers = 4;

    private IEnumerator _statusTextRoutine;
    private IEnumerator _setupUIFromStateRoutine;
    private IEnumerator _startGameRoutine;
    /// <summary>
    /// The pending session request and its localised name, read and then cleared by
    /// WaitForStateToResolveAndSetupUI.
    /// </summary>
    private Task<bool> _currentTask;
    private string _currentTaskName;

    /// <summary>
    /// Every lobby button starts hidden; nothing is shown until WaitForStateToResolveAndSetupUI has
    /// read the network state.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();

        _startButton.gameObject.SetActive(false);
        _showHostOptionsButton.gameObject.SetActive(false);
        _leaveLobbyButton.gameObject.SetActive(false);
        _joinWithIdButton.gameObject.SetActive(false);
        _showJoinOptionsButton.gameObject.SetActive(false);
        _copyIdButton.gameObject.SetActive(false);
        _inviteButton.gameObject.SetActive(false);
        _quitLobbyButton.gameObject.SetActive(false);
        SetLoadingIndicatorShowing(false);
        _playerListGroup.alpha = 0.0f;

        _startButton.onClick.AddListener(StartButtonPressed);
        _showHostOptionsButton.onClick.AddListener(ShowHostOptionsButtonPressed);
        _leaveLobbyButton.onClick.AddListener(LeaveLobbyButtonPressed);

        _joinWithIdButton.onClick.AddListener(JoinWithIdButtonPressed);
        _showJoinOptionsButton.onClick.AddListener(ShowJoinOptionsButtonPressed);
        _copyIdButton.onClick.AddListener(CopyIdButtonPressed);
        _inviteButton.onClick.AddListener(InviteButtonPressed);
        _quitLobbyButton.onClick.AddListener(QuitMultiplayerButtonPressed);

        _baseMenuButtons.SetActive(true);
        _hostMenuButtons.SetActive(false);
        _joinMenuButtons.SetActive(false);

        _hostButton.onClick.AddListener(HostButtonPressed);
        _backFromHostOptionsButton.onClick.AddListener(OnBackFromHostOptionsPressed);
        // The player-count range runs from 2 to the configured maximum, because a lobby needs at
        // least two players to start.
        _hostPlayerCountSlider.Setup(true, _hostMaxPlayers, new FloatRange(2f, GameConfig.Instance.MaxPlayers));
        _hostPlayerCountSlider.ThisSlider.onValueChanged.AddListener(OnHostPlayerCountSliderChanged);

        _joinRandomButton.onClick.AddListener(JoinRandomButtonPressed);
        _backFromJoinOptionsButton.onClick.AddListener(OnBackFromJoinOptionsPressed);
        _joinPlayerCountSlider.Setup(true, _joinMaxPlayers, new FloatRange(2f, GameConfig.Instance.MaxPlayers));
        _joinPlayerCountSlider.ThisSlider.onValueChanged.AddListener(OnJoinPlayerCountSliderChanged);

        _privacyToggle.onValueChanged.AddListener(OnPrivacyToggleChanged);

        // Toggles already placed under the parent are removed so that only the generated ones
        // remain; the list is cleared at once because Destroy takes effect later.
        _settingToggles = _toggleParent.GetComponentsInChildren<LobbyUISettingsToggle>().ToList();
        foreach (var toggle in _settingToggles)
        {
            Destroy(toggle.gameObject);
        }
        _settingToggles.Clear();

        // One toggle per unlock that can be edited in the lobby, ordered by the wins it requires;
        // each toggle gets this menu so it can call UnlockSettingToggleChanged.
        foreach (UnlockData editableUnlock in UnlockData.AllUnlockDatas.Where(u => u.canBeEditedInMultiplayerLobby).OrderBy(u => u.numberOfWinsRequired))
        {
            var newToggle = Instantiate(_togglePrefab, _toggleParent);
            newToggle.SetupWithUnlockData(editableUnlock, this);

            _settingToggles.Add(newToggle);
        }

        _settingsGroup.alpha = 0.0f;

        for (int i = 0; i < _lobbyPlayerListButtons.Count; i++)
        {
            // Each slot is given its position so it can look up its player and call
            // OnKickPlayerPressed with that index.
            _lobbyPlayerListButtons[i].SetupForSlot(i, this);
        }
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();

        if (NetworkGameState.SessionManager != null)
        {
            NetworkGameState.SessionManager.OnCurrentSessionChanged -= OnSessionChanged;
            NetworkGameState.SessionManager.OnJoinedSession -= OnJoinedSession;
            NetworkGameState.SessionManager.OnLeftSession -= OnLeftSession;

            // The Netcode handlers are only removed when the session manager also exists, matching
            // where they are added after it is set up.
            if (NetworkManager.Singleton != null)
            {
                NetworkManager.Singleton.OnConnectionEvent -= OnConnectionEvent;
                NetworkManager.Singleton.OnClientDisconnectCallback -= OnClientDisconnect;
            }
        }
    }

    /// <summary>
    /// Entry point for every UI rebuild; fromPreviousRound also resets the local player's per-round
    /// properties once the state has resolved.
    /// </summary>
    public void SetupUIForSessionManagerState(bool fromPreviousRound = false)
    {
        RoutineUtils.Assign(this, ref _setupUIFromStateRoutine, WaitForStateToResolveAndSetupUI(fromPreviousRound));
        StartCoroutine(_setupUIFromStateRoutine);
    }

    private IEnumerator WaitForStateToResolveAndSetupUI(bool fromPreviousRound)
    {
        // Waits out any Netcode shutdown first, so callers that have just called Shutdown, such as
        // OnLeftSession, see a settled host/client state.
        while (NetworkManager.Singleton != null && NetworkManager.Singleton.ShutdownInProgress == true)
        {
            yield return null;
        }

        // When it is missing, uninitialized or not online (for example after OnLeftSession
        // switched to Offline), the mode is set back to Online and initialized again here.
        if (NetworkGameState.SessionManager == null || NetworkGameState.SessionManager.IsInitialized == false || NetworkManager.Singleton == null || NetworkGameState.SessionManager.NetworkMode != NetworkMode.Online)
        {
            NetworkGameState.SetNetworkMode(NetworkMode.Online);
            Task<bool> setupTask = NetworkGameState.SessionManager.Initialize();

            SetLoadingIndicatorShowing(true);
            // Waits for the task, not for success: a failed initialization still builds the UI below.
            while (NetworkGameState.SessionManager == null || NetworkManager.Singleton == null || (setupTask != null && setupTask.IsCompleted == false))
            {
                yield return null;
            }
            SetLoadingIndicatorShowing(false);
        }

        // Each subscription is removed before it is added, so repeated calls of this coroutine
        // leave exactly one registration per handler.
        NetworkGameState.SessionManager.OnCurrentSessionChanged -= OnSessionChanged;
        NetworkGameState.SessionManager.OnCurrentSessionChanged += OnSessionChanged;

        NetworkGameState.SessionManager.OnJoinedSession -= OnJoinedSession;
        NetworkGameState.SessionManager.OnJoinedSession += OnJoinedSession;

        NetworkGameState.SessionManager.OnLeftSession -= OnLeftSession;
        NetworkGameState.SessionManager.OnLeftSession += OnLeftSession;

        NetworkManager.Singleton.OnConnectionEvent -= OnConnectionEvent;
        NetworkManager.Singleton.OnConnectionEvent += OnConnectionEvent;

        NetworkManager.Singleton.OnClientDisconnectCallback -= OnClientDisconnect;
        NetworkManager.Singleton.OnClientDisconnectCallback += OnClientDisconnect;

        SetLoadingIndicatorShowing(true);

        // Holds the loading indicator up until the request stored by a button handler (host, join,
        // leave, close) has completed.
        while (NetworkGameState.SessionManager == null || NetworkManager.Singleton == null || (_currentTask != null && _currentTask.IsCompleted == false))
        {
            yield return null;
        }

        //WaitForStateToResolveAndSetupUI seems to be missing network connection sequence if game is started initially in a lobby/multiplayer state. This will 
        //figure out that a join through invite notification occured.
        if (Platform.Instance.Networking.CurrentRemoteInviteState == ERemoteInviteState.InvitePending)
        {
            Platform.Instance.Networking.JoinOnPendingInvite();

            while (Platform.Instance.Networking.CurrentRemoteInviteState == ERemoteInviteState.JoiningInvite)
            {
                yield return null;
            }
        }

        //Task completeion statuses
        if (_currentTaskName.IsNullOrEmpty() == false && _currentTask != null)
        {
            // Shows the stored task name with a success or failure word for 2 seconds, taken from
            // the completed task's bool result.
            RoutineUtils.Assign(this, ref _statusTextRoutine, ShowStatusTemporarily(string.Format(LocalisationManager.LocaliseKey("LobbyUI_GenericTaskNotification"), _currentTaskName, _currentTask.Result ? LocalisationManager.LocaliseKey("LobbyUI_Task_ResultSuccess") : LocalisationManager.LocaliseKey("LobbyUI_Task_ResultFailure")), 2f));
            StartCoroutine(_statusTextRoutine);
        }

        // Cleared so the same result is not reported again on the next rebuild.
        _currentTask = null;
        _currentTaskName = null;

        _baseMenuButtons.SetActive(true);
        _hostMenuButtons.SetActive(false);
        _joinMenuButtons.SetActive(false);
        SetLoadingIndicatorShowing(false);

        // Idle (neither client, server nor host) shows host, join-by-code, join-options and quit;
        // a host shows start, leave, copy-code and, when the platform supports it, invite; a plain
        // client only shows leave.
        _startButton.gameObject.SetActive(NetworkManager.Singleton.IsHost);
        _showHostOptionsButton.gameObject.SetActive(!NetworkManager.Singleton.IsClient && !NetworkManager.Singleton.IsServer && !NetworkManager.Singleton.IsHost);
        _leaveLobbyButton.gameObject.SetActive(NetworkManager.Singleton.IsHost || NetworkManager.Singleton.IsClient);

        _joinWithIdButton.gameObject.SetActive(!NetworkManager.Singleton.IsClient && !NetworkManager.Singleton.IsServer && !NetworkManager.Singleton.IsHost);
        _showJoinOptionsButton.gameObject.SetActive(!NetworkManager.Singleton.IsClient && !NetworkManager.Singleton.IsServer && !NetworkManager.Singleton.IsHost);
        _copyIdButton.gameObject.SetActive(NetworkManager.Singleton.IsHost);

        _inviteButton.gameObject.SetActive(NetworkManager.Singleton.IsHost && Platform.Instance.Networking.SupportsInvites);

        _quitLobbyButton.gameObject.SetActive(!NetworkManager.Singleton.IsHost && !NetworkManager.Singleton.IsClient);

        for (int i = 0; i < _lobbyPlayerListButtons.Count; i++)
        {
            _lobbyPlayerListButtons[i].RefreshState();
        }

        // Settings are visible to everyone in a session but can only be clicked by the host;
        // clients see the host's choices as they are published.
        _settingsGroup.alpha = (NetworkManager.Singleton.IsClient || NetworkManager.Singleton.IsServer || NetworkManager.Singleton.IsHost) ? 1.0f : 0.0f;
        _settingsGroup.interactable = NetworkManager.Singleton.IsHost;
        _settingsGroup.blocksRaycasts = NetworkManager.Singleton.IsHost;

        _playerListGroup.alpha = (NetworkManager.Singleton.IsClient || NetworkManager.Singleton.IsServer || NetworkManager.Singleton.IsHost) ? 1.0f : 0.0f;

        if (fromPreviousRound)
        {
            // Clears the flags of the round just played; only the last call uses the publish
            // variant, so it runs after the other two values are set.
            NetworkGameState.SessionManager.LocalPlayer.SetProperty(PlayerPropertyType.WaitingInScene, false);
            NetworkGameState.SessionManager.LocalPlayer.SetProperty(PlayerPropertyType.UnitsSetupDone, false);
            NetworkGameState.SessionManager.LocalPlayer.SetAndPublishProperty(PlayerPropertyType.AliveAtEndOfMatch, false, NetworkGameState.SessionManager);

            // Re-applies the session's player index, privacy and unlock settings for the new
            // round.
            OnSessionChanged();
        }
    }

    private IEnumerator ShowStatusTemporarily(string status, float duration)
    {
        _statusText.text = status;
        _statusTextGroup.alpha = 1.0f;

        // Real-time wait, so the message stays on for its full duration even when time scale is
        // changed.
        yield return new WaitForSecondsRealtime(duration);

        yield return _statusTextGroup.FadeRoutine(0.0f, 0.3f);
    }

    private void SetLoadingIndicatorShowing(bool show)
    {
        _loadingIndicator.SetActive(show);
    }

    /// <summary>
    /// Static and guarded by HasInstance so other code can set the text when no lobby menu exists,
    /// without a null check of its own.
    /// </summary>
    public static void SetLoadingIndicatorText(string textToSet)
    {
        if (HasInstance && Instance._loadingText != null)
        {
            Instance._loadingText.text = textToSet;
        }
    }

    //Callbacks that need to refresh UI elements
    public void OnSessionChanged()
    {
        Debug.Log("[LOBBYMENUUI] - Session Changed");

        for (int i = 0; i < _lobbyPlayerListButtons.Count; i++)
        {
            _lobbyPlayerListButtons[i].RefreshState();
        }

        // With no current session the whole menu is rebuilt instead, which returns it to the idle
        // button set.
        if (NetworkGameState.SessionManager.CurrentSession != null)
        {
            // Clients learn that the host started the match through the IsStarted session
            // property; the IsPlaying check keeps repeated session updates from restarting the
            // feedback.
            if (!NetworkGameState.SessionManager.CurrentSession.IsHost && NetworkGameState.SessionManager.CurrentSession.GetProperty<bool>(SessionPropertyType.IsStarted))
            {
                if (!_startMultiplayerPressedFeedback.IsPlaying)
                {
                    _startMultiplayerPressedFeedback.PlayFeedbacks();
                }
            }

            // The player index is the local player's position after sorting players by Id, so
            // every client computes the same order; for Ids a, b, c the player with Id c gets 2.
            // It is -1 if the local player is not in the list.
            int localPlayerIndex = NetworkGameState.SessionManager.CurrentSession.Players.OrderBy(p => p.Id).ToList().FindIndex(p => p.Id == NetworkGameState.SessionManager.LocalPlayer.Id);
            // Publishes only when the index differs from the stored one, so unchanged session
            // updates cause no extra writes.
            if (localPlayerIndex != NetworkGameState.SessionManager.LocalPlayer.GetProperty<int>(PlayerPropertyType.PlayerIndex))
            {
                NetworkGameState.SessionManager.LocalPlayer.SetAndPublishProperty(PlayerPropertyType.PlayerIndex, localPlayerIndex, NetworkGameState.SessionManager);
                Debug.Log($"[LOBBYMENUUI] - Setting player index: {localPlayerIndex}");
            }

            // Set without notify so the update does not call OnPrivacyToggleChanged and write the
            // value back to the session.
            _privacyToggle.SetIsOnWithoutNotify(NetworkGameState.SessionManager.CurrentSession.IsPrivate);

            bool scrollContentChangedThisTime = false;
            int lowestSiblingIndex = int.MaxValue;
            foreach (LobbyUISettingsToggle toggle in _settingToggles)
            {
                // Each toggle shows the session's state for its unlock, and MatchSettings is told
                // whether that unlock is active for the match.
                MatchSettings.EMatchSettingStatus unlockState = NetworkGameState.SessionManager.CurrentSession.GetUnlockStateProperty(toggle.LinkedUnlockData);
                toggle.SetToggleStateFromState(unlockState);

                scrollContentChangedThisTime |= MatchSettings.SetUnlockActive(toggle.LinkedUnlockData, unlockState == MatchSettings.EMatchSettingStatus.Activated, true);

                // Tracks where the toggle block starts among its siblings, so the reorder below
                // only moves toggles and leaves any other children of the parent in front of them.
                lowestSiblingIndex = Mathf.Min(lowestSiblingIndex, toggle.transform.GetSiblingIndex());
            }

            // The second OrderBy becomes the main key and, since LINQ ordering is stable, keeps
            // the wins order within each group: wins 0 (redacted), 3 and 5 end up as 3, 5, 0, with
            // redacted entries last.
            _settingToggles = _settingToggles.OrderBy(t => t.LinkedUnlockData.numberOfWinsRequired).OrderBy(t => t.Status == MatchSettings.EMatchSettingStatus.Redacted).ToList();

            for (int i = 0; i < _settingToggles.Count; i++)
            {
                _settingToggles[i].transform.SetSiblingIndex(lowestSiblingIndex + i);
            }
        }
        else
        {
            SetupUIForSessionManagerState();
        }
    }

    public void OnJoinedSession()
    {
        if (Platform.HasInstance)
        {
            // Tells the platform layer that the join finished, for example to complete an invite
            // flow.
            Platform.Instance.Networking.OnSessionJoinedSuccessfully();
        }
    }

    public void OnLeftSession(LeftSessionReason leavingReason)
    {
        // A closed session and a kick both show a message, shut Netcode down, go offline and
        // rebuild the idle menu; any other reason only notifies the platform below.
        switch (leavingReason)
        {
            case LeftSessionReason.SessionWasClosed:
                RoutineUtils.Assign(this, ref _statusTextRoutine, ShowStatusTemporarily(LocalisationManager.LocaliseKey("LobbyUI_Status_LobbyEnded"), 2f));
                StartCoroutine(_statusTextRoutine);
                NetworkManager.Singleton.Shutdown();
                NetworkGameState.SetNetworkMode(NetworkMode.Offline);
                SetupUIForSessionManagerState();
                break;
            case LeftSessionReason.PlayerWasKicked:
                RoutineUtils.Assign(this, ref _statusTextRoutine, ShowStatusTemporarily(LocalisationManager.LocaliseKey("LobbyUI_Status_Kicked"), 2f));
                StartCoroutine(_statusTextRoutine);
                NetworkManager.Singleton.Shutdown();
                NetworkGameState.SetNetworkMode(NetworkMode.Offline);
                SetupUIForSessionManagerState();
                break;
        }

        if (Platform.HasInstance)
        {
            Platform.Instance.Networking.OnSessionLeft();
        }
    }

    private void OnClientDisconnect(ulong clientDisconnected)
    {
        Debug.Log($"[LOBBYMENUUI] - Local client {clientDisconnected} has disconnected.");

        if (NetworkManager.Singleton != null)
        {
            // The local client's own id here means this machine lost its connection, so it leaves
            // the session and is handled as if the session had closed.
            if (clientDisconnected == NetworkManager.Singleton.LocalClientId)
            {
                Debug.Log($"[LOBBYMENUUI] - Host has left game");
                NetworkGameState.SessionManager?.CurrentSession?.LeaveAsync();
                OnLeftSession(LeftSessionReason.SessionWasClosed);
                return;
            }
            else if (NetworkManager.Singleton.IsHost)
            {
                Debug.Log($"[LOBBYMENUUI] - Host trying to remove disconnected client {clientDisconnected} from Session.");

                try
                {
                    if (NetworkGameState.SessionManager.CurrentSession != null)
                    {
                        var disconnectedPlayer = NetworkGameState.SessionManager.CurrentSession.Players.FirstOrDefault(p => p.GetProperty<int>(PlayerPropertyType.ClientId) == (int)clientDisconnected);
                        if (disconnectedPlayer != null)
                        {
                            Debug.Log($"[LOBBYMENUUI] - Host found ");

                            NetworkGameState.SessionManager.CurrentSession.AsHost().RemovePlayerAsync(disconnectedPlayer.Id);
                        }
                    }
                }
                catch (Exception e)
                {
                    Debug.Log($"[LOBBYMENUUI] - Exception trying to remove client {clientDisconnected} from Session. Exception: {e}");
                }
            }
        }

        // The local-disconnect branch returns before this line, because OnLeftSession has already
        // rebuilt the UI.
        OnSessionChanged();
    }

    private void OnConnectionEvent(NetworkManager manager, ConnectionEventData data)
    {
        // Any connect or disconnect event refreshes the lobby, which also recomputes the local
        // player index.
        OnSessionChanged();
    }

    //UI callbacks
    private void StartButtonPressed()
    {
        // A match needs at least two players in the session.
        if (NetworkGameState.SessionManager.CurrentSession.PlayerCount <= 1)
        {
            RoutineUtils.Assign(this, ref _statusTextRoutine, ShowStatusTemporarily(LocalisationManager.LocaliseKey("LobbyUI_Status_NotEnough"), 2f));
            StartCoroutine(_statusTextRoutine);
            return;
        }

        // Every session player must also be connected through Netcode; with 3 players in the
        // session but 2 connected clients, the start is refused until the connections settle.
        if (NetworkGameState.SessionManager.CurrentSession.PlayerCount != NetworkManager.Singleton.ConnectedClientsIds.Count)
        {
            RoutineUtils.Assign(this, ref _statusTextRoutine, ShowStatusTemporarily(LocalisationManager.LocaliseKey("LobbyUI_Status_ConnectionResolving"), 2f));
            StartCoroutine(_statusTextRoutine);
            return;
        }

        RoutineUtils.Assign(this, ref _startGameRoutine, StartGameRoutine());
        StartCoroutine(_startGameRoutine);
    }

    private IEnumerator StartGameRoutine()
    {
        // Only the host runs the start: locking the session keeps new players out, and the
        // published IsStarted flag makes clients play their start feedback in OnSessionChanged.
        if (NetworkGameState.SessionManager.CurrentSession.IsHost)
        {
            NetworkGameState.SessionManager.CurrentSession.AsHost().IsLocked = true;
            NetworkGameState.SessionManager.CurrentSession.AsHost().SetAndPublishProperty(SessionPropertyType.IsStarted, true);

            _startMultiplayerPressedFeedback.PlayFeedbacks();
            while (_startMultiplayerPressedFeedback.IsPlaying)
            {
                yield return null;
            }

            GameSaveDataController.Instance.PerformSave();

            // The scene is chosen by the session's player count and loaded through the Netcode
            // scene manager so that connected clients load it too; nothing is loaded if it is
            // already active.
            if (SceneManager.GetActiveScene().name != GameConfig.Instance.MainSceneToPlay(NetworkGameState.SessionManager.CurrentSession.Players.Count).SceneName)
            {
                NetworkManager.Singleton.SceneManager.LoadScene(GameConfig.Instance.MainSceneToPlay(NetworkGameState.SessionManager.CurrentSession.Players.Count).SceneName, LoadSceneMode.Single);
            }
        }
    }

    private void ShowHostOptionsButtonPressed()
    {
        _baseMenuButtons.SetActive(false);
        _hostMenuButtons.SetActive(true);
    }

    private void LeaveLobbyButtonPressed()
    {
        // A host closes the whole session while a client only leaves it; the rebuild below waits
        // on that task and then reports its result.
        if (NetworkManager.Singleton.IsHost)
        {
            _currentTaskName = LocalisationManager.LocaliseKey("LobbyUI_Task_Closing");
            _currentTask = NetworkGameState.SessionManager.CloseSession();
        }
        else if (NetworkManager.Singleton.IsClient)
        {
            _currentTaskName = LocalisationManager.LocaliseKey("LobbyUI_Task_Leaving");
            _currentTask = NetworkGameState.SessionManager.LeaveSession();
        }

        SetupUIForSessionManagerState();
    }

    private void JoinWithIdButtonPressed()
    {
        // The join code is read from the clipboard, and the clipboard is emptied afterwards
        // whether or not the code was accepted.
        string joinCode = GUIUtility.systemCopyBuffer;

        JoinWithCode(joinCode);

        GUIUtility.systemCopyBuffer = "";
    }

    public void JoinWithCode(string sessionCode)
    {
        // Only codes of exactly 6 characters are tried; anything else shows the invalid-id message
        // and starts no request.
        if (sessionCode.IsNullOrEmpty() || sessionCode.Length != 6)
        {
            RoutineUtils.Assign(this, ref _statusTextRoutine, ShowStatusTemporarily(LocalisationManager.LocaliseKey("LobbyUI_Status_InvalidId"), 2f));
            StartCoroutine(_statusTextRoutine);
            return;
        }

        // ClientId and PlayerIndex start at -1 until they are assigned; OnSessionChanged assigns
        // PlayerIndex once the player is in the session.
        var playerPropertiesToSet = new Dictionary<PlayerPropertyType, object>()
        {
            { PlayerPropertyType.Name, NetworkGameState.LocalPlayerName },
            { PlayerPropertyType.ClientId, -1 },
            { PlayerPropertyType.Ready, true },
            { PlayerPropertyType.WaitingInScene, false },
            { PlayerPropertyType.UnitsSetupDone, false },
            { PlayerPropertyType.PlayerIndex, -1 },
            { PlayerPropertyType.AliveAtEndOfMatch, false },
        };

        _currentTaskName = LocalisationManager.LocaliseKey("LobbyUI_Task_Joining");
        _currentTask = NetworkGameState.SessionManager.JoinSession(sessionCode, playerPropertiesToSet);
        SetupUIForSessionManagerState();
    }

    private void ShowJoinOptionsButtonPressed()
    {
        _baseMenuButtons.SetActive(false);
        _joinMenuButtons.SetActive(true);
    }

    private void CopyIdButtonPressed()
    {
        GUIUtility.systemCopyBuffer = $"{NetworkGameState.SessionManager.CurrentSession.Code}";
        RoutineUtils.Assign(this, ref _statusTextRoutine, ShowStatusTemporarily(LocalisationManager.LocaliseKey("LobbyUI_Status_Copied"), 2f));
        StartCoroutine(_statusTextRoutine);
    }

    private void InviteButtonPressed()
    {
        Platform.Instance.Networking.StartInviteFlow();
    }

    public void OnKickPlayerPressed(int playerIndex)
    {
        if (NetworkGameState.SessionManager.CurrentSession != null && NetworkGameState.SessionManager.CurrentSession.IsHost)
        {
            // The index is checked against the player count and used on Players in that list's own
            // order, which is not the Id-sorted order used for PlayerIndex.
            if (playerIndex >= 0 && playerIndex < NetworkGameState.SessionManager.CurrentSession.PlayerCount)
            {
                NetworkGameState.SessionManager.CurrentSession.AsHost().RemovePlayerAsync(NetworkGameState.SessionManager.CurrentSession.Players[playerIndex].Id);
            }
        }
    }

    private void QuitMultiplayerButtonPressed()
    {
        // Plays the leave feedback and switches the game to offline mode.
        _leaveMultiplayerPressedFeedback.PlayFeedbacks();

        NetworkGameState.SetNetworkMode(NetworkMode.Offline);
    }

    private void HostButtonPressed()
    {
        var playerPropertiesToSet = new Dictionary<PlayerPropertyType, object>()
        {
            { PlayerPropertyType.Name, NetworkGameState.LocalPlayerName },
            { PlayerPropertyType.ClientId, -1 },
            { PlayerPropertyType.Ready, true },
            { PlayerPropertyType.WaitingInScene, false },
            { PlayerPropertyType.UnitsSetupDone, false },
            { PlayerPropertyType.PlayerIndex, -1 },
            { PlayerPropertyType.AliveAtEndOfMatch, false },
        };

        var sessionPropertiesToSet = new Dictionary<SessionPropertyType, object>()
        {
            { SessionPropertyType.IsStarted, false }
        };

        var unlockDataProperties = MatchSettings.CreateSessionPropertiesForUnlockData();

        _currentTaskName = LocalisationManager.LocaliseKey("LobbyUI_Task_Hosting");
        // Hosts a public session without a password for the slider's player count, starting with
        // IsStarted false and the unlock properties from MatchSettings.
        _currentTask = NetworkGameState.SessionManager.HostSession(NetworkGameState.LocalPlayerName, _hostMaxPlayers, isPrivate: false, password: null, sessionProperties: sessionPropertiesToSet, playerProperties: playerPropertiesToSet, otherSessionProperties: unlockDataProperties);
        SetupUIForSessionManagerState();
    }

    private void OnHostPlayerCountSliderChanged(float newValue)
    {
        // Slider values are rounded to whole players, e.g. 3.6 becomes 4.
        _hostMaxPlayers = Mathf.RoundToInt(newValue);
    }

    private void OnBackFromHostOptionsPressed()
    {
        _baseMenuButtons.SetActive(true);
        _hostMenuButtons.SetActive(false);
    }

    private void JoinRandomButtonPressed()
    {
        var playerPropertiesToSet = new Dictionary<PlayerPropertyType, object>()
        {
            { PlayerPropertyType.Name, NetworkGameState.LocalPlayerName },
            { PlayerPropertyType.ClientId, -1 },
            { PlayerPropertyType.Ready, true },
            { PlayerPropertyType.WaitingInScene, false },
            { PlayerPropertyType.UnitsSetupDone, false },
            { PlayerPropertyType.PlayerIndex, -1 },
            { PlayerPropertyType.AliveAtEndOfMatch, false },
        };

        // Only public, unlocked sessions with at least one free slot qualify; the fullest sessions
        // are tried first, then those with the most free slots.
        var filterOptions = new List<FilterOption>()
        {
            new FilterOption(FilterField.IsPrivate, "False", FilterOperation.Equal),
            new FilterOption(FilterField.IsLocked, "False", FilterOperation.Equal),
            new FilterOption(FilterField.AvailableSlots, "1", FilterOperation.GreaterOrEqual)
        };
        var sortOptions = new List<SortOption>()
        {
            new SortOption(SortOrder.Descending, SortField.PlayerCount),
            new SortOption(SortOrder.Descending, SortField.AvailableSlots)
        };

        var queryOptions = new QuerySessionsOptions()
        {
            FilterOptions = filterOptions,
            SortOptions = sortOptions
        };

        var sessionPropertiesToSet = new Dictionary<SessionPropertyType, object>()
        {
            { SessionPropertyType.IsStarted, false }
        };

        var unlockDataProperties = MatchSettings.CreateSessionPropertiesForUnlockData();

        _currentTaskName = LocalisationManager.LocaliseKey("LobbyUI_Task_Finding");
        // canBeHost is false, so the join slider's value goes unused: when no join succeeds in the
        // first pass or the four retries, the fallback host opens a session for 4 players.
        _currentTask = NetworkGameState.SessionManager.QuickJoinSession(name: NetworkGameState.LocalPlayerName, password: null, maxPlayers: _joinMaxPlayers, optionsToSet: queryOptions, numberOfRetries: 4, tryHostAfterRetries: true, canBeHost: false, isPrivate: false, sessionProperties: sessionPropertiesToSet, playerProperties: playerPropertiesToSet, otherSessionProperties: unlockDataProperties);
        SetupUIForSessionManagerState();
        GUIUtility.systemCopyBuffer = "";
    }

    private void OnJoinPlayerCountSliderChanged(float newValue)
    {
        _joinMaxPlayers = Mathf.RoundToInt(newValue);
    }

    private void OnBackFromJoinOptionsPressed()
    {
        _baseMenuButtons.SetActive(true);
        _joinMenuButtons.SetActive(false);
    }

    private void OnPrivacyToggleChanged(bool valueToSet)
    {
        // Only a host changes privacy; the save is started without being awaited, and a client's
        // change has no effect on the session.
        if (NetworkGameState.SessionManager.CurrentSession != null && NetworkGameState.SessionManager.CurrentSession.IsHost)
        {
            NetworkGameState.SessionManager.CurrentSession.AsHost().IsPrivate = valueToSet;
            _ = NetworkGameState.SessionManager.CurrentSession.AsHost().SavePropertiesAsync();
        }
    }

    /// <summary>
    /// Called by the settings toggles; only the host publishes the new unlock state, and
    /// OnSessionChanged later applies it from the session on every player.
    /// </summary>
    public void UnlockSettingToggleChanged(LobbyUISettingsToggle changedToggle, bool valueChangedTo)
    {
        if (NetworkGameState.SessionManager.CurrentSession != null && NetworkGameState.SessionManager.CurrentSession.IsHost)
        {
            NetworkGameState.SessionManager.CurrentSession.AsHost().SetAndPublishUnlockStateProperty(changedToggle.LinkedUnlockData, valueChangedTo ? MatchSettings.EMatchSettingStatus.Activated : MatchSettings.EMatchSettingStatus.Deactivated);
        }
    }
}
