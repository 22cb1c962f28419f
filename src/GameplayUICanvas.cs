/*
 * Keeps a full-screen waiting overlay up until the gameplay scene is ready, then reveals the game.
 * Start runs one coroutine, which first waits for NetworkGameManager to initialise. In Online or
 * Local mode it then waits for a session and a named local player, publishes WaitingInScene, and
 * waits until the expected number of players report it. After that it waits for the same number to
 * report UnitsSetupDone. Offline mode hides the overlay at once. IsRevealed becomes true only at
 * the end, when the overlay stops blocking input.
 */
using System;
using System.Collections;
using System.Linq;
using Framework;
using TMPro;
using Unity.Services.Multiplayer;
using UnityEngine;
using UtilityModule;
using Random = UnityEngine.Random;

public class GameplayUICanvas : SingletonBehaviour<GameplayUICanvas>
{
    [SerializeField]
    private CanvasGroup _waitingForPlayersGroup;
    [SerializeField]
    private TextMeshProUGUI _loadingText;

    public bool IsRevealed { get; private set; }
    
    protected override void Awake()
    {
        base.Awake();
        
        // The overlay starts opaque and blocks clicks, so nothing underneath can be used while
        // loading.
        _loadingText.text = "Loading";
        _waitingForPlayersGroup.alpha = 1;
        _waitingForPlayersGroup.interactable = true;
        _waitingForPlayersGroup.blocksRaycasts = true;
    }

    private IEnumerator Start()
    {
        yield return WaitForPlayersAndHideUIWhenReady();
    }
    
    private IEnumerator WaitForPlayersAndHideUIWhenReady()
    {
        IsRevealed = false;
        
        // Both conditions are needed, because the manager can exist before it has finished
        // initialising.
        while (
            NetworkGameManager.HasInstance == false ||
            NetworkGameManager.Instance.Initialized == false
        )
        {
            yield return null;
        }

        // If true multiplayer
        if (NetworkGameState.NetworkMode == NetworkMode.Online || NetworkGameState.NetworkMode == NetworkMode.Local)
        {
            // wait until players are valid
            while (NetworkGameState.SessionManager?.CurrentSession?.Players == null || NetworkGameState.SessionManager.IsInitialized == false)
            {
                // Waits for a session with a player list and for the session manager to report it
                // is initialised.
                yield return null;
            }

            // Also waits for a non-empty local player name and a session-side LocalPlayer, because
            // the publish below goes through that LocalPlayer.
            while (
                Player.LocalPlayer?.PlayerName == null ||
                Player.LocalPlayer.PlayerName.IsNullOrEmpty() ||
                NetworkGameState.SessionManager.LocalPlayer == null
                    )
            {
                yield return null;
            }
            
            // Await session ready - inform others of ready
            NetworkGameState.SessionManager.LocalPlayer.SetAndPublishProperty(PlayerPropertyType.WaitingInScene, true, NetworkGameState.SessionManager);
            // Counted once before the loop, so if every expected player has already flagged it
            // (for example 2 of 2), the loop body never runs.
            int readyPlayerCount = NetworkGameState.SessionManager.CurrentSession.Players.Count(p => p != null && p.GetProperty<bool>(PlayerPropertyType.WaitingInScene) == true);
            int expectedPlayerCount = NetworkGameState.ExpectedPlayerCount;
            
            // The session is null-checked first so the count is only trusted while a session
            // exists.
            while (NetworkGameState.SessionManager?.CurrentSession == null || readyPlayerCount < expectedPlayerCount)
            {
                yield return null;
                // The loop waits while there is no session, so nothing below is read without one.
                if (NetworkGameState.SessionManager?.CurrentSession == null) continue;
                
                // Ensure this is always set
                if (NetworkGameState.SessionManager.LocalPlayer.GetProperty<bool>(PlayerPropertyType.WaitingInScene) == false)
                {
                    NetworkGameState.SessionManager.LocalPlayer.SetAndPublishProperty(PlayerPropertyType.WaitingInScene, true, NetworkGameState.SessionManager);
                }
                
                // Wait for everyone to finish waiting as well
                readyPlayerCount = NetworkGameState.SessionManager.CurrentSession.Players.Count(p => p != null && p.GetProperty<bool>(PlayerPropertyType.WaitingInScene) == true);
                // The expected count is read again each frame, so a change in it is picked up
                // while waiting.
                expectedPlayerCount = NetworkGameState.ExpectedPlayerCount;
                
                // Passes the ready and expected counts as format arguments 0 and 1 of the
                // localised text, for example 1 and 2.
                _loadingText.text = string.Format(LocalisationManager.LocaliseKey("LoadingMenu_WaitingForPlayerCount"), readyPlayerCount, expectedPlayerCount);
            }
            
            // A second gate: every expected player must also report UnitsSetupDone, and the
            // loading text is not updated during this wait.
            int unitsSetupPlayerCount = NetworkGameState.SessionManager.CurrentSession.Players.Count(p => p != null && p.GetProperty<bool>(PlayerPropertyType.UnitsSetupDone) == true);
            while (NetworkGameState.SessionManager?.CurrentSession == null || unitsSetupPlayerCount < expectedPlayerCount)
            {
                yield return null;
                if (NetworkGameState.SessionManager?.CurrentSession == null) continue;
                
                expectedPlayerCount = NetworkGameState.ExpectedPlayerCount;
                unitsSetupPlayerCount = NetworkGameState.SessionManager.CurrentSession.Players.Count(p => p != null && p.GetProperty<bool>(PlayerPropertyType.UnitsSetupDone) == true);
            }
            
            _waitingForPlayersGroup.alpha = 0;
            
            // Only the multiplayer path calls OpenEyelids; the offline path just hides the
            // overlay.
            PostProcessingManager.Instance.OpenEyelids();
        }
        else
        {
            _waitingForPlayersGroup.alpha = 0;
        }
        
        // Both paths reach here, so input is unblocked in every mode.
        IsRevealed = true;
        _waitingForPlayersGroup.interactable = false;
        _waitingForPlayersGroup.blocksRaycasts = false;
    }
}
