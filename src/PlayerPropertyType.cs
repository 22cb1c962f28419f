/// <summary>
/// Lists seven player property keys, from Name at 0 to AliveAtEndOfMatch at 6.
/// </summary>
public enum PlayerPropertyType
{
    Name,
    ClientId,
    Ready,
    WaitingInScene,
    PlayerIndex,
    UnitsSetupDone,
    AliveAtEndOfMatch
}
