/// <summary>
/// Lists five presence states: InMenus at 0, then single player and three lobby states.
/// </summary>
public enum EOnlinePresence
{
    InMenus,
    InSinglePlayer,
    InLobbyJoinable,
    InLobbyFull,
    InLobbyInMatch
}
