// Stand-in for Unity Gaming Services Lobby models (Unity.Services.Lobbies.Models): imported by Photo.cs, nothing used.
namespace Unity.Services.Lobbies.Models
{
    // Only makes the namespace exist for `using Unity.Services.Lobbies.Models;`.
    internal static class NamespacePlaceholder
    {
    }
}
