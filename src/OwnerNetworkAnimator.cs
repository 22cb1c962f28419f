/*
 * Lets the owning client, rather than the server, drive synced animator state.
 */
using Unity.Netcode;
using Unity.Netcode.Components;

public class OwnerNetworkAnimator : NetworkAnimator
{
    protected override bool OnIsServerAuthoritative()
    {
        return false;
    }
}
