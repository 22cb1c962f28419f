// Stand-in for Unity Gaming Services Core (Unity.Services.Core): initialisation of the in-process services,
// plus StandIn.OnlineServices, the stand-in-only reset used by tests and the start.
using System.Threading.Tasks;

namespace Unity.Services.Core
{
    public static class UnityServices
    {
        internal static bool Initialized;

        public static Task InitializeAsync()
        {
            Initialized = true;
            return Task.CompletedTask;
        }
    }
}

namespace StandIn
{
    /// <summary>Stand-in only: state of the in-process online services (Core, Authentication, Relay, Multiplayer).</summary>
    public static class OnlineServices
    {
        /// <summary>Forget everything: not initialised, signed out (credentials cleared), no allocations, no sessions.</summary>
        public static void Reset()
        {
            Unity.Services.Core.UnityServices.Initialized = false;
            Unity.Services.Authentication.AuthenticationService.ResetState();
            Unity.Services.Relay.RelayService.ResetState();
            Unity.Services.Multiplayer.MultiplayerService.ResetState();
        }
    }
}
