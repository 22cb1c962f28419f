/// <summary>
/// An AI seat with no Player, alive while its unit is, and never local. Its client ID falls back to the session
/// owner.
/// </summary>
public class AIPlayer : IRoundParticipant
{
    public bool IsAI => true;
    public bool IsLocalParticipant => false;
    public Player AssociatedPlayer => null;
    public bool ShouldSkipNextTurn { get; set; }
    public Unit AssociatedUnit { get; set; }
    public bool IsAlive => AssociatedUnit?.IsAlive ?? false;
}
