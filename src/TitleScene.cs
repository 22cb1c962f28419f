/*
 * Runs the title menu. After setting the version and demo labels, Start waits for the platform
 * user data to initialise. A player still in a session is sent back to the lobby; otherwise a
 * pending platform invite is handled. Any queued notification is then shown. Single-player start
 * switches to offline mode, initialises the session manager and starts an offline session, then
 * loads the ticket machine scene once the click feedback ends. The buttons ignore input while
 * either feedback is playing.
 */
using Framework;
using MoreMountains.Feedbacks;
using MoreMountains.Tools;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UtilityModule;


public class TitleScene : SingletonBehaviour<TitleScene>
{
    [SerializeField] SceneReference _ticketMachineScene = null;
    [SerializeField] SceneReference _mainScene = null;
    [SerializeField] MMF_Player _clickFeedback = null;
    [SerializeField] MMF_Player _multiplayerPressedFeedback = null;
    [SerializeField] TextMeshProUGUI _versionText = null;
    [SerializeField] TextMeshProUGUI _demoText = null;

    [SerializeField] Button _multiplayerButton = null;

    [SerializeField] CanvasGroup _baseMenuCanvasGroup = null;
    [SerializeField] CanvasGroup _multiplayerCanvasGroup = null;

    [SerializeField] LobbyMenuUI _lobbyUI = null;

    [SerializeField] CanvasGroup _notificationGroup = null;
    [SerializeField] TextMeshProUGUI _notificationText = null;

    private IEnumerator _notificationRoutine = null;

    public string steamStoreURL;

    /// <summary>
    /// Static, so it keeps its value across scene loads; it is read once and then set to null, so
    /// each key is shown only once.
    /// </summary>
    public static string NotificationStringKey = string.Empty;

    /// <summary>
    /// Counts the multiplayer menu as open whenever its canvas group has any alpha, including
    /// partway through a fade.
    /// </summary>
    private bool IsShowingMultiplayerMenu => _multiplayerCanvasGroup.alpha > 0f;
    private bool CanInteract
    {
        get
        {
            if (_clickFeedback.IsPlaying || _multiplayerPressedFeedback.IsPlaying)
            {
                return false;
            }

            return true;
        }
    }

	protected override void Awake()
	{
		base.Awake();

        _versionText.text = GameSettings.AppInfo.VersionString;
		_multiplayerButton.interactable = GameSettings.AppInfo.ShowMultiplayerButton;
	}

	private IEnumerator Start()
    {
        _demoText.enabled = GameSettings.AppInfo.IsDemo;

		// Every later step waits here, including invite handling and the notification, until the
		// platform exists and its user data reports initialised.
		while (!Platform.HasInstance || Platform.Instance.UserData == null || !Platform.Instance.UserData.Initialised)
        {
            yield return null;
        }

        // Still being in a session here means the player has returned from a match. The round
        // flags are reset, the last one with SetAndPublishProperty. A host also unlocks the
        // session and starts saving its properties before the lobby reopens.
        if (NetworkManager.Singleton != null && NetworkGameState.SessionManager != null && NetworkGameState.SessionManager.IsInSession)
		{
			NetworkGameState.SessionManager.LocalPlayer.SetProperty(PlayerPropertyType.WaitingInScene, false);
			NetworkGameState.SessionManager.LocalPlayer.SetProperty(PlayerPropertyType.UnitsSetupDone, false);
			NetworkGameState.SessionManager.LocalPlayer.SetAndPublishProperty(PlayerPropertyType.AliveAtEndOfMatch, false, NetworkGameState.SessionManager);

			if (NetworkManager.Singleton.IsHost)
			{
				NetworkGameState.SessionManager.CurrentSession.AsHost().IsLocked = false;
                NetworkGameState.SessionManager.CurrentSession.AsHost().SavePropertiesAsync();

			}
			
            MultiplayerButtonPressed(comingFromExistingSession: true);
        }
        else
        {
            CheckForRemoteInviteAndHandle();
        }

        CheckAndDisplayNotificationIfAvailable();
    }

    public void StartGame()
    {
        if (!CanInteract)
        {
            return;
        }

        StartCoroutine(StartGameRoutine());
    }

    private IEnumerator StartGameRoutine()
    {
        NetworkGameState.SetNetworkMode(NetworkMode.Offline);
        _clickFeedback.PlayFeedbacks();

        // The loop polls the task each frame until it completes, so StartOfflineSession is not
        // requested before initialisation finishes.
        var initTask = NetworkGameState.SessionManager.Initialize();
        while (!initTask.IsCompleted)
        {
            yield return null;
        }

        var startTask = NetworkGameState.SessionManager.StartOfflineSession();

        // Waits for both the click feedback and the session start. A faulted task also counts as
        // completed, so the scene still loads.
        while (_clickFeedback.IsPlaying || !startTask.IsCompleted)
        {
            yield return null;
        }

        NetworkManager.Singleton.SceneManager.LoadScene(_ticketMachineScene.SceneName, LoadSceneMode.Single);
    }

