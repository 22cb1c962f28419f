/*
 * Runs the turn-based match flow over Netcode for GameObjects. It waits until networking and
 * players are ready, then gathers the round participants. Only the host moves the round state
 * machine forward, through SetRoundStateAsHost. The state, round number, turn index and win count
 * are held in network variables so every peer sees them. On each peer,
 * OnRoundStateChangedAllPlayers responds to state changes by moving cameras, spawning item choices
 * and starting AI decisions, then raises OnRoundStateChanged. When one unit or none is left alive,
 * the host sends each human client their result, which ends gameplay and loads an end scene;
 * leaving the session sends the peer to the title scene.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Framework;
using Unity.Netcode;
using Unity.Services.Multiplayer;
using UnityEngine;
using UtilityModule;
using Object = UnityEngine.Object;

using Random = UnityEngine.Random;

public class RoundManager : NetworkSingletonBehaviour<RoundManager>
{
    public enum EPlayersTurn
    {
        Player1Turn,
        Player2Turn,
    }

    /// <summary>
    /// The host sets this to -1 in Start and adds one on each SetUp, so the first round that is set
    /// up is round 0.
    /// </summary>
    private NetworkVariable<int>         _currentRound         = new();
    /// <summary>
    /// Each peer builds its own copy in Start. Online, the list is sorted by PlayerIndex so that
    /// the synced CurrentPlayerIndex points to the same participant on every peer.
    /// </summary>
    public  List<IRoundParticipant>      ParticipantsInGame    = new();
    /// <summary>
    /// Starts at CoinToss. It is written only in SetRoundStateAsHost, and each change runs
    /// OnRoundStateChangedAllPlayers on every peer.
    /// </summary>
    private NetworkVariable<RoundStates> _currentRoundState    = new(RoundStates.CoinToss);
    /// <summary>
    /// Seeded by the host from its saved TotalGamesWon; nothing else in this class writes it.
    /// </summary>
    private NetworkVariable<int>         _numberOfTimesWon     = new();
    /// <summary>
    /// Position in ParticipantsInGame of the participant whose turn it is; -1 means no one is
    /// active yet.
    /// </summary>
    private NetworkVariable<int>         _currentPlayerIndex   = new();
    private bool _animationPlaying;
    /// <summary>
    /// Kept so that each call to EvaluateWhetherAllPlayersHaveChosenItems passes the previous delay
    /// routine to RoutineUtils.Assign.
    /// </summary>
    private IEnumerator _delayBeforeStartRoutine;
    /// <summary>
    /// Sets the direction NextTurnRoutine steps in: true moves the index up and false moves it
    /// down.
    /// </summary>
    public bool RoundOrderMovesForward { get; private set; } = true;

    /// <summary>
    /// True in both Online and Local modes; Offline play counts as single player.
    /// </summary>
    public static bool IsMultiplayer => NetworkGameState.NetworkMode == NetworkMode.Online ||
                                        NetworkGameState.NetworkMode == NetworkMode.Local;

    public int CurrentRound=>_currentRound.Value;
    public bool AnimationPlaying => _animationPlaying;

    public RoundStates CurrentRoundState => _currentRoundState.Value;

    public int NumberOfTimesWon => _numberOfTimesWon.Value;

    public int CurrentPlayerIndex => _currentPlayerIndex.Value;
   

    public bool IsInitialised { get; private set; }

    /// <summary>
    /// Seconds between the property refreshes in Update. The counter starts at the full interval,
    /// so the first refresh happens one interval after play begins.
    /// </summary>
    private float _localPlayerSyncInterval = 5f;
    private float _localPlayerSyncCounter  = 5f;

    public enum RoundStates
    {
        CoinToss,
        SetUp,
        ChangingTurn,
        ChoosingPillOrUsingItem,
        OfferItems,
        WinLose
    }

    /// <summary>
    /// Static, so it reads through Instance and needs the singleton to exist.
    /// </summary>
    public static IRoundParticipant ActiveParticipant
    {
        get
        {
            // While the index is still -1, before a coin toss or turn change has set it, this
            // returns null.
            if (Instance._currentPlayerIndex.Value <= -1)
            {
                return null;
            }
            return Instance.ParticipantsInGame[Instance._currentPlayerIndex.Value];
        }
    }

    /// <summary>
    /// Null if no participant is flagged as local.
    /// </summary>
    public static IRoundParticipant LocalParticipant => Instance.ParticipantsInGame.FirstOrDefault(p => p.IsLocalParticipant);

    /// <summary>
    /// True only in ChoosingPillOrUsingItem and only when the active participant belongs to this
    /// peer.
    /// </summary>
    public static bool IsLocalParticipantsTurn => Instance._currentRoundState.Value == RoundStates.ChoosingPillOrUsingItem && ActiveParticipant.IsLocalParticipant;
    public static event Action<RoundStates> OnRoundStateChanged;

    protected override void Awake()
    {
        base.Awake();
        // The change callbacks are attached in Awake, before Start begins polling, so the writes
        // the host makes in Start are handled on this peer too.
        _currentRoundState.OnValueChanged  += OnRoundStateChangedAllPlayers;
        _currentPlayerIndex.OnValueChanged += OnCurrentPlayerIndexChanged;
        _currentRound.OnValueChanged       += OnCurrentRoundChanged;

        // Removing the handler before adding it leaves at most one subscription from this instance
        // on the static quitting event.
        Application.quitting -= OnIsQuitting;
        Application.quitting += OnIsQuitting;
    }


    /// <summary>
    /// Runs as a coroutine because setup has to poll, frame by frame, until the network manager,
    /// the players and the session are ready. Unit assignment and the camera setup below need
    /// ParticipantsInGame to be complete first.
    /// </summary>
    private IEnumerator Start()
    {
        //Wait for everything to be setup properly
        while (!NetworkGameManager.HasInstance || !NetworkGameManager.Instance.Initialized)
        {
            yield return null;
        }

        if (NetworkGameState.NetworkMode == NetworkMode.Offline)
        {
            while (Player.LocalPlayer == null)
            {
                yield return null;
            }

            ParticipantsInGame.Add(Player.LocalPlayer);
            // The local player takes one seat, so the AI count is the smaller of the configured
            // total and the unit count, minus one. For example, a total of 4 with 3 units gives
            // Min 3, so two AI players are added; a total of 1 adds none.
            int numberOfAIToAdd = Mathf.Min(EditorPreferences.NumberOfPlayersTotalInOfflineMode, UnitManager.Instance.AllUnits.Count)-1;
            for (int i = 0; i < (numberOfAIToAdd); i++)
            {
                AIPlayer ai = new AIPlayer();
                ParticipantsInGame.Add(ai);
            }
        }
        else if(NetworkGameState.NetworkMode == NetworkMode.Online || NetworkGameState.NetworkMode == NetworkMode.Local)
        {
            // Waits for an initialised session that has a current session object before it looks
            // at the players.
            while (NetworkGameState.SessionManager?.CurrentSession == null || !NetworkGameState.SessionManager.IsInitialized)
            {
                yield return null;
            }

            // Waits until the expected number of players exists and each one has a name and a
            // PlayerIndex, because the sort below uses that index.
            while (Player.AllPlayers.Count < NetworkGameState.ExpectedPlayerCount  || Player.AllPlayers.Any(p => p.PlayerName.IsNullOrEmpty() || p.PlayerIndex == -1))
            {
                yield return null;
            }

            foreach (var player in Player.AllPlayers)
            {
                ParticipantsInGame.Add(player);
            }
            // Sorting by PlayerIndex gives every peer the same order, which the synced turn index
            // depends on.
            ParticipantsInGame = ParticipantsInGame.OrderBy(p => p.AssociatedPlayer.PlayerIndex).ToList();
            Debug.Log($"[ROUNDMANAGER] - There are {ParticipantsInGame.Count} participants in the game, Their id's are: {String.Join(", ", ParticipantsInGame.Select(p => p.ParticipantClientID))}");

        }

        // From this point Update begins refreshing the session player properties.
        _inActiveGameplay = true;
        if (IsHost)
        {
            // Starting at -1 makes the first SetUp increment land on round 0, and leaves no
            // participant active until a coin toss or turn change sets the index.
            _currentRound.Value = -1;
            _currentPlayerIndex.Value = -1;
            MainGameData data = GameSaveDataController.GetMainData();
            _numberOfTimesWon.Value = data.TotalGamesWon;
        }

        UnitManager.Instance.AssignUnitsFromRoundParticipants(ParticipantsInGame);
        CameraManager.Instance.SetLocalPlayer(LocalParticipant.AssociatedUnit);

        NetworkGameState.SessionManager.LocalPlayer.SetAndPublishProperty(PlayerPropertyType.UnitsSetupDone, true, NetworkGameState.SessionManager);

        // These handlers are attached only after setup is done; OnDestroy removes them.
        NetworkManager.Singleton.OnClientDisconnectCallback += OnClientDisconnect;
        
        NetworkGameState.SessionManager.CurrentSession.PlayerLeaving += OnPlayerLeaving;
        NetworkGameState.SessionManager.OnLeftSession += OnLeftSession;

        // Until the gameplay UI is revealed, UnitsSetupDone is published again on any frame where
        // it reads false.
        while (!GameplayUICanvas.Instance.IsRevealed)
        {
            if (!NetworkGameState.SessionManager.LocalPlayer.GetProperty<bool>(PlayerPropertyType.UnitsSetupDone)) //should stop the simultaneous event fired thing where the event doesnt get to all the clients in some cases
            {
                NetworkGameState.SessionManager.LocalPlayer.SetAndPublishProperty(PlayerPropertyType.UnitsSetupDone, true, NetworkGameState.SessionManager);
            }
            yield return null;
        }
        if (IsHost)
        {
            while (!GameplayUICanvas.Instance.IsRevealed)
            {
                yield return null;
            }

            if (MultiplayerTableController.HasInstance)
            {
                MultiplayerTableController.Instance.DisableAllLights();
            }
            // Multiplayer always opens with item offers. Offline play opens with the coin toss
            // only when the coin is not unlocked-and-in-match by MatchSettings; otherwise it also
            // opens with item offers.
            if (IsMultiplayer || !MatchSettings.IsUnlockedAndIsInMatch(UnlockData.Coin, IsMultiplayer))
            {
                SetRoundStateAsHost(RoundStates.OfferItems);
            }
            else
            {
                SetRoundStateAsHost(RoundStates.CoinToss);
            }
        }

        // Set last, after the host has already chosen the opening state.
        IsInitialised = true;
    }

    /// <summary>
    /// Removes the handlers that Start added. It checks each owner before unsubscribing, since the
    /// network manager or the session can already be gone during teardown.
    /// </summary>
    public override void OnDestroy()
    {
        base.OnDestroy();
        Application.quitting -= OnIsQuitting;
        if (NetworkGameState.SessionManager != null)
        {
            if (NetworkManager.Singleton != null)
            {
                NetworkManager.Singleton.OnClientDisconnectCallback -= OnClientDisconnect;
            }
            NetworkGameState.SessionManager.OnLeftSession -= OnLeftSession;
            if (NetworkGameState.SessionManager.CurrentSession != null)
            {
                NetworkGameState.SessionManager.CurrentSession.PlayerLeaving -= OnPlayerLeaving;
            }
        }
    }
    /// <summary>
    /// In multiplayer, every five seconds while gameplay is active, this re-sets UnitsSetupDone and
    /// WaitingInScene and saves the player data to the session. After SetAliveAtEndRPC clears
    /// _inActiveGameplay, the timer keeps cycling but nothing more is sent.
    /// </summary>
    private void Update()
    {
        if (IsMultiplayer)
        {
            if (_localPlayerSyncCounter > 0f)
            {
                _localPlayerSyncCounter -= Time.deltaTime;
                if (_localPlayerSyncCounter <= 0f)
                {
                    _localPlayerSyncCounter = _localPlayerSyncInterval;
                    if (_inActiveGameplay)
                    {
                        NetworkGameState.SessionManager.LocalPlayer.SetProperty(PlayerPropertyType.UnitsSetupDone, true);
                        NetworkGameState.SessionManager.LocalPlayer.SetProperty(PlayerPropertyType.WaitingInScene, true);
                        NetworkGameState.SessionManager.CurrentSession.SaveCurrentPlayerDataAsync();
                    }
                }
            }
        }
    }


    #region Round state machine

    /// <summary>
    /// Host-only entry point to the state machine. It first does the host-side work for the new
    /// state, then writes the network variable, which makes every peer, the host included, run
    /// OnRoundStateChangedAllPlayers. On a non-host the call logs an error and changes nothing.
    /// </summary>
    public void SetRoundStateAsHost(RoundStates stateToSet)
    {
        if (!IsHost)
        {
            Debug.LogError("[ROUNDMANAGER] - Only the host can set the round state.");
            return;
        }

        switch (stateToSet)
        {
            case RoundStates.CoinToss:
                CoinManager.Instance.SpawnCoin();
                break;

            case RoundStates.SetUp:
                // The round is incremented before it is passed to the dispenser, so a round of -1
                // sets up round 0.
                _currentRound.Value++;
                PillManager.Instance.SetUpDispenserAsHost(_currentRound.Value);
                break;

            case RoundStates.ChangingTurn:
                foreach (Unit unit in UnitManager.Instance.AllUnits)
                {
                    unit.SetSpotLightActive(false);
                }
                break;

            // Needs the turn index to be set already; NextTurnRoutine writes it before it requests
            // this state.
            case RoundStates.ChoosingPillOrUsingItem:
                if (MultiplayerTableController.HasInstance)
                {
                    MultiplayerTableController.Instance.SetUnitHighlighted(ActiveParticipant.AssociatedUnit);
                }

                foreach (Unit unit in UnitManager.Instance.AllUnits)
                {
                    unit.SetSpotLightActive(unit.AssociatedRoundParticipant == ActiveParticipant);
                }
                break;

            // Only AI units make their item choice here.
            case RoundStates.OfferItems:
                foreach (Unit unit in UnitManager.Instance.AllUnits)
                {
                    if (unit.AssociatedRoundParticipant.IsAI)
                    {
                        unit.EnemyAI.EnemyChooseItem();
                    }
                }

                break;

       
        }

        Debug.Log($"[ROUNDMANAGER] - Setting round state to {stateToSet}");
        // Written last, so that peers reacting to the change find the host-side work for this
        // state already done.
        _currentRoundState.Value = stateToSet;
    }

    /// <summary>
    /// Runs on every peer, the host included, each time the synced state changes. It sets up the
    /// local visuals for the new state, then raises the static OnRoundStateChanged with that state.
    /// </summary>
    private void OnRoundStateChangedAllPlayers(RoundStates previousState, RoundStates nextState)
    {
        Debug.Log($"[ROUNDMANAGER] - Round state changed from {previousState} to {nextState}");
        switch (nextState)
        {
            case RoundStates.OfferItems:
                // Dead units are skipped. The local camera switches to item view only if this
                // peer's own unit is still alive.
                foreach (Unit unit in UnitManager.Instance.AllUnits.Where(u => u.IsAlive))
                {
                    unit.SetLookingAtItems(true);
                    unit.SpawnItemChoices();
                }

                if (LocalParticipant.AssociatedUnit.IsAlive)
                {
                    CameraManager.Instance.ChangeCameraType(CameraManager.CameraType.ItemView);
                }
                break;

            case RoundStates.SetUp:
                foreach (Unit unit in UnitManager.Instance.AllUnits.Where(u => u.IsAlive))
                {
                    unit.SetLookingAtItems(false);
                    unit.ResetItemChoices();
                }
                CameraManager.Instance.ChangeCameraType(CameraManager.CameraType.PillDispenserView);
                break;

            case RoundStates.ChoosingPillOrUsingItem:
                // Clears the flag for the participant whose turn is starting.
                ActiveParticipant.AssociatedUnit.PillHasBeenChosenThisRound = false;
                //set camera based on if is AI or players, remote players never get a turn, so that's not handled
                if (!ActiveParticipant.IsAI)
                {
                    if (ActiveParticipant.AssociatedPlayer.IsLocalPlayer) //turn is marked as human and is local player
                    {
                        CameraManager.Instance.ChangeCameraType(CameraManager.CameraType.TableView);
                    }
                    else //turn is for another player, show enemy camera
                    {
                        CameraManager.Instance.ChangeCameraType(CameraManager.CameraType.EnemyView, ActiveParticipant.AssociatedUnit);
                    }
                }
                else
                {
                    CameraManager.Instance.ChangeCameraType(CameraManager.CameraType.EnemyView, ActiveParticipant.AssociatedUnit);
                    // This is reached from the value-change callback, so EnemyDecisions is called
                    // on each peer that receives the state change.
                    ActiveParticipant.AssociatedUnit.EnemyAI.EnemyDecisions();
                }

                Debug.Log($"[ROUNDMANAGER] - It's now Player {_currentPlayerIndex.Value}'s turn.");
                break;
            
            case RoundStates.CoinToss:
                CameraManager.Instance.ChangeCameraType(CameraManager.CameraType.TableView);
                break;

            case RoundStates.WinLose:
                break;
        }

        OnRoundStateChanged?.Invoke(CurrentRoundState);
    }


    private void OnCurrentPlayerIndexChanged(int oldValue, int newValue)
    {
        Debug.Log($"[ROUNDMANAGER] - Current player index changed from {oldValue} to {newValue}");
    }

    /// <summary>
    /// Copies the synced round into the run stats on every peer.
    /// </summary>
    private void OnCurrentRoundChanged(int previousValue, int newValue)
    {
        PlayerRunStats.RoundsSurvived = _currentRound.Value;
    }

    /// <summary>
    /// A client cannot run the host routine itself, so it asks the owner of this object through an
    /// RPC.
    /// </summary>
    public void StartNextTurnAsClient()
    {
        NextTurnCalledOnClientRPC();
    }

    /// <summary>
    /// Sent to the object's owner. It returns early if networking has stopped listening.
    /// </summary>
    [Rpc(SendTo.Owner)]
    void NextTurnCalledOnClientRPC()
    {
        if (NetworkManager == null || !NetworkManager.IsListening)
        {
            return;
        }
        StartNextTurnAsHost();
    }
    public void StartNextTurnAsHost()
    {
        StartCoroutine(NextTurnRoutine());
    }

    /// <summary>
    /// Enters ChangingTurn, then steps through the participants in the current direction, passing
    /// each step through WrapIndex with the participant count. It stops at the first participant
    /// who is alive and not flagged to skip. A flagged participant has the flag cleared, so they
    /// miss only one turn. For example, going forward from index 0 of 4: index 1 is dead and
    /// passed, index 2 has its skip flag cleared and is passed, and index 3 is chosen.
    /// </summary>
    private IEnumerator NextTurnRoutine()
    {
        Debug.Log($"[ROUNDMANAGER] - Starting next turn");

        SetRoundStateAsHost(RoundStates.ChangingTurn);

        bool isValidNextPlayer = false;
        int nextPlayerIndex = _currentPlayerIndex.Value;

        while (!isValidNextPlayer)
        {
            if (RoundOrderMovesForward)
            {
                nextPlayerIndex = (nextPlayerIndex + 1).WrapIndex(ParticipantsInGame.Count);
            }
            else
            {
                nextPlayerIndex = (nextPlayerIndex - 1).WrapIndex(ParticipantsInGame.Count);
            }

            IRoundParticipant nextParticipant = ParticipantsInGame[nextPlayerIndex];
            if (nextParticipant.IsAlive)
            {
                if (nextParticipant.ShouldSkipNextTurn)
                {
                    nextParticipant.ShouldSkipNextTurn = false;
                    isValidNextPlayer = false;
                }
                else
                {
                    isValidNextPlayer = true;
                }
            }
            else
            {
                isValidNextPlayer = false;
            }
        }

        // The index is written before the one-second pause, so the ChoosingPillOrUsingItem
        // handlers already see the new ActiveParticipant.
        _currentPlayerIndex.Value = nextPlayerIndex;

        yield return new WaitForSeconds(1f);
        SetRoundStateAsHost(RoundStates.ChoosingPillOrUsingItem);
    }

    /// <summary>
    /// Has no effect on a non-host.
    /// </summary>
    public void WinLoseState()
    {
        if (IsHost)
        {
            SetRoundStateAsHost(RoundStates.WinLose);
        }
    }


    /// <summary>
    /// Checks ItemsHaveBeenChosen on each living unit. Only when all of them have chosen and the
    /// state is still OfferItems does it schedule SetUp after 1.5 seconds. If no units are alive,
    /// the check passes at once.
    /// </summary>
    public void EvaluateWhetherAllPlayersHaveChosenItems()
    {
        bool allPlayersHaveChosenItems = true;
        foreach (Unit unit in UnitManager.Instance.AllUnits.Where(u => u.IsAlive))
        {
            if (!unit.ItemsHaveBeenChosen)
            {
                allPlayersHaveChosenItems = false;
            }
        }

        if (allPlayersHaveChosenItems && CurrentRoundState == RoundStates.OfferItems)
        {
            RoutineUtils.Assign(this, ref _delayBeforeStartRoutine, SetUpStateRoutine());
            StartCoroutine(_delayBeforeStartRoutine);
        }
    }

    private IEnumerator SetUpStateRoutine()
    {
        yield return new WaitForSeconds(1.5f);
        // SetRoundStateAsHost rejects this on a non-host, so the move to SetUp happens only when
        // the host runs this routine.
        SetRoundStateAsHost(RoundStates.SetUp);
    }

    /// <summary>
    /// Writes the coin result straight into the turn index, so 0 or 1 picks the first or second
    /// entry in ParticipantsInGame.
    /// </summary>
    public void SetCoinTossResult(int result01)
    {
        _currentPlayerIndex.Value = result01;
    }
    #endregion

    /// <summary>
    /// Does nothing once a scene load has started. With one or no unit alive, each human
    /// participant receives SetAliveAtEndRPC with their own unit's alive flag. Otherwise, each dead
    /// human is sent SetShouldContinuePlayingRPC. Each RPC goes to a single client id through a
    /// temporary target.
    /// </summary>
    public void EvaluateMatchStateBasedOnUnitDeathsAsHost()
    {
        if (!_loadingToNewScene)
        {
            if (UnitManager.Instance.AllUnits.Count(u => u.IsAlive) <= 1) //Tell players they've won or lost
            {
                foreach (Unit unit in UnitManager.Instance.AllUnits)
                {
                    if (unit.AssociatedRoundParticipant.AssociatedPlayer != null && !unit.AssociatedRoundParticipant.IsAI)
                    {
                        SetAliveAtEndRPC(unit.IsAlive, RpcTarget.Single(unit.AssociatedRoundParticipant.ParticipantClientID, RpcTargetUse.Temp));
                    }
                }
            }   
            else //Tell dead players they can continue to spectate
            {
                foreach (Unit unit in UnitManager.Instance.AllUnits)
                {
                    if (unit.AssociatedRoundParticipant.AssociatedPlayer != null && !unit.IsAlive && !unit.AssociatedRoundParticipant.IsAI)
                    {
                        SetShouldContinuePlayingRPC(RpcTarget.Single(unit.AssociatedRoundParticipant.ParticipantClientID, RpcTargetUse.Temp));
                    }
                }
            }
        }
    }

    [Rpc(SendTo.SpecifiedInParams)]
    public void SetShouldContinuePlayingRPC(RpcParams rpcParams = default)
    {
        if (NetworkManager == null || !NetworkManager.IsListening)
        {
            return;
        }

        if (!LocalParticipant.AssociatedUnit.IsAlive && PostProcessingManager.Instance.EyelidsAreClosed)
        {
            StartCoroutine(WaitForTimeToPassBeforeResettingView());
        }
    }

    private IEnumerator WaitForTimeToPassBeforeResettingView()
    {
        yield return new WaitForSeconds(4f);
        PostProcessingManager.Instance.ResetAfterMultiplayerDeath();

        CameraManager.Instance.ChangeCameraType(CameraManager.CameraType.EnemyView);
    }

    [Rpc(SendTo.SpecifiedInParams)]
    public void SetAliveAtEndRPC(bool aliveAtEndState, RpcParams rpcParams = default)
    {
        if (NetworkManager == null || !NetworkManager.IsListening)
        {
            return;
        }
        // Stops the periodic property refresh in Update.
        _inActiveGameplay = false;

        NetworkGameState.SessionManager.LocalPlayer.SetProperty(PlayerPropertyType.AliveAtEndOfMatch, aliveAtEndState);
        if (IsMultiplayer || aliveAtEndState) //Don't save it in practice mode if the player has lost
        {
            GameSaveDataController.GetMainData().TotalGamesWon++;
            GameSaveDataController.Instance.PerformSave();
        }

        // The host marks the session as no longer started and updates the unlock properties.
        if (IsHost)
        {
            NetworkGameState.SessionManager.CurrentSession.AsHost().SetProperty(SessionPropertyType.IsStarted, false);
            MatchSettings.UpdateMultiplayerSessionPropertiesForUnlocks();
        }

        NetworkGameState.SessionManager.LocalPlayer.SetProperty(PlayerPropertyType.WaitingInScene, false);
        NetworkGameState.SessionManager.LocalPlayer.SetAndPublishProperty(PlayerPropertyType.UnitsSetupDone, false, NetworkGameState.SessionManager);

        // Offline, this peer loads the win or lose scene. In multiplayer, every peer closes its
        // eyelids, but only the host is asked to load the end scene.
        if (!IsMultiplayer)
        {
            StartCoroutine(CloseEyesAndWaitForNextStep(true, aliveAtEndState ? _spWinScene : _spLoseScene));
        }
        else
        {
            StartCoroutine(CloseEyesAndWaitForNextStep(IsHost, _mpEndScene));
        }

    }

    /// <summary>
    /// Sets _loadingToNewScene first, which stops EvaluateMatchStateBasedOnUnitDeathsAsHost from
    /// sending more results, then waits for the eyelid feedback.
    /// </summary>
    private IEnumerator CloseEyesAndWaitForNextStep(bool shouldLoadScene, SceneReference sceneToLoad)
    {
        _loadingToNewScene = true;
        yield return PostProcessingManager.Instance.CloseEyelidsFeedback(shouldLoadScene, sceneToLoad);
    }

    #region Scene and Animation stuff



    public void SetAnimationPlaying(bool isAnimationPlaying)
    {
        _animationPlaying = isAnimationPlaying;
    }

    #endregion

    #region Network Stuff
    [SerializeField] private SceneReference _spWinScene;

    [SerializeField] private SceneReference _spLoseScene;
    [SerializeField] private SceneReference _mpEndScene;
    [SerializeField] private SceneReference _titleScene;

    /// <summary>
    /// Static, so once quitting begins it stays set, and the disconnect, leave and left-session
    /// handlers return at once.
    /// </summary>
    private static bool _isQuitting = false;
    private bool _loadingToNewScene = false;
    private bool _inActiveGameplay = false;

    private void OnIsQuitting()
    {
        _isQuitting = true;
    }
    /// <summary>
    /// If the disconnected id is this peer's own, it leaves the session and goes to the title scene
    /// as if the session had closed. On the host, any other id is a client dropping out, so the
    /// matching session player is removed. Any error during removal is only logged.
    /// </summary>
    private void OnClientDisconnect(ulong clientDisconnected)
    {
        if (_isQuitting)
        {
            return;
        }

        Debug.Log($"[ROUNDMANAGER] - Local client {clientDisconnected} has disconnected.");
        if (NetworkManager.Singleton != null)
        {
            if (clientDisconnected == NetworkManager.Singleton.LocalClientId)
            {
                Debug.Log("[ROUNDMANAGER] - Host has left game");
                if (NetworkGameState.SessionManager?.CurrentSession != null)
                {
                    NetworkGameState.SessionManager.CurrentSession.LeaveAsync();
                }

                OnLeftSession(LeftSessionReason.SessionWasClosed);
            }
            else if (NetworkManager.Singleton.IsHost)
            {
                Debug.Log($"[ROUNDMANAGER] - Host trying to remove disconnected client {clientDisconnected} from Session.");
                try
                {
                    if (NetworkGameState.SessionManager.CurrentSession != null)
                    {
                        // The session player is matched on its ClientId property, cast to int for
                        // the comparison.
                        IReadOnlyPlayer playerToRemove = NetworkGameState.SessionManager.CurrentSession.Players.FirstOrDefault(p => p.GetProperty<int>(PlayerPropertyType.ClientId) == (int)clientDisconnected);
                        if(playerToRemove != null)
                        {
                            Debug.Log("[ROUNDMANAGER] - Host found player to remove: " + playerToRemove.Id);
                            NetworkGameState.SessionManager.CurrentSession.AsHost().RemovePlayerAsync(playerToRemove.Id);
                        }
                    }
                }
                catch (Exception e)
                {
                    Debug.Log($"[ROUNDMANAGER] - Exception trying to remove client {clientDisconnected} from Session. Exception: {e}");
                }
            }
        }
        
    }
    
    /// <summary>
    /// On the host, the leaving participant is found by session player id, falling back to the
    /// first participant with no session player id. Their unit is marked dead, and if it was their
    /// turn the next turn starts. On a client, only the host leaving matters, and it is handled as
    /// a closed session.
    /// </summary>
    private void OnPlayerLeaving(string playerId)
    {
        if (_isQuitting)
        {
            return;
        }

        Debug.Log($"[ROUNDMANAGER] - Player {playerId} is leaving the game.");
        if (IsHost)
        {
            if (ParticipantsInGame != null)
            {
                Debug.Log("[ROUNDMANAGER] - Player leaving code: Participants in game: " + string.Join(", ", ParticipantsInGame.Select(p => p?.AssociatedPlayer?.AssociatedSessionPlayer?.Id ?? "NULL PLAYER")));

                IRoundParticipant leavingPlayer = ParticipantsInGame.FirstOrDefault(p => p.AssociatedPlayer?.AssociatedSessionPlayer?.Id == playerId);
                if (leavingPlayer == null)
                {
                    Debug.Log($"[ROUNDMANAGER] - Player leaving code: Could not find participant with playerId " + playerId + ", trying to find a null associated session player instead.");
                    leavingPlayer = ParticipantsInGame.FirstOrDefault(p => p?.AssociatedPlayer?.AssociatedSessionPlayer?.Id == null);
                }

                if (leavingPlayer != null)
                {
                    Debug.Log("[ROUNDMANAGER] - Player leaving code: found participant to Deal with:" + leavingPlayer.AssociatedPlayer.PlayerName);
                    if (NetworkNotificationArea.HasInstance)
                    {
                        NetworkNotificationArea.Instance.ShowMessageAsHost("LobbyUI_Status_PlayerLeft", leavingPlayer.AssociatedPlayer?.PlayerName ?? playerId);
                    }
                    leavingPlayer.AssociatedUnit.SetIsDead(true);
                    if (leavingPlayer.AssociatedUnit.AssociatedRoundParticipant == ActiveParticipant)
                    {
                        StartNextTurnAsHost();
                    }
                }
            }
            
        }
        else
        {
            IRoundParticipant participantBeingRemoved = ParticipantsInGame.FirstOrDefault(p => p.AssociatedPlayer.PlayerId == playerId);
            if (participantBeingRemoved != null && participantBeingRemoved.AssociatedPlayer.IsHost)
            {
                Debug.Log("[ROUNDMANAGER] - Host is Leaving game");
                OnLeftSession(LeftSessionReason.SessionWasClosed);
            }
        }

    }
    /// <summary>
    /// Returns early while the application or the pause menu is quitting. Otherwise it switches to
    /// offline mode and loads the title scene. When the session was closed, it also leaves a
    /// notification key for the title screen.
    /// </summary>
    private void OnLeftSession(LeftSessionReason leftReason)
    {
        if (_isQuitting)
        {
            return;
        }

        Debug.Log($"[ROUNDMANAGER] - OnLeftSession reason: {leftReason}");
        if (PauseMenu.HasInstance && PauseMenu.Instance.IsQuitting)
        {
            return;
        }

        if (leftReason == LeftSessionReason.SessionWasClosed)
        {
            TitleScene.NotificationStringKey = "LobbyUI_Status_LobbyEnded";
        }

        NetworkGameState.SetNetworkMode(NetworkMode.Offline);
        StartCoroutine(CloseEyesAndWaitForNextStep(true, _titleScene));
    }

    #endregion
}
