/*
 * Describes a seat in a round, human or AI, whose network client ID is its player's owner, or the
 * session owner when it has no player.
 */
using Unity.Netcode;

public interface IRoundParticipant
{
    bool IsAI { get; }
    bool IsLocalParticipant { get; }
    Player AssociatedPlayer { get; }
    bool ShouldSkipNextTurn { get; set; }
    Unit AssociatedUnit { get; set; }
    bool IsAlive { get; }
    
    public ulong ParticipantClientID => AssociatedPlayer?.OwnerClientId ?? NetworkManager.Singleton.CurrentSessionOwner;
}