    public void OpenSteamLink()
    {
        if (!string.IsNullOrEmpty(steamStoreURL))
        {
            Application.OpenURL(steamStoreURL);
        }
        else
        {
            Debug.LogWarning("Steam Store URL is not set.");
        }
    }

    public void SettingsButtonPressed()
    {
        PauseMenu.Instance.SetPauseMenuVisible(true);
    }

    public void MultiplayerButtonPressed(bool comingFromExistingSession = false)
    {
        if (!CanInteract)
        {
            return;
        }

        _multiplayerPressedFeedback.PlayFeedbacks();
        // Keeps the deferred lobby setup in _multiplayerButtonPressRoutine before it starts. The
        // lambda captures comingFromExistingSession and passes it as the lobby's previous-round
        // flag.
        RoutineUtils.Assign(this, ref _multiplayerButtonPressRoutine, WaitForMultiplayerFeedBackToFinishBeforePerformingAction(new UnityAction(() =>
        {
            _lobbyUI.SetupUIForSessionManagerState(comingFromExistingSession);
        })));

        StartCoroutine(_multiplayerButtonPressRoutine);
    }

    private IEnumerator _multiplayerButtonPressRoutine = null;
    private IEnumerator WaitForMultiplayerFeedBackToFinishBeforePerformingAction(UnityAction actionToPerform)
    {
        while (_multiplayerPressedFeedback.IsPlaying)
        {
            yield return null;
        }

        actionToPerform?.Invoke();
    }

    /// <summary>
    /// Static so it can also be called outside the title scene; it does nothing unless an invite is
    /// pending.
    /// </summary>
    public static void CheckForRemoteInviteAndHandle()
    {
        if (Platform.Instance.Networking.CurrentRemoteInviteState == ERemoteInviteState.InvitePending)
        {
            Debug.Log("[PLATFORMNETWORKING] - Received Call to handle invite while one is pending");

            // If where already in the title scene handle the invite immediately
            if (SceneManager.GetActiveScene().name.CompareTo(SceneNames.TitleScene) == 0)
            {
                // Inside the title scene but with no TitleScene instance, the invite is only
                // logged.
                if (!TitleScene.HasInstance)
                {
                    Debug.Log("[PLATFORMNETWORKING] - Accepting Invite while no title scene instance exists");
                }
                else if (!TitleScene.Instance.IsShowingMultiplayerMenu)
                {
                    // With the lobby hidden, the invite takes the same feedback-delayed path as a
                    // button press.
                    TitleScene.Instance.MultiplayerButtonPressed(comingFromExistingSession: false);
                }
                else
                {
                    // With the lobby already visible, its state is rebuilt at once as a fresh
                    // session rather than a returning round.
                    LobbyMenuUI.Instance.SetupUIForSessionManagerState(fromPreviousRound: false);
                }
            }
            else
            {
                // Outside the title scene, an online or local game returns without acting; an
                // offline game is left through the pause menu's MainMenu.
                if (NetworkGameState.NetworkMode != NetworkMode.Offline)
                {
                    Debug.Log("[PLATFORMNETWORKING] - Not accepting invite because we're already in a game");

                    return;
                }
                else
                {
                    // If there is no pause menu, nothing here acts on the invite.
                    if (PauseMenu.HasInstance)
                    {
                        PauseMenu.Instance.MainMenu();
                        Debug.Log("[PLATFORMNETWORKING] -  Leaving current oflline game to join invite");
                    }
                }
            }
        }
    }

    private void CheckAndDisplayNotificationIfAvailable()
    {
        if (!NotificationStringKey.IsNullOrEmpty())
        {
            // The key is localised when the notification starts, not when the key was set.
            RoutineUtils.Assign(this, ref _notificationRoutine, DisplayNotification(LocalisationManager.LocaliseKey(NotificationStringKey, null)));
            StartCoroutine(_notificationRoutine);

            NotificationStringKey = null;
        }
    }

    private IEnumerator DisplayNotification(string notificationText)
    {
        _notificationText.text = notificationText;

        // Fades the group in, holds for three seconds and fades it out. The text is cleared only
        // after the fade-out so it does not disappear while still visible.
        yield return _notificationGroup.FadeRoutine(1.0f, 0.3f);
        yield return new WaitForSeconds(3.0f);
        yield return _notificationGroup.FadeRoutine(0.0f, 0.3f);

        _notificationText.text = string.Empty;
    }
}
