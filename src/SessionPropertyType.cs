/// <summary>
/// Lists three session property keys: IsStarted, JoinCode and SteamLobbyOwnerID, at 0 to 2.
/// </summary>
public enum SessionPropertyType
{
    IsStarted,
    JoinCode,
    SteamLobbyOwnerID
}
