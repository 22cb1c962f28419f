/// <summary>
/// Defines platform networking: initialise and shut down, an invite flow that exposes the pending
/// inviter and whether the invite targets the current room, calls to join and resolve that invite,
/// settable invite state and presence (presence can be forced), and session join and leave
/// notifications.
/// </summary>
internal interface IPlatformNetworking
{
    public void InitialiseNetworking();
    public void ShutDownNetworking();

    public bool SupportsInvites { get; }
    public void StartInviteFlow();
    public string PendingInviterName { get; }
    public bool PendingInviteIsToCurrentRoom { get; }
    public void JoinOnPendingInvite();

    public void ResolveJoinPendingInviteAttempt();

    public ERemoteInviteState CurrentRemoteInviteState { get; }

    public void SetRemoteInviteState(ERemoteInviteState stateToSet);

    public EOnlinePresence CurrentOnlinePresence { get; }

    public void SetOnlinePresence(EOnlinePresence presenceToSet, bool forceState = false);

    public void OnSessionJoinedSuccessfully();
    public void OnSessionLeft();
}
