/// <summary>
/// Must match scene file names exactly, as SceneReference.SceneName returns them without extension.
/// </summary>
public static class SceneNames
{
    public const string SplashScene = "SplashScene";
    public const string TitleScene = "TitleScene";
    public const string TicketMachineScene = "TicketMachineScene";
    public const string MainScene = "MainScene";
    public const string MultiplayerScene = "MultiplayerScene";
    public const string EndScene = "EndScene";
    public const string MpEndScene = "MpEndScene";
    public const string WinScene = "WinScene";
    public const string LoseScene = "LoseScene";
}
