/// <summary>
/// Declares three network modes: Online at 0, Local at 1 and Offline at 2.
/// </summary>
public enum NetworkMode
{
    Online,
    Local,
    Offline
}
