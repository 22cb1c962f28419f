// Stand-in for Unity Netcode for GameObjects components (Unity.Netcode.Components): NetworkAnimator (inert).
namespace Unity.Netcode.Components
{
    public class NetworkAnimator : NetworkBehaviour
    {
        /// <summary>True: the server drives the animator state (OwnerNetworkAnimator returns false).</summary>
        protected virtual bool OnIsServerAuthoritative()
        {
            return true;
        }
    }
}
