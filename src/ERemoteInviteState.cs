/// <summary>
/// Tracks invite progress in order: None, then pending, joining and joined successfully, at 0 to 3.
/// </summary>
public enum ERemoteInviteState{
    None,
    InvitePending,
    JoiningInvite,
    InviteJoinedSuccessfully
}
