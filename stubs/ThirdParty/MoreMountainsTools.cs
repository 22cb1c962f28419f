// Stand-in for MoreMountains.Tools (Feel's tool library): imported by src but nothing from it is called.
namespace MoreMountains.Tools
{
    // Only makes the namespace exist for `using MoreMountains.Tools;`.
    internal static class NamespacePlaceholder
    {
    }
}
