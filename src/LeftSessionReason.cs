/// <summary>
/// Gives three reasons for leaving a session: it closed, the player was kicked, or the player chose
/// to leave.
/// </summary>
public enum LeftSessionReason
{
    SessionWasClosed,
    PlayerWasKicked,
    PlayerChoseToLeave
}
