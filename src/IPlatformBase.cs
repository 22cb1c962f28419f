/// <summary>
/// Marks the platform singleton (Platform); it has no members.
/// </summary>
public interface IPlatformBase
{
}
