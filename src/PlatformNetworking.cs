/*
 * Links the game's own network sessions to Steam lobbies, rich presence and friend invites. Start
 * waits until the user component is ready, then registers Steam call results and callbacks and
 * checks the command line for an invite. After a session is joined, it searches for a Steam lobby
 * tagged with that session's code, then joins the first match or creates and tags a new one. An
 * accepted invite moves the invite state to pending. Joining it enters the inviter's Steam lobby,
 * reads the session code stored there and hands it to the lobby menu. Rich presence publishes the
 * lobby ID as the connect string that invites later parse back.
 */
using Steamworks;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PlatformNetworking : MonoBehaviour, IPlatformNetworking
{
    /// <summary>
    /// Lobby metadata key under which the session code is written when a lobby is created, and
    /// filtered on when searching, so both sides must use this same key.
    /// </summary>
    public const string         SESSIONCODEKEY = "SessionCode";

    //
    //
    private CSteamID            _steamLobbyID;

    //
    //
    private EOnlinePresence     _currentOnlinePresence;
    /// <summary>
    /// Token sent as the steam_display value for each presence. Every state handled in
    /// SetOnlinePresence needs an entry here, or the dictionary lookup throws KeyNotFoundException.
    /// </summary>
    private Dictionary<EOnlinePresence, string> _onlinePresenceLocale = new Dictionary<EOnlinePresence, string> 
    {
        { EOnlinePresence.InMenus, "#InMenus" }, 
        { EOnlinePresence.InSinglePlayer, "#InSinglePlayer" }, 
        { EOnlinePresence.InLobbyJoinable, "#InLobbyJoinable" },
        { EOnlinePresence.InLobbyFull, "#InLobbyFull" }, 
        { EOnlinePresence.InLobbyInMatch, "#InLobbyInMatch" }
    };

    //
    // 
    private ERemoteInviteState  _currentRemoteInviteState;
    /// <summary>
    /// Details of an invite waiting to be acted on. All three are cleared together when the invite
    /// state returns to None.
    /// </summary>
    private CSteamID            _steamInviteLobbyId;
    private string              _steamInviterName;
    private string              _steamInviterSessionCode;
    
    //
    //
    private CallResult<LobbyMatchList_t>                    _onRequestLobbyMatchListResult;
    /// <summary>
    /// Each CallResult handles one asynchronous API call after Set binds it to that call's handle.
    /// The two Callbacks fire whenever Steam posts the event. None of them run unless
    /// SteamAPI.RunCallbacks is pumped, which SteamController.Update does every frame.
    /// </summary>
    private CallResult<LobbyCreated_t>                      _onRequestCreateNewLobbyResult;
    private CallResult<LobbyEnter_t>                        _onRequestToEnterLobbyResult;
    private Callback<GameRichPresenceJoinRequested_t>       _onRequestJoinThroughRichPresenceResult;
    private Callback<GameLobbyJoinRequested_t>              _onRequestJoinGameLobbyResult;

    //
    //
    private IEnumerator Start()
    {
        // Polls each frame until the Platform singleton exists and its user data reports
        // initialised, which requires Steam to be running and stats to have arrived before any
        // handler is registered.
        while (Platform.HasInstance == false || Platform.Instance.UserData == null || Platform.Instance.UserData.Initialised == false)
        {
            yield return null;
        }

        InitialiseNetworking();
    }
    
    //
    //
    public void InitialiseNetworking()
    {
        //
        //
        _steamLobbyID = CSteamID.Nil;

        
        // Each handler is wrapped here; a later Set on the same CallResult ties it to one specific
        // request.
        _onRequestLobbyMatchListResult              = CallResult<LobbyMatchList_t>.Create(OnSteamLobbyListRequestCompleted);
        _onRequestCreateNewLobbyResult              = CallResult<LobbyCreated_t>.Create(OnCreateSteamLobbyRequestCompleted);
        _onRequestToEnterLobbyResult                = CallResult<LobbyEnter_t>.Create(OnJoinSteamLobbyRequestCompleted);

        _onRequestJoinThroughRichPresenceResult     = Callback<GameRichPresenceJoinRequested_t>.Create(OnJoinThroughRichPresenceRequestCompleted);
        _onRequestJoinGameLobbyResult               = Callback<GameLobbyJoinRequested_t>.Create(OnJoinSteamLobbyRequested);

        // Runs after the handlers exist, so an invite found on the command line can go through the
        // same pending-then-join path as one accepted in the overlay.
        CheckCommandLineForPendingInvite();
    }

    public void ShutDownNetworking()
    {
        // Leaves any lobby, then clears every rich presence key, so friends no longer see a
        // connect string after shutdown.
        ExitCurrentSteamLobby(false);

        SteamFriends.ClearRichPresence();
    }

    public bool SupportsInvites => true;

    public void StartInviteFlow()
    {
        // The overlay invite dialog needs a lobby to invite into, so with no lobby the request is
        // only logged.
        if (_steamLobbyID == CSteamID.Nil)
        {
            Debug.Log("[PLATFORMNETWORKING] - Cannot Start Steam invite flow as we are not in a steam lobby");
            return;
        }

        SteamFriends.ActivateGameOverlayInviteDialog(_steamLobbyID);
    }

    public string PendingInviterName => _steamInviterName;
    /// <summary>
    /// Compares the invite's lobby with the current one. With no invite and no lobby, both are Nil
    /// and this returns true.
    /// </summary>
    public bool PendingInviteIsToCurrentRoom => (_steamInviteLobbyId == _steamLobbyID);

    public void JoinOnPendingInvite()
    {
        // Only a pending invite can be joined. The state moves to JoiningInvite before the
        // asynchronous JoinLobby, so OnJoinSteamLobbyRequestCompleted recognises the result as an
        // invite join.
        if (CurrentRemoteInviteState == ERemoteInviteState.InvitePending)
        {
            Debug.Log("[PLATFORMNETWORKING] - Recevied Call to join on Pending invite");

            SetRemoteInviteState(ERemoteInviteState.JoiningInvite);

            var steamAPICall = SteamMatchmaking.JoinLobby(_steamInviteLobbyId);
            _onRequestToEnterLobbyResult.Set(steamAPICall);
        }
        else
        {
            Debug.Log($"[PLATFORMNETWORKING] - Unable to Join received invite, in incorrect state({CurrentRemoteInviteState})");
        }
    }

    public void ResolveJoinPendingInviteAttempt()
    {
        Debug.Log("[PLATFORMNETWORKING] - Recevied Call to Resolve pending invite attempt");

        if (LobbyMenuUI.HasInstance)
        {
            // Uses whatever session code the field holds at this moment, which
            // OnJoinSteamLobbyRequestCompleted fills from the inviter's lobby just before calling
            // here.
            LobbyMenuUI.Instance.JoinWithCode(_steamInviterSessionCode);
        }
        else
        {
            Debug.LogWarning("[PLATFORMNETWORKING] - Unable to resolve join pending invite attempt as no LobbyMenuUI instance exists");       
        }
    }

    //
    //
    // Remote Invite state can and should be able to be set asynchonously, but it does have expected states
    // Join can get set before it's done
    public ERemoteInviteState CurrentRemoteInviteState => _currentRemoteInviteState;
    
    /// <summary>
    /// Setting the current state again does nothing. Moving to None wipes the stored lobby,
    /// name and code.
    /// </summary>
    public void SetRemoteInviteState(ERemoteInviteState stateToSet)
    {
        // Callers store the invite lobby and inviter name first and then set InvitePending; only a
        // move to None wipes them.
        if (stateToSet != _currentRemoteInviteState)
        {
            _currentRemoteInviteState = stateToSet;
            
            if (_currentRemoteInviteState == ERemoteInviteState.None)
            {
                _steamInviteLobbyId      = CSteamID.Nil;
                _steamInviterName        = string.Empty;
                _steamInviterSessionCode = string.Empty;
            }
        }
    }
        
    //
    //
    public EOnlinePresence CurrentOnlinePresence => _currentOnlinePresence;

    public void SetOnlinePresence(EOnlinePresence presenceToSet, bool forceState = false)
    {
        // forceState re-publishes an unchanged presence. This matters for InLobbyJoinable, whose
        // connect value reads _steamLobbyID at call time, so a new lobby ID needs a forced
        // refresh.
        if (forceState || presenceToSet != _currentOnlinePresence)
        {
            _currentOnlinePresence = presenceToSet;
            Debug.Log($"[PLATFORMNETWORKING] - Setting Online Presence state {_currentOnlinePresence}");

            switch (_currentOnlinePresence)
            {
                case EOnlinePresence.InMenus:
                    SteamFriends.SetRichPresence("status", $"In Game Menus");
                    SteamFriends.SetRichPresence("connect", string.Empty);
                    SteamFriends.SetRichPresence("steam_display", _onlinePresenceLocale[_currentOnlinePresence]);
                    break;
                case EOnlinePresence.InSinglePlayer:
                    SteamFriends.SetRichPresence("status", $"In Single Player");
                    SteamFriends.SetRichPresence("connect", string.Empty);
                    SteamFriends.SetRichPresence("steam_display", _onlinePresenceLocale[_currentOnlinePresence]);
                    break;
                case EOnlinePresence.InLobbyJoinable:
                    SteamFriends.SetRichPresence("status", $"In Joinable Lobby");
                    // Only the joinable state publishes a connect value, the lobby ID's string
                    // form, which OnJoinThroughRichPresenceRequestCompleted turns back into a
                    // lobby with ulong.TryParse. Every other state blanks it, so friends get no
                    // join option.
                    SteamFriends.SetRichPresence("connect", _steamLobbyID.ToString());
                    SteamFriends.SetRichPresence("steam_display", _onlinePresenceLocale[_currentOnlinePresence]);
                    break;
                case EOnlinePresence.InLobbyFull:
                    SteamFriends.SetRichPresence("status", $"In Full Lobby");
                    SteamFriends.SetRichPresence("connect", string.Empty);
                    SteamFriends.SetRichPresence("steam_display", _onlinePresenceLocale[_currentOnlinePresence]);
                    break;
                case EOnlinePresence.InLobbyInMatch:
                    SteamFriends.SetRichPresence("status", $"In Online Match");
                    SteamFriends.SetRichPresence("connect", string.Empty);
                    SteamFriends.SetRichPresence("steam_display", _onlinePresenceLocale[_currentOnlinePresence]);
                    break;
            }
        }
    }

    //
    //
    public void OnSessionJoinedSuccessfully()
    {
        // Any successful session join, whether hosting or joining, goes on to find or make the
        // matching Steam lobby.
        EvaluateSteamLobbyAfterSessionJoinSuccess();
    }

    public void OnSessionLeft()
    {
        // Leaving the game session also leaves the Steam lobby tied to it.
        ExitCurrentSteamLobby(true);
    }


    //
    //
    protected void EvaluateSteamLobbyAfterSessionJoinSuccess()
    {
        // An invite join has already entered the inviter's Steam lobby, so the search is skipped
        // and the invite is only marked as joined.
        if (CurrentRemoteInviteState == ERemoteInviteState.JoiningInvite)
        {
            Debug.Log($"[PLATFORMNETWORKING] - Successfully Joined Session after accepting Remote Invite");

            SetRemoteInviteState(ERemoteInviteState.InviteJoinedSuccessfully);

            return;
        }

        Debug.Log("[PLATFORMNETWORKING] - Creating Steam Lobby list request after successfully joining Session");

        // Steam clears list filters after each RequestLobbyList, so the filter is added
        // immediately before the request. Only lobbies whose session code data equals the current
        // session's code match.
        SteamMatchmaking.AddRequestLobbyListStringFilter(SESSIONCODEKEY, NetworkGameState.SessionManager.CurrentSession.Code, ELobbyComparison.k_ELobbyComparisonEqual);
        SteamAPICall_t steamAPICall = SteamMatchmaking.RequestLobbyList();
        _onRequestLobbyMatchListResult.Set(steamAPICall);
    }

    protected void ExitCurrentSteamLobby(bool setPresence = true)
    {
        // We arent in a lobby
        if (_steamLobbyID == CSteamID.Nil)
        {
            // Returning here when there is no lobby lets both shutdown and session leave call this
            // without checking first.
            return;
        }

        Debug.Log($"[PLATFORMNETWORKING] - Exiting Steam Lobby {_steamLobbyID}");

        SteamMatchmaking.LeaveLobby(_steamLobbyID);
        // Cleared so the invite dialog, presence and PendingInviteIsToCurrentRoom all see that
        // there is no lobby.
        _steamLobbyID = CSteamID.Nil;
    }

    
    //
    //
    protected void CheckCommandLineForPendingInvite()
    {
        // Matches any argument that merely contains "connect" and reads the next argument as a
        // lobby ID. For example, "+connect_lobby" followed by "123" makes lobby 123 pending. If
        // several arguments match, the last parseable one wins, and no inviter name is set by this
        // path.
        string[] args = System.Environment.GetCommandLineArgs();
        for (int i = 0; i < args.Length; i++)
        {
            if (args[i].Contains("connect"))
            {
                if (args.Length > i + 1)
                {
                    if (ulong.TryParse(args[i + 1], out ulong parsedLong))
                    {
                        _steamInviteLobbyId = new CSteamID(parsedLong);
                        SetRemoteInviteState(ERemoteInviteState.InvitePending);

                        Debug.Log("[PLATFORMNETWORKING] - Found Steam lobby to join from invite in commandlines, waiting to process invite");
                    }
                    else
                    {
                        Debug.Log("[PLATFORMNETWORKING] - Found Steam lobby to join from invite in commandlines but unable parse lobby Id");
                    }
                }
                else
                {
                    Debug.Log("[PLATFORMNETWORKING] - Found to join steam lobby but couldnt find lobby Id in other arguments");
                }
            }
        }
    }


    protected string GetSteamAuthTicket()
    {
        // Fills a 1024-byte buffer, trims it to the size Steam reports and writes each byte as two
        // lowercase hex digits. For example, bytes 0x0A and 0xFF become "0aff", so the string is
        // always twice the ticket length.
        var data = new byte[1024];

        uint ticketSize;

        var authSessionHandle = SteamUser.GetAuthSessionTicket(data, 1024, out ticketSize);

        System.Array.Resize(ref data, (int)ticketSize);

        var stringBuilder = new System.Text.StringBuilder();
        foreach (var dataByte in data)
        {
            stringBuilder.AppendFormat("{0:x2}", dataByte);
        }

        return stringBuilder.ToString();
    }

    public void OnSteamLobbyListRequestCompleted(LobbyMatchList_t result, bool bIOFailure)
    {
        // On an IO failure no lobby is created or joined, and _steamLobbyID stays as it was.
        if (bIOFailure == true)
        {
            Debug.Log("[PLATFORMNETWORKING] - IOFailure fetching Steam Lobby Match List");
            return;
        }

        //
        //
        if (result.m_nLobbiesMatching == 0)
        {
            Debug.Log("[PLATFORMNETWORKING] - No Steam lobbies found matching our Session name, creating new one.");
            // With no match, a public lobby capped at four members is created and later tagged
            // with the session code when OnCreateSteamLobbyRequestCompleted runs.
            var steamAPICall = SteamMatchmaking.CreateLobby(ELobbyType.k_ELobbyTypePublic, 4);

            _onRequestCreateNewLobbyResult.Set(steamAPICall);
        }
        else
        {
            //
            //
            Debug.Log($"[PLATFORMNETWORKING] - Found a Steam lobby matching our Session name, joining.");
            
            // Joins the first result only. If several lobbies carry the same code, the rest are
            // ignored. GetLobbyByIndex refers to the most recent list result.
            var steamAPICall = SteamMatchmaking.JoinLobby(SteamMatchmaking.GetLobbyByIndex(0));

            _onRequestToEnterLobbyResult.Set(steamAPICall);
        }
    }

    public void OnCreateSteamLobbyRequestCompleted(LobbyCreated_t result, bool bIOFailure)
    {
        if (bIOFailure)
        {
            Debug.Log("[PLATFORMNETWORKING] - IOFailure creating Steam Lobby");
            return;
        }

        _steamLobbyID = new CSteamID(result.m_ulSteamIDLobby);
        Debug.Log($"[PLATFORMNETWORKING] - Successfully created Steam Lobby {_steamLobbyID}");

        // Tags the new lobby with the session code as it is when creation completes, so later
        // members' searches in EvaluateSteamLobbyAfterSessionJoinSuccess find it.
        SteamMatchmaking.SetLobbyData(_steamLobbyID, SESSIONCODEKEY, NetworkGameState.SessionManager.CurrentSession.Code);
    }

    public void OnJoinSteamLobbyRequestCompleted(LobbyEnter_t result, bool bIOFailure)
    {
        if (bIOFailure)
        {
            Debug.Log("[PLATFORMNETWORKING] - IOFailure joining Steam Lobby");
            return;
        }
        
        _steamLobbyID = new CSteamID(result.m_ulSteamIDLobby);
        Debug.Log($"[PLATFORMNETWORKING] - Successfully joined Steam Lobby {_steamLobbyID}");

        //
        // If we're joining following a remote invite being accepted, we should attempt combining
        //  that session to match the appropriate one
        if (CurrentRemoteInviteState == ERemoteInviteState.JoiningInvite)
        {
            // Reads the code the inviter's side stored when it created the lobby. Steam returns an
            // empty string if the key is absent, and that value is then passed on to the lobby
            // menu as it stands.
            _steamInviterSessionCode = SteamMatchmaking.GetLobbyData(_steamLobbyID, SESSIONCODEKEY);
            Debug.Log($"[PLATFORMNETWORKING] - Receieved session details from user \"{_steamInviterName}\"'s Steam lobby - attempting to connect to session.");

            ResolveJoinPendingInviteAttempt();
        }
    }

    public void OnJoinSteamLobbyRequested(GameLobbyJoinRequested_t request)
    {
        // An invite without a lobby is dropped, and the invite state is left untouched.
        if (request.m_steamIDLobby == CSteamID.Nil)
        {
            Debug.Log("[PLATFORMNETWORKING] - Accepted user 's Steam invite but it's got a null lobby");
            return;
        }

        // The lobby and name are stored before the state moves to InvitePending, because a state
        // change that lands on None would wipe them.
        _steamInviteLobbyId = request.m_steamIDLobby;
        _steamInviterName   = SteamFriends.GetFriendPersonaName(request.m_steamIDFriend);
        Debug.Log($"[PLATFORMNETWORKING] - Accepted user \"{_steamInviterName}\"'s Steam invite");

        SetRemoteInviteState(ERemoteInviteState.InvitePending);

        TitleScene.CheckForRemoteInviteAndHandle();
    }

    public void OnJoinThroughRichPresenceRequestCompleted(GameRichPresenceJoinRequested_t result)
    {
        // Parse the invite message (back to the lobby ID to join)
        if (ulong.TryParse(result.m_rgchConnect, out var parsedLong))
        {
            _steamInviteLobbyId = new CSteamID(parsedLong);
            _steamInviterName   = SteamFriends.GetFriendPersonaName(result.m_steamIDFriend);
            Debug.Log($"[PLATFORMNETWORKING] - Accepted user \"{_steamInviterName}\"'s Steam invite");
            
            SetRemoteInviteState(ERemoteInviteState.InvitePending);

            TitleScene.CheckForRemoteInviteAndHandle();
        }
        else
        {
            Debug.Log($"[PLATFORMNETWORKING] - Failed to parse lobbyId from rich presence join attempt");
        }
    }
}
